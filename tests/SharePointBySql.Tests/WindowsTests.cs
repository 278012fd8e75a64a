/*
 * Drives the windows and UI helpers on the test thread. QueryExecuter runs against a set of bare
 * controls. The main window and the users-and-groups viewer are driven through their named
 * controls. Grids are exported to CSV, XML and Excel, and the files are read back. Pump keeps the
 * message loop turning while the test waits for work that finishes on window events. The site
 * opens in WebService mode, and some tests switch to ObjectModel.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using Xunit;

namespace SharePointBySql.Tests
{
    public class WindowsTests
    {
        public WindowsTests()
        {
            TestSite.Open(Common.SharepointAccess.WebService);
        }

        /// <summary>
        /// Holds every control QueryExecuter writes to. The checkbox, button, editor, tabs, grid
        /// and message box go on a shown form, while the labels stay off it.
        /// </summary>
        private class ExecuterControls
        {
            public CheckBox chkAutoCommit = new CheckBox();
            public Button btnCommit = new Button();
            public RichTextBoxPro txtQuery = new RichTextBoxPro();
            public TabControl tabs = new TabControl();
            public DataGridView tblResults = new DataGridView();
            public TextBox txtMessages = new TextBox();
            public Label lblStatus = new Label(), lblQueryFeedback = new Label(), lblTimeNeeded = new Label(), lblNumberOfRows = new Label(), lblStatusImage = new Label(), lblQueryFeedbackImage = new Label();

            public ExecuterControls()
            {
                tabs.TabPages.Add("Results");
                tabs.TabPages.Add("Messages");
                Form form = new Form();
                form.Controls.AddRange(new Control[] { chkAutoCommit, btnCommit, txtQuery, tabs, tblResults, txtMessages });
                form.Show();
            }

            /// <summary>
            /// A new QueryExecuter is built for every query, with the current time as its start,
            /// and reads the query from txtQuery.
            /// </summary>
            public void Execute(string query)
            {
                txtQuery.Text = query;
                new QueryExecuter(chkAutoCommit, btnCommit, DateTime.Now, txtQuery, tabs, tblResults, txtMessages,
                    lblStatus, lblQueryFeedback, lblTimeNeeded, lblNumberOfRows, lblStatusImage, lblQueryFeedbackImage).executeQuery();
            }
        }

        [Fact]
        public void QueryExecuterShowsRowsAndCommitsAtOnce()
        {
            ExecuterControls c = new ExecuterControls();
            c.Execute("SELECT * FROM Tasks");
            // Three items give "3 rows", ID leads the grid, and the Results tab (index 0) is
            // selected.
            Assert.Equal("3 rows", c.lblNumberOfRows.Text);
            Assert.Equal("ID", c.tblResults.Columns[0].Name);
            Assert.Equal("Query executed successfully", c.lblQueryFeedback.Text);
            Assert.Equal(0, c.tabs.SelectedIndex);

            // With auto-commit checked, the update is committed at once and the commit button is
            // disabled. The next select already sees the new status.
            c.chkAutoCommit.Checked = true;
            c.Execute("UPDATE Tasks SET Status = 'Completed' WHERE ID = 3");
            Assert.Equal("Query executed successfully - (committed)", c.lblQueryFeedback.Text);
            Assert.False(c.btnCommit.Enabled);
            c.Execute("SELECT Status FROM Tasks WHERE ID = 3");
            Assert.Equal("Completed", c.tblResults.Rows[0].Cells[0].Value);
        }

        [Fact]
        public void QueryExecuterShowsAJoinWithoutTheTablesKeys()
        {
            ExecuterControls c = new ExecuterControls();
            c.Execute("SELECT * FROM Tasks a JOIN [Open Issues] b ON b.Task = a.ID");
            Assert.Equal("2 rows", c.lblNumberOfRows.Text);
            // No key column whose name starts with SPBYSQL_ID, in any case, may appear after the
            // join.
            Assert.DoesNotContain(c.tblResults.Columns.Cast<DataGridViewColumn>(), col => col.Name.ToUpper().StartsWith("SPBYSQL_ID"));
        }

        [Fact]
        public void QueryExecuterLeavesChangesUncommittedAndShowsErrors()
        {
            ExecuterControls c = new ExecuterControls();
            // The commit button starts disabled and must be enabled by the uncommitted delete. The
            // Messages tab (index 1) is then selected.
            c.btnCommit.Enabled = false;
            c.Execute("DELETE FROM Tasks WHERE ID = 1");
            Assert.Equal("Query executed successfully - (not committed)", c.lblQueryFeedback.Text);
            Assert.True(c.btnCommit.Enabled);
            Assert.Equal(1, c.tabs.SelectedIndex);

            // An unknown column gives the engine's error in red on the Messages box.
            c.Execute("SELECT * FROM Tasks WHERE Nope = 1");
            Assert.Equal("Query completed with errors", c.lblQueryFeedback.Text);
            Assert.Equal(System.Drawing.Color.Red, c.txtMessages.ForeColor);
            Assert.Contains("no such column: Nope", c.txtMessages.Text);
        }

        /// <summary>
        /// Searches nested controls too, and requires exactly one control with that name.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Handles pending window messages every 20 ms until done() is true or 10 seconds pass. On
        /// timeout it returns quietly, and the assertion after it decides.
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        [Fact]
        public void MainWindowRunsTheQueryTypedInItsEditor()
        {
            // ObjectModel mode is set before the main window is built.
            TestSite.UseMode(Common.SharepointAccess.ObjectModel);
            MainForm main = new MainForm();
            // the connection dialog that opens with the window is cancelled: the site opened above stays
            bool shown = false;
            main.Shown += (s, e) => shown = true;
            // Pump returns once the Shown event has fired, so the connection alert has been raised
            // by then.
            Assert.Equal(new[] { "Connect to SharePoint" }, TestSite.ClosingAlerts(() => { main.Show(); Pump(() => shown); }));
            Find<RichTextBoxPro>(main, "txtQuery").Text = "SELECT * FROM [Open Issues]";
            Find<Button>(main, "btnExecute").PerformClick();
            Label rows = Find<Label>(main, "lblNumberOfRows");
            // The row count may be set only after further window messages, so the test pumps until
            // the label shows it.
            Pump(() => rows.Text == "2 rows");
            Assert.Equal("2 rows", rows.Text);
            Assert.Equal("Printer jams", Find<DataGridView>(main, "tblResults").Rows[0].Cells["Title"].Value);
            main.Close();
        }

        [Fact]
        public void UsersAndGroupsViewerListsUsersAndGroups()
        {
            UsersAndGroupsViewer viewer = new UsersAndGroupsViewer();
            viewer.Show();
            ComboBox cboGroup = Find<ComboBox>(viewer, "cboGroup");
            DataGridView grid = Find<DataGridView>(viewer, "tblResults");
            // The combo lists the site's three groups.
            Assert.Equal(3, cboGroup.Items.Count);

            // Index 1 is the members group. The grid's blank new-row line is skipped when
            // collecting logins.
            cboGroup.SelectedIndex = 1;
            Assert.Equal(new object[] { "PORTAL\\alice", "PORTAL\\bob" }, grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells["LoginName"].Value).ToArray());
            Assert.Equal("Users of this group: 2", Find<Label>(viewer, "lblTotaleRecords").Text);

            // After switching to the by-user option, refreshing with an empty user box gives the
            // "Insert user!" alert.
            Find<RadioButton>(viewer, "radioButtonSelezione2").Checked = true;
            Assert.Contains("Insert user!", TestSite.ClosingAlerts(() => Find<Button>(viewer, "btnRefresh").PerformClick()).Single());
            Find<TextBox>(viewer, "txtUser").Text = "PORTAL\\bob";
            Find<Button>(viewer, "btnRefresh").PerformClick();
            Assert.Equal("Groups of this user: 2", Find<Label>(viewer, "lblTotaleRecords").Text);
            viewer.Close();
        }

        [Fact]
        public void ExportsHoldTheGridsRows()
        {
            DataGridView grid = new DataGridView();
            grid.Columns.Add("Name", "Name");
            grid.Columns.Add("Notes", "Notes");
            // The note holds a comma and quotes to test CSV quoting. The empty second note tests
            // an empty last field.
            grid.Rows.Add("Alice Rossi", "HR, \"people\"");
            grid.Rows.Add("Bob Chen", "");
            DataSet ds = Common.getDataSetFromDataGridView(grid);
            string folder = Path.Combine(Path.GetTempPath(), "spbysql-exports");
            Directory.CreateDirectory(folder);

            Common.exportToCsv(ds.Tables[0], Path.Combine(folder, "grid.csv"));
            // The field is wrapped in quotes and each inner quote is doubled: HR, "people" becomes
            // "HR, ""people""". The empty note leaves a trailing comma.
            Assert.Equal(new[] { "Name,Notes", "Alice Rossi,\"HR, \"\"people\"\"\"", "Bob Chen," }, File.ReadAllLines(Path.Combine(folder, "grid.csv")));

            Common.exportToXml(ds, Path.Combine(folder, "grid.xml"));
            DataSet read = new DataSet();
            read.ReadXml(Path.Combine(folder, "grid.xml"));
            Assert.Equal(new[] { "Alice Rossi", "Bob Chen" }, TestSite.Column(read.Tables[0], "Name"));

            // The grid is bound to the table and exported again through
            // getDataSetFromDataGridView. Row 1 of the sheet holds headers and data starts at row
            // 2, so cell (2,2) is the first note, unchanged.
            grid.DataSource = ds.Tables[0];
            Common.exportToExcel(Common.getDataSetFromDataGridView(grid), Path.Combine(folder, "grid.xlsx"));
            using (XLWorkbook workbook = new XLWorkbook(Path.Combine(folder, "grid.xlsx")))
            {
                IXLWorksheet sheet = workbook.Worksheets.First();
                Assert.Equal("Name", sheet.Cell(1, 1).GetString());
                Assert.Equal("Bob Chen", sheet.Cell(3, 1).GetString());
                Assert.Equal("HR, \"people\"", sheet.Cell(2, 2).GetString());
            }
        }
    }
}
