/*
 * Reads SharePoint sites through the server object model for a SQL front end, and writes changes
 * recorded in SQL Server back to them. It walks subsites, lists, views, fields, site groups and
 * users, and turns list contents into DataTables. It also replays recorded insert, update and
 * delete events onto list items. The SharePoint methods open their own SPSite and SPWeb from a URL
 * and release them before returning. Shared state lives in Common: the access mode and credentials
 * decide impersonation, Common.website is the root of every crawl, and Common.ALL_SUBSITES_URL
 * caches the result of GetAllSubSitesUrl. Field metadata from getListOfColumnsFromList drives
 * formatDataTableWithAllViewFields, which reshapes the table returned by getItems, and
 * upgradeSharepointLists writes typed values through parseValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;

namespace SharePointBySql
{
    /// <summary>
    /// Has only static methods and no fields, so it keeps no state of its own between calls;
    /// anything shared comes from Common.
    /// </summary>
    class OM_Common
    {
        // to obtain the list of column information of a SharePoint list
        public static List<ColumnInfo> getListOfColumnsFromList(TableInfo tableInfo)
        {
            // Builds one ColumnInfo per field of the list, in the order oList.Fields yields them,
            // keeping only the first field seen for each title.
            List<ColumnInfo> cols = new List<ColumnInfo>();
            // Titles are stored trimmed and upper-cased, so " Title" and "TITLE" count as the same
            // name and the later field is dropped.
            List<string> colTitles = new List<string>(); // used to rule out duplicated column name

            using (SPSite oSite = new SPSite(tableInfo.ListUrl))
            {
                using (SPWeb oWebsite = oSite.OpenWeb())
                {
                    // The list is found by its title on the web opened from ListUrl; nothing in
                    // this method catches a failed lookup, so the exception reaches the caller.
                    SPList oList = oWebsite.Lists[tableInfo.ListName];
                    ColumnInfo col;
                    ColumnInfo typeInfo;
                    foreach (SPField field in oList.Fields)
                    {
                        col = new ColumnInfo();

                        col.name = field.Title;
                        col.staticName = field.StaticName;
                        // The SPFieldType enum name is stored, then trimmed and upper-cased for
                        // Common.getColumnInfoBySPType, which supplies the .NET type tag later
                        // used by parseValue.
                        col.type = field.Type.ToString();
                        col.required = field.Required;
                        col.readOnly = field.ReadOnlyField;
                        typeInfo = Common.getColumnInfoBySPType(col.type.Trim().ToUpper());
                        col.dotNetType = typeInfo.dotNetType;
                        // The cast throws InvalidCastException for every field that is not an
                        // SPFieldNumber, and int.Parse throws if the formatted decimal info is not
                        // an integer. The empty catch swallows both, so numberOfDecimal keeps its
                        // default for those fields.
                        try
                        {
                            SPFieldNumber sPFieldNumber = (SPFieldNumber)field;
                            string spType = sPFieldNumber.DisplayFormat.ToString();
                            col.numberOfDecimal = int.Parse(Common.formatSPFieldNumberDecimalInfo(spType));
                        }
                        catch
                        {
                        }
                        // A field is kept only if its normalised title has not been seen yet and
                        // is not in Common.BADCOLUMNS. The comparison uses the upper-cased title,
                        // so only upper-case entries in BADCOLUMNS can ever match.
                        if (!colTitles.Contains(col.name.Trim().ToUpper()) && !Common.BADCOLUMNS.Contains(col.name.Trim().ToUpper()))
                        {
                            cols.Add(col);
                            colTitles.Add(col.name.Trim().ToUpper());
                        }
                    }
                }
            }

            return cols;
        }

        // to obtain data in the SharePoint list
        public static DataTable getItems(TableInfo tableInfo)
        {
            // This empty table is replaced by whatever GetDataTable returns, and that result can
            // be null, so callers may receive null instead of a table.
            DataTable dt = new DataTable();
            using (SPSite oSite = new SPSite(tableInfo.ListUrl))
            {
                using (SPWeb oWebsite = oSite.OpenWeb())
                {
                    SPList oList = oWebsite.Lists[tableInfo.ListName];
                    // GetView chooses the view by title, or picks the list's default view when
                    // ListView holds the default-view marker string.
                    SPView view = GetView(oList, tableInfo.ListView);
                    SPListItemCollection collListItem = oList.GetItems(view);
                    dt = collListItem.GetDataTable();

                    if (dt != null)
                    {
                        // sharepoint datatable column names are internal names instead of titles
                        // below loop is used to map internal names to titles.
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            // GetDataTable names columns by internal name, so each one is looked
                            // up in the list's fields to find its display title.
                            string colName = oList.Fields.GetFieldByInternalName(dt.Columns[i].ColumnName).Title;

                            // A column is renamed only if no column already carries that title,
                            // because DataColumnCollection rejects duplicate names. If two
                            // internal names map to the same title, the later one keeps its
                            // internal name. formatDataTableWithAllViewFields relies on those
                            // leftover internal-name columns.
                            if (!dt.Columns.Contains(colName))
                            {
                                dt.Columns[i].ColumnName = colName;
                            }
                        }
                    }
                }
            }
            return dt;
        }

        // to get all views of a sharepoint list
        public static List<string> getAllViews(string webPath, string listName)
        {
            // Returns view titles in the order oList.Views yields them.
            List<string> views = new List<string>();
            using (SPSite oSite = new SPSite(webPath))
            {
                using (SPWeb oWebsite = oSite.OpenWeb())
                {
                    SPList oList = oWebsite.Lists[listName];
                    foreach (SPView view in oList.Views)
                    {
                        // Views whose title is blank or only spaces are left out of the result.
                        if (view.Title.Trim() != "")
                        {
                            views.Add(view.Title);
                        }
                    }
                }
            }
            return views;
        }

        // to get SPList instance by its title
        #region Get SPList
        public static SPList GetList(string listUrl, string listName)
        {
            // Both the site and the web are closed by the using blocks before the list object is
            // handed back.
            SPList list = null;
            using (SPSite oSite = new SPSite(listUrl))
            {
                using (SPWeb oWebsite = oSite.OpenWeb())
                {
                    list = oWebsite.Lists[listName];
                }
            }
            return list;
        }
        #endregion

        // to get SPView instance by its title
        #region Get SPView
        public static SPView GetView(SPList list, string viewName)
        {
            // Stays null when no view matches, and null is what the caller then receives.
            SPView retView = null;
            foreach (SPView view in list.Views)
            {
                // The marker string is compared on every pass. When it is given, the first view
                // flagged DefaultView wins and titles are ignored.
                if (viewName == "|@|Default_View|@|")
                {
                    if (view.DefaultView)
                    {
                        retView = view;
                        break;
                    }
                }
                else
                {
                    // Titles are matched case-insensitively through ToUpper, and the first match
                    // in oList.Views order is returned.
                    if (view.Title.ToUpper() == viewName.ToUpper())
                    {
                        retView = view;
                        break;
                    }
                }
            }

            return retView;
        }
        #endregion

        // to format datatable using the columns shown in the sharepoint view
        public static void formatDataTableWithAllViewFields(ref DataTable rowsToCreate, TableInfo tableInfo, List<ColumnInfo> cols)
        {
            // retrieve all columns internal names which are shown in the view
            // and store it in 'dt' datatable
            DataTable dt = new DataTable();
            // dt is a one-column worklist of internal field names. Its row order becomes the order
            // in which new columns are appended to rowsToCreate.
            DataColumn dcName = new DataColumn("Name", typeof(System.String));
            dt.Columns.Add(dcName);

            // the view's fields are read while its web is still open
            using (SPSite oSite = new SPSite(tableInfo.ListUrl))
            {
                // Both SharePoint objects are released as soon as the view field names have been
                // copied into dt; nothing below touches SharePoint again.
                using (SPWeb oWebsite = oSite.OpenWeb())
                {
                    SPView view = GetView(oWebsite.Lists[tableInfo.ListName], tableInfo.ListView);

                    // ViewFields enumerates internal names, not display titles.
                    foreach (string viewField in view.ViewFields)
                    {
                        dt.Rows.Add(dt.NewRow());
                        dt.Rows[dt.Rows.Count - 1]["Name"] = viewField;
                    }
                }
            }

            // ID and FileRef are added after the view's own fields whether or not the view shows
            // them. They become columns only if cols has fields with those static names.
            dt.Rows.Add(dt.NewRow());
            dt.Rows[dt.Rows.Count - 1]["Name"] = "ID";
            dt.Rows.Add(dt.NewRow());
            dt.Rows[dt.Rows.Count - 1]["Name"] = "FileRef";

            // SharePoint hides some special columns in some views
            // like "Title" column if the view is not set to show author and title.
            // By medium of this function "Title" column is shown to the user even it is hidden in the view.
            bool isTitleExist = false;
            // titleName keeps the exact spelling found in the view (for example "LinkTitle"),
            // because it is used later as a DataTable column name, which is looked up
            // case-insensitively.
            string titleName = "";
            // The search also visits the ID and FileRef rows added above, but those never match
            // the link names.
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["Name"].ToString().ToUpper() == "LINKTITLE" ||
                    dr["Name"].ToString().ToUpper() == "LINKTITLENOMENU")
                {
                    isTitleExist = true;
                    titleName = dr["Name"].ToString();
                    break;
                }
            }
            // Adding "Title" to the worklist makes the plain Title field a column of its own, so
            // it can receive the link column's value further down.
            if (isTitleExist)
            {
                dt.Rows.Add(dt.NewRow());
                dt.Rows[dt.Rows.Count - 1]["Name"] = "Title";
            }

            // Works the same way as the title check: if the view shows the file-name link column,
            // FileLeafRef is added so that the file-name field becomes a column too.
            bool isLinkFileNameExist = false;
            string linkFileName = "";
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["Name"].ToString().ToUpper() == "LINKFILENAME" ||
                    dr["Name"].ToString().ToUpper() == "LINKFILENAMENOMENU")
                {
                    isLinkFileNameExist = true;
                    linkFileName = dr["Name"].ToString();
                    break;
                }
            }
            if (isLinkFileNameExist)
            {
                dt.Rows.Add(dt.NewRow());
                dt.Rows[dt.Rows.Count - 1]["Name"] = "FileLeafRef";
            }

            // Accepts a null table. A fresh table gets columns but no rows, so the two value-copy
            // loops below do nothing.
            if (rowsToCreate == null) rowsToCreate = new DataTable();

            // cols_tmp instance is used to format the "col" instance to match the columns
            // in 'rowsToCreate' datatable
            List<ColumnInfo> cols_tmp = new List<ColumnInfo>();

            // below loop fills the 'rowsToCreate' datatable with the columns which are readable
            foreach (DataRow dr in dt.Rows)
            {
                // For each worklist name, in order, the first ColumnInfo whose static name matches
                // case-insensitively is used. If rowsToCreate already has a column with its title,
                // as happens after getItems renamed it, the field is skipped and is not added to
                // cols_tmp. Otherwise a new string column named by the title is added. For
                // example, a field with static name "Col1" and title "Amount", left under "Col1"
                // by getItems, gets a new empty "Amount" column here.
                foreach (ColumnInfo col in cols)
                {
                    if (col.staticName.ToUpper() == dr["Name"].ToString().ToUpper())
                    {
                        string colName = col.name;
                        if (rowsToCreate.Columns.Contains(colName))
                        {
                            break;
                        }
                        DataColumn dc = new DataColumn(colName, typeof(System.String));
                        rowsToCreate.Columns.Add(dc);
                        cols_tmp.Add(col);
                        break;
                    }
                }
            }

            // below loop fills the 'rowsToCreate' datatable with the values of columns
            for (int i = 0; i < rowsToCreate.Rows.Count; i++)
            {
                // Only the newly added title columns are filled, one row at a time, from the
                // matching internal-name column.
                foreach (ColumnInfo col in cols_tmp)
                {
                    // When no column carries the static name, the new title column is left DBNull
                    // for every row.
                    if (rowsToCreate.Columns.Contains(col.staticName))
                    {
                        // The value is taken as a string and passed through
                        // Common.formatSpecialFieldValue; in the example above, "Amount" receives
                        // the formatted text of "Col1".
                        rowsToCreate.Rows[i][col.name] = Common.formatSpecialFieldValue(rowsToCreate.Rows[i][col.staticName].ToString());
                    }
                }
            }

            // copying the link title value into the "Title" column
            if (isTitleExist && rowsToCreate.Columns.Contains(titleName))
            {
                // The DataRow indexer throws for an unknown column name, so this copy needs
                // rowsToCreate to contain a "Title" column, which the loop above creates when cols
                // holds a field with static name Title.
                for (int i = 0; i < rowsToCreate.Rows.Count; i++)
                {
                    // The link column's text overwrites whatever Title already held in every row.
                    rowsToCreate.Rows[i]["Title"] = rowsToCreate.Rows[i][titleName].ToString();
                }
            }

            // copying the "FileRef" value into the "URL Path" column
            if (rowsToCreate.Columns.Contains("FileRef"))
            {
                // The "URL Path" column is not created by name here. It exists only if the
                // caller's table has it, or if cols holds a field titled "URL Path" that matched a
                // worklist entry. Otherwise the indexer throws.
                for (int i = 0; i < rowsToCreate.Rows.Count; i++)
                {
                    // Every row's URL Path is replaced by the FileRef text.
                    rowsToCreate.Rows[i]["URL Path"] = rowsToCreate.Rows[i]["FileRef"].ToString();
                }
            }
        }

        // to parse the value of some column and set it to the specified sharepoint item
        public static void parseValue(ref SPListItem item, string columnName, string dotNetType, string value)
        {
            // A null value clears the field instead of being parsed.
            if (value == null)
            {
                item[columnName] = null;
                return;
            }
            // dotNetType is expected to be one of the upper-case tags from
            // Common.getColumnInfoBySPType. Any other tag falls to the default branch and stores
            // the raw string.
            switch (dotNetType)
            {
                case "STRING":
                    item[columnName] = value;
                    break;
                case "DATETIME":
                    // DateTime.Parse and decimal.Parse use the current thread culture, and an
                    // unparsable string throws FormatException to the caller. For example, an
                    // empty string for "DATETIME" throws, while "12" for "LONG" stores 12L.
                    item[columnName] = DateTime.Parse(value);
                    break;
                case "BOOLEAN":
                    item[columnName] = Common.parseStringToBoolean(value);
                    break;
                case "DECIMAL":
                    item[columnName] = decimal.Parse(value);
                    break;
                case "LONG":
                    item[columnName] = long.Parse(value);
                    break;
                default:
                    item[columnName] = value;
                    break;
            }
        }

        // to load treeview which is located main menu.
        // treeview consists of website, all subsites, sharepoint lists, document libraries and all their views
        #region TreeView Loader
        public static void loadTreeView(TreeView tv)
        {
            // BeginUpdate is balanced by EndUpdate in the finally block, so the tree repaints even
            // when loading fails part-way.
            tv.BeginUpdate();
            tv.Nodes.Clear();

            // Impersonation is started only for object-model access with explicit credentials, and
            // released in both the success path and finally; the same pattern recurs in the other
            // entry points below.
            Impersonation imp = null;

            try
            {
                if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel && !Common.useDefaultCredentials)
                {
                    imp = new Impersonation(Common.username, Common.domain, Common.password);
                }

                // GetAllSubSitesUrl returns upper-case URLs that end in "/", which is why the
                // prefixes below are matched in upper case and the last character is cut.
                string[] websUrl = GetAllSubSitesUrl(Common.website);

                int maxSpliceLenght = 0;
                foreach (string webUrl in websUrl)
                {
                    string tmp = webUrl.Replace("HTTP://", "");
                    tmp = tmp.Replace("HTTPS://", "");
                    tmp = tmp.Substring(0, tmp.Length - 1);
                    string[] strsSpliced = tmp.Split('/');
                    if (strsSpliced.Length > maxSpliceLenght)
                    {
                        maxSpliceLenght = strsSpliced.Length;
                    }
                }
                // URLs are placed in passes by the length of their treeMap, shortest first, so a
                // site's ancestor nodes are already in the tree when it is attached.
                for (int spliceLenghtCounter = 1; spliceLenghtCounter <= maxSpliceLenght; spliceLenghtCounter++)
                {
                    foreach (string webUrl in websUrl)
                    {
                        TreeNodeInfo tni = new TreeNodeInfo(webUrl);

                        // Each URL is checked on every pass but added only on the pass whose
                        // counter equals its treeMap count.
                        if (tni.treeMap.Count == spliceLenghtCounter)
                        {
                            // A URL whose treeMap has one entry becomes a root node. Its Name and
                            // Text are the URL without its trailing slash.
                            if (tni.treeMap.Count == 1)
                            {
                                TreeNode tn = new TreeNode();
                                tn.Name = webUrl.Substring(0, webUrl.Length - 1);
                                tn.ToolTipText = "Website:\r\n" + webUrl.Substring(0, webUrl.Length - 1);
                                tn.Text = webUrl.Substring(0, webUrl.Length - 1);
                                tn.ImageKey = "WEB";
                                tn.SelectedImageKey = "WEB";
                                tv.Nodes.Add(tn);

                                TreeNode tnTable = null;
                                // getTableInfo opens the site again and returns upper-cased list
                                // titles, so list node names are upper case.
                                foreach (TableInfo ti in getTableInfo(webUrl))
                                {
                                    string toolTipText = "";
                                    string imageName = "";
                                    if (ti.IsDocLib)
                                    {
                                        toolTipText = "Document Library:\r\n";
                                        imageName = "DOCUMENTLIBRARY";
                                    }
                                    else
                                    {
                                        toolTipText = "List:\r\n";
                                        imageName = "LIST";
                                    }
                                    tnTable = new TreeNode();
                                    tnTable.Name = ti.ListName;
                                    tnTable.ToolTipText = toolTipText + ti.ListName;
                                    tnTable.Text = ti.ListName;
                                    tnTable.ImageKey = imageName;
                                    tnTable.SelectedImageKey = imageName;
                                    tn.Nodes.Add(tnTable);

                                    TreeNode tnView = null;
                                    // Each list's views become leaf nodes; getAllViews opens the
                                    // site once more for every list.
                                    foreach (string view in getAllViews(ti.ListUrl, ti.ListName))
                                    {
                                        tnView = new TreeNode();
                                        tnView.Name = view;
                                        tnView.ToolTipText = "View:\r\n" + view;
                                        tnView.Text = view;
                                        tnView.ImageKey = "VIEW";
                                        tnView.SelectedImageKey = "VIEW";

                                        tnTable.Nodes.Add(tnView);
                                    }
                                }
                            }
                            else if (tni.treeMap.Count == spliceLenghtCounter)
                            {
                                // This branch handles every URL whose treeMap has more than one
                                // entry, as the repeated test always holds at this point. The
                                // placeholder node is replaced by the walk below whenever the
                                // count is at least 2.
                                TreeNode tn = new TreeNode();

                                // Descends by node Name through every treeMap entry except the
                                // last, starting from the root collection. A missing name makes
                                // the TreeNodeCollection key indexer return null, and the next
                                // access throws into the catch below.
                                for (int i = 0; i < tni.treeMap.Count - 1; i++)
                                {
                                    if (i == 0)
                                    {
                                        tn = tv.Nodes[tni.treeMap[i]];
                                    }
                                    else
                                    {
                                        tn = tn.Nodes[tni.treeMap[i]];
                                    }
                                }
                                // The subsite node's Name is the full URL without its trailing
                                // slash; only its Text is shortened.
                                TreeNode tnatt = new TreeNode();
                                tnatt.Name = webUrl.Substring(0, webUrl.Length - 1);
                                tnatt.ToolTipText = "Website:\r\n" + webUrl.Substring(0, webUrl.Length - 1);
                                // Text is whatever follows the last '/' in the final treeMap
                                // entry, so a nested subsite shows only its own segment.
                                tnatt.Text = tni.treeMap[tni.treeMap.Count - 1].Substring(tni.treeMap[tni.treeMap.Count - 1].LastIndexOf('/') + 1);
                                tnatt.ImageKey = "WEB";
                                tnatt.SelectedImageKey = "WEB";

                                tn.Nodes.Add(tnatt);

                                TreeNode tnTable = null;
                                // Lists and views for a subsite are built the same way as for a
                                // root site, but attached under the subsite node.
                                foreach (TableInfo ti in getTableInfo(webUrl))
                                {
                                    string toolTipText = "";
                                    string imageName = "";
                                    if (ti.IsDocLib)
                                    {
                                        toolTipText = "Document Library:\r\n";
                                        imageName = "DOCUMENTLIBRARY";
                                    }
                                    else
                                    {
                                        toolTipText = "List:\r\n";
                                        imageName = "LIST";
                                    }
                                    tnTable = new TreeNode();
                                    tnTable.Name = ti.ListName;
                                    tnTable.ToolTipText = toolTipText + ti.ListName;
                                    tnTable.Text = ti.ListName;
                                    tnTable.ImageKey = imageName;
                                    tnTable.SelectedImageKey = imageName;
                                    tnatt.Nodes.Add(tnTable);

                                    TreeNode tnView = null;
                                    foreach (string view in getAllViews(ti.ListUrl, ti.ListName))
                                    {
                                        tnView = new TreeNode();
                                        tnView.Name = view;
                                        tnView.ToolTipText = "View:\r\n" + view;
                                        tnView.Text = view;
                                        tnView.ImageKey = "VIEW";
                                        tnView.SelectedImageKey = "VIEW";

                                        tnTable.Nodes.Add(tnView);
                                    }
                                }
                            }
                        }
                    }
                }

                if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel && !Common.useDefaultCredentials && imp != null)
                {
                    imp.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown, so the tree keeps whatever nodes
                // were added before the failure.
                Common.showAlert("SharePointBySql", "Error occurred.", true, ex.Message, ex.StackTrace);
            }
            finally
            {
                // EndUpdate runs after both success and failure, balancing BeginUpdate.
                tv.EndUpdate();

                if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel && !Common.useDefaultCredentials && imp != null)
                {
                    imp.Dispose();
                }
            }
        }
        #endregion

        // to obtain all subsites url from the specified website
        public static string[] GetAllSubSitesUrl(string TopWebUrlToBegin)
        {
            // outerItems is the set of sites to open on each pass; innerItems collects every URL
            // seen so far, lower-cased, and drives the duplicate check.
            List<string> outerItems = new List<string>();
            List<string> innerItems = new List<string>();

            // The start URL is stored both as the first site to open and as already known.
            outerItems.Add(TopWebUrlToBegin.Trim().ToLower());
            innerItems.Add(TopWebUrlToBegin.Trim().ToLower());

            int size = 0;
            // The loop always runs at least once, since size starts at 0. It repeats while the
            // last pass found new URLs. Every pass reopens all known sites, not only new ones, and
            // it ends when a pass leaves the count unchanged.
            while (size < outerItems.Count)
            {
                // size records the count before this pass so growth can be detected afterwards.
                size = outerItems.Count;

                foreach (string eachItem in outerItems)
                {
                    SPSite site = new SPSite(eachItem);
                    SPWeb myweb = site.OpenWeb();

                    // Only direct child webs are read per site; deeper levels are reached on later
                    // passes once the children are in outerItems.
                    foreach (SPWeb web in myweb.Webs)
                    {
                        if (!innerItems.Contains(web.Url.Trim().ToLower()))
                        {
                            innerItems.Add(web.Url.Trim().ToLower());
                        }
                        // Each child web from Webs is disposed as soon as its URL has been read.
                        web.Dispose();
                    }
                    site.Dispose();
                    myweb.Dispose();
                }

                // outerItems is rebuilt from every URL known so far.
                outerItems.Clear();

                foreach (string innerItem in innerItems)
                {
                    if (innerItem.Substring(innerItem.Length - 1, 1) != "/")
                    {
                        outerItems.Add((innerItem + "/").ToUpper());
                    }
                    else
                    {
                        outerItems.Add(innerItem.ToUpper());
                    }
                }
            }

            // The result includes the start URL as well as every subsite found.
            return outerItems.ToArray();
        }

        // to render sql server events to sharepoint
        #region Upgrade SPBySql_TableInfo Table
        public static bool upgradeSharepointLists()
        {
            // Stays true unless an exception is caught. Processing stops at the first failure, and
            // changes already written to SharePoint for earlier events remain.
            bool retVal = true;
            Impersonation imp = null;

            // table which contains events
            DataTable dtEvents = new DataTable();
            // dtItem holds the changed row read from the mirror table, and dtItem1 holds the event
            // rows that list which columns changed.
            DataTable dtItem = new DataTable(); // holds item
            DataTable dtItem1 = new DataTable(); // holds item
            string cmdText = "";
            SqlConnection sqlCon = new SqlConnection();
            SqlCommand sqlcmd = new SqlCommand();
            SqlCommand sqlcmd1 = new SqlCommand();
            SqlDataAdapter sda = new SqlDataAdapter();
            DataSet dset = new DataSet();
            SqlDataAdapter sda1 = new SqlDataAdapter();
            DataSet dset1 = new DataSet();

            try
            {
                if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel && !Common.useDefaultCredentials)
                {
                    imp = new Impersonation(Common.username, Common.domain, Common.password);
                }

                dtEvents = new DataTable();
                // The events table holds one row per changed column. Grouping on every selected
                // column collapses these into one row per change, and with no ORDER BY the changes
                // are applied in whatever order SQL Server returns them.
                cmdText = "select SpBySql_ID, SharePoint_ID, TableName, BaseType, Action from [" + Common.getEventsTableNameForDB() + "] group by SpBySql_ID, SharePoint_ID, TableName, BaseType, Action";

                sqlCon.ConnectionString = Common.getConnectionString();
                sqlCon.Open();

                sqlcmd = new SqlCommand(cmdText, sqlCon);
                sda = new SqlDataAdapter();
                dset = new DataSet();
                sda.SelectCommand = sqlcmd;
                sda.Fill(dset);
                // If the query returns no table, dtEvents stays empty, nothing is applied and the
                // method returns true.
                if (dset.Tables.Count > 0) dtEvents = dset.Tables[0].Copy();
                for (int rcI = 0; rcI < dtEvents.Rows.Count; rcI++)
                {
                    // The SQL table name is split by Common helpers into the subsite URL and the
                    // list title that the change targets.
                    string fullWebPath = Common.getSubSiteUrlFromTableName(dtEvents.Rows[rcI]["TableName"].ToString());
                    string listName = Common.getListNameFromTableName(dtEvents.Rows[rcI]["TableName"].ToString());
                    using (SPSite oSiteTmp = new SPSite(fullWebPath))
                    {
                        using (SPWeb oWebTmp = oSiteTmp.OpenWeb())
                        {
                            SPList oList = oWebTmp.Lists[listName];

                            // Only "inserted", "updated" and "deleted" are acted on; any other
                            // Action value is passed over without error.
                            switch (dtEvents.Rows[rcI]["Action"].ToString())
                            {
                                case "inserted":
                                    // BaseType "1" corresponds to SPBaseType.DocumentLibrary.
                                    // Inserts into libraries are refused by throwing, which ends
                                    // the whole run.
                                    if (dtEvents.Rows[rcI]["BaseType"].ToString() == "1")
                                        throw new InsertIntoDocLibException("In this application INSERT command with document libraries are not supported.\r\nHowever UPDATE and DELETE command are allowed.");

                                    SPListItem newItem;
                                    // The new item exists only in memory until newItem.Update()
                                    // below.
                                    newItem = oList.Items.Add();

                                    // Reads every event row for this change, to learn which column
                                    // names it touched.
                                    cmdText = "select * from [" + Common.getEventsTableNameForDB() + "] where SpBySql_ID = @SpBySql_ID";
                                    sqlcmd1 = new SqlCommand(cmdText, sqlCon);
                                    sqlcmd1.Parameters.AddWithValue("@SpBySql_ID", dtEvents.Rows[rcI]["SpBySql_ID"]);
                                    sda1 = new SqlDataAdapter();
                                    dset1 = new DataSet();
                                    sda1.SelectCommand = sqlcmd1;
                                    sda1.Fill(dset1);
                                    dtItem1 = dset1.Tables[0].Copy();
                                    string columnArr = "";
                                    // Builds a bracketed column list with any ']' doubled: rows
                                    // "Title" and "a]b" give "[Title], [a]]b]". The list is not
                                    // empty here, because the grouped event row came from at least
                                    // one event row with this SpBySql_ID.
                                    for (int columnArrI = 0; columnArrI < dtItem1.Rows.Count; columnArrI++)
                                    {
                                        if (columnArr == "")
                                        {
                                            columnArr += "[" + dtItem1.Rows[columnArrI]["ColumnName"].ToString().Replace("]", "]]") + "]";
                                        }
                                        else
                                        {
                                            columnArr += ", [" + dtItem1.Rows[columnArrI]["ColumnName"].ToString().Replace("]", "]]") + "]";
                                        }
                                    }
                                    // Reads only the touched columns of the mirror row with the
                                    // same SpBySql_ID. The code below reads Rows[0], so that row
                                    // must exist, or an IndexOutOfRangeException ends the run.
                                    cmdText = "select " + columnArr + " from [" + dtEvents.Rows[rcI]["TableName"].ToString().Replace("]", "]]") + "] where SpBySql_ID = @SpBySql_ID";
                                    sqlcmd1 = new SqlCommand(cmdText, sqlCon);
                                    sqlcmd1.Parameters.AddWithValue("@SpBySql_ID", dtEvents.Rows[rcI]["SpBySql_ID"]);
                                    sda1 = new SqlDataAdapter();
                                    dset1 = new DataSet();
                                    sda1.SelectCommand = sqlcmd1;
                                    sda1.Fill(dset1);
                                    dtItem = dset1.Tables[0].Copy();

                                    // SQL column names are used directly to look up SharePoint
                                    // fields, so each must name a field on the new item.
                                    foreach (DataColumn dc in dtItem.Columns)
                                    {
                                        // ID, SpBySql_ID and read-only fields are skipped silently
                                        // on insert.
                                        if (!(dc.ColumnName.Trim().ToUpper() == "ID" || 
                                            dc.ColumnName.Trim().ToUpper() == "SPBYSQL_ID" ||
                                            newItem.Fields[dc.ColumnName].ReadOnlyField))
                                        {
                                            string colType = newItem.Fields[dc.ColumnName].TypeAsString.ToUpper();
                                            // Null, DBNull (whose ToString() is empty) and empty
                                            // strings are skipped, as are field types missing from
                                            // Common.COLUMNTYPES_FORCHECK, so those fields keep
                                            // their defaults.
                                            if (dtItem.Rows[0][dc.ColumnName] != null &&
                                                dtItem.Rows[0][dc.ColumnName].ToString() != "" &&
                                                Common.COLUMNTYPES_FORCHECK.Contains(colType))
                                            {
                                                parseValue(ref newItem, dc.ColumnName, Common.getColumnInfoBySPType(colType).dotNetType, dtItem.Rows[0][dc.ColumnName].ToString());
                                            }
                                        }
                                    }

                                    // The item is saved first, then the list.
                                    newItem.Update();
                                    oList.Update();
                                    break;
                                case "updated":
                                    // Updates and deletes address the existing item through the
                                    // SharePoint ID recorded with the event, which must parse as
                                    // an int.
                                    int _ID = int.Parse(dtEvents.Rows[rcI]["SharePoint_ID"].ToString());
                                    SPListItem updateitem;
                                    updateitem = oList.GetItemById(_ID);

                                    cmdText = "select * from [" + Common.getEventsTableNameForDB() + "] where SpBySql_ID = @SpBySql_ID";
                                    sqlcmd1 = new SqlCommand(cmdText, sqlCon);
                                    sqlcmd1.Parameters.AddWithValue("@SpBySql_ID", dtEvents.Rows[rcI]["SpBySql_ID"]);
                                    sda1 = new SqlDataAdapter();
                                    dset1 = new DataSet();
                                    sda1.SelectCommand = sqlcmd1;
                                    sda1.Fill(dset1);
                                    dtItem1 = dset1.Tables[0].Copy();
                                    string columnArr2 = "";
                                    for (int columnArrI = 0; columnArrI < dtItem1.Rows.Count; columnArrI++)
                                    {
                                        if (columnArr2 == "")
                                        {
                                            columnArr2 += "[" + dtItem1.Rows[columnArrI]["ColumnName"].ToString().Replace("]", "]]") + "]";
                                        }
                                        else
                                        {
                                            columnArr2 += ", [" + dtItem1.Rows[columnArrI]["ColumnName"].ToString().Replace("]", "]]") + "]";
                                        }
                                    }
                                    // Same column-list and mirror-row read as for inserts.
                                    cmdText = "select " + columnArr2 + " from [" + dtEvents.Rows[rcI]["TableName"].ToString().Replace("]", "]]") + "] where SpBySql_ID = @SpBySql_ID";
                                    sqlcmd1 = new SqlCommand(cmdText, sqlCon);
                                    sqlcmd1.Parameters.AddWithValue("@SpBySql_ID", dtEvents.Rows[rcI]["SpBySql_ID"]);
                                    sda1 = new SqlDataAdapter();
                                    dset1 = new DataSet();
                                    sda1.SelectCommand = sqlcmd1;
                                    sda1.Fill(dset1);
                                    dtItem = dset1.Tables[0].Copy();

                                    foreach (DataColumn dc in dtItem.Columns)
                                    {
                                        // Unlike inserts, updates do not skip unwritable columns
                                        // silently: ID, SpBySql_ID and read-only fields go to
                                        // Common.manageReadOnlyFieldException, and unlisted types
                                        // go to Common.manageUnhandledFieldException.
                                        if (dc.ColumnName.Trim().ToUpper() != "ID" &&
                                            dc.ColumnName.Trim().ToUpper() != "SPBYSQL_ID" &&
                                            !updateitem.Fields[dc.ColumnName].ReadOnlyField)
                                        {
                                            string colType = updateitem.Fields[dc.ColumnName].TypeAsString.ToUpper();
                                            if (Common.COLUMNTYPES_FORCHECK.Contains(colType))
                                            {
                                                // A database null clears the field through
                                                // parseValue. Any other value is passed as text, so
                                                // an empty string is stored as-is for "STRING" but
                                                // throws FormatException for "DATETIME", "DECIMAL"
                                                // or "LONG".
                                                parseValue(ref updateitem, dc.ColumnName, Common.getColumnInfoBySPType(colType).dotNetType, dtItem.Rows[0].IsNull(dc) ? null : dtItem.Rows[0][dc.ColumnName].ToString());
                                            }
                                            else
                                            {
                                                Common.manageUnhandledFieldException(dc.ColumnName, colType);
                                            }
                                        }
                                        else
                                        {
                                            Common.manageReadOnlyFieldException(dc.ColumnName);
                                        }
                                    }

                                    updateitem.Update();
                                    oList.Update();
                                    break;
                                case "deleted":
                                    // Deletes need only the SharePoint ID; no mirror row is read.
                                    int _ID2 = int.Parse(dtEvents.Rows[rcI]["SharePoint_ID"].ToString());
                                    SPListItem item;
                                    item = oList.GetItemById(_ID2);
                                    item.Delete();
                                    oList.Update();
                                    break;
                            }
                        }
                    }
                }
                if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel && !Common.useDefaultCredentials && imp != null)
                {
                    imp.Dispose();
                }
            }
            catch (ReadOnlyFieldException ex)
            {
                // Each catch reports the error the same way and makes the method return false.
                Common.showAlert("SharePointBySql", "Error occurred.", true, ex.Message, ex.StackTrace);
                retVal = false;
            }
            catch (UnhandledFieldException ex)
            {
                Common.showAlert("SharePointBySql", "Error occurred.", true, ex.Message, ex.StackTrace);
                retVal = false;
            }
            catch (InsertIntoDocLibException ex)
            {
                Common.showAlert("SharePointBySql", "Error occurred.", true, ex.Message, ex.StackTrace);
                retVal = false;
            }
            catch (Exception ex)
            {
                Common.showAlert("SharePointBySql", "Error occurred.", true, ex.Message, ex.StackTrace);
                retVal = false;
            }
            finally
            {
                if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel && !Common.useDefaultCredentials && imp != null)
                {
                    imp.Dispose();
                }

                // sqlCon is never null here. Close does nothing on a connection that never opened,
                // so this runs even when the failure came before sqlCon.Open().
                if (sqlCon != null)
                {
                    sqlCon.Close();
                }
            }
            return retVal;
        }
        #endregion Upgrade SPBySql_TableInfo Table

        // disassembles the query into tables
        #region Get Tables In Query
        public static List<TableInfo> getTablesInQuery(string query)
        {
            // retVal starts as an empty list, which is what is returned when an exception is
            // caught before Common.getTablesInQuery runs.
            Impersonation imp = null;
            List<TableInfo> retVal = new List<TableInfo>();

            List<TableInfo> AllTableInfo = new List<TableInfo>();
            List<string> AllTableName = new List<string>();

            try
            {
                if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel && !Common.useDefaultCredentials)
                {
                    imp = new Impersonation(Common.username, Common.domain, Common.password);
                }

                // The subsite crawl is done once and cached in Common.ALL_SUBSITES_URL. Later
                // calls reuse it until that array is cleared or emptied, so newly created subsites
                // stay unseen until then.
                if (Common.ALL_SUBSITES_URL == null || Common.ALL_SUBSITES_URL.Length == 0)
                {
                    Common.ALL_SUBSITES_URL = GetAllSubSitesUrl(Common.website);
                }
                foreach (string subsiteUrl in Common.ALL_SUBSITES_URL)
                {

                    using (SPSite oSite = new SPSite(subsiteUrl))
                    {
                        using (SPWeb oWebsite = oSite.OpenWeb())
                        {
                            if (oWebsite.Lists.Count > 0)
                            {
                                for (int f1 = 0; f1 < oWebsite.Lists.Count; f1++)
                                {
                                    TableInfo ti = new TableInfo();

                                    ti.ListUrl = subsiteUrl;
                                    // List titles are trimmed and upper-cased. IsDocLib is set
                                    // only for DocumentLibrary lists and keeps its default
                                    // otherwise.
                                    ti.ListName = oWebsite.Lists[f1].Title.Trim().ToUpper();
                                    if (oWebsite.Lists[f1].BaseType.ToString() == "DocumentLibrary")
                                    {
                                        ti.IsDocLib = true;
                                    }

                                    AllTableInfo.Add(ti);
                                    AllTableName.Add((ti.ListUrl.Trim() + ti.ListName.Trim()).ToUpper());
                                }
                            }
                        }
                    }
                }

                // Matching the query text against these names is done entirely by
                // Common.getTablesInQuery.
                retVal = Common.getTablesInQuery(query, AllTableInfo, AllTableName);


                if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel && !Common.useDefaultCredentials && imp != null)
                {
                    imp.Dispose();
                }
            }
            catch (Exception ex)
            {
                Common.showAlert("SharePointBySql", "Error occurred.", true, ex.Message, ex.StackTrace);
            }
            finally
            {
                if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel && !Common.useDefaultCredentials && imp != null)
                {
                    imp.Dispose();
                }
            }

            return retVal;
        }
        #endregion Get Tables In Query

        // to obtain all table info from the given website array
        public static List<TableInfo> getAllTableInfo(string[] websUrl)
        {
            // Same enumeration as getTablesInQuery but for the given URLs, with no impersonation
            // and no catch, so SharePoint exceptions reach the caller. ListUrl keeps each URL
            // exactly as passed in.
            List<TableInfo> AllTableInfo = new List<TableInfo>();

            foreach (string webUrl in websUrl)
            {
                using (SPSite oSite = new SPSite(webUrl))
                {
                    using (SPWeb oWebsite = oSite.OpenWeb())
                    {
                        if (oWebsite.Lists.Count > 0)
                        {
                            for (int f1 = 0; f1 < oWebsite.Lists.Count; f1++)
                            {
                                TableInfo ti = new TableInfo();

                                ti.ListUrl = webUrl;
                                ti.ListName = oWebsite.Lists[f1].Title.Trim().ToUpper();
                                if (oWebsite.Lists[f1].BaseType.ToString() == "DocumentLibrary")
                                {
                                    ti.IsDocLib = true;
                                }

                                AllTableInfo.Add(ti);
                            }
                        }
                    }
                }
            }

            return AllTableInfo;
        }

        // to obtain all table info from given specific website
        public static List<TableInfo> getTableInfo(string webUrl)
        {
            // Single-site form of getAllTableInfo; loadTreeView calls it for every site node and
            // relies on its upper-cased list titles.
            List<TableInfo> AllTableInfo = new List<TableInfo>();

            using (SPSite oSite = new SPSite(webUrl))
            {
                using (SPWeb oWebsite = oSite.OpenWeb())
                {
                    if (oWebsite.Lists.Count > 0)
                    {
                        for (int f1 = 0; f1 < oWebsite.Lists.Count; f1++)
                        {
                            TableInfo ti = new TableInfo();
                            
                            ti.ListUrl = webUrl;
                            ti.ListName = oWebsite.Lists[f1].Title.Trim().ToUpper();
                            if (oWebsite.Lists[f1].BaseType.ToString() == "DocumentLibrary")
                            {
                                ti.IsDocLib = true;
                            }

                            AllTableInfo.Add(ti);
                        }
                    }
                }
            }

            return AllTableInfo;
        }

        // to return the specified sharepoint group's users
        public static DataTable getUsersOfGroup(string groupName)
        {
            Impersonation imp = null;
            // Every column is a string, and boolean or numeric properties are stored through
            // ToString().
            DataTable retVal = new DataTable();
            retVal.Columns.Add("ID", typeof(System.String));
            retVal.Columns.Add("Sid", typeof(System.String));
            retVal.Columns.Add("Name", typeof(System.String));
            retVal.Columns.Add("LoginName", typeof(System.String));
            retVal.Columns.Add("Email", typeof(System.String));
            retVal.Columns.Add("Notes", typeof(System.String));
            retVal.Columns.Add("IsSiteAdmin", typeof(System.String));
            retVal.Columns.Add("IsDomainGroup", typeof(System.String));

            try
            {
                if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel && !Common.useDefaultCredentials)
                {
                    imp = new Impersonation(Common.username, Common.domain, Common.password);
                }

                using (SPSite site = new SPSite(Common.website))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        // Groups come from the site collection of Common.website. The group is
                        // looked up again by name for each property read.
                        for (int i = 0; i < web.SiteGroups[groupName].Users.Count; i++)
                        {
                            retVal.Rows.Add(retVal.NewRow());
                            retVal.Rows[retVal.Rows.Count - 1]["ID"] = web.SiteGroups[groupName].Users[i].ID.ToString();
                            retVal.Rows[retVal.Rows.Count - 1]["Sid"] = web.SiteGroups[groupName].Users[i].Sid.ToString();
                            retVal.Rows[retVal.Rows.Count - 1]["Name"] = web.SiteGroups[groupName].Users[i].Name.ToString();
                            retVal.Rows[retVal.Rows.Count - 1]["LoginName"] = web.SiteGroups[groupName].Users[i].LoginName.ToString();
                            retVal.Rows[retVal.Rows.Count - 1]["Email"] = web.SiteGroups[groupName].Users[i].Email.ToString();
                            retVal.Rows[retVal.Rows.Count - 1]["Notes"] = web.SiteGroups[groupName].Users[i].Notes.ToString();
                            retVal.Rows[retVal.Rows.Count - 1]["IsSiteAdmin"] = web.SiteGroups[groupName].Users[i].IsSiteAdmin.ToString();
                            retVal.Rows[retVal.Rows.Count - 1]["IsDomainGroup"] = web.SiteGroups[groupName].Users[i].IsDomainGroup.ToString();
                        }
                    }
                }

                // A group with no users yields null. If anything in the try throws, the alert is
                // shown and the empty table, not null, is returned.
                if (retVal.Rows.Count == 0)
                {
                    retVal = null;
                }

                if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel && !Common.useDefaultCredentials && imp != null)
                {
                    imp.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Errors are reported and swallowed; callers tell them apart from an empty group
                // only by getting an empty table instead of null.
                Common.showAlert("SharePointBySql", "Error occurred.", true, ex.Message, ex.StackTrace);
            }
            finally
            {
                if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel && !Common.useDefaultCredentials && imp != null)
                {
                    imp.Dispose();
                }
            }
            return retVal;
        }

        // to return the specified sharepoint user's groups
        public static DataTable getGroupsOfUser(string user)
        {
            Impersonation imp = null;
            // Each row describes one site group that contains the user, with its owner ID and
            // whether that owner is a site user.
            DataTable retVal = new DataTable();
            retVal.Columns.Add("ID", typeof(System.String));
            retVal.Columns.Add("Name", typeof(System.String));
            retVal.Columns.Add("Description", typeof(System.String));
            retVal.Columns.Add("OwnerId", typeof(System.String));
            retVal.Columns.Add("OwnerIsUser", typeof(System.String));

            try
            {
                if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel && !Common.useDefaultCredentials)
                {
                    imp = new Impersonation(Common.username, Common.domain, Common.password);
                }

                using (SPSite site = new SPSite(Common.website))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        // Every site group of the Common.website site collection is scanned in
                        // full.
                        foreach (SPGroup group in web.SiteGroups)
                        {
                            for (int i = 0; i < group.Users.Count; i++)
                            {
                                // Login names are compared after trimming and upper-casing, so the
                                // match ignores case and surrounding spaces.
                                if (group.Users[i].LoginName.Trim().ToUpper() == user.Trim().ToUpper())
                                {
                                    retVal.Rows.Add(retVal.NewRow());
                                    retVal.Rows[retVal.Rows.Count - 1]["ID"] = group.ID.ToString();
                                    retVal.Rows[retVal.Rows.Count - 1]["Name"] = group.Name.ToString();
                                    retVal.Rows[retVal.Rows.Count - 1]["Description"] = group.Description.ToString();
                                    // The owner can be a user or a group; only its ID is recorded
                                    // here.
                                    retVal.Rows[retVal.Rows.Count - 1]["OwnerId"] = group.Owner.ID.ToString();
                                    // Owner type is decided by trying SiteUsers.GetByID: if it
                                    // returns, the owner counts as a user; if it throws, for
                                    // example because the owner is a group, "False" is written.
                                    try
                                    {
                                        web.SiteUsers.GetByID(group.Owner.ID);
                                        retVal.Rows[retVal.Rows.Count - 1]["OwnerIsUser"] = "True";
                                    }
                                    catch
                                    {
                                        retVal.Rows[retVal.Rows.Count - 1]["OwnerIsUser"] = "False";
                                    }
                                }
                            }
                        }
                    }
                }

                // As in getUsersOfGroup, no match gives null, while a caught error leaves the
                // empty table to be returned.
                if (retVal.Rows.Count == 0)
                {
                    retVal = null;
                }

                if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel && !Common.useDefaultCredentials && imp != null)
                {
                    imp.Dispose();
                }
            }
            catch (Exception ex)
            {
                Common.showAlert("SharePointBySql", "Error occurred.", true, ex.Message, ex.StackTrace);
            }
            finally
            {
                if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel && !Common.useDefaultCredentials && imp != null)
                {
                    imp.Dispose();
                }
            }
            return retVal;
        }

        // to return the list of sahrepoint groups
        public static List<string> getGroups()
        {
            // Returns site group names in the order SiteGroups yields them. There is no
            // impersonation or catch here, so exceptions reach the caller.
            List<string> groups = new List<string>();

            using (SPSite site = new SPSite(Common.website))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    foreach (SPGroup group in web.SiteGroups)
                    {
                        groups.Add(group.Name);
                    }
                }
            }

            return groups;
        }
    }
}
