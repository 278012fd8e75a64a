/*
 * Exercises XmlConnector against in-memory data and schema streams. Each test builds a four-row
 * People store through the connector's own insert, then reads it back by id, by filters and sorts,
 * or in full. Deletes and updates are written into fresh streams by Written and read back. The
 * last test pins the exact exception messages.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace SharePointBySql.Tests
{
    public class XmlConnectorTests
    {
        // a store of people with a nullable age, written through XmlConnector itself
        static void NewStore(out MemoryStream data, out MemoryStream schema)
        {
            DataTable people = new DataTable("People");
            people.Columns.Add("Id", typeof(int));
            people.Columns.Add("Name", typeof(string));
            people.Columns.Add("Age", typeof(int));
            people.Rows.Add(1, "Anna", 40);
            // Bruno's Age is DBNull, so each of the null filters below matches either exactly him
            // or everyone else.
            people.Rows.Add(2, "bruno", DBNull.Value);
            people.Rows.Add(3, "Carla", 25);
            people.Rows.Add(4, "Dario", 33);
            data = new MemoryStream();
            schema = new MemoryStream();
            // Passing null as the table of stored rows writes all four people into the empty
            // streams.
            XmlConnector.InsertElementsByCheckingId<int>(data, schema, null, people);
            // Both streams are rewound after writing, so the next read starts at their beginning.
            data.Position = 0;
            schema.Position = 0;
        }

        static string[] Names(DataTable dt)
        {
            // A null table, as returned for a missing id, gives an empty array; otherwise names
            // keep row order.
            return dt == null ? new string[0] : dt.AsEnumerable().Select(r => r.Field<string>("Name")).ToArray();
        }

        static DataTable Filter(ArrayList filters, ArrayList sorts)
        {
            // Each call builds a new store, so filter cases never share streams.
            MemoryStream data, schema;
            NewStore(out data, out schema);
            return XmlConnector.GetElementsByFilters(data, schema, filters, sorts);
        }

        [Fact]
        public void FiltersCombineAndSortsOrder()
        {
            ArrayList filters = new ArrayList
            {
                new XmlConnector.ElementFilter<int?> { ElementName = "Age", ElementValue = 30, ConditionType = XmlConnector.ElementFilterConditionType.MINOR },
                new XmlConnector.ElementFilter<string> { ElementName = "Name", ElementValue = "a", ConditionType = XmlConnector.ElementFilterConditionType.CONTAINS },
            };
            // Ages below 30 give only Carla (25), and names containing "a" give Anna, Carla and
            // Dario. The single expected match shows the two filters are combined, each row having
            // to pass both.
            Assert.Equal(new[] { "Carla" }, Names(Filter(filters, null)));

            ArrayList notNull = new ArrayList { new XmlConnector.ElementFilter<int?> { ElementName = "Age", ElementValue = null, ConditionType = XmlConnector.ElementFilterConditionType.NOT_EQUAL } };
            ArrayList byName = new ArrayList { new XmlConnector.ElementSort<string> { ElementName = "Name", SortDirection = XmlConnector.ElementSortDirection.DESCENDING } };
            // NOT_EQUAL with a null value keeps the three rows that have an age, and the
            // descending name sort orders them Dario, Carla, Anna.
            Assert.Equal(new[] { "Dario", "Carla", "Anna" }, Names(Filter(notNull, byName)));

            ArrayList isNull = new ArrayList { new XmlConnector.ElementFilter<int?> { ElementName = "Age", ElementValue = null, ConditionType = XmlConnector.ElementFilterConditionType.EQUAL } };
            Assert.Equal(new[] { "bruno" }, Names(Filter(isNull, null)));
        }

        [Fact]
        public void GetByIdAndDeleteById()
        {
            MemoryStream data, schema;
            NewStore(out data, out schema);
            Assert.Equal(new[] { "Carla" }, Names(XmlConnector.GetElementById(data, schema, 3)));

            data.Position = 0; schema.Position = 0;
            // An id that is not stored yields null, not an empty table.
            Assert.Null(XmlConnector.GetElementById(data, schema, 9));

            data.Position = 0; schema.Position = 0;
            DataTable all = XmlConnector.GetAllElements(data, schema);
            DataTable carla = all.Clone();
            carla.ImportRow(all.Rows[2]);
            // Row index 2 is Carla, so deleting her from all leaves the other three in their
            // stored order.
            Assert.Equal(new[] { "Anna", "bruno", "Dario" }, Names(Written((d, s) => XmlConnector.DeleteElementsById<int>(d, s, all, carla))));

            // with nothing stored, an update or a delete stores none of the rows it is given
            Assert.Empty(Names(Written((d, s) => XmlConnector.UpdateElementsById<int>(d, s, null, carla))));
            // An empty clone as the stored rows gives the same empty result as null does for the
            // update above.
            Assert.Empty(Names(Written((d, s) => XmlConnector.DeleteElementsById<int>(d, s, all.Clone(), carla))));
        }

        // what a write leaves in new streams, read back
        static DataTable Written(Action<Stream, Stream> write)
        {
            MemoryStream data = new MemoryStream(), schema = new MemoryStream();
            write(data, schema);
            data.Position = 0; schema.Position = 0;
            return XmlConnector.GetAllElements(data, schema);
        }

        [Fact]
        public void ErrorPaths()
        {
            MemoryStream data, schema;
            NewStore(out data, out schema);
            DataTable all = XmlConnector.GetAllElements(data, schema);
            DataTable again = all.Clone();
            again.ImportRow(all.Rows[0]);
            // Id 1 is already in all, so inserting it again fails.
            Assert.Equal("ERROR: Duplicate Id.", Assert.Throws<Exception>(() => XmlConnector.InsertElementsByCheckingId<int>(new MemoryStream(), new MemoryStream(), all, again)).Message);

            Assert.Equal("ERROR: Invalid Id Type.", Assert.Throws<Exception>(() => XmlConnector.GetElementById(data, schema, 1.5)).Message);
            // A double id and a decimal type argument are both rejected, while int ids are
            // accepted above.
            Assert.Equal("ERROR: Invalid Id Type.", Assert.Throws<Exception>(() => XmlConnector.UpdateElementsById<decimal>(data, schema, all, again)).Message);

            ArrayList unknown = new ArrayList { new XmlConnector.ElementFilter<byte> { ElementName = "Age", ElementValue = 1 } };
            // ConditionType keeps its default here, and a byte filter on Age fails with the cast
            // message.
            Assert.Equal("ERROR: Invalid cast.", Assert.Throws<Exception>(() => Filter(unknown, null)).Message);
            ArrayList badCondition = new ArrayList { new XmlConnector.ElementFilter<int> { ElementName = "Id", ElementValue = 1, ConditionType = XmlConnector.ElementFilterConditionType.CONTAINS } };
            // CONTAINS is rejected on the int Id column, though it works above on the string Name.
            Assert.Equal("ERROR: Invalid condition type.", Assert.Throws<Exception>(() => Filter(badCondition, null)).Message);
        }
    }
}
