using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SharePointStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SharePointBySql.Tests
{
    // the program's state as the connection dialog leaves it, on the sample site and a fresh database
    static class TestSite
    {
        public static void Open(Common.SharepointAccess access)
        {
            string data = Path.Combine(Path.GetTempPath(), "spbysql-tests");
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("SPBYSQL_DATA", data);
            StubSite.Load();
            UseMode(access);
            Common.website = "http://portal.example/";
            Common.username = "admin";
            Common.domain = "PORTAL";
            Common.password = "secret";
            Common.ALL_SUBSITES_URL = null;
            Common.databaseParameters = new DatabaseParameters { ServerName = "localhost", DatabaseName = "SpBySqlTests", UseWindowsAuthentication = true };
        }

        // the object model runs here with default credentials only (impersonation is Windows-only);
        // the web services get explicit ones
        public static void UseMode(Common.SharepointAccess access)
        {
            Common.sharepointAccess = access;
            Common.useDefaultCredentials = access == Common.SharepointAccess.ObjectModel;
        }

        // the calls QueryExecuter.executeQuery makes, in its order
        public static QueryResult Run(string query)
        {
            List<TableInfo> tables = Common.sharepointAccess == Common.SharepointAccess.WebService
                ? WS_Common.getTablesInQuery(query) : OM_Common.getTablesInQuery(query);
            Common.cleanDatabaseAboutThisSession();
            Common.createTablesDatabase(Common.getDistinctTableInfo(tables));
            RichTextBoxPro editor = new RichTextBoxPro();
            editor.Text = query;
            return Common.executeQueryOnDatabase(Common.formatQuery(Common.getQueryWithOutComments(editor), tables), false);
        }

        public static DataTable Select(string query)
        {
            QueryResult result = Run(query);
            Assert.True(result.succeeded, result.feedBackMessage);
            return result.dataTable;
        }

        public static bool Commit()
        {
            return Common.sharepointAccess == Common.SharepointAccess.WebService
                ? WS_Common.upgradeSharepointLists() : OM_Common.upgradeSharepointLists();
        }

        // each node's Name, Text and image, depth first
        public static string[] Flatten(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n.Name + "|" + n.Text + "|" + n.ImageKey }.Concat(Flatten(n.Nodes))).ToArray();
        }

        public static string[] Column(DataTable dt, string column)
        {
            return dt.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToArray();
        }

        // runs action and closes each message box it shows; returns the boxes' texts
        public static List<string> ClosingAlerts(Action action)
        {
            List<string> texts = new List<string>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.Modal)
                    {
                        // Mono's message box draws its text itself and keeps it in this field
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        texts.Add(text == null ? form.Text : (string)text.GetValue(form));
                        form.Close();
                    }
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            return texts;
        }
    }
}
