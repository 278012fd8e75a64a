/*
 * Runs SQL against copies of SharePoint lists held in database tables. getTablesInQuery picks the
 * list references out of a query, createTablesDatabase copies each list into a table named by
 * getTableNameForDB, formatQuery rewrites the references into those table names, and
 * executeQueryOnDatabase runs the rewritten text. For a statement that returns no rows, every
 * session table is compared before and after, and one events row is written per change. The site,
 * credential and database settings are static fields shared by the whole process, and
 * sessionTables links each made table to its TableInfo. cleanDatabaseAboutThisSession must run
 * before createTablesDatabase is called again, because the events table's name is fixed for the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ClosedXML.Excel;

namespace SharePointBySql
{
    /// <summary>
    /// Every member is static, so the fields below are one state shared by all windows of the
    /// process.
    /// </summary>
    class Common
    {
        // the per-user store that holds Settings.xml and Settings.xsd
        public static IsolatedStorageFile GetIsolateStorageFile()
        {
            // The store is kept apart per user and per assembly, so other users and other programs
            // don't see these settings.
            return IsolatedStorageFile.GetUserStoreForAssembly();
        }

        // to convert settings into the table that XmlConnector reads and writes
        public static DataTable GetDatatableFromItemList<T>(List<Setting<T>> items)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Id", typeof(System.String));
            dt.Columns.Add("Value", typeof(System.String));
            // A null list still gives a table with both columns and no rows, so a reader always
            // gets the same shape.
            if (items != null)
            {
                foreach (Setting<T> item in items)
                {
                    dt.Rows.Add(item.Id, item.Value);
                }
            }
            return dt;
        }

        #region Session state
        public enum SharepointAccess { ObjectModel, WebService }

        /// <summary>
        /// Chooses how createTablesDatabase reads the lists: WebService goes through WS_Common,
        /// ObjectModel through OM_Common.
        /// </summary>
        public static SharepointAccess sharepointAccess = SharepointAccess.ObjectModel;
        // address of the top web, ending with "/"
        public static string website = "";
        /// <summary>
        /// With ObjectModel, false makes createTablesDatabase impersonate username, domain and
        /// password while it reads the lists.
        /// </summary>
        public static bool useDefaultCredentials = true;
        public static string username = "";
        public static string domain = "";
        public static string password = "";
        // cache of the sub-webs' addresses, reset when the site changes
        public static string[] ALL_SUBSITES_URL = null;
        /// <summary>
        /// getConnectionString reads this on every call, so a change applies to the next connection
        /// opened.
        /// </summary>
        public static DatabaseParameters databaseParameters = new DatabaseParameters();

        // blank placeholders of the status images
        public static Image imgStatusReady = new Bitmap(16, 16);
        public static Image imgQueryFeedbackSuccessfully = new Bitmap(16, 16);
        public static Image imgQueryFeedbackError = new Bitmap(16, 16);

        // names this session's tables, so that sessions sharing a database keep apart
        private static readonly string sessionPrefix = "SpBySql_" + Guid.NewGuid().ToString("N").Substring(0, 8) + "_";
        // the list tables made for the last query, by table name
        private static Dictionary<string, TableInfo> sessionTables = new Dictionary<string, TableInfo>();
        #endregion

        #region Lists and types
        /// <summary>
        /// The upper-case name of the identity column that createTablesDatabase adds to every list
        /// table.
        /// </summary>
        public static List<string> BADCOLUMNS = new List<string> { "SPBYSQL_ID" };
        // the field types (TypeAsString, upper case) that a commit writes to a list
        public static List<string> COLUMNTYPES_FORCHECK = new List<string> { "TEXT", "NOTE", "CHOICE", "NUMBER", "CURRENCY", "INTEGER", "DATETIME", "BOOLEAN" };
        /// <summary>
        /// ':', '@', '#', '/' and the brackets are not splitters, so "SUB1@:TASKS#:VIEW" stays one
        /// token, while a name holding a space falls apart and only the second pass can find it.
        /// </summary>
        public static char[] CHARARRAY_SPLIT_TABLESINQUERY = new char[] { ' ', '\t', '\r', '\n', ',', ';', '(', ')', '=', '<', '>', '!', '+', '*', '.' };
        // the second pass finds bracketed names, spaces included
        public static char[] CHARARRAY_SPECIALCHARS_SPLIT_TABLESINQUERY = new char[] { '[', ']' };

        // finds the lists that the query names, among the site's lists (AllTableInfo, and their
        // web address + title in AllTableName)
        public static List<TableInfo> getTablesInQuery(string query, List<TableInfo> AllTableInfo, List<string> AllTableName)
        {
            List<TableInfo> retVal = new List<TableInfo>();

            // First pass: the query is split on CHARARRAY_SPLIT_TABLESINQUERY. Each token is
            // tried as a list reference in the form "web@:list#:view". For example,
            // "SUB1@:TASKS#:MY VIEW" gives ListUrl = website + "SUB1/", ListName "TASKS" and
            // ListView "MY VIEW".
            string[] querySplitted = query.Trim().ToUpper().Split(Common.CHARARRAY_SPLIT_TABLESINQUERY);

            // Every token is parsed, keywords included; only those whose web address plus list
            // name is in AllTableName are kept, so words such as SELECT or FROM drop out at the
            // lookup.
            foreach (string tableOnlyStr in querySplitted)
            {
                TableInfo tableInfo = new TableInfo();

                string listUrl = "";
                string listName = "";
                string queryView = "";

                tableInfo.CompleteListNameInQuery = tableOnlyStr;

                if (tableOnlyStr.IndexOf("@:") > -1)
                {
                    string[] listNameSepByUrl = tableOnlyStr.Split(new string[] { "@:" }, StringSplitOptions.None);
                    // Segments after the first "@:" are joined again with "@:", so only the
                    // first "@:" separates the web from the rest.
                    for (int listNameSepByUrlK = 1; listNameSepByUrlK < listNameSepByUrl.Length; listNameSepByUrlK++)
                    {
                        if (listUrl.Trim() == "")
                        {
                            listUrl += listNameSepByUrl[listNameSepByUrlK].Trim();
                        }
                        else
                        {
                            listUrl += "@:" + listNameSepByUrl[listNameSepByUrlK].Trim();
                        }
                    }

                    if (listUrl.IndexOf("#:") > -1)
                    {
                        string[] listNameSplittedByUsedView = listUrl.Split(new string[] { "#:" }, StringSplitOptions.None);
                        listName = listNameSplittedByUsedView[0].Trim();
                        // The same rule applies to "#:". Only the first "#:" separates the
                        // list from the view, and a missing view means the default view.
                        for (int viewKey = 1; viewKey < listNameSplittedByUsedView.Length; viewKey++)
                        {
                            if (queryView.Trim() == "")
                            {
                                queryView += listNameSplittedByUsedView[viewKey].Trim();
                            }
                            else
                            {
                                queryView += "#:" + listNameSplittedByUsedView[viewKey].Trim();
                            }
                        }
                    }
                    else
                    {
                        listName = listUrl.Trim();
                        // A reference without "#:" gets this marker as its view, while a reference
                        // ending in "#:", such as "TASKS#:", gets an empty view.
                        queryView = "|@|Default_View|@|";
                    }

                    tableInfo.ListName = listName;
                    tableInfo.ListView = queryView;

                    // An empty part before "@:", as in "@:TASKS", means the top web itself.
                    if (listNameSepByUrl[0].Trim() != "")
                    {
                        string webPathName = listNameSepByUrl[0].Trim();
                        // A leading "/" is dropped and a trailing "/" is ensured, so "/SUB1"
                        // and "SUB1" both become "SUB1/". Appending to Common.website then
                        // gives the same key form that GetAllSubSitesUrl produces.
                        if (webPathName.Substring(0, 1) == "/")
                        {
                            webPathName = webPathName.Substring(1);
                        }
                        if (webPathName.Substring(webPathName.Length - 1, 1) != "/")
                        {
                            webPathName += "/";
                        }
                        tableInfo.ListUrl = (Common.website + webPathName).ToUpper();
                    }
                    else
                    {
                        tableInfo.ListUrl = Common.website.ToUpper();
                    }
                }
                else
                {
                    // Without "@:" the list is taken from the top web, so "TASKS" keys as website
                    // + "TASKS".
                    listUrl = tableOnlyStr;
                    if (listUrl.IndexOf("#:") > -1)
                    {
                        string[] listNameSplittedByUsedView = listUrl.Split(new string[] { "#:" }, StringSplitOptions.None);
                        listName = listNameSplittedByUsedView[0].Trim();
                        for (int viewKey = 1; viewKey < listNameSplittedByUsedView.Length; viewKey++)
                        {
                            if (queryView.Trim() == "")
                            {
                                queryView += listNameSplittedByUsedView[viewKey].Trim();
                            }
                            else
                            {
                                queryView += "#:" + listNameSplittedByUsedView[viewKey].Trim();
                            }
                        }
                    }
                    else
                    {
                        listName = listUrl.Trim();
                        queryView = "|@|Default_View|@|";
                    }

                    tableInfo.ListName = listName;
                    tableInfo.ListView = queryView;

                    tableInfo.ListUrl = Common.website.ToUpper();
                }

                string tmpStr = (tableInfo.ListUrl.Trim() + tableInfo.ListName.Trim()).ToUpper();

                if (AllTableName.Contains(tmpStr))
                {
                    // Only IsDocLib is taken from the site list with the same key; the other
                    // fields stay as parsed from the query.
                    foreach (TableInfo tInfo in AllTableInfo)
                    {
                        if ((tInfo.ListUrl.Trim() + tInfo.ListName.Trim()).ToUpper() == tmpStr)
                        {
                            tableInfo.IsDocLib = tInfo.IsDocLib;
                            break;
                        }
                    }
                    retVal.Add(tableInfo);
                }
            }

            // Second pass, using the special-character splitters and the same parsing. A table
            // found by both passes is added twice.
            querySplitted = query.Trim().ToUpper().Split(Common.CHARARRAY_SPECIALCHARS_SPLIT_TABLESINQUERY);

            // For example, "SELECT * FROM [MY LIST]" splits into "SELECT * FROM ", "MY LIST" and
            // "", and only "MY LIST" can match a list.
            foreach (string tableOnlyStr2 in querySplitted)
            {
                TableInfo tableInfo = new TableInfo();

                string listUrl = "";
                string listName = "";
                string queryView = "";

                tableInfo.CompleteListNameInQuery = tableOnlyStr2;

                if (tableOnlyStr2.IndexOf("@:") > -1)
                {
                    string[] listNameSepByUrl = tableOnlyStr2.Split(new string[] { "@:" }, StringSplitOptions.None);
                    for (int listNameSepByUrlK = 1; listNameSepByUrlK < listNameSepByUrl.Length; listNameSepByUrlK++)
                    {
                        if (listUrl.Trim() == "")
                        {
                            listUrl += listNameSepByUrl[listNameSepByUrlK].Trim();
                        }
                        else
                        {
                            listUrl += "@:" + listNameSepByUrl[listNameSepByUrlK].Trim();
                        }
                    }
                    if (listUrl.IndexOf("#:") > -1)
                    {
                        string[] listNameSplittedByUsedView = listUrl.Split(new string[] { "#:" }, StringSplitOptions.None);
                        listName = listNameSplittedByUsedView[0].Trim();
                        for (int viewKey = 1; viewKey < listNameSplittedByUsedView.Length; viewKey++)
                        {
                            if (queryView.Trim() == "")
                            {
                                queryView += listNameSplittedByUsedView[viewKey].Trim();
                            }
                            else
                            {
                                queryView += "#:" + listNameSplittedByUsedView[viewKey].Trim();
                            }
                        }
                    }
                    else
                    {
                        listName = listUrl.Trim();
                        queryView = "|@|Default_View|@|";
                    }

                    tableInfo.ListName = listName;
                    tableInfo.ListView = queryView;

                    if (listNameSepByUrl[0].Trim() != "")
                    {
                        string webPathName = listNameSepByUrl[0].Trim();
                        if (webPathName.Substring(0, 1) == "/")
                        {
                            webPathName = webPathName.Substring(1);
                        }
                        if (webPathName.Substring(webPathName.Length - 1, 1) != "/")
                        {
                            webPathName += "/";
                        }
                        tableInfo.ListUrl = (Common.website + webPathName).ToUpper();
                    }
                    else
                    {
                        tableInfo.ListUrl = Common.website.ToUpper();
                    }
                }
                else
                {
                    listUrl = tableOnlyStr2;
                    if (listUrl.IndexOf("#:") > -1)
                    {
                        string[] listNameSplittedByUsedView = listUrl.Split(new string[] { "#:" }, StringSplitOptions.None);
                        listName = listNameSplittedByUsedView[0].Trim();
                        for (int viewKey = 1; viewKey < listNameSplittedByUsedView.Length; viewKey++)
                        {
                            if (queryView.Trim() == "")
                            {
                                queryView += listNameSplittedByUsedView[viewKey].Trim();
                            }
                            else
                            {
                                queryView += "#:" + listNameSplittedByUsedView[viewKey].Trim();
                            }
                        }
                    }
                    else
                    {
                        listName = listUrl.Trim();
                        queryView = "|@|Default_View|@|";
                    }

                    tableInfo.ListName = listName;
                    tableInfo.ListView = queryView;

                    tableInfo.ListUrl = Common.website.ToUpper();
                }

                // The key and the lookup work as in the first pass.
                string tmpStr = (tableInfo.ListUrl.Trim() + tableInfo.ListName.Trim()).ToUpper();

                if (AllTableName.Contains(tmpStr))
                {
                    foreach (TableInfo tInfo in AllTableInfo)
                    {
                        if ((tInfo.ListUrl.Trim() + tInfo.ListName.Trim()).ToUpper() == tmpStr)
                        {
                            tableInfo.IsDocLib = tInfo.IsDocLib;
                            break;
                        }
                    }
                    retVal.Add(tableInfo);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Maps an upper-case field type to SQL and value types; any type not listed, such as TEXT
        /// or CHOICE, falls to nvarchar(max) and STRING. strCreateColumn still holds ColumnInfo's
        /// name, decimal and null placeholders, which createTablesDatabase replaces. CURRENCY, for
        /// example, gives the bracketed name placeholder, then "decimal(28, " with the decimal
        /// placeholder, then the null placeholder.
        /// </summary>
        public static ColumnInfo getColumnInfoBySPType(string spType)
        {
            ColumnInfo ci = new ColumnInfo();
            ci.type = spType;
            switch (spType)
            {
                case "NUMBER":
                case "CURRENCY":
                    ci.sqlType = "decimal(28, " + ColumnInfo.strParamNumberOfDecimal + ")";
                    ci.dotNetType = "DECIMAL";
                    break;
                case "INTEGER":
                // COUNTER shares INTEGER's bigint column and is parsed as a long by toDbValue.
                case "COUNTER":
                    ci.sqlType = "bigint";
                    ci.dotNetType = "LONG";
                    break;
                case "DATETIME":
                    ci.sqlType = "datetime";
                    ci.dotNetType = "DATETIME";
                    break;
                case "BOOLEAN":
                    ci.sqlType = "bit";
                    ci.dotNetType = "BOOLEAN";
                    break;
                default:
                    ci.sqlType = "nvarchar(max)";
                    ci.dotNetType = "STRING";
                    break;
            }
            ci.strCreateColumn = "[" + ColumnInfo.strParamName + "] " + ci.sqlType + " " + ColumnInfo.strParamNullCondition;
            return ci;
        }

        // SPNumberFormatTypes name -> number of decimals; "-1" for Automatic
        public static string formatSPFieldNumberDecimalInfo(string displayFormat)
        {
            string[] formats = { "NoDecimal", "OneDecimal", "TwoDecimals", "ThreeDecimals", "FourDecimals", "FiveDecimals" };
            // A format's position in the array is its number of decimals, so "TwoDecimals" gives
            // "2"; any name not in the array gives IndexOf's "-1".
            return Array.IndexOf(formats, displayFormat).ToString();
        }

        // "id;#text" (lookups, people) gives the texts, ";#a;#b;#" (multiple choices) its entries
        public static string formatSpecialFieldValue(string value)
        {
            // A null value, or one without ";#", comes back unchanged.
            if (value == null || value.IndexOf(";#") < 0) return value;
            string[] parts = value.Split(new string[] { ";#" }, StringSplitOptions.None);
            int id;
            // An even number of parts that starts with a number is read as id/text pairs.
            // "1;#Red;#2;#Blue" gives the parts 1, Red, 2, Blue, so this is true.
            bool pairs = parts.Length % 2 == 0 && int.TryParse(parts[0], out id);
            List<string> texts = new List<string>();
            for (int i = 0; i < parts.Length; i++)
            {
                // In pairs, only the odd positions are kept, so the example gives "Red; Blue".
                // Otherwise empty parts are dropped, so ";#a;#b;#" (parts "", a, b, "") gives "a;
                // b".
                if (pairs ? i % 2 == 1 : parts[i] != "") texts.Add(parts[i]);
            }
            return String.Join("; ", texts.ToArray());
        }

        public static bool parseStringToBoolean(string value)
        {
            // value must not be null. Spaces and case are ignored, so " yes " is true, while "0",
            // "no" or any other text is false.
            string v = value.Trim().ToUpper();
            return v == "1" || v == "-1" || v == "TRUE" || v == "YES";
        }

        /// <summary>
        /// Always throws, so nothing after a call to it runs.
        /// </summary>
        public static void manageReadOnlyFieldException(string columnName)
        {
            throw new ReadOnlyFieldException("The field '" + columnName + "' is read-only and can't be changed.");
        }

        /// <summary>
        /// Always throws, like manageReadOnlyFieldException.
        /// </summary>
        public static void manageUnhandledFieldException(string columnName, string columnType)
        {
            throw new UnhandledFieldException("The field '" + columnName + "' of type " + columnType + " can't be written by this application.");
        }
        #endregion

        #region Database
        public static string getConnectionString()
        {
            // The builder quotes values that hold ';' or '=', so each setting stays a single
            // value.
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.Add("Data Source", databaseParameters.ServerName);
            builder.Add("Initial Catalog", databaseParameters.DatabaseName);
            if (databaseParameters.UseWindowsAuthentication)
            {
                // Windows authentication sends no user name or password.
                builder.Add("Integrated Security", "True");
            }
            else
            {
                builder.Add("User ID", databaseParameters.DatabaseUsername);
                builder.Add("Password", databaseParameters.DatabasePassword);
            }
            return builder.ConnectionString;
        }

        public static string getEventsTableNameForDB()
        {
            // Unlike the list tables this name is not upper-cased: "SpBySql_", eight hex digits,
            // then "_Events". It is one table for the whole process.
            return sessionPrefix + "Events";
        }

        // prefix + web address + "@:" + list + "#:" + view, all in upper case
        public static string getTableNameForDB(TableInfo tableInfo)
        {
            return (sessionPrefix + tableInfo.ListUrl + "@:" + tableInfo.ListName + "#:" + tableInfo.ListView).ToUpper();
        }

        public static string getSubSiteUrlFromTableName(string tableName)
        {
            string rest = tableName.Substring(sessionPrefix.Length);
            return rest.Substring(0, rest.IndexOf("@:"));
        }

        public static string getListNameFromTableName(string tableName)
        {
            // Keeps the text between the first "@:" and the last "#:", which gives "TASKS" for the
            // name above.
            string rest = tableName.Substring(tableName.IndexOf("@:") + 2);
            return rest.Substring(0, rest.LastIndexOf("#:"));
        }

        private static void executeNonQuery(SqlConnection con, string cmdText)
        {
            // Uses the caller's open connection; any error passes up to the caller's catch.
            new SqlCommand(cmdText, con).ExecuteNonQuery();
        }

        // drops the tables the last query made, the events table among them
        public static void cleanDatabaseAboutThisSession()
        {
            SqlConnection con = new SqlConnection(getConnectionString());
            try
            {
                con.Open();
                // The events table is always added, so it is dropped even when no list table was
                // made; IF EXISTS keeps a missing table from raising an error.
                foreach (string tableName in sessionTables.Keys.Concat(new string[] { getEventsTableNameForDB() }))
                {
                    // Doubling "]" keeps a name that holds "]" inside one bracketed identifier.
                    executeNonQuery(con, "DROP TABLE IF EXISTS [" + tableName.Replace("]", "]]") + "]");
                }
                // The names are cleared only after every drop succeeded; after an error they stay,
                // and a later call tries them again.
                sessionTables.Clear();
            }
            catch (Exception ex)
            {
                // Errors are shown to the person, not thrown, so the caller carries on.
                showAlert("SharePointBySql", "Error occurred.", true, ex.Message, ex.StackTrace);
            }
            finally
            {
                con.Close();
            }
        }

        public static List<TableInfo> getDistinctTableInfo(List<TableInfo> tables)
        {
            // Two references to the same list and view, such as one found by each pass of
            // getTablesInQuery, map to one table name; only the first is kept.
            return tables.GroupBy(t => getTableNameForDB(t)).Select(g => g.First()).ToList();
        }

        private static object toDbValue(object value, string dotNetType)
        {
            // Null and DBNull both become "", so both are stored as DBNull. Other values are
            // parsed with the invariant culture, matching this conversion to text.
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (String.IsNullOrEmpty(text)) return DBNull.Value;
            switch (dotNetType)
            {
                // A value that doesn't parse throws, and createTablesDatabase's catch then ends
                // the whole copy.
                case "DATETIME": return DateTime.Parse(text, CultureInfo.InvariantCulture);
                case "BOOLEAN": return parseStringToBoolean(text);
                case "DECIMAL": return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                case "LONG": return long.Parse(text, CultureInfo.InvariantCulture);
                default: return text;
            }
        }

        // copies each list (the columns of its view) into a table, and makes the events table
        public static void createTablesDatabase(List<TableInfo> tables)
        {
            Impersonation imp = null;
            SqlConnection con = new SqlConnection(getConnectionString());
            try
            {
                // Impersonation applies only to object-model reads with explicit credentials, and
                // the finally block disposes it.
                if (sharepointAccess == SharepointAccess.ObjectModel && !useDefaultCredentials)
                {
                    imp = new Impersonation(username, domain, password);
                }
                con.Open();
                // The events table is made first. If it already exists, this CREATE fails and no
                // list is copied, which is why cleanup must come between two calls.
                executeNonQuery(con, "CREATE TABLE [" + getEventsTableNameForDB() + "] ([SpBySql_ID] int NULL, [SharePoint_ID] nvarchar(50) NULL, [TableName] nvarchar(450) NULL, [BaseType] nvarchar(10) NULL, [Action] nvarchar(20) NULL, [ColumnName] nvarchar(255) NULL)");

                // a commit finds an event's row by SpBySql_ID alone, so the tables number their rows apart
                int seed = 1;
                foreach (TableInfo tableInfo in tables)
                {
                    List<ColumnInfo> cols;
                    DataTable dt;
                    // Over web services, the columns and the items come from WS_Common.
                    if (sharepointAccess == SharepointAccess.WebService)
                    {
                        cols = WS_Common.getListOfColumnsFromList(tableInfo);
                        dt = WS_Common.getItems(tableInfo, cols);
                    }
                    else
                    {
                        cols = OM_Common.getListOfColumnsFromList(tableInfo);
                        dt = OM_Common.getItems(tableInfo);
                        // With the object model, the items are then reshaped to the view's fields.
                        OM_Common.formatDataTableWithAllViewFields(ref dt, tableInfo, cols);
                    }

                    List<ColumnInfo> tableCols = new List<ColumnInfo>();
                    List<string> createCols = new List<string>();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // A column is copied only when a ColumnInfo has exactly its name; columns
                        // without one are left out of both the CREATE and the INSERT.
                        ColumnInfo col = cols.FirstOrDefault(c => c.name == dc.ColumnName);
                        if (col == null) continue;
                        tableCols.Add(col);
                        // A negative decimal count, such as the "-1" of a format name not listed,
                        // becomes 10 decimals.
                        createCols.Add(getColumnInfoBySPType(col.type.Trim().ToUpper()).strCreateColumn
                            .Replace(ColumnInfo.strParamName, col.name.Replace("]", "]]"))
                            .Replace(ColumnInfo.strParamNumberOfDecimal, col.numberOfDecimal < 0 ? "10" : col.numberOfDecimal.ToString())
                            .Replace(ColumnInfo.strParamNullCondition, "NULL"));
                    }

                    // The raw name is the dictionary key; the escaped copy is used only inside SQL
                    // text.
                    string tableKey = getTableNameForDB(tableInfo);
                    string tableName = tableKey.Replace("]", "]]");
                    executeNonQuery(con, "CREATE TABLE [" + tableName + "] ([SpBySql_ID] int IDENTITY(" + seed + ",1) NOT NULL, " + String.Join(", ", createCols.ToArray()) + ")");
                    // For example, a first table of 3 rows gets ids 1 to 3, and the next table
                    // starts at 1,000,004. This leaves room for a million inserted rows before two
                    // tables could share an id.
                    seed += dt.Rows.Count + 1000000;
                    // The table is registered right after its CREATE, so if an insert fails later,
                    // cleanup still drops it.
                    sessionTables[tableKey] = tableInfo;

                    // The values go in as parameters @p0, @p1 and so on, in the order of
                    // tableCols, so the item text never becomes part of the SQL.
                    string insert = "INSERT INTO [" + tableName + "] (" + String.Join(", ", tableCols.Select(c => "[" + c.name.Replace("]", "]]") + "]").ToArray())
                        + ") VALUES (" + String.Join(", ", tableCols.Select((c, i) => "@p" + i).ToArray()) + ")";
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Each row gets its own command, and each value is converted by its
                        // column's value type.
                        SqlCommand cmd = new SqlCommand(insert, con);
                        for (int i = 0; i < tableCols.Count; i++)
                        {
                            cmd.Parameters.AddWithValue("@p" + i, toDbValue(dr[tableCols[i].name], tableCols[i].dotNetType));
                        }
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                showAlert("SharePointBySql", "Error occurred.", true, ex.Message, ex.StackTrace);
            }
            finally
            {
                con.Close();
                if (imp != null) imp.Dispose();
            }
        }

        // rewrites each list reference of the query into its table's name, leaving string literals as they are
        public static string formatQuery(string query, List<TableInfo> tables)
        {
            // The splitters are escaped so each can sit inside a regex character class.
            string splitChars = Regex.Escape(new string(CHARARRAY_SPLIT_TABLESINQUERY)).Replace("]", @"\]");
            List<string> tableNames = new List<string>();
            // References are handled longest first.
            foreach (TableInfo tableInfo in tables.OrderByDescending(t => t.CompleteListNameInQuery.Trim().Length))
            {
                string name = Regex.Escape(tableInfo.CompleteListNameInQuery.Trim());
                // a placeholder, so that a later, shorter reference never matches inside a table name
                string placeholder = "\u0001" + tableNames.Count + "\u0001";
                tableNames.Add("[" + getTableNameForDB(tableInfo).Replace("]", "]]") + "]");
                // A quoted literal, including '' inside it, is matched as a whole and returned
                // unchanged. A bracketed reference, or a bare one bounded by splitters or the ends
                // of the text, becomes the placeholder, ignoring case. In "SELECT * FROM TASKS
                // WHERE Title = 'TASKS'", only the first TASKS is replaced.
                query = Regex.Replace(query, @"'(?:[^']|'')*'|\[\s*" + name + @"\s*\]|(?<=^|[" + splitChars + "])" + name + "(?=$|[" + splitChars + "])",
                    m => m.Value.StartsWith("'") ? m.Value : placeholder, RegexOptions.IgnoreCase);
            }
            // Each placeholder is swapped for its bracketed table name, with "]" doubled.
            return Regex.Replace(query, "\u0001(\\d+)\u0001", m => tableNames[int.Parse(m.Groups[1].Value)]);
        }

        // drops "--" and "/* */" comments, leaving string literals as they are
        public static string getQueryWithOutComments(RichTextBoxPro txtQuery)
        {
            return Regex.Replace(txtQuery.Text, @"'(?:[^']|'')*'|--[^\r\n]*|/\*.*?\*/",
                m => m.Value.StartsWith("'") ? m.Value : " ", RegexOptions.Singleline);
        }

        private static DataTable readTable(SqlConnection con, string tableName)
        {
            SqlDataAdapter sda = new SqlDataAdapter();
            // Reads every row and column of the named table; "]" is doubled for the bracketed
            // name.
            sda.SelectCommand = new SqlCommand("select * from [" + tableName.Replace("]", "]]") + "]", con);
            DataSet ds = new DataSet();
            sda.Fill(ds);
            return ds.Tables[0];
        }

        private static void addEvent(SqlConnection con, object spBySqlId, object sharePointId, string tableName, string action, string columnName)
        {
            SqlCommand cmd = new SqlCommand("insert into [" + getEventsTableNameForDB() + "] (SpBySql_ID, SharePoint_ID, TableName, BaseType, Action, ColumnName) values (@SpBySql_ID, @SharePoint_ID, @TableName, @BaseType, @Action, @ColumnName)", con);
            cmd.Parameters.AddWithValue("@SpBySql_ID", spBySqlId);
            // The SharePoint id is stored as text; a null id becomes "".
            cmd.Parameters.AddWithValue("@SharePoint_ID", Convert.ToString(sharePointId));
            cmd.Parameters.AddWithValue("@TableName", tableName);
            // tableName must be a key of sessionTables, or the lookup throws.
            cmd.Parameters.AddWithValue("@BaseType", sessionTables[tableName].IsDocLib ? "1" : "0");
            cmd.Parameters.AddWithValue("@Action", action);
            cmd.Parameters.AddWithValue("@ColumnName", columnName);
            cmd.ExecuteNonQuery();
        }

        // records, one row per changed column, what a statement changed in the list tables
        private static void recordEvents(SqlConnection con, Dictionary<string, DataTable> before)
        {
            foreach (KeyValuePair<string, DataTable> table in before)
            {
                // Old rows are keyed by their identity value, which is unique in each table.
                Dictionary<string, DataRow> oldRows = table.Value.Rows.Cast<DataRow>().ToDictionary(r => r["SpBySql_ID"].ToString());
                DataTable after = readTable(con, table.Key);
                // The columns compared come from the table after the statement, without the
                // identity column.
                List<string> columns = after.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c.ToUpper() != "SPBYSQL_ID").ToList();
                foreach (DataRow row in after.Rows)
                {
                    DataRow old;
                    // A row whose id wasn't there before was inserted and gets one event per
                    // column.
                    if (!oldRows.TryGetValue(row["SpBySql_ID"].ToString(), out old))
                    {
                        foreach (string column in columns) addEvent(con, row["SpBySql_ID"], row["ID"], table.Key, "inserted", column);
                        continue;
                    }
                    // Matched rows are removed, so the rows left over at the end are the deleted
                    // ones.
                    oldRows.Remove(row["SpBySql_ID"].ToString());
                    // Columns are compared with object.Equals; two DBNull values count as equal,
                    // so a column that stays empty records nothing.
                    foreach (string column in columns.Where(c => !Equals(old[c], row[c])))
                    {
                        addEvent(con, row["SpBySql_ID"], old["ID"], table.Key, "updated", column);
                    }
                }
                // For example, with ids 1, 2, 3 before and 1, 3, 4 after, and a changed Title in
                // row 3: row 4 gets an inserted event for each column, row 3 an updated event for
                // Title, and row 2 one deleted event.
                foreach (DataRow old in oldRows.Values)
                {
                    addEvent(con, old["SpBySql_ID"], old["ID"], table.Key, "deleted", "ID");
                }
            }
        }

        public static QueryResult executeQueryOnDatabase(string query, bool autoCommit)
        {
            QueryResult result = new QueryResult();
            result.autoCommit = autoCommit;
            SqlConnection con = new SqlConnection(getConnectionString());
            try
            {
                con.Open();
                // Every session table is snapshotted before the statement runs, so each run reads
                // all copied rows once more.
                Dictionary<string, DataTable> before = sessionTables.Keys.ToDictionary(t => t, t => readTable(con, t));
                DataTable dt = new DataTable();
                // ExecuteReader serves both kinds of statement, so one call covers SELECT and
                // UPDATE alike.
                using (IDataReader reader = new SqlCommand(query, con).ExecuteReader())
                {
                    // No fields means no result set, as with INSERT, UPDATE or DELETE.
                    result.isNonQuery = reader.FieldCount == 0;
                    if (!result.isNonQuery) dt.Load(reader);
                    // The reader is closed first, because RecordsAffected is final only once the
                    // reader is closed.
                    reader.Close();
                    // RecordsAffected can be -1, which is clamped to 0; for a query, the count is
                    // the rows loaded.
                    result.rowsAffected = result.isNonQuery ? Math.Max(reader.RecordsAffected, 0) : dt.Rows.Count;
                }
                // Only a statement without a result set records events, so one that returns rows
                // records none.
                if (result.isNonQuery)
                {
                    recordEvents(con, before);
                }
                else
                {
                    result.dataTable = dt;
                }
                result.succeeded = true;
                result.feedBackMessage = "(" + result.rowsAffected + " row(s) affected)";
            }
            catch (Exception ex)
            {
                // A failure is returned in the result rather than thrown.
                result.succeeded = false;
                result.feedBackMessage = ex.Message;
            }
            finally
            {
                con.Close();
            }
            return result;
        }
        #endregion

        #region Window helpers
        public static void showAlert(string title, string message, bool isError, string detail, string stackTrace)
        {
            // A non-empty detail is added after a blank line.
            MessageBox.Show(String.IsNullOrEmpty(detail) ? message : message + "\r\n\r\n" + detail, title,
                MessageBoxButtons.OK, isError ? MessageBoxIcon.Error : MessageBoxIcon.Information);
        }

        public static void setCommitEnabled(Button btnCommit)
        {
            btnCommit.Enabled = true;
        }

        public static void setCommitDisabled(Button btnCommit)
        {
            btnCommit.Enabled = false;
        }

        // the result as shown: ID first, the tables' own key left out
        public static DataTable orderColumnsPositionAndFormatColumnsName(DataTable dataTable)
        {
            if (dataTable == null) return null;
            // Constraints are cleared first, because a column that belongs to a constraint can't
            // be removed.
            dataTable.Constraints.Clear();
            // Every column whose name starts with SPBYSQL_ID, in any case, is taken out. The list
            // is copied first so the collection isn't changed while it is being read.
            foreach (DataColumn dc in dataTable.Columns.Cast<DataColumn>().Where(c => c.ColumnName.ToUpper().StartsWith("SPBYSQL_ID")).ToList())
            {
                dataTable.Columns.Remove(dc);
            }
            // ID, when present, is moved to the first position.
            if (dataTable.Columns.Contains("ID")) dataTable.Columns["ID"].SetOrdinal(0);
            return dataTable;
        }

        // the grid's bound table, or the rows added to it by hand
        public static DataSet getDataSetFromDataGridView(DataGridView dataGridView)
        {
            DataSet ds = new DataSet();
            // The first path is taken only when DataSource is a DataTable itself.
            DataTable bound = dataGridView.DataSource as DataTable;
            if (bound != null)
            {
                // A copy is exported, so the grid's own table is never changed.
                ds.Tables.Add(bound.Copy());
                return ds;
            }
            DataTable dt = new DataTable("Results");
            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                // The columns are added without a type, so each holds strings.
                dt.Columns.Add(column.Name);
            }
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                // The new-row placeholder at the bottom of the grid is skipped.
                if (!row.IsNewRow) dt.Rows.Add(row.Cells.Cast<DataGridViewCell>().Select(c => c.Value).ToArray());
            }
            ds.Tables.Add(dt);
            return ds;
        }

        // asks where to save, as a desktop program does; null when the person cancels
        private static string askFileName(string filter)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = filter;
                // The using block disposes the dialog; cancel gives null.
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }

        public static void exportToExcel(DataSet dataSet)
        {
            string fileName = askFileName("Excel workbook (*.xlsx)|*.xlsx");
            // On cancel nothing is written.
            if (fileName != null) exportToExcel(dataSet, fileName);
        }

        // one worksheet a table
        public static void exportToExcel(DataSet dataSet, string fileName)
        {
            using (XLWorkbook workbook = new XLWorkbook())
            {
                foreach (DataTable dt in dataSet.Tables)
                {
                    // ClosedXML makes one worksheet for each table.
                    workbook.Worksheets.Add(dt);
                }
                workbook.SaveAs(fileName);
            }
        }

        public static void exportToXml(DataSet dataSet)
        {
            string fileName = askFileName("XML file (*.xml)|*.xml");
            if (fileName != null) exportToXml(dataSet, fileName);
        }

        public static void exportToXml(DataSet dataSet, string fileName)
        {
            // WriteSchema puts the schema in the file, so the column types can be read back from
            // it.
            dataSet.WriteXml(fileName, XmlWriteMode.WriteSchema);
        }

        public static void exportToCsv(DataTable dataTable)
        {
            string fileName = askFileName("CSV file (*.csv)|*.csv");
            if (fileName != null) exportToCsv(dataTable, fileName);
        }

        // a header line of column names, then a line a row; values holding a comma, a quote or a line break are quoted
        public static void exportToCsv(DataTable dataTable, string fileName)
        {
            Func<object, string> field = value =>
            {
                string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                // For example, a,b is written as "a,b", and the text say "hi" becomes "say ""hi"""
                // in quotes; null and DBNull give an empty field.
                return text.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
            };
            List<string> lines = new List<string>();
            lines.Add(String.Join(",", dataTable.Columns.Cast<DataColumn>().Select(c => field(c.ColumnName)).ToArray()));
            foreach (DataRow row in dataTable.Rows)
            {
                lines.Add(String.Join(",", row.ItemArray.Select(field).ToArray()));
            }
            // An existing file at fileName is overwritten.
            File.WriteAllLines(fileName, lines.ToArray());
        }
        #endregion
    }
}
