// Stand-in for Microsoft.SharePoint, the SharePoint server object model that only a SharePoint
// server has: the types and members OM_Common calls, answering from the in-memory site of
// StubSite (stubs/StubSite.cs). Credentials are not checked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using SharePointStub;

namespace Microsoft.SharePoint
{
    public enum SPBaseType { GenericList = 0, DocumentLibrary = 1 }

    public enum SPFieldType { Invalid, Integer, Text, Note, DateTime, Counter, Choice, Lookup, Boolean, Number, Currency, URL, Computed, File, User }

    public enum SPNumberFormatTypes { Automatic = -1, NoDecimal = 0, OneDecimal = 1, TwoDecimals = 2, ThreeDecimals = 3, FourDecimals = 4, FiveDecimals = 5 }

    public class SPSite : IDisposable
    {
        private string url;

        public SPSite(string requestUrl) { url = requestUrl; }

        public SPWeb OpenWeb() { return new SPWeb(StubSite.FindWeb(url)); }

        /// <summary>
        /// Releases nothing, unlike SharePoint, whose SPSite.Dispose frees the site's unmanaged
        /// resources. SPWeb.Dispose below is likewise empty.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        private XElement web;

        internal SPWeb(XElement web) { this.web = web; }

        public string Url { get { return ((string)web.Attribute("Url")).TrimEnd('/'); } }

        public SPListCollection Lists { get { return new SPListCollection(web); } }

        public IEnumerable<SPWeb> Webs { get { return web.Elements("Web").Select(w => new SPWeb(w)).ToList(); } }

        public SPGroupCollection SiteGroups { get { return new SPGroupCollection(); } }

        public SPUserCollection SiteUsers { get { return new SPUserCollection(StubSite.Root.Elements("User").ToArray()); } }

        public void Dispose() { }
    }

    public class SPListCollection
    {
        private XElement web;

        internal SPListCollection(XElement web) { this.web = web; }

        public int Count { get { return web.Elements("List").Count(); } }

        public SPList this[string title] { get { return new SPList(StubSite.FindList(web, title)); } }

        public SPList this[int index] { get { return new SPList(web.Elements("List").ElementAt(index)); } }
    }

    public class SPList
    {
        private XElement list;

        internal SPList(XElement list) { this.list = list; }

        public string Title { get { return (string)list.Attribute("Title"); } }

        public SPBaseType BaseType { get { return (SPBaseType)Enum.Parse(typeof(SPBaseType), (string)list.Attribute("BaseType")); } }

        public SPFieldCollection Fields { get { return new SPFieldCollection(list); } }

        public IEnumerable<SPView> Views { get { return list.Elements("View").Select(v => new SPView(v)).ToList(); } }

        public SPListItemCollection Items { get { return new SPListItemCollection(list, null); } }

        public SPListItemCollection GetItems(SPView view)
        {
            if (view == null) throw new ArgumentNullException("view");
            return new SPListItemCollection(list, view);
        }

        public SPListItem GetItemById(int id) { return new SPListItem(list, StubSite.FindItem(list, id)); }

        /// <summary>
        /// Does nothing in this stub. In SharePoint, SPList.Update saves changes made to the list's
        /// properties.
        /// </summary>
        public void Update() { }
    }

    public class SPField
    {
        internal XElement field;

        internal SPField(XElement field) { this.field = field; }

        public string Title { get { return (string)field.Attribute("Title"); } }

        public string StaticName { get { return (string)field.Attribute("StaticName"); } }

        public SPFieldType Type { get { return (SPFieldType)Enum.Parse(typeof(SPFieldType), TypeAsString); } }

        public string TypeAsString { get { return (string)field.Attribute("Type"); } }

        public bool Required { get { return (string)field.Attribute("Required") == "TRUE"; } }

        public bool ReadOnlyField { get { return (string)field.Attribute("ReadOnly") == "TRUE"; } }

        internal static SPField Create(XElement field)
        {
            return (string)field.Attribute("Type") == "Number" ? new SPFieldNumber(field) : new SPField(field);
        }
    }

    public class SPFieldNumber : SPField
    {
        internal SPFieldNumber(XElement field) : base(field) { }

        public SPNumberFormatTypes DisplayFormat
        {
            get { return field.Attribute("Decimals") == null ? SPNumberFormatTypes.Automatic : (SPNumberFormatTypes)(int)field.Attribute("Decimals"); }
        }
    }

    public class SPFieldCollection : IEnumerable<SPField>
    {
        private XElement list;

        internal SPFieldCollection(XElement list) { this.list = list; }

        public SPField this[string title] { get { return SPField.Create(StubSite.FindField(list, title)); } }

        public SPField GetFieldByInternalName(string internalName)
        {
            XElement field = list.Elements("Field").FirstOrDefault(f => (string)f.Attribute("StaticName") == internalName);
            if (field == null) throw new ArgumentException("Field '" + internalName + "' does not exist.");
            return SPField.Create(field);
        }

        public IEnumerator<SPField> GetEnumerator() { return list.Elements("Field").Select(SPField.Create).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPView
    {
        private XElement view;

        internal SPView(XElement view) { this.view = view; }

        public string Title { get { return (string)view.Attribute("Title"); } }

        public bool DefaultView { get { return (string)view.Attribute("Default") == "TRUE"; } }

        public IEnumerable<string> ViewFields { get { return StubSite.ViewFields(view); } }
    }

    public class SPListItemCollection
    {
        private XElement list;
        private SPView view;

        internal SPListItemCollection(XElement list, SPView view) { this.list = list; this.view = view; }

        public SPListItem Add() { return new SPListItem(list, null); }

        // one text column per field of the view (and ID), named by internal name; null when there are no items
        public DataTable GetDataTable()
        {
            List<XElement> items = list.Elements("Item").ToList();
            if (items.Count == 0) return null;
            // The view only chooses the columns, and every item of the list becomes a row.
            // SharePoint applies the view's query, filter and row limit. When the collection comes
            // from Items, whose view is null, this line throws unless the list is empty, while
            // SharePoint returns all the fields.
            List<string> names = view.ViewFields.ToList();
            if (!names.Contains("ID")) names.Add("ID");
            DataTable dt = new DataTable();
            foreach (string name in names) dt.Columns.Add(name, typeof(string));
            foreach (XElement item in items)
            {
                dt.Rows.Add(names.Select(n => (object)StubSite.Value(list, item, n)).ToArray());
            }
            return dt;
        }
    }

    public class SPListItem
    {
        private XElement list;
        private XElement item;
        private Dictionary<string, string> pending = new Dictionary<string, string>();

        internal SPListItem(XElement list, XElement item) { this.list = list; this.item = item; }

        public SPFieldCollection Fields { get { return new SPFieldCollection(list); } }

        // values set by field title or internal name; they reach the list on Update
        public object this[string fieldName]
        {
            get
            {
                string name = (string)StubSite.FindField(list, fieldName).Attribute("StaticName");
                return pending.ContainsKey(name) ? pending[name] : (item == null ? null : (string)item.Attribute(name));
            }
            set { pending[(string)StubSite.FindField(list, fieldName).Attribute("StaticName")] = StubSite.ToStored(value); }
        }

        public void Update()
        {
            if (item == null) item = StubSite.AddItem(list);
            foreach (KeyValuePair<string, string> value in pending) item.SetAttributeValue(value.Key, value.Value);
            pending.Clear();
        }

        public void Delete() { item.Remove(); }
    }

    public class SPPrincipal
    {
        internal XElement element;

        internal SPPrincipal(XElement element) { this.element = element; }

        public int ID { get { return (int)element.Attribute("ID"); } }

        public string Name { get { return (string)element.Attribute("Name"); } }
    }

    public class SPUser : SPPrincipal
    {
        internal SPUser(XElement user) : base(user) { }

        public string Sid { get { return (string)element.Attribute("Sid"); } }

        public string LoginName { get { return (string)element.Attribute("LoginName"); } }

        public string Email { get { return (string)element.Attribute("Email"); } }

        public string Notes { get { return (string)element.Attribute("Notes"); } }

        public bool IsSiteAdmin { get { return (bool)element.Attribute("IsSiteAdmin"); } }

        public bool IsDomainGroup { get { return (bool)element.Attribute("IsDomainGroup"); } }
    }

    public class SPGroup : SPPrincipal
    {
        internal SPGroup(XElement group) : base(group) { }

        public string Description { get { return (string)element.Attribute("Description"); } }

        // the owner is a user or a group
        public SPPrincipal Owner
        {
            // Always builds a plain SPPrincipal, whereas SharePoint returns an SPUser or an
            // SPGroup object. Casting Owner to either type fails here but works in SharePoint.
            get
            {
                int id = (int)element.Attribute("OwnerID");
                XElement owner = StubSite.Root.Elements().FirstOrDefault(e => (e.Name == "User" || e.Name == "Group") && (int)e.Attribute("ID") == id);
                return new SPPrincipal(owner);
            }
        }

        public SPUserCollection Users { get { return new SPUserCollection(StubSite.UsersOf(element)); } }
    }

    public class SPGroupCollection : IEnumerable<SPGroup>
    {
        public SPGroup this[string name] { get { return new SPGroup(StubSite.FindGroup(name)); } }

        public IEnumerator<SPGroup> GetEnumerator() { return StubSite.Root.Elements("Group").Select(g => new SPGroup(g)).ToList().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPUserCollection
    {
        private XElement[] users;

        internal SPUserCollection(XElement[] users) { this.users = users; }

        public int Count { get { return users.Length; } }

        public SPUser this[int index] { get { return new SPUser(users[index]); } }

        public SPUser GetByID(int id)
        {
            XElement user = users.FirstOrDefault(u => (int)u.Attribute("ID") == id);
            if (user == null) throw new ArgumentException("User cannot be found.");
            return new SPUser(user);
        }
    }
}
