/*
 * Checks the query rules shared by both access modes: how list references in SQL text become
 * TableInfo entries, how SharePoint field types and decimal settings map to column types, how
 * lookup and multi-choice values are shown, and how comments are stripped from the editor's text.
 * The site is opened in ObjectModel mode for every test.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SharePointBySql.Tests
{
    public class QueryRulesTests
    {
        public QueryRulesTests()
        {
            TestSite.Open(Common.SharepointAccess.ObjectModel);
        }

        [Fact]
        public void ListReferencesAreParsedInEveryForm()
        {
            // The forms are a sub-web with "@:", a view with "#:", a bracketed name and a plain
            // one. "Nothing" names no list and yields no entry. A list read without a view carries
            // "|@|Default_View|@|" as its view.
            List<TableInfo> tables = OM_Common.getTablesInQuery("select * from /hr@:Staff s, [Tasks#:Due dates] d, [Open Issues], Tasks, Nothing where s.Title = 'Tasks'");
            Assert.Equal(new[] { "HTTP://PORTAL.EXAMPLE/HR/|STAFF||@|Default_View|@|", "HTTP://PORTAL.EXAMPLE/|TASKS||@|Default_View|@|", "HTTP://PORTAL.EXAMPLE/|TASKS|DUE DATES", "HTTP://PORTAL.EXAMPLE/|OPEN ISSUES||@|Default_View|@|" },
                tables.Select(t => t.ListUrl + "|" + t.ListName + "|" + t.ListView).ToArray());
            Assert.True(OM_Common.getTablesInQuery("select * from [Shared Documents]").Single().IsDocLib);

            // The same list named twice gives two entries, and getDistinctTableInfo folds them
            // into one.
            List<TableInfo> twice = OM_Common.getTablesInQuery("select * from Tasks where ID in (select ID from [Tasks])");
            Assert.Equal(2, twice.Count);
            Assert.Single(Common.getDistinctTableInfo(twice));
        }

        [Fact]
        public void FieldTypesMapToColumnTypes()
        {
            Assert.Equal("DECIMAL", Common.getColumnInfoBySPType("NUMBER").dotNetType);
            Assert.Equal("LONG", Common.getColumnInfoBySPType("COUNTER").dotNetType);
            Assert.Equal("DATETIME", Common.getColumnInfoBySPType("DATETIME").dotNetType);
            Assert.Equal("BOOLEAN", Common.getColumnInfoBySPType("BOOLEAN").dotNetType);
            Assert.Equal("STRING", Common.getColumnInfoBySPType("LOOKUP").dotNetType);
            // "TwoDecimals" maps to "2" and "Automatic" to "-1".
            Assert.Equal("2", Common.formatSPFieldNumberDecimalInfo("TwoDecimals"));
            Assert.Equal("-1", Common.formatSPFieldNumberDecimalInfo("Automatic"));
            Assert.Equal(2, OM_Common.getListOfColumnsFromList(new TableInfo { ListUrl = "http://portal.example/", ListName = "TASKS" }).Single(c => c.name == "Estimate").numberOfDecimal);
            // The "7;#" prefix of a lookup value is dropped. A multi-choice ";#Red;#Blue;#"
            // becomes "Red; Blue".
            Assert.Equal("Anna Bianchi", Common.formatSpecialFieldValue("7;#Anna Bianchi"));
            Assert.Equal("Red; Blue", Common.formatSpecialFieldValue(";#Red;#Blue;#"));
        }

        [Fact]
        public void CommentsAreRemovedButNotInsideStrings()
        {
            RichTextBoxPro editor = new RichTextBoxPro();
            editor.Text = "select '--kept' /* gone\r\n still gone */ from Tasks -- gone";
            // Each comment becomes one space. After "'--kept'" the original space, one space for
            // the block comment and the space before "from" make three. The line comment at the
            // end leaves two spaces after "Tasks". The "--" inside quotes stays.
            Assert.Equal("select '--kept'   from Tasks  ", Common.getQueryWithOutComments(editor));
        }
    }
}
