// Stand-in for SharePoint's web services (Lists.asmx, Views.asmx, Webs.asmx, UserGroup.asmx): proxy
// classes with the operations WS_Common calls, answering from the in-memory site of StubSite
// (stubs/StubSite.cs), the same one the object-model stand-in uses, with the XML shapes
// SharePoint's services return. The web is the one whose address precedes "_vti_bin/" in Url.
// Credentials are accepted, not checked.
using System;
using System.Globalization;
using System.Linq;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Linq;
using SharePointStub;

namespace SharePointBySql.WebServices
{
    public abstract class StubService : SoapHttpClientProtocol
    {
        protected static readonly XNamespace soap = "http://schemas.microsoft.com/sharepoint/soap/";
        protected static readonly XNamespace directory = "http://schemas.microsoft.com/sharepoint/soap/directory/";
        protected static readonly XNamespace rs = "urn:schemas-microsoft-com:rowset";
        protected static readonly XNamespace z = "#RowsetSchema";

        protected XElement Web
        {
            get { return StubSite.FindWeb(Url.Substring(0, Url.IndexOf("_vti_bin/", StringComparison.OrdinalIgnoreCase))); }
        }

        protected static XmlNode ToXmlNode(XElement element)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(element.CreateReader());
            return doc.DocumentElement;
        }

        protected static XElement Row(XElement item)
        {
            return new XElement(z + "row", item.Attributes().Select(a => new XAttribute("ows_" + a.Name.LocalName, a.Value)));
        }

        protected static XElement FindView(XElement list, string viewName)
        {
            if (String.IsNullOrEmpty(viewName)) return list.Elements("View").First(v => (string)v.Attribute("Default") == "TRUE");
            XElement view = list.Elements("View").FirstOrDefault(v => String.Equals((string)v.Attribute("ID"), viewName, StringComparison.OrdinalIgnoreCase));
            if (view == null) throw new SoapException("The view does not exist.", SoapException.ServerFaultCode);
            return view;
        }

        protected static XElement ViewElement(XElement view)
        {
            return new XElement(soap + "View", new XAttribute("Name", (string)view.Attribute("ID")), new XAttribute("DisplayName", (string)view.Attribute("Title")),
                new XAttribute("DefaultView", (string)view.Attribute("Default") ?? "FALSE"));
        }
    }

    [WebServiceBinding(Name = "ListsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Lists : StubService
    {
        public XmlNode GetListCollection()
        {
            // Each List here carries only ID, Title and a BaseType of 1 or 0. SharePoint's
            // GetListCollection gives many more attributes per list, and other BaseType values for
            // other kinds of list.
            return ToXmlNode(new XElement(soap + "Lists", Web.Elements("List").Select(l => new XElement(soap + "List",
                new XAttribute("ID", (string)l.Attribute("ID")), new XAttribute("Title", (string)l.Attribute("Title")),
                new XAttribute("BaseType", (string)l.Attribute("BaseType") == "DocumentLibrary" ? "1" : "0")))));
        }

        public XmlNode GetList(string listName)
        {
            XElement list = StubSite.FindList(Web, listName);
            // Only the Title and the field definitions are answered, with ReadOnly, Required and
            // Decimals copied only when the field has them. SharePoint's GetList also gives the
            // list's ID, BaseType and many more list and field attributes.
            return ToXmlNode(new XElement(soap + "List", new XAttribute("Title", (string)list.Attribute("Title")),
                new XElement(soap + "Fields", list.Elements("Field").Select(f => new XElement(soap + "Field",
                    new XAttribute("Name", (string)f.Attribute("StaticName")), new XAttribute("StaticName", (string)f.Attribute("StaticName")),
                    new XAttribute("DisplayName", (string)f.Attribute("Title")), new XAttribute("Type", (string)f.Attribute("Type")),
                    f.Attributes().Where(a => a.Name == "ReadOnly" || a.Name == "Required" || a.Name == "Decimals"))))));
        }

        // the items with the view's fields and the ID (query, viewFields, rowLimit, queryOptions and webID are not used)
        public XmlNode GetListItems(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions, string webID)
        {
            XElement list = StubSite.FindList(Web, listName);
            string[] fields = StubSite.ViewFields(FindView(list, viewName)).Concat(new[] { "ID" }).Distinct().ToArray();
            return ToXmlNode(new XElement(soap + "listitems", new XAttribute(XNamespace.Xmlns + "rs", rs), new XAttribute(XNamespace.Xmlns + "z", z),
                new XElement(rs + "data", new XAttribute("ItemCount", list.Elements("Item").Count()),
                    list.Elements("Item").Select(i => Row(new XElement("Item", fields.Where(f => StubSite.Value(list, i, f) != null).Select(f => new XAttribute(f, StubSite.Value(list, i, f)))))))));
        }

        // runs each Method of the batch (Cmd New, Update or Delete, Field elements by internal name)
        public XmlNode UpdateListItems(string listName, XmlNode updates)
        {
            XElement list = StubSite.FindList(Web, listName);
            XElement results = new XElement(soap + "Results", new XAttribute(XNamespace.Xmlns + "z", z));
            // Every Method runs and gets its own Result, whatever the Batch's OnError attribute
            // says. SharePoint stops at the first failing Method when OnError is Return.
            foreach (XmlElement method in updates.SelectNodes("Method"))
            {
                string cmd = method.GetAttribute("Cmd");
                XElement result = new XElement(soap + "Result", new XAttribute("ID", method.GetAttribute("ID") + "," + cmd));
                try
                {
                    XmlElement idField = (XmlElement)method.SelectSingleNode("Field[@Name='ID']");
                    XElement item = cmd == "New" ? new XElement("Item") : StubSite.FindItem(list, int.Parse(idField.InnerText));
                    if (cmd == "Delete")
                    {
                        item.Remove();
                    }
                    else
                    {
                        foreach (XmlElement field in method.SelectNodes("Field[@Name!='ID']"))
                        {
                            XElement def = list.Elements("Field").FirstOrDefault(f => (string)f.Attribute("StaticName") == field.GetAttribute("Name"));
                            if (def == null) throw new ArgumentException("Invalid field name: " + field.GetAttribute("Name"));
                            string value = field.InnerText;
                            if ((string)def.Attribute("Type") == "DateTime" && value != "") value = StubSite.ToStored(DateTime.Parse(value, CultureInfo.InvariantCulture));
                            item.SetAttributeValue(field.GetAttribute("Name"), value == "" ? null : value);
                        }
                        if (cmd == "New")
                        {
                            XElement added = StubSite.AddItem(list);
                            added.Add(item.Attributes());
                            item = added;
                        }
                        result.Add(Row(item));
                    }
                    result.AddFirst(new XElement(soap + "ErrorCode", "0x00000000"));
                }
                catch (Exception ex)
                {
                    // Any failure gets this same error code, whatever its cause, together with the
                    // exception's message. SharePoint's code varies with the kind of error.
                    result.Add(new XElement(soap + "ErrorCode", "0x81020016"), new XElement(soap + "ErrorText", ex.Message));
                }
                results.Add(result);
            }
            return ToXmlNode(results);
        }
    }

    [WebServiceBinding(Name = "ViewsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Views : StubService
    {
        public XmlNode GetViewCollection(string listName)
        {
            return ToXmlNode(new XElement(soap + "Views", StubSite.FindList(Web, listName).Elements("View").Select(ViewElement)));
        }

        public XmlNode GetView(string listName, string viewName)
        {
            XElement view = FindView(StubSite.FindList(Web, listName), viewName);
            XElement result = ViewElement(view);
            // the view's sort, under Query as SharePoint answers it
            if (view.Attribute("OrderBy") != null)
            {
                result.Add(new XElement(soap + "Query", new XElement(soap + "OrderBy", new XElement(soap + "FieldRef", new XAttribute("Name", (string)view.Attribute("OrderBy"))))));
            }
            result.Add(new XElement(soap + "ViewFields", StubSite.ViewFields(view).Select(f => new XElement(soap + "FieldRef", new XAttribute("Name", f)))));
            return ToXmlNode(result);
        }
    }

    [WebServiceBinding(Name = "WebsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Webs : StubService
    {
        // the web's direct sub-webs
        public XmlNode GetWebCollection()
        {
            return ToXmlNode(new XElement(soap + "Webs", Web.Elements("Web").Select(w => new XElement(soap + "Web",
                new XAttribute("Title", (string)w.Attribute("Title")), new XAttribute("Url", (string)w.Attribute("Url"))))));
        }
    }

    [WebServiceBinding(Name = "UserGroupSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/directory/")]
    public class UserGroup : StubService
    {
        private static XElement GroupElement(XElement group)
        {
            int owner = (int)group.Attribute("OwnerID");
            return new XElement(directory + "Group", new XAttribute("ID", (string)group.Attribute("ID")), new XAttribute("Name", (string)group.Attribute("Name")),
                new XAttribute("Description", (string)group.Attribute("Description")), new XAttribute("OwnerID", owner),
                new XAttribute("OwnerIsUser", StubSite.Root.Elements("User").Any(u => (int)u.Attribute("ID") == owner) ? "True" : "False"));
        }

        private static XmlNode Groups(string operation, System.Collections.Generic.IEnumerable<XElement> groups)
        {
            return ToXmlNode(new XElement(directory + operation, new XElement(directory + "Groups", groups.Select(GroupElement))));
        }

        public XmlNode GetGroupCollectionFromSite()
        {
            return Groups("GetGroupCollectionFromSite", StubSite.Root.Elements("Group"));
        }

        public XmlNode GetUserCollectionFromGroup(string groupName)
        {
            return ToXmlNode(new XElement(directory + "GetUserCollectionFromGroup", new XElement(directory + "Users",
                StubSite.UsersOf(StubSite.FindGroup(groupName)).Select(u => new XElement(directory + "User",
                    new[] { "ID", "Sid", "Name", "LoginName", "Email", "Notes", "IsSiteAdmin", "IsDomainGroup" }.Select(a => new XAttribute(a, (string)u.Attribute(a))))))));
        }

        public XmlNode GetGroupCollectionFromUser(string userLoginName)
        {
            return Groups("GetGroupCollectionFromUser", StubSite.Root.Elements("Group").Where(g => StubSite.UsersOf(g).Any(u =>
                String.Equals((string)u.Attribute("LoginName"), userLoginName, StringComparison.OrdinalIgnoreCase))));
        }
    }
}
