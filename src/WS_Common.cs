/*
 * Reads and changes SharePoint sites through their SOAP web services (Webs, Lists, Views,
 * UserGroup). Every call goes through getService, which builds a proxy for the web's _vti_bin
 * address with the credentials held in Common, and through getElements, which finds response
 * elements by local name whatever their namespace. GetAllSubSitesUrl, getTableInfo and getAllViews
 * feed both the tree built by loadTreeView and the table matching in getTablesInQuery.
 * getListOfColumnsFromList and getItems turn a list view into a DataTable of text columns.
 * upgradeSharepointLists reads pending change events from a SQL Server events table and replays
 * each one as an UpdateListItems batch, using the column list to map titles to static names.
 * loadTreeView, getTablesInQuery, upgradeSharepointLists and the two user and group lookups catch
 * exceptions and show them through Common.showAlert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml;
using SharePointBySql.WebServices;

namespace SharePointBySql
{
    /// <summary>
    /// Holds no state of its own: the site, the credentials and the cached subsite urls are all
    /// read from Common's static fields.
    /// </summary>
    class WS_Common
    {
        // to create the proxy of a web service of the given web (address ending with "/")
        private static T getService<T>(string webUrl, string serviceName) where T : SoapHttpClientProtocol, new()
        {
            T service = new T();
            // With serviceName "Lists", the proxy points at the web's _vti_bin/Lists.asmx. If
            // webUrl did not end with "/", its last path segment and "_vti_bin" would run
            // together.
            service.Url = webUrl + "_vti_bin/" + serviceName + ".asmx";
            // The setting is read on every call, so a change in Common applies to the next proxy
            // that is built.
            if (Common.useDefaultCredentials)
            {
                service.Credentials = CredentialCache.DefaultCredentials;
            }
            else
            {
                service.Credentials = new NetworkCredential(Common.username, Common.password, Common.domain);
            }
            return service;
        }

        private static IEnumerable<XmlElement> getElements(XmlNode node, string localName)
        {
            // local-name() ignores the namespaces on SharePoint's responses, and ".//" searches
            // all descendants of node, not only its children. "*" matches elements only, so the
            // Cast always succeeds.
            return node.SelectNodes(".//*[local-name()='" + localName + "']").Cast<XmlElement>();
        }

        // to obtain all subsites url from the specified website, in upper case and ending with "/"
        public static string[] GetAllSubSitesUrl(string TopWebUrlToBegin)
        {
            List<string> websUrl = new List<string>();
            // Any run of trailing slashes becomes exactly one and the url is upper-cased, so "
            // Site/Sub// " becomes "SITE/SUB/".
            websUrl.Add((TopWebUrlToBegin.Trim().TrimEnd('/') + "/").ToUpper());
            // each web's sub-webs are appended, so every web comes after its parent
            for (int i = 0; i < websUrl.Count; i++)
            {
                // websUrl grows while the loop runs, so i walks it breadth-first and the loop ends
                // once a pass over the last webs adds nothing new.
                foreach (XmlElement web in getElements(getService<Webs>(websUrl[i], "Webs").GetWebCollection(), "Web"))
                {
                    websUrl.Add((web.GetAttribute("Url").TrimEnd('/') + "/").ToUpper());
                }
            }
            return websUrl.ToArray();
        }

        // to obtain all table info from given specific website
        public static List<TableInfo> getTableInfo(string webUrl)
        {
            List<TableInfo> retVal = new List<TableInfo>();
            foreach (XmlElement list in getElements(getService<Lists>(webUrl, "Lists").GetListCollection(), "List"))
            {
                TableInfo ti = new TableInfo();
                ti.ListUrl = webUrl;
                // Titles are trimmed and upper-cased, so later lookups by list name (tree keys,
                // table names) are case-insensitive.
                ti.ListName = list.GetAttribute("Title").Trim().ToUpper();
                // BaseType "1" marks a document library; every other base type counts as a plain
                // list.
                ti.IsDocLib = list.GetAttribute("BaseType") == "1";
                retVal.Add(ti);
            }
            return retVal;
        }

        // to get all views of a sharepoint list
        public static List<string> getAllViews(string webPath, string listName)
        {
            return getElements(getService<Views>(webPath, "Views").GetViewCollection(listName), "View")
                .Select(v => v.GetAttribute("DisplayName")).Where(v => v.Trim() != "").ToList();
        }

        // to load treeview: website, all subsites, sharepoint lists, document libraries and all their views
        public static void loadTreeView(TreeView tv)
        {
            // BeginUpdate is paired with EndUpdate in the finally block, so repainting resumes
            // even when loading fails midway.
            tv.BeginUpdate();
            tv.Nodes.Clear();
            try
            {
                foreach (string webUrl in GetAllSubSitesUrl(Common.website))
                {
                    // the parent web's node is found by walking treeMap, as OM_Common does
                    TreeNodeInfo tni = new TreeNodeInfo(webUrl);
                    TreeNodeCollection parentNodes = tv.Nodes;
                    for (int i = 0; i < tni.treeMap.Count - 1; i++)
                    {
                        // The string indexer looks a node up by key, which needs the parent web's
                        // node to exist already. GetAllSubSitesUrl provides this by listing every
                        // parent before its sub-webs.
                        parentNodes = parentNodes[tni.treeMap[i]].Nodes;
                    }
                    // The web node's key is the url without its final "/".
                    string webName = webUrl.Substring(0, webUrl.Length - 1);
                    // The root web (treeMap of one entry) shows its whole url as text, while a
                    // subsite shows only its last segment: ".../SITE/SUB" shows "SUB".
                    TreeNode tn = parentNodes.Add(webName, tni.treeMap.Count == 1 ? webName : webName.Substring(webName.LastIndexOf('/') + 1), "WEB", "WEB");
                    tn.ToolTipText = "Website:\r\n" + webName;

                    foreach (TableInfo ti in getTableInfo(webUrl))
                    {
                        string imageName = ti.IsDocLib ? "DOCUMENTLIBRARY" : "LIST";
                        TreeNode tnTable = tn.Nodes.Add(ti.ListName, ti.ListName, imageName, imageName);
                        tnTable.ToolTipText = (ti.IsDocLib ? "Document Library:\r\n" : "List:\r\n") + ti.ListName;
                        // Each list costs one more Views call, so the load makes one Lists call
                        // per web and one Views call per list.
                        foreach (string view in getAllViews(ti.ListUrl, ti.ListName))
                        {
                            tnTable.Nodes.Add(view, view, "VIEW", "VIEW").ToolTipText = "View:\r\n" + view;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error stops the whole load, but the nodes already added stay in the tree.
                Common.showAlert("SharePointBySql", "Error occurred.", true, ex.Message, ex.StackTrace);
            }
            finally
            {
                tv.EndUpdate();
            }
        }

        // disassembles the query into tables
        public static List<TableInfo> getTablesInQuery(string query)
        {
            List<TableInfo> retVal = new List<TableInfo>();
            try
            {
                // Subsite urls are fetched once and kept in Common.ALL_SUBSITES_URL, and later
                // calls reuse them without asking the server again.
                if (Common.ALL_SUBSITES_URL == null || Common.ALL_SUBSITES_URL.Length == 0)
                {
                    Common.ALL_SUBSITES_URL = GetAllSubSitesUrl(Common.website);
                }
                // One Lists call per web gives every list and library of the whole site.
                List<TableInfo> AllTableInfo = Common.ALL_SUBSITES_URL.SelectMany(getTableInfo).ToList();
                // Each name is the web url followed by the list title, e.g. ".../SITE/" and
                // "TASKS" give ".../SITE/TASKS". The names stay aligned by index with
                // AllTableInfo.
                List<string> AllTableName = AllTableInfo.Select(ti => (ti.ListUrl.Trim() + ti.ListName.Trim()).ToUpper()).ToList();
                retVal = Common.getTablesInQuery(query, AllTableInfo, AllTableName);
            }
            catch (Exception ex)
            {
                // On failure the alert is shown and the empty list is returned.
                Common.showAlert("SharePointBySql", "Error occurred.", true, ex.Message, ex.StackTrace);
            }
            return retVal;
        }

        // to obtain the list of column information of a SharePoint list
        public static List<ColumnInfo> getListOfColumnsFromList(TableInfo tableInfo)
        {
            List<ColumnInfo> cols = new List<ColumnInfo>();
            // GetList returns the list's schema, whose Field elements describe every column,
            // hidden ones included.
            foreach (XmlElement field in getElements(getService<Lists>(tableInfo.ListUrl, "Lists").GetList(tableInfo.ListName), "Field"))
            {
                ColumnInfo col = new ColumnInfo();
                col.name = field.GetAttribute("DisplayName");
                col.staticName = field.GetAttribute("StaticName");
                col.type = field.GetAttribute("Type");
                // A missing Required or ReadOnly attribute gives "", so the flag is false.
                col.required = field.GetAttribute("Required").ToUpper() == "TRUE";
                col.readOnly = field.GetAttribute("ReadOnly").ToUpper() == "TRUE";
                // The type is trimmed and upper-cased before the lookup, so "Number" and " number"
                // map to the same .NET type.
                col.dotNetType = Common.getColumnInfoBySPType(col.type.Trim().ToUpper()).dotNetType;
                if (col.type == "Number" && field.HasAttribute("Decimals"))
                {
                    // Only Number fields take a decimal count, and int.Parse throws if the
                    // Decimals attribute is not an integer.
                    col.numberOfDecimal = int.Parse(field.GetAttribute("Decimals"));
                }
                // as in OM_Common: the first field with a title wins, BADCOLUMNS are dropped
                if (!cols.Any(c => c.name.Trim().ToUpper() == col.name.Trim().ToUpper()) && !Common.BADCOLUMNS.Contains(col.name.Trim().ToUpper()))
                {
                    cols.Add(col);
                }
            }
            return cols;
        }

        // to obtain the items of the list: one column per field of the view (and ID), named by title
        public static DataTable getItems(TableInfo tableInfo, List<ColumnInfo> cols)
        {
            Views views = getService<Views>(tableInfo.ListUrl, "Views");
            // The marker "|@|Default_View|@|" picks the view flagged DefaultView. Any other name
            // is matched case-insensitively against DisplayName, and the first match wins.
            XmlElement view = getElements(views.GetViewCollection(tableInfo.ListName), "View").FirstOrDefault(v => tableInfo.ListView == "|@|Default_View|@|"
                ? v.GetAttribute("DefaultView").ToUpper() == "TRUE" : v.GetAttribute("DisplayName").ToUpper() == tableInfo.ListView.ToUpper());
            if (view == null)
            {
                // The exception reaches the caller unhandled, since getItems has no catch of its
                // own.
                throw new ArgumentException("The view '" + tableInfo.ListView + "' of the list '" + tableInfo.ListName + "' does not exist.");
            }
            // The view's Name attribute is its identifier, which GetView and GetListItems take in
            // place of the display name.
            string viewId = view.GetAttribute("Name");
            // only the FieldRefs the view shows: those of its Query (OrderBy, Where) are left out
            List<string> fieldNames = getElements(views.GetView(tableInfo.ListName, viewId), "ViewFields").SelectMany(v => getElements(v, "FieldRef")).Select(f => f.GetAttribute("Name")).ToList();
            // ID is always appended. When the view already shows ID, the second copy is dropped by
            // the Contains check below.
            fieldNames.Add("ID");

            DataTable dt = new DataTable();
            // the view's field that each column's value is read from
            List<string> viewFields = new List<string>();
            foreach (string fieldName in fieldNames)
            {
                // as OM_Common.formatDataTableWithAllViewFields: the title and file name links give Title and FileLeafRef
                string name = fieldName.ToUpper() == "LINKTITLE" || fieldName.ToUpper() == "LINKTITLENOMENU" ? "Title"
                    : fieldName.ToUpper() == "LINKFILENAME" || fieldName.ToUpper() == "LINKFILENAMENOMENU" ? "FileLeafRef" : fieldName;
                // Fields are matched by static name, so a field missing from cols (a bad column,
                // for example) gives no column. A second field with the same title is skipped too,
                // so viewFields stays aligned by index with dt.Columns.
                ColumnInfo col = cols.FirstOrDefault(c => c.staticName.ToUpper() == name.ToUpper());
                if (col != null && !dt.Columns.Contains(col.name))
                {
                    // Every column is text: values keep the string form the service returns.
                    dt.Columns.Add(col.name, typeof(System.String));
                    viewFields.Add(fieldName);
                }
            }
            // With query, view fields, row limit, options and web id all null, the service uses
            // the view's own filter, sort order and row limit.
            XmlNode items = getService<Lists>(tableInfo.ListUrl, "Lists").GetListItems(tableInfo.ListName, viewId, null, null, null, null, null);
            foreach (XmlElement row in getElements(items, "row"))
            {
                // Each value comes from the attribute "ows_" plus the field's internal name, e.g.
                // ows_Title. A field with no value is absent from the row, so its cell becomes
                // null.
                dt.Rows.Add(viewFields.Select(f => (object)(row.HasAttribute("ows_" + f) ? Common.formatSpecialFieldValue(row.GetAttribute("ows_" + f)) : null)).ToArray());
            }
            return dt;
        }

        // the value as SharePoint's web services take it, parsed as OM_Common.parseValue parses it
        private static string formatValue(string value, string dotNetType)
        {
            // The keys are the upper-case .NET type names that Common.getColumnInfoBySPType gives.
            // Any other type is sent unchanged.
            switch (dotNetType)
            {
                case "DATETIME":
                    // The date is parsed in the current culture and sent as year-month-day, "T",
                    // then hour:minute:second, in the invariant culture.
                    return DateTime.Parse(value).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                case "BOOLEAN":
                    // The service takes booleans as "1" or "0".
                    return Common.parseStringToBoolean(value) ? "1" : "0";
                case "DECIMAL":
                    // The number is parsed in the current culture and written with "." as the
                    // decimal point, so "3,5" in a comma-decimal culture is sent as "3.5".
                    return decimal.Parse(value).ToString(CultureInfo.InvariantCulture);
                case "LONG":
                    // A string with a fraction, such as "3.5", throws FormatException here.
                    return long.Parse(value).ToString(CultureInfo.InvariantCulture);
                default:
                    return value;
            }
        }

        // the event's columns (one events row each) with their values in the list's table
        private static DataTable getEventItem(SqlConnection sqlCon, DataRow dtEvent)
        {
            List<string> columns = new List<string>();
            SqlDataAdapter sda = new SqlDataAdapter();
            // The events table holds one row per changed column of an event, so this query yields
            // the event's column names.
            sda.SelectCommand = new SqlCommand("select ColumnName from [" + Common.getEventsTableNameForDB() + "] where SpBySql_ID = @SpBySql_ID", sqlCon);
            sda.SelectCommand.Parameters.AddWithValue("@SpBySql_ID", dtEvent["SpBySql_ID"]);
            DataSet dset = new DataSet();
            sda.Fill(dset);
            foreach (DataRow dr in dset.Tables[0].Rows)
            {
                // Closing brackets are doubled inside the brackets, so the column "A]B" becomes
                // "[A]B]]".
                columns.Add("[" + dr["ColumnName"].ToString().Replace("]", "]]") + "]");
            }
            // Only the columns recorded for this event are read from the list's table, taken from
            // the row with the same SpBySql_ID.
            sda.SelectCommand = new SqlCommand("select " + String.Join(", ", columns.ToArray()) + " from [" + dtEvent["TableName"].ToString().Replace("]", "]]") + "] where SpBySql_ID = @SpBySql_ID", sqlCon);
            sda.SelectCommand.Parameters.AddWithValue("@SpBySql_ID", dtEvent["SpBySql_ID"]);
            dset = new DataSet();
            sda.Fill(dset);
            return dset.Tables[0];
        }

        // to render sql server events to sharepoint, one UpdateListItems batch per event
        public static bool upgradeSharepointLists()
        {
            // The result becomes false only when an exception is caught.
            bool retVal = true;
            SqlConnection sqlCon = new SqlConnection();
            try
            {
                sqlCon.ConnectionString = Common.getConnectionString();
                sqlCon.Open();
                SqlDataAdapter sda = new SqlDataAdapter();
                // Grouping collapses the one-row-per-column events into a single row per event, so
                // each event becomes one batch.
                sda.SelectCommand = new SqlCommand("select SpBySql_ID, SharePoint_ID, TableName, BaseType, Action from [" + Common.getEventsTableNameForDB() + "] group by SpBySql_ID, SharePoint_ID, TableName, BaseType, Action", sqlCon);
                DataSet dset = new DataSet();
                sda.Fill(dset);
                // the fields of each list, read once for all its events
                Dictionary<string, List<ColumnInfo>> listColumns = new Dictionary<string, List<ColumnInfo>>();
                foreach (DataRow dtEvent in dset.Tables[0].Rows)
                {
                    TableInfo tableInfo = new TableInfo();
                    tableInfo.ListUrl = Common.getSubSiteUrlFromTableName(dtEvent["TableName"].ToString());
                    tableInfo.ListName = Common.getListNameFromTableName(dtEvent["TableName"].ToString());
                    List<ColumnInfo> cols;
                    // The cache is keyed by the table name, so each list's fields are fetched once
                    // per run, however many events it has.
                    if (!listColumns.TryGetValue(dtEvent["TableName"].ToString(), out cols))
                    {
                        cols = getListOfColumnsFromList(tableInfo);
                        listColumns[dtEvent["TableName"].ToString()] = cols;
                    }

                    XmlDocument doc = new XmlDocument();
                    XmlElement batch = doc.CreateElement("Batch");
                    // OnError="Continue" lets the service go on past a failing method. The failure
                    // still comes back in the results, which are checked below.
                    batch.SetAttribute("OnError", "Continue");
                    XmlElement method = doc.CreateElement("Method");
                    // The method's ID identifies it in the service's results.
                    method.SetAttribute("ID", "1");
                    batch.AppendChild(method);
                    Action<string, string> addField = (name, value) =>
                    {
                        XmlElement field = doc.CreateElement("Field");
                        field.SetAttribute("Name", name);
                        field.InnerText = value;
                        method.AppendChild(field);
                    };

                    string action = dtEvent["Action"].ToString();
                    if (action == "inserted")
                    {
                        if (dtEvent["BaseType"].ToString() == "1")
                            throw new InsertIntoDocLibException("In this application INSERT command with document libraries are not supported.\r\nHowever UPDATE and DELETE command are allowed.");
                        method.SetAttribute("Cmd", "New");
                    }
                    else
                    {
                        // Any action other than "inserted" or "updated" is sent as a Delete.
                        method.SetAttribute("Cmd", action == "updated" ? "Update" : "Delete");
                        // The SharePoint item ID is parsed as an integer first, so an ID that is
                        // not an integer throws before any request is sent.
                        addField("ID", int.Parse(dtEvent["SharePoint_ID"].ToString()).ToString());
                    }

                    // A delete sends only the item ID, so the item's values are never read.
                    if (action != "deleted")
                    {
                        DataTable dtItem = getEventItem(sqlCon, dtEvent);
                        foreach (DataColumn dc in dtItem.Columns)
                        {
                            // First throws when a column of the event has no list field with the
                            // same title, and that ends the run through the catch.
                            ColumnInfo col = cols.First(c => c.name.ToUpper() == dc.ColumnName.ToUpper());
                            string colType = col.type.ToUpper();
                            string value = dtItem.Rows[0][dc.ColumnName].ToString();
                            // ID and read-only fields can never be written.
                            bool writable = dc.ColumnName.Trim().ToUpper() != "ID" && !col.readOnly;
                            // as in OM_Common: an insert leaves out empty values and the fields it can't
                            // write, an update refuses them
                            if (action == "inserted")
                            {
                                if (writable && value != "" && Common.COLUMNTYPES_FORCHECK.Contains(colType))
                                {
                                    addField(col.staticName, formatValue(value, col.dotNetType));
                                }
                            }
                            else if (!writable)
                            {
                                Common.manageReadOnlyFieldException(dc.ColumnName);
                            }
                            else if (!Common.COLUMNTYPES_FORCHECK.Contains(colType))
                            {
                                Common.manageUnhandledFieldException(dc.ColumnName, colType);
                            }
                            else
                            {
                                // An empty value is sent as an empty Field, which clears it. It
                                // skips formatValue, whose parsers would throw on "".
                                addField(col.staticName, value == "" ? "" : formatValue(value, col.dotNetType));
                            }
                        }
                    }

                    XmlNode results = getService<Lists>(tableInfo.ListUrl, "Lists").UpdateListItems(tableInfo.ListName, batch);
                    // Each result element of the response is checked in turn. The first failure
                    // throws, and its code and description become the alert's message.
                    foreach (XmlElement result in getElements(results, WSResponse.strParamRootNode))
                    {
                        WSResponse response = new WSResponse();
                        // First throws when a result carries no error code element.
                        response.errorCode = getElements(result, WSResponse.strParamErrorCodeNode).First().InnerText;
                        XmlElement errorText = getElements(result, WSResponse.strParamErrorDescriptionNode).FirstOrDefault();
                        response.errorDescription = errorText == null ? "" : errorText.InnerText;
                        response.succeeded = response.errorCode == WSResponse.strParamSucceededCode;
                        if (!response.succeeded)
                        {
                            throw new WSErrorException(response.errorCode + ": " + response.errorDescription);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.showAlert("SharePointBySql", "Error occurred.", true, ex.Message, ex.StackTrace);
                retVal = false;
            }
            finally
            {
                // Close sits in finally so the connection is released after any error. Closing a
                // connection that never opened does nothing.
                sqlCon.Close();
            }
            return retVal;
        }

        // to return the list of sharepoint groups
        public static List<string> getGroups()
        {
            // Unlike the methods below, this one has no catch: service errors reach the caller.
            return getElements(getService<UserGroup>(Common.website, "UserGroup").GetGroupCollectionFromSite(), "Group").Select(g => g.GetAttribute("Name")).ToList();
        }

        // to return the specified sharepoint group's users, as the web service returns them
        public static XmlNode getUsersOfGroup(string groupName)
        {
            XmlNode retVal = null;
            try
            {
                // On failure the alert is shown and null is returned, so callers must check for
                // null.
                retVal = getService<UserGroup>(Common.website, "UserGroup").GetUserCollectionFromGroup(groupName);
            }
            catch (Exception ex)
            {
                Common.showAlert("SharePointBySql", "Error occurred.", true, ex.Message, ex.StackTrace);
            }
            return retVal;
        }

        // to return the specified sharepoint user's groups, as the web service returns them
        public static XmlNode getGroupsOfUser(string user)
        {
            XmlNode retVal = null;
            try
            {
                retVal = getService<UserGroup>(Common.website, "UserGroup").GetGroupCollectionFromUser(user);
            }
            catch (Exception ex)
            {
                Common.showAlert("SharePointBySql", "Error occurred.", true, ex.Message, ex.StackTrace);
            }
            return retVal;
        }
    }
}
