/*
 * Runs SQL against the in-memory site through the object-model access mode and checks typed query
 * results, recorded and committed changes, commit refusals, error reports, the site tree and group
 * membership. TestSite.Select gives a DataTable. TestSite.Run gives a QueryResult for any
 * statement. TestSite.Commit writes what was recorded and returns whether it succeeded. Tests that
 * read back a change commit it first. Alerts raised while an action runs are gathered by
 * TestSite.ClosingAlerts, and the tests count or search what it returns.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SharePointBySql.Tests
{
    public class ObjectModelTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts by opening the site in
        /// ObjectModel mode.
        /// </summary>
        public ObjectModelTests()
        {
            TestSite.Open(Common.SharepointAccess.ObjectModel);
        }

        [Fact]
        public void SelectReturnsTheViewColumnsTyped()
        {
            // Ordering by ID makes row 0 item 1, which the typed checks below rely on.
            DataTable tasks = TestSite.Select("SELECT * FROM Tasks ORDER BY ID");
            Assert.Equal(new[] { "Write report", "Book room", "Order laptops" }, TestSite.Column(tasks, "Title"));
            // Values come back in the column types the fields map to: a date, a bool and a number,
            // not text.
            Assert.Equal(new DateTime(2026, 12, 20), tasks.Rows[0]["Due Date"]);
            Assert.Equal(true, tasks.Rows[1]["Done"]);
            Assert.Equal(2.5m, Convert.ToDecimal(tasks.Rows[0]["Estimate"]));

            // After "#:" comes a view name. Selecting through the view leaves out fields that are
            // not in it, such as Status, while the WHERE clause still filters on Due Date.
            DataTable view = TestSite.Select("SELECT * FROM [Tasks#:Due dates] WHERE [Due Date] < '2027-01-01'");
            Assert.False(view.Columns.Contains("Status"));
            Assert.Equal(2, view.Rows.Count);

            // "hr@:Staff" names the Staff list on the hr sub-web, without brackets.
            Assert.Equal(new[] { "Alice Rossi" }, TestSite.Column(TestSite.Select("SELECT [Full Name] FROM hr@:Staff WHERE Manager = 1"), "Full Name"));
        }

        [Fact]
        public void SelectJoinsBracketedListsWithoutComments()
        {
            // Both the leading line comment and the inline block comment must go before the query
            // runs. The list name with a space is bracketed and joined to Tasks by ID.
            DataTable joined = TestSite.Select("-- which task each issue is about\r\nSELECT i.Title AS Issue, t.Title AS Task /* the task */ FROM [Open Issues] i JOIN Tasks t ON t.ID = i.Task ORDER BY i.ID");
            Assert.Equal(new[] { "Write report", "Order laptops" }, TestSite.Column(joined, "Task"));
        }

        [Fact]
        public void ChangesAreRecordedAndCommittedToTheList()
        {
            // One UPDATE sets text, a decimal and a NULL date. It counts one affected row, and the
            // commit after it must succeed with no alert.
            QueryResult update = TestSite.Run("UPDATE Tasks SET Status = 'Completed', Estimate = 3.75, [Due Date] = NULL WHERE ID = 1");
            Assert.True(update.succeeded && update.isNonQuery, update.feedBackMessage);
            Assert.Equal(1, update.rowsAffected);
            Assert.Empty(TestSite.ClosingAlerts(() => Assert.True(TestSite.Commit())));

            Assert.True(TestSite.Run("INSERT INTO Tasks (Title, [Due Date], Done) VALUES ('Plan party', '2027-02-01', 1)").succeeded);
            Assert.True(TestSite.Commit());
            Assert.True(TestSite.Run("DELETE FROM Tasks WHERE ID = 2").succeeded);
            Assert.True(TestSite.Commit());

            DataTable tasks = TestSite.Select("SELECT * FROM Tasks ORDER BY ID");
            // The inserted item got ID 4, after the three existing items, and item 2 is gone.
            // TestSite.Column gives the values as strings.
            Assert.Equal(new[] { "1", "3", "4" }, TestSite.Column(tasks, "ID"));
            Assert.Equal("Completed", tasks.Rows[0]["Status"]);
            Assert.Equal(3.75m, Convert.ToDecimal(tasks.Rows[0]["Estimate"]));
            // Setting the date to NULL clears the field, so it reads back as DBNull.
            Assert.Equal(DBNull.Value, tasks.Rows[0]["Due Date"]);
            Assert.Equal(new DateTime(2027, 2, 1), tasks.Rows[2]["Due Date"]);
            Assert.Equal(true, tasks.Rows[2]["Done"]);
        }

        [Fact]
        public void ListNamesInsideStringsAreLeftAsTyped()
        {
            // The string literal contains the list's name. Checking the stored Title shows the
            // name inside quotes is kept as typed. ID 4 is the new item after the three existing
            // ones.
            Assert.True(TestSite.Run("INSERT INTO Tasks (Title, Estimate) VALUES ('Review Tasks list', 1.5)").succeeded);
            Assert.True(TestSite.Commit());
            Assert.Equal("Review Tasks list", TestSite.Select("SELECT Title FROM Tasks WHERE ID = 4").Rows[0][0]);
        }

        [Fact]
        public void CommitRefusesDocumentLibraryInsertsAndReadOnlyOrUnhandledFields()
        {
            // Each row pairs a statement with text expected in the single alert at commit. Run
            // accepts each statement, and the refusal comes only from Commit, which then returns
            // false.
            string[,] refusals = {
                { "INSERT INTO [Shared Documents] (Title) VALUES ('Minutes')", "INSERT command with document libraries are not supported" },
                { "UPDATE Tasks SET ID = 9 WHERE ID = 1", "'ID' is read-only" },
                { "UPDATE [Shared Documents] SET Name = 'new.docx' WHERE ID = 1", "'Name' of type FILE can't be written" } };
            for (int i = 0; i < refusals.GetLength(0); i++)
            {
                Assert.True(TestSite.Run(refusals[i, 0]).succeeded);
                bool committed = true;
                Assert.Contains(refusals[i, 1], TestSite.ClosingAlerts(() => committed = TestSite.Commit()).Single());
                Assert.False(committed);
            }
            // After the three refusals the library still holds items 1 and 2, and item 1 keeps its
            // name, so nothing was written.
            Assert.Equal(new[] { "1", "2" }, TestSite.Column(TestSite.Select("SELECT ID FROM [Shared Documents]"), "ID"));
            Assert.Equal("plan.docx", TestSite.Select("SELECT Name FROM [Shared Documents] WHERE ID = 1").Rows[0][0]);
        }

        [Fact]
        public void AViewOrADatabaseThatCantBeReadIsReported()
        {
            QueryResult result = null;
            // An unknown view gives exactly one alert mentioning "view", and Run reports failure.
            Assert.Contains("view", TestSite.ClosingAlerts(() => result = TestSite.Run("SELECT * FROM [Tasks#:No such view]")).Single());
            Assert.False(result.succeeded);

            // Pointing SPBYSQL_DATA at a path that does not exist makes the next read fail with
            // two alerts.
            Environment.SetEnvironmentVariable("SPBYSQL_DATA", "/nonexistent/spbysql");
            Assert.Equal(2, TestSite.ClosingAlerts(() => result = TestSite.Run("SELECT * FROM Tasks")).Count);
            Assert.False(result.succeeded);
        }

        [Fact]
        public void BadSqlGivesTheEnginesMessage()
        {
            // The misspelled keyword fails in the SQL engine, and its message reaches
            // feedBackMessage.
            QueryResult result = TestSite.Run("SELEC * FROM Tasks");
            Assert.False(result.succeeded);
            Assert.Contains("syntax", result.feedBackMessage);
        }

        [Fact]
        public void TreeShowsWebsListsAndViews()
        {
            TreeView tv = new TreeView();
            // Web and list node texts are upper-cased, view names keep their case, and the sub-web
            // appears under the top web keyed by its full address in capitals. A document library
            // is marked by its ImageKey.
            OM_Common.loadTreeView(tv);
            TreeNode top = tv.Nodes.Cast<TreeNode>().Single();
            Assert.Equal("HTTP://PORTAL.EXAMPLE", top.Text);
            Assert.Equal(new[] { "TASKS", "OPEN ISSUES", "SHARED DOCUMENTS", "HR" }, top.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
            Assert.Equal(new[] { "All Tasks", "Due dates" }, top.Nodes["TASKS"].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
            Assert.Equal("DOCUMENTLIBRARY", top.Nodes["SHARED DOCUMENTS"].ImageKey);
            Assert.Equal("STAFF", top.Nodes["HTTP://PORTAL.EXAMPLE/HR"].Nodes[0].Text);
        }

        [Fact]
        public void GroupsAndTheirMembers()
        {
            // The login is matched without regard to case: "portal\\BOB" finds the stored
            // "PORTAL\\bob". OwnerIsUser differs between the two groups.
            Assert.Equal(new[] { "Portal Owners", "Portal Members", "Portal Visitors" }, OM_Common.getGroups().ToArray());
            Assert.Equal(new[] { "PORTAL\\alice", "PORTAL\\bob" }, TestSite.Column(OM_Common.getUsersOfGroup("Portal Members"), "LoginName"));
            DataTable groups = OM_Common.getGroupsOfUser("portal\\BOB");
            Assert.Equal(new[] { "Portal Members", "Portal Visitors" }, TestSite.Column(groups, "Name"));
            Assert.Equal(new[] { "False", "True" }, TestSite.Column(groups, "OwnerIsUser"));
        }
    }
}
