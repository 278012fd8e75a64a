// Stand-in data for SharePoint: one in-memory site read from stubs/site.xml (beside the program),
// or from the file that the environment variable SPBYSQL_SITE names. The object-model stand-in
// (Microsoft.SharePoint.cs) and the web-service stand-ins (WebServices.cs) both read and change it,
// so a change written in one access mode is seen in the other.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SharePointStub
{
    public static class StubSite
    {
        private static XElement root;

        public static XElement Root
        {
            get
            {
                if (root == null) Load();
                return root;
            }
        }

        // (re)reads the site file, dropping every change made in memory
        public static void Load()
        {
            string path = Environment.GetEnvironmentVariable("SPBYSQL_SITE");
            if (String.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs", "site.xml");
            }
            root = XElement.Load(path);
        }

        // addresses match without regard to case or a trailing "/"
        public static bool SameUrl(string a, string b)
        {
            return String.Equals(a.Trim().TrimEnd('/'), b.Trim().TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }

        public static XElement FindWeb(string url)
        {
            XElement web = Root.Descendants("Web").FirstOrDefault(w => SameUrl((string)w.Attribute("Url"), url));
            if (web == null) throw new FileNotFoundException("The web " + url + " could not be found.");
            return web;
        }

        public static XElement FindList(XElement web, string title)
        {
            XElement list = web.Elements("List").FirstOrDefault(l => String.Equals((string)l.Attribute("Title"), title.Trim(), StringComparison.OrdinalIgnoreCase));
            if (list == null) throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + web.Attribute("Url").Value + "'.");
            return list;
        }

        // a field by its title or its internal name
        public static XElement FindField(XElement list, string name)
        {
            XElement field = list.Elements("Field").FirstOrDefault(f => String.Equals((string)f.Attribute("Title"), name, StringComparison.OrdinalIgnoreCase))
                ?? list.Elements("Field").FirstOrDefault(f => String.Equals((string)f.Attribute("StaticName"), name, StringComparison.OrdinalIgnoreCase));
            if (field == null) throw new ArgumentException("Column '" + name + "' does not exist.");
            return field;
        }

        public static XElement FindItem(XElement list, int id)
        {
            XElement item = list.Elements("Item").FirstOrDefault(i => (int)i.Attribute("ID") == id);
            if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return item;
        }

        // a new item with the next ID, stored in the list
        public static XElement AddItem(XElement list)
        {
            int next = Math.Max(list.Elements("Item").Select(i => (int)i.Attribute("ID")).DefaultIfEmpty(0).Max() + 1, (int?)list.Attribute("NextID") ?? 0);
            list.SetAttributeValue("NextID", next + 1);
            XElement item = new XElement("Item", new XAttribute("ID", next));
            list.Add(item);
            return item;
        }

        // values are kept as SharePoint writes them in its XML: dates "yyyy-MM-dd HH:mm:ss", yes/no "1"/"0"
        public static string ToStored(object value)
        {
            if (value == null) return null;
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? "1" : "0";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // an item's value of a field; a computed field (LinkTitle) has the value of the field it refers to
        public static string Value(XElement list, XElement item, string name)
        {
            XElement field = list.Elements("Field").FirstOrDefault(f => (string)f.Attribute("StaticName") == name);
            XElement source = field == null ? null : field.Descendants("FieldRef").FirstOrDefault();
            return (string)item.Attribute(source == null ? name : (string)source.Attribute("Name"));
        }

        public static string[] ViewFields(XElement view)
        {
            return ((string)view.Attribute("Fields")).Split(',');
        }

        public static XElement FindUser(int id)
        {
            XElement user = Root.Elements("User").FirstOrDefault(u => (int)u.Attribute("ID") == id);
            if (user == null) throw new ArgumentException("User cannot be found.");
            return user;
        }

        public static XElement FindGroup(string name)
        {
            XElement group = Root.Elements("Group").FirstOrDefault(g => String.Equals((string)g.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
            if (group == null) throw new ArgumentException("Group cannot be found.");
            return group;
        }

        public static XElement[] UsersOf(XElement group)
        {
            return ((string)group.Attribute("Users")).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => FindUser(int.Parse(id))).ToArray();
        }
    }
}
