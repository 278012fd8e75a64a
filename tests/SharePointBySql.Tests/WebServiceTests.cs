/*
 * Runs the same kinds of queries through the web-service access mode and compares them with the
 * object-model mode. Both modes read and write the one in-memory site, so a change committed
 * through the services can be read back through the object model. Tests switch modes with
 * TestSite.UseMode and check that column names, values and the site tree agree. They also check
 * that commit refusals and service error codes surface as alerts, and that group membership
 * answers arrive as XML.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.SharePoint;
using Xunit;

namespace SharePointBySql.Tests
{
    public class WebServiceTests
    {
        /// <summary>
        /// Every test starts in WebService mode, and individual tests switch to ObjectModel where
        /// they compare or read back.
        /// </summary>
        public WebServiceTests()
        {
            TestSite.Open(Common.SharepointAccess.WebService);
        }

        [Fact]
        public void SelectThroughAViewAndOnTheSubWeb()
        {
            DataTable view = TestSite.Select("SELECT * FROM [Tasks#:Due dates] ORDER BY [Due Date]");
            // SpBySql_ID comes first, then the view's fields. ID follows them even though the view
            // does not list it.
            Assert.Equal(new[] { "SpBySql_ID", "Title", "Due Date", "ID" }, view.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
            Assert.Equal(new[] { "Book room", "Write report", "Order laptops" }, TestSite.Column(view, "Title"));
            // Ordering by Due Date puts the earlier task first, and the time of day is kept.
            Assert.Equal(new DateTime(2026, 12, 15, 9, 0, 0), view.Rows[0]["Due Date"]);

            // The bracketed form "[/hr@:Staff]" reaches the sub-web's list, and Salary reads back
            // as a number.
            DataTable staff = TestSite.Select("SELECT [Full Name], Salary FROM [/hr@:Staff] WHERE Manager = 1");
            Assert.Equal("Alice Rossi", staff.Rows[0][0]);
            Assert.Equal(52000m, Convert.ToDecimal(staff.Rows[0][1]));
        }

        [Fact]
        public void ViewsGiveTheObjectModelsColumnsAndValues()
        {
            // For the whole list and for a view, the same query runs in both modes. Column names
            // and every value in row order must match. UseMode puts WebService back before the
            // next query.
            foreach (string query in new[] { "SELECT * FROM Tasks", "SELECT * FROM [Tasks#:Due dates]" })
            {
                DataTable ws = TestSite.Select(query);
                TestSite.UseMode(Common.SharepointAccess.ObjectModel);
                DataTable om = TestSite.Select(query);
                TestSite.UseMode(Common.SharepointAccess.WebService);
                Assert.Equal(om.Columns.Cast<DataColumn>().Select(c => c.ColumnName), ws.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(om.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray), ws.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
                Assert.Contains("Title", ws.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            }
        }

        [Fact]
        public void CommittedChangesAreSeenInTheObjectModel()
        {
            // Setting Description to NULL and the date with a time must read back through the
            // object model as DBNull and the exact time.
            Assert.Equal(1, TestSite.Run("UPDATE Tasks SET Done = 1, [Due Date] = '2027-03-04 10:30:00', Description = NULL WHERE ID = 3").rowsAffected);
            Assert.True(TestSite.Commit());
            Assert.True(TestSite.Run("INSERT INTO hr@:Staff ([Full Name], Salary) VALUES ('Carla Neri', 39000)").succeeded);
            Assert.True(TestSite.Commit());
            Assert.True(TestSite.Run("DELETE FROM [Open Issues] WHERE Priority = 'Low'").succeeded);
            Assert.True(TestSite.Commit());

            TestSite.UseMode(Common.SharepointAccess.ObjectModel);
            DataRow task = TestSite.Select("SELECT * FROM Tasks WHERE ID = 3").Rows[0];
            Assert.Equal(true, task["Done"]);
            Assert.Equal(new DateTime(2027, 3, 4, 10, 30, 0), task["Due Date"]);
            Assert.Equal(DBNull.Value, task["Description"]);
            // "||" joins the values as text. Only the new staff item has an ID above 2, and it
            // received ID 3.
            Assert.Equal(new[] { "3|Carla Neri|39000" }, TestSite.Select("SELECT ID || '|' || [Full Name] || '|' || Salary AS x FROM hr@:Staff WHERE ID > 2").Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray());
            Assert.Equal(new[] { "Printer jams" }, TestSite.Column(TestSite.Select("SELECT Title FROM [Open Issues]"), "Title"));
        }

        [Fact]
        public void OneQueryChangingTwoListsIsCommitted()
        {
            // Two statements separated by a semicolon change two lists, and one commit writes both
            // with no alert.
            Assert.True(TestSite.Run("UPDATE Tasks SET Status = 'Waiting' WHERE ID = 1; UPDATE [Open Issues] SET Priority = 'Low' WHERE ID = 1").succeeded);
            Assert.Empty(TestSite.ClosingAlerts(() => Assert.True(TestSite.Commit())));
            Assert.Equal("Waiting", TestSite.Select("SELECT Status FROM Tasks WHERE ID = 1").Rows[0][0]);
            Assert.Equal("Low", TestSite.Select("SELECT Priority FROM [Open Issues] WHERE ID = 1").Rows[0][0]);
        }

        [Fact]
        public void CommitRefusalsAndServiceErrors()
        {
            Assert.True(TestSite.Run("INSERT INTO [Shared Documents] (Title) VALUES ('Minutes')").succeeded);
            Assert.Contains("document libraries are not supported", TestSite.ClosingAlerts(() => Assert.False(TestSite.Commit())).Single());
            Assert.True(TestSite.Run("UPDATE [Open Issues] SET ID = 7 WHERE ID = 2").succeeded);
            Assert.Contains("'ID' is read-only", TestSite.ClosingAlerts(() => Assert.False(TestSite.Commit())).Single());

            // the item goes away in SharePoint before the commit: UpdateListItems answers with an error code
            Assert.True(TestSite.Run("UPDATE Tasks SET Title = 'Too late' WHERE ID = 1").succeeded);
            // The item is deleted straight through the object model between Run and Commit, so the
            // update the service receives fails. The service's error code reaches the single
            // alert.
            new SPSite(Common.website).OpenWeb().Lists["Tasks"].GetItemById(1).Delete();
            Assert.Contains("0x81020016", TestSite.ClosingAlerts(() => Assert.False(TestSite.Commit())).Single());
        }

        [Fact]
        public void TreeIsTheObjectModelsTree()
        {
            TreeView ws = new TreeView();
            WS_Common.loadTreeView(ws);
            TestSite.UseMode(Common.SharepointAccess.ObjectModel);
            TreeView om = new TreeView();
            OM_Common.loadTreeView(om);
            // The flattened tree has 11 nodes in either mode, and the two sequences must be equal
            // in order.
            Assert.Equal(11, TestSite.Flatten(ws.Nodes).Length);
            Assert.Equal(TestSite.Flatten(om.Nodes), TestSite.Flatten(ws.Nodes));
        }

        [Fact]
        public void GroupsAndTheirMembers()
        {
            Assert.Equal(new[] { "Portal Owners", "Portal Members", "Portal Visitors" }, WS_Common.getGroups().ToArray());
            XmlNode users = WS_Common.getUsersOfGroup("Portal Members");
            // The users are read from the whole answering document, found by tag name.
            Assert.Equal(new[] { "PORTAL\\alice", "PORTAL\\bob" }, users.OwnerDocument.GetElementsByTagName("User").Cast<XmlElement>().Select(u => u.GetAttribute("LoginName")).ToArray());
            XmlNode groups = WS_Common.getGroupsOfUser("portal\\BOB");
            // OwnerIsUser arrives as text, "False" for one group and "True" for the other.
            Assert.Equal(new[] { "Portal Members|False", "Portal Visitors|True" }, groups.OwnerDocument.GetElementsByTagName("Group").Cast<XmlElement>().Select(g => g.GetAttribute("Name") + "|" + g.GetAttribute("OwnerIsUser")).ToArray());
        }
    }
}
