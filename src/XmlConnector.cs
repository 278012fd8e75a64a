/*
 * Reads and rewrites one table kept as two XML streams, one with the rows and one with the schema,
 * using ADO.NET DataSet and DataTable together with LINQ to DataSet. The three read methods load
 * both streams into a short-lived DataSet and work only on its first table. Each returns either a
 * DataTable or null, and GetElementsByFilters narrows and orders the rows using lists of typed
 * ElementFilter and ElementSort objects. The three write methods take a table the caller has
 * already loaded plus a table of changes. They match rows on an "Id" column of the generic type T
 * and write the resulting table back to the data and schema streams. Argument checks fail with a
 * plain Exception that carries one of the constant messages below.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;

/// <summary>
/// Static helper with no instance state: every public method gets all of its input through its
/// parameters, so calls do not depend on each other except through the streams the caller passes
/// from one call to the next.
/// </summary>
public class XmlConnector
{
    #region Constants
    /// <summary>
    /// Messages for plain Exception objects. Callers can tell failures apart only by this text,
    /// because every check in the class throws the base Exception type. Both "Invalid cast"
    /// messages share the same text, so a caller cannot tell from the message alone whether a
    /// filter or a sort had the unsupported type.
    /// </summary>
    private const string ElementFilter_InvalidCast_ErrorMessage = "ERROR: Invalid cast.";
    private const string ElementSort_InvalidCast_ErrorMessage = "ERROR: Invalid cast.";
    /// <summary>
    /// Thrown when a filter's ConditionType is not handled for its value type, for example CONTAINS
    /// on a numeric filter or MAJOR on a Guid, bool or char filter.
    /// </summary>
    private const string ElementFilter_InvalidConditionType_ErrorMessage = "ERROR: Invalid condition type.";
    private const string ElementSort_InvalidSortDirection_ErrorMessage = "ERROR: Invalid sort direction.";
    /// <summary>
    /// Used by the insert, update and delete methods whenever a table passed in has a null, empty
    /// or whitespace-only TableName, because DataTable.WriteXml needs a table name to write the
    /// data.
    /// </summary>
    private const string ElementFilter_InvalidTableName_ErrorMessage = "ERROR: TableName can't be null or empty.";
    private const string DataStream_IsNull_ErrorMessage = "ERROR: DataStream can't be null.";
    private const string SchemaStream_IsNull_ErrorMessage = "ERROR: SchemaStream can't be null.";
    private const string ElementsToInsert_IsNull_ErrorMessage = "ERROR: ElementsToInsert can't be null.";
    private const string ElementsToUpdate_IsNull_ErrorMessage = "ERROR: ElementsToUpdate can't be null.";
    private const string ElementsToDelete_IsNull_ErrorMessage = "ERROR: ElementsToDelete can't be null.";
    /// <summary>
    /// Thrown by InsertElementsByCheckingId when at least one row to insert shares its Id with a
    /// row already in the source table. It is thrown before any row is imported, so the streams are
    /// left as they were.
    /// </summary>
    private const string DuplicateId_ErrorMessage = "ERROR: Duplicate Id.";
    /// <summary>
    /// Thrown when an id value or a generic id type is not one of the types that CheckIdType
    /// accepts.
    /// </summary>
    private const string Invalid_IdType_ErrorMessage = "ERROR: Invalid Id Type.";
    #endregion

    #region Public Enums
    /// <summary>
    /// Comparison chosen by an ElementFilter. MAJOR keeps rows whose value is strictly greater than
    /// the filter value and MINOR keeps rows whose value is strictly smaller. Only String filters
    /// accept CONTAINS, and Guid, char and bool filters accept only EQUAL and NOT_EQUAL.
    /// </summary>
    public enum ElementFilterConditionType { EQUAL, NOT_EQUAL, MAJOR, MINOR, CONTAINS };
    /// <summary>
    /// Direction for an ElementSort. Either value maps to OrderBy or OrderByDescending, and any
    /// other value cast into the enum throws the invalid sort direction message.
    /// </summary>
    public enum ElementSortDirection { ASCENDING, DESCENDING };
    #endregion

    #region Private Methods
    /// <summary>
    /// Checks that a generic id type is string, Guid, int, long or short. String, Int32 and Int64
    /// are C# aliases of string, int and long, so the extra checks accept nothing new. The generic
    /// write methods call this before touching any argument.
    /// </summary>
    private static bool CheckIdType(Type idType)
    {
        bool result = false;
        // The types are compared by exact equality, so typeof(int?) or typeof(byte) returns false.
        // For example, UpdateElementsById<int?> fails here even when the Id column allows nulls.
        if (idType == typeof(string) || idType == typeof(String)
            || idType == typeof(Guid) || idType == typeof(int)
            || idType == typeof(long) || idType == typeof(short)
            || idType == typeof(Int32) || idType == typeof(Int64))
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Checks the runtime type of a boxed id value for GetElementById. A null reference matches
    /// none of the is tests and returns false. A boxed int? that has a value boxes as a plain int,
    /// so it passes.
    /// </summary>
    private static bool CheckIdType(Object id)
    {
        bool result = false;
        // The is tests look at the exact runtime type, so a byte or uint id is rejected even
        // though the value would fit an int column.
        if (id is string || id is String || id is Guid ||
            id is int || id is long || id is short || id is Int32 || id is Int64)
        {
            result = true;
        }
        return result;
    }

    private static void CastId(Object id)
    {
        if (id is string)
        {
            id = id.ToString();
        }
        else if (id is String)
        {
            id = (String)id;
        }
        else if (id is Guid)
        {
            id = (Guid)id;
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Loads the data and schema streams, then returns the rows of the first table whose "id"
    /// column equals the given id. The match comes back as a new DataTable built by
    /// CopyToDataTable. It returns null when the data set has no table or when no row matches. The
    /// id's runtime type decides which typed Field&lt;T&gt; accessor is used, so that type must
    /// match the column's declared type exactly.
    /// </summary>
    public static DataTable GetElementById(Stream dataStream, Stream schemaStream, Object id)
    {
        // The id type is checked before the streams, so a null id fails with the id-type message
        // even when the streams are also null.
        if (!CheckIdType(id))
        {
            throw new Exception(Invalid_IdType_ErrorMessage);
        }

        // elements stays null unless a match is copied out, and null is the caller's sign for "not
        // found".
        DataTable elements = null;
        DataSet data = null;

        // Both streams are checked before the try block, so these messages reach the caller
        // directly, without passing through the catch block.
        if (dataStream == null)
        {
            throw new Exception(DataStream_IsNull_ErrorMessage);
        }

        if (schemaStream == null)
        {
            throw new Exception(SchemaStream_IsNull_ErrorMessage);
        }

        try
        {
            data = new DataSet();

            // Read the schema ... and the data ...
            data.ReadXmlSchema(schemaStream);
            // Loading the schema first gives the table typed columns. Without it, ReadXml would
            // infer every column as text, and the typed Field<T> calls below would fail their
            // casts.
            data.ReadXml(dataStream);

            // Return the first table (if there is) ...
            if (data.Tables.Count > 0)
            {
                // At this point the query is only a deferred sequence over every row of the first
                // table. The where clauses below are chained onto it and run only when Count or
                // CopyToDataTable enumerates it.
                var result = from row in data.Tables[0].AsEnumerable() select row;

                // One branch for each accepted id type. CheckIdType already limited the id to
                // string, Guid, long, int or short, and each has a branch here, so the id always
                // narrows the query.
                if (id is String)
                {
                    String myId = (String)id;
                    // Field<String> returns null for a DBNull cell, so rows with an empty id
                    // simply do not match a non-null string id.
                    result = from row in result
                             where row.Field<String>("id") == myId
                             select row;
                }
                else if (id is Guid)
                {
                    Guid myId = (Guid)id;
                    result = from row in result
                             where row.Field<Guid>("id") == myId
                             select row;
                }
                else if (id is Int64)
                {
                    Int64 myId = (Int64)id;
                    // Field<T> unboxes the cell value, so the id's type must match the column
                    // exactly. For example, passing 5L (a long) against an Int32 column throws
                    // InvalidCastException while the rows are enumerated, and that exception
                    // passes out through the catch block.
                    result = from row in result
                             where row.Field<Int64>("id") == myId
                             select row;
                }
                else if (id is Int32)
                {
                    Int32 myId = (Int32)id;
                    result = from row in result
                             where row.Field<Int32>("id") == myId
                             select row;
                }
                else if (id is short)
                {
                    short myId = (short)id;
                    result = from row in result
                             where row.Field<short>("id") == myId
                             select row;
                }

                // CopyToDataTable throws InvalidOperationException on an empty sequence, so it is
                // called only when Count finds at least one row. Count runs the whole filter once,
                // and CopyToDataTable runs it again.
                if (result != null && result.Count() > 0)
                {
                    // The copy keeps the source table's columns, so the returned table does not
                    // depend on the data set that is disposed below.
                    elements = result.CopyToDataTable();
                }
            }
        }
        catch (Exception ex)
        {
            // Failures from reading the XML or from the typed casts reach the caller. The finally
            // block still disposes the data set first.
            throw ex;
        }
        finally
        {
            // data is null here only if the DataSet constructor itself failed. In every other case
            // the temporary data set is disposed whether or not an exception was thrown.
            if (data != null)
            {
                data.Dispose();
            }
        }

        // The result is null when the data set held no table or no row matched; otherwise it is a
        // table with at least one row.
        return elements;
    }

    /// <summary>
    /// Loads both streams and returns the first table of the data set unchanged, or null when the
    /// schema and data produce no table. Nothing is filtered or copied.
    /// </summary>
    public static DataTable GetAllElements(Stream dataStream, Stream schemaStream)
    {
        DataTable elements = null;
        DataSet data = null;

        if (dataStream == null)
        {
            throw new Exception(DataStream_IsNull_ErrorMessage);
        }

        if (schemaStream == null)
        {
            throw new Exception(SchemaStream_IsNull_ErrorMessage);
        }

        try
        {
            data = new DataSet();

            // Read the schema ... and the data ...
            data.ReadXmlSchema(schemaStream);
            data.ReadXml(dataStream);

            // Return the first table (if there is) ...
            if (data.Tables.Count > 0)
            {
                // Unlike the other read methods, this returns the data set's own first table
                // rather than a copy. Any relations or constraints that the schema defines on that
                // table come with it.
                elements = data.Tables[0];
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            if (data != null)
            {
                data.Dispose();
            }
        }

        // null means the streams held no table; a table with zero rows is returned as-is.
        return elements;
    }

    /// <summary>
    /// Loads both streams, then applies each ElementFilter in the filter list and each ElementSort
    /// in the sort list to the rows of the first table. It returns the surviving rows, in the
    /// resulting order, as a new DataTable, or null when nothing survives or no table exists.
    /// Either list may be null, which skips that stage. Every item's runtime generic type must be
    /// one of the handled types or an exception is thrown.
    /// </summary>
    public static DataTable GetElementsByFilters(Stream dataStream, Stream schemaStream, ArrayList elementFilters, ArrayList elementSorts)
    {
        DataTable elements = null;
        DataSet data = null;

        if (dataStream == null)
        {
            throw new Exception(DataStream_IsNull_ErrorMessage);
        }

        if (schemaStream == null)
        {
            throw new Exception(SchemaStream_IsNull_ErrorMessage);
        }

        try
        {
            data = new DataSet();

            // Read the schema ... and the data ...
            data.ReadXmlSchema(schemaStream);
            data.ReadXml(dataStream);

            // Return the first table (if there is) ...
            if (data.Tables.Count > 0)
            {
                // Evaluate the filter conditions ...
                var result = from row in data.Tables[0].AsEnumerable()
                             select row;
                // A null filter list leaves every row in the result; an empty list does the same,
                // because the loop then does not run.
                if (elementFilters != null)
                {
                    // Filters are applied in list order, each one chained onto the previous
                    // result, so a row is kept only when it passes every filter. For example, an
                    // Int32 filter Age MAJOR 18 followed by a String filter City EQUAL "Rome"
                    // keeps only adults from that city.
                    for (int i = 0; i < elementFilters.Count; i++)
                    {
                        // The is tests compare closed generic types, so ElementFilter<Int32> and
                        // ElementFilter<Nullable<Int32>> take different branches. The caller picks
                        // the behaviour for null cells by choosing the type argument. A
                        // non-nullable type throws InvalidCastException from Field<T> when it
                        // reaches a DBNull cell.
                        if (elementFilters[i] is ElementFilter<Int32>)
                        {
                            // ef is declared inside the loop body, so each lambda captures its own
                            // filter. This matters because the chained Where calls run only later,
                            // when the result is enumerated, after the loop has moved on to other
                            // filters.
                            ElementFilter<Int32> ef = (ElementFilter<Int32>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                // Field<Int32> reads the named column by unboxing it, so the
                                // column must be declared as Int32 in the schema. An Int64 column,
                                // for example, fails with InvalidCastException when the query
                                // runs.
                                result = result.Where(row => row.Field<Int32>(ef.ElementName) == ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(row => row.Field<Int32>(ef.ElementName) != ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MAJOR)
                            {
                                result = result.Where(row => row.Field<Int32>(ef.ElementName) > ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MINOR)
                            {
                                result = result.Where(row => row.Field<Int32>(ef.ElementName) < ef.ElementValue);
                            }
                            else
                            {
                                // A valid condition that this type does not support, such as
                                // CONTAINS on a number, ends the whole call here. No rows are
                                // returned, and the partly built query is dropped.
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<Nullable<Int32>>)
                        {
                            // In the nullable branches the lambdas return GetValueOrDefault values
                            // combined with HasValue checks, so a null cell has a defined outcome
                            // instead of throwing.
                            ElementFilter<Nullable<Int32>> ef = (ElementFilter<Nullable<Int32>>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Int32> actual = row.Field<Nullable<Int32>>(ef.ElementName);
                                                Nullable<Int32> expected = ef.ElementValue;
                                                // Two values are equal only when both hold the same
                                                // number or both are null. For example, a null cell
                                                // against expected 0 compares 0 == 0 as true but
                                                // fails the HasValue test, so the row is dropped. A
                                                // null cell against a null filter value is kept.
                                                return actual.GetValueOrDefault() == expected.GetValueOrDefault()
                                                    && actual.HasValue == expected.HasValue;
                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Int32> actual = row.Field<Nullable<Int32>>(ef.ElementName);
                                                Nullable<Int32> expected = ef.ElementValue;
                                                // This is the exact negation of the EQUAL test. A
                                                // null cell against expected 5 is kept, and a null
                                                // cell against a null filter value is dropped.
                                                return actual.GetValueOrDefault() != expected.GetValueOrDefault()
                                                    || !(actual.HasValue == expected.HasValue);
                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MAJOR)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Int32> actual = row.Field<Nullable<Int32>>(ef.ElementName);
                                                Nullable<Int32> expected = ef.ElementValue;
                                                // Greater-than holds only when both sides have a
                                                // value. For example, a cell of 7 against expected 5
                                                // is kept, while a null cell is always dropped, even
                                                // though its default of 0 might compare as greater
                                                // than a negative filter value.
                                                return actual.GetValueOrDefault() > expected.GetValueOrDefault()
                                                    && actual.HasValue && expected.HasValue;
                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MINOR)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Int32> actual = row.Field<Nullable<Int32>>(ef.ElementName);
                                                Nullable<Int32> expected = ef.ElementValue;
                                                // Requiring both values means a null filter value
                                                // drops every row. Without the HasValue checks, a
                                                // null cell would count as 0 and pass a filter such
                                                // as MINOR 3.
                                                return actual.GetValueOrDefault() < expected.GetValueOrDefault()
                                                    && actual.HasValue && expected.HasValue;
                                            });
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<Int16>)
                        {
                            // Int16 branch, for schema columns declared as short. It behaves like
                            // the Int32 branch, and the comparisons promote both sides to int,
                            // which cannot change their order.
                            ElementFilter<Int16> ef = (ElementFilter<Int16>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(row => row.Field<Int16>(ef.ElementName) == ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(row => row.Field<Int16>(ef.ElementName) != ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MAJOR)
                            {
                                result = result.Where(row => row.Field<Int16>(ef.ElementName) > ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MINOR)
                            {
                                result = result.Where(row => row.Field<Int16>(ef.ElementName) < ef.ElementValue);
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<Nullable<Int16>>)
                        {
                            // Nullable Int16 follows the same null rules as nullable Int32: nulls
                            // match only nulls for EQUAL, and a null on either side drops the row
                            // for MAJOR and MINOR.
                            ElementFilter<Nullable<Int16>> ef = (ElementFilter<Nullable<Int16>>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Int16> actual = row.Field<Nullable<Int16>>(ef.ElementName);
                                                Nullable<Int16> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() == expected.GetValueOrDefault()
                                                    && actual.HasValue == expected.HasValue;
                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Int16> actual = row.Field<Nullable<Int16>>(ef.ElementName);
                                                Nullable<Int16> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() != expected.GetValueOrDefault()
                                                    || !(actual.HasValue == expected.HasValue);
                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MAJOR)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Int16> actual = row.Field<Nullable<Int16>>(ef.ElementName);
                                                Nullable<Int16> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() > expected.GetValueOrDefault()
                                                    && actual.HasValue && expected.HasValue;
                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MINOR)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Int16> actual = row.Field<Nullable<Int16>>(ef.ElementName);
                                                Nullable<Int16> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() < expected.GetValueOrDefault()
                                                    && actual.HasValue && expected.HasValue;
                                            });
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<Int64>)
                        {
                            // Int64 branch for long columns. The filter value must be a long even
                            // when the stored numbers are small, because the type argument, not
                            // the magnitude, picks the branch.
                            ElementFilter<Int64> ef = (ElementFilter<Int64>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(row => row.Field<Int64>(ef.ElementName) == ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(row => row.Field<Int64>(ef.ElementName) != ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MAJOR)
                            {
                                result = result.Where(row => row.Field<Int64>(ef.ElementName) > ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MINOR)
                            {
                                result = result.Where(row => row.Field<Int64>(ef.ElementName) < ef.ElementValue);
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<Nullable<Int64>>)
                        {
                            // Nullable Int64 uses the same pairing of GetValueOrDefault with
                            // HasValue as the other nullable numeric branches.
                            ElementFilter<Nullable<Int64>> ef = (ElementFilter<Nullable<Int64>>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Int64> actual = row.Field<Nullable<Int64>>(ef.ElementName);
                                                Nullable<Int64> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() == expected.GetValueOrDefault()
                                                    && actual.HasValue == expected.HasValue;
                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Int64> actual = row.Field<Nullable<Int64>>(ef.ElementName);
                                                Nullable<Int64> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() != expected.GetValueOrDefault()
                                                    || !(actual.HasValue == expected.HasValue);
                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MAJOR)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Int64> actual = row.Field<Nullable<Int64>>(ef.ElementName);
                                                Nullable<Int64> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() > expected.GetValueOrDefault()
                                                    && actual.HasValue && expected.HasValue;
                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MINOR)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Int64> actual = row.Field<Nullable<Int64>>(ef.ElementName);
                                                Nullable<Int64> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() < expected.GetValueOrDefault()
                                                    && actual.HasValue && expected.HasValue;
                                            });
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<Guid>)
                        {
                            // Guid values have no ordering operators in C#, so this branch accepts
                            // only EQUAL and NOT_EQUAL. MAJOR, MINOR and CONTAINS fall through to
                            // the invalid condition message.
                            ElementFilter<Guid> ef = (ElementFilter<Guid>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(row => row.Field<Guid>(ef.ElementName) == ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(row => row.Field<Guid>(ef.ElementName) != ef.ElementValue);
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<Nullable<Guid>>)
                        {
                            ElementFilter<Nullable<Guid>> ef = (ElementFilter<Nullable<Guid>>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Guid> actual = row.Field<Nullable<Guid>>(ef.ElementName);
                                                Nullable<Guid> expected = ef.ElementValue;
                                                // This tests HasValue first and compares values only
                                                // when the cell has one. The result is the same as
                                                // the numeric pattern: both null, or both set and
                                                // equal. For example, a null cell against Guid.Empty
                                                // is dropped.
                                                return actual.HasValue == expected.HasValue
                                                    && (!actual.HasValue || actual.GetValueOrDefault() == expected.GetValueOrDefault());
                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Guid> actual = row.Field<Nullable<Guid>>(ef.ElementName);
                                                Nullable<Guid> expected = ef.ElementValue;
                                                // Kept when exactly one side is null, or when both
                                                // are set and differ. Two nulls are dropped.
                                                return actual.HasValue != expected.HasValue
                                                    || (actual.HasValue && actual.GetValueOrDefault() != expected.GetValueOrDefault());
                                            });
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<Decimal>)
                        {
                            // Decimal comparisons are exact, with no rounding, so 1.10m and 1.1m
                            // are equal while 1.1m and 1.100001m are not.
                            ElementFilter<Decimal> ef = (ElementFilter<Decimal>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(row => row.Field<Decimal>(ef.ElementName) == ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(row => row.Field<Decimal>(ef.ElementName) != ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MAJOR)
                            {
                                result = result.Where(row => row.Field<Decimal>(ef.ElementName) > ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MINOR)
                            {
                                result = result.Where(row => row.Field<Decimal>(ef.ElementName) < ef.ElementValue);
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<Nullable<Decimal>>)
                        {
                            // Nullable Decimal uses the same rules as the other nullable numbers.
                            // A null cell never passes MAJOR or MINOR.
                            ElementFilter<Nullable<Decimal>> ef = (ElementFilter<Nullable<Decimal>>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Decimal> actual = row.Field<Nullable<Decimal>>(ef.ElementName);
                                                Nullable<Decimal> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() == expected.GetValueOrDefault()
                                                    && actual.HasValue == expected.HasValue;

                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Decimal> actual = row.Field<Nullable<Decimal>>(ef.ElementName);
                                                Nullable<Decimal> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() != expected.GetValueOrDefault()
                                                    || !(actual.HasValue == expected.HasValue);

                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MAJOR)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Decimal> actual = row.Field<Nullable<Decimal>>(ef.ElementName);
                                                Nullable<Decimal> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() > expected.GetValueOrDefault()
                                                    && actual.HasValue && expected.HasValue;

                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MINOR)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<Decimal> actual = row.Field<Nullable<Decimal>>(ef.ElementName);
                                                Nullable<Decimal> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() < expected.GetValueOrDefault()
                                                    && actual.HasValue && expected.HasValue;

                                            });
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<double>)
                        {
                            ElementFilter<double> ef = (ElementFilter<double>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                // Double equality is exact. A value computed as 0.1 + 0.2 does not
                                // equal a filter value of 0.3, and a NaN cell never passes EQUAL
                                // because NaN is unequal to everything, itself included.
                                result = result.Where(row => row.Field<double>(ef.ElementName) == ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(row => row.Field<double>(ef.ElementName) != ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MAJOR)
                            {
                                result = result.Where(row => row.Field<double>(ef.ElementName) > ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MINOR)
                            {
                                result = result.Where(row => row.Field<double>(ef.ElementName) < ef.ElementValue);
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<Nullable<double>>)
                        {
                            // Nullable double keeps the same null handling. A NaN cell still fails
                            // EQUAL here, because GetValueOrDefault returns NaN and the comparison
                            // is false.
                            ElementFilter<Nullable<double>> ef = (ElementFilter<Nullable<double>>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(
                                            delegate (DataRow row)
                                            {
                                                Nullable<double> actual = row.Field<Nullable<double>>(ef.ElementName);
                                                Nullable<double> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() == expected.GetValueOrDefault()
                                                    && actual.HasValue == expected.HasValue;
                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<double> actual = row.Field<Nullable<double>>(ef.ElementName);
                                                Nullable<double> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() != expected.GetValueOrDefault()
                                                    || !(actual.HasValue == expected.HasValue);
                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MAJOR)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<double> actual = row.Field<Nullable<double>>(ef.ElementName);
                                                Nullable<double> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() > expected.GetValueOrDefault()
                                                    && actual.HasValue && expected.HasValue;
                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MINOR)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<double> actual = row.Field<Nullable<double>>(ef.ElementName);
                                                Nullable<double> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() < expected.GetValueOrDefault()
                                                    && actual.HasValue && expected.HasValue;
                                            });
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<float>)
                        {
                            // Float branch, for single-precision columns. The filter value must be
                            // a float, so a double filter built for a float column takes the
                            // double branch and fails the Field<double> cast.
                            ElementFilter<float> ef = (ElementFilter<float>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(row => row.Field<float>(ef.ElementName) == ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(row => row.Field<float>(ef.ElementName) != ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MAJOR)
                            {
                                result = result.Where(row => row.Field<float>(ef.ElementName) > ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MINOR)
                            {
                                result = result.Where(row => row.Field<float>(ef.ElementName) < ef.ElementValue);
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<Nullable<float>>)
                        {
                            // Nullable float follows the same null rules as nullable double.
                            ElementFilter<Nullable<float>> ef = (ElementFilter<Nullable<float>>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<float> actual = row.Field<Nullable<float>>(ef.ElementName);
                                                Nullable<float> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() == expected.GetValueOrDefault()
                                                    && actual.HasValue == expected.HasValue;

                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<float> actual = row.Field<Nullable<float>>(ef.ElementName);
                                                Nullable<float> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() != expected.GetValueOrDefault()
                                                    || !(actual.HasValue == expected.HasValue);

                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MAJOR)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<float> actual = row.Field<Nullable<float>>(ef.ElementName);
                                                Nullable<float> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() > expected.GetValueOrDefault()
                                                    && actual.HasValue && expected.HasValue;

                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MINOR)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<float> actual = row.Field<Nullable<float>>(ef.ElementName);
                                                Nullable<float> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() < expected.GetValueOrDefault()
                                                    && actual.HasValue && expected.HasValue;

                                            });
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<String>)
                        {
                            // String filters are the only ones that read CaseInsensitiveCriteria
                            // and the only ones that accept CONTAINS; they do not accept MAJOR or
                            // MINOR.
                            ElementFilter<String> ef = (ElementFilter<String>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                // Case-insensitive matching upper-cases both sides with the
                                // current culture before comparing. For example, "rome" and "ROME"
                                // both become "ROME" and match.
                                if (ef.CaseInsensitiveCriteria)
                                {
                                    result = result.Where(row => row.Field<String>(ef.ElementName).ToUpper() == ef.ElementValue.ToUpper());
                                }
                                else
                                {
                                    // Without the flag, == on strings is an ordinal,
                                    // case-sensitive comparison, so "Rome" does not match "rome".
                                    // A null cell matches only a null filter value.
                                    result = result.Where(row => row.Field<String>(ef.ElementName) == ef.ElementValue);
                                }
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                if (ef.CaseInsensitiveCriteria)
                                {
                                    result = result.Where(row => row.Field<String>(ef.ElementName).ToUpper() != ef.ElementValue.ToUpper());
                                }
                                else
                                {
                                    result = result.Where(row => row.Field<String>(ef.ElementName) != ef.ElementValue);
                                }
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.CONTAINS)
                            {
                                if (ef.CaseInsensitiveCriteria)
                                {
                                    // With the flag, both strings are upper-cased and Contains
                                    // then runs an ordinal substring search. For example, a cell
                                    // "Via Roma" contains the filter value "roma", because both
                                    // sides become "VIA ROMA" and "ROMA".
                                    result = result.Where(row => row.Field<String>(ef.ElementName).ToUpper().Contains(ef.ElementValue.ToUpper()));
                                }
                                else
                                {
                                    // Ordinal and case-sensitive, so a cell "Via Roma" does not
                                    // contain "roma". An empty filter value is contained in every
                                    // non-null string.
                                    result = result.Where(row => row.Field<String>(ef.ElementName).Contains(ef.ElementValue));
                                }
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<char>)
                        {
                            // Char comparisons use the UTF-16 code unit, so 'a' and 'A' are
                            // different and there is no case-insensitive option.
                            ElementFilter<char> ef = (ElementFilter<char>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(row => row.Field<char>(ef.ElementName) == ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(row => row.Field<char>(ef.ElementName) != ef.ElementValue);
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<Nullable<char>>)
                        {
                            // Nullable char supports only EQUAL and NOT_EQUAL, with the usual rule
                            // that two nulls count as equal.
                            ElementFilter<Nullable<char>> ef = (ElementFilter<Nullable<char>>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<char> actual = row.Field<Nullable<char>>(ef.ElementName);
                                                Nullable<char> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() == expected.GetValueOrDefault()
                                                    && actual.HasValue == expected.HasValue;
                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<char> actual = row.Field<Nullable<char>>(ef.ElementName);
                                                Nullable<char> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() != expected.GetValueOrDefault()
                                                    || !(actual.HasValue == expected.HasValue);

                                            });
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<bool>)
                        {
                            // Bool filters accept only EQUAL and NOT_EQUAL. A DBNull cell in a
                            // bool column needs the Nullable<bool> branch, or Field<bool> throws.
                            ElementFilter<bool> ef = (ElementFilter<bool>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(row => row.Field<bool>(ef.ElementName) == ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(row => row.Field<bool>(ef.ElementName) != ef.ElementValue);
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<Nullable<bool>>)
                        {
                            // A null cell against a false filter value compares false == false but
                            // fails the HasValue test, so EQUAL drops it and NOT_EQUAL keeps it.
                            ElementFilter<Nullable<bool>> ef = (ElementFilter<Nullable<bool>>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<bool> actual = row.Field<Nullable<bool>>(ef.ElementName);
                                                Nullable<bool> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() == expected.GetValueOrDefault()
                                                    && actual.HasValue == expected.HasValue;
                                            });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(
                                            delegate(DataRow row)
                                            {
                                                Nullable<bool> actual = row.Field<Nullable<bool>>(ef.ElementName);
                                                Nullable<bool> expected = ef.ElementValue;
                                                return actual.GetValueOrDefault() != expected.GetValueOrDefault()
                                                    || !(actual.HasValue == expected.HasValue);

                                            });
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<DateTime>)
                        {
                            ElementFilter<DateTime> ef = (ElementFilter<DateTime>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                // DateTime equality compares ticks only and ignores Kind. A local
                                // and a UTC value with the same clock reading therefore count as
                                // equal, and two values a millisecond apart do not.
                                result = result.Where(row => row.Field<DateTime>(ef.ElementName) == ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(row => row.Field<DateTime>(ef.ElementName) != ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MAJOR)
                            {
                                result = result.Where(row => row.Field<DateTime>(ef.ElementName) > ef.ElementValue);
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MINOR)
                            {
                                result = result.Where(row => row.Field<DateTime>(ef.ElementName) < ef.ElementValue);
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else if (elementFilters[i] is ElementFilter<Nullable<DateTime>>)
                        {
                            // Nullable DateTime supports all four comparisons. It tests HasValue
                            // before comparing values, so nulls are never compared by their
                            // defaults.
                            ElementFilter<Nullable<DateTime>> ef = (ElementFilter<Nullable<DateTime>>)elementFilters[i];

                            if (ef.ConditionType == ElementFilterConditionType.EQUAL)
                            {
                                result = result.Where(
                                        delegate(DataRow row)
                                        {
                                            Nullable<DateTime> actual = row.Field<Nullable<DateTime>>(ef.ElementName);
                                            Nullable<DateTime> expected = ef.ElementValue;
                                            // Kept when both are null, or when both are set and
                                            // equal. For example, a null cell against a null
                                            // filter value is kept.
                                            return actual.HasValue == expected.HasValue
                                                && (!actual.HasValue || actual.GetValueOrDefault() == expected.GetValueOrDefault());

                                        });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.NOT_EQUAL)
                            {
                                result = result.Where(
                                        delegate(DataRow row)
                                        {
                                            Nullable<DateTime> actual = row.Field<Nullable<DateTime>>(ef.ElementName);
                                            Nullable<DateTime> expected = ef.ElementValue;
                                            return actual.HasValue != expected.HasValue
                                                || (actual.HasValue && actual.GetValueOrDefault() != expected.GetValueOrDefault());

                                        });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MAJOR)
                            {
                                result = result.Where(
                                        delegate(DataRow row)
                                        {
                                            Nullable<DateTime> actual = row.Field<Nullable<DateTime>>(ef.ElementName);
                                            Nullable<DateTime> expected = ef.ElementValue;
                                            // A null on either side drops the row at once for
                                            // MAJOR. For example, a cell with no date is never
                                            // "after" a given date.
                                            if (!(actual.HasValue && expected.HasValue))
                                            {
                                                return false;
                                            }

                                            return (actual.GetValueOrDefault() > expected.GetValueOrDefault());

                                        });
                            }
                            else if (ef.ConditionType == ElementFilterConditionType.MINOR)
                            {
                                result = result.Where(
                                        delegate(DataRow row)
                                        {
                                            Nullable<DateTime> actual = row.Field<Nullable<DateTime>>(ef.ElementName);
                                            Nullable<DateTime> expected = ef.ElementValue;
                                            // The same early exit applies to MINOR, so a null
                                            // filter value drops every row.
                                            if (!(actual.HasValue && expected.HasValue))
                                            {
                                                return false;
                                            }

                                            return (actual.GetValueOrDefault() < expected.GetValueOrDefault());

                                        });
                            }
                            else
                            {
                                throw new Exception(ElementFilter_InvalidConditionType_ErrorMessage);
                            }
                        }
                        else
                        {
                            // An item of any other type, such as ElementFilter<byte>,
                            // ElementFilter<DateTimeOffset> or a non-filter object, ends the call
                            // with the invalid cast message.
                            throw new Exception(ElementFilter_InvalidCast_ErrorMessage);
                        }
                    }
                }

                // Evaluate the sorting conditions ...
                if (elementSorts != null)
                {
                    // Each sort calls OrderBy or OrderByDescending on the result so far, which
                    // re-sorts the whole sequence. Enumerable ordering is stable, so the last sort
                    // in the list becomes the primary key and earlier sorts decide only among
                    // ties. For example, the list [Name, Age] yields rows ordered by Age, with
                    // equal ages kept in Name order.
                    for (int i = 0; i < elementSorts.Count; i++)
                    {
                        // Sorts dispatch on the closed generic type just as filters do. A column
                        // that may hold DBNull needs the Nullable variant, or Field<T> throws
                        // while sorting.
                        if (elementSorts[i] is ElementSort<Int32>)
                        {
                            // es is declared inside the loop body, so each key selector captures
                            // its own sort item until the ordering actually runs.
                            ElementSort<Int32> es = (ElementSort<Int32>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // The key comes from Field<Int32>, so the column must be declared
                                // Int32, as with the filters.
                                result = result.OrderBy(row => row.Field<Int32>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<Int32>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<Nullable<Int32>>)
                        {
                            ElementSort<Nullable<Int32>> es = (ElementSort<Nullable<Int32>>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // The default comparer for Nullable puts null before any value, so
                                // ascending order lists null cells first and descending order
                                // lists them last.
                                result = result.OrderBy(row => row.Field<Nullable<Int32>>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<Nullable<Int32>>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<Int16>)
                        {
                            ElementSort<Int16> es = (ElementSort<Int16>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // Short columns sort numerically by value.
                                result = result.OrderBy(row => row.Field<Int16>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<Int16>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<Nullable<Int16>>)
                        {
                            ElementSort<Nullable<Int16>> es = (ElementSort<Nullable<Int16>>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // Null Int16 cells sort first in ascending order.
                                result = result.OrderBy(row => row.Field<Nullable<Int16>>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<Nullable<Int16>>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<Int64>)
                        {
                            ElementSort<Int64> es = (ElementSort<Int64>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // Int64 keys need an Int64 column, matching the filter rule.
                                result = result.OrderBy(row => row.Field<Int64>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<Int64>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<Nullable<Int64>>)
                        {
                            ElementSort<Nullable<Int64>> es = (ElementSort<Nullable<Int64>>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // Null Int64 cells sort first in ascending order and last in
                                // descending order.
                                result = result.OrderBy(row => row.Field<Nullable<Int64>>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<Nullable<Int64>>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<Guid>)
                        {
                            ElementSort<Guid> es = (ElementSort<Guid>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // Guid keys are ordered by Guid.CompareTo, which compares the
                                // internal fields and not the hexadecimal text.
                                result = result.OrderBy(row => row.Field<Guid>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<Guid>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<Nullable<Guid>>)
                        {
                            ElementSort<Nullable<Guid>> es = (ElementSort<Nullable<Guid>>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // Null Guid cells sort ahead of every Guid in ascending order.
                                result = result.OrderBy(row => row.Field<Nullable<Guid>>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<Nullable<Guid>>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<DateTime>)
                        {
                            ElementSort<DateTime> es = (ElementSort<DateTime>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // DateTime keys are compared by ticks, regardless of Kind.
                                result = result.OrderBy(row => row.Field<DateTime>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<DateTime>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<Nullable<DateTime>>)
                        {
                            ElementSort<Nullable<DateTime>> es = (ElementSort<Nullable<DateTime>>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // Rows without a date come first in ascending order.
                                result = result.OrderBy(row => row.Field<Nullable<DateTime>>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<Nullable<DateTime>>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<bool>)
                        {
                            ElementSort<bool> es = (ElementSort<bool>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // False sorts before true in ascending order.
                                result = result.OrderBy(row => row.Field<bool>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<bool>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<Nullable<bool>>)
                        {
                            ElementSort<Nullable<bool>> es = (ElementSort<Nullable<bool>>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // Ascending order is null, then false, then true.
                                result = result.OrderBy(row => row.Field<Nullable<bool>>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<Nullable<bool>>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<char>)
                        {
                            ElementSort<char> es = (ElementSort<char>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // Char keys sort by UTF-16 code unit, so every uppercase ASCII
                                // letter comes before every lowercase one.
                                result = result.OrderBy(row => row.Field<char>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<char>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<Nullable<char>>)
                        {
                            ElementSort<Nullable<char>> es = (ElementSort<Nullable<char>>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // Null char cells sort first in ascending order.
                                result = result.OrderBy(row => row.Field<Nullable<char>>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<Nullable<char>>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<String>)
                        {
                            ElementSort<String> es = (ElementSort<String>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // String keys use the default comparer, which compares with the
                                // current culture rather than ordinally and puts null strings
                                // first. The ordering can therefore differ between machines with
                                // different culture settings.
                                result = result.OrderBy(row => row.Field<String>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<String>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<Decimal>)
                        {
                            ElementSort<Decimal> es = (ElementSort<Decimal>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // Decimal keys sort by exact numeric value.
                                result = result.OrderBy(row => row.Field<Decimal>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<Decimal>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<Nullable<Decimal>>)
                        {
                            ElementSort<Nullable<Decimal>> es = (ElementSort<Nullable<Decimal>>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // Null Decimal cells sort first in ascending order.
                                result = result.OrderBy(row => row.Field<Nullable<Decimal>>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<Nullable<Decimal>>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<double>)
                        {
                            ElementSort<double> es = (ElementSort<double>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // Double keys use the default comparer, which sorts NaN before
                                // every other number, including negative infinity.
                                result = result.OrderBy(row => row.Field<double>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<double>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<Nullable<double>>)
                        {
                            ElementSort<Nullable<double>> es = (ElementSort<Nullable<double>>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // With nullable doubles, null sorts first and NaN second, before
                                // every other number.
                                result = result.OrderBy(row => row.Field<Nullable<double>>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<Nullable<double>>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<float>)
                        {
                            ElementSort<float> es = (ElementSort<float>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // Float keys follow the same rules as double keys.
                                result = result.OrderBy(row => row.Field<float>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<float>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else if (elementSorts[i] is ElementSort<Nullable<float>>)
                        {
                            ElementSort<Nullable<float>> es = (ElementSort<Nullable<float>>)elementSorts[i];

                            if (es.SortDirection == ElementSortDirection.ASCENDING)
                            {
                                // Null float cells sort first in ascending order.
                                result = result.OrderBy(row => row.Field<Nullable<float>>(es.ElementName));
                            }
                            else if (es.SortDirection == ElementSortDirection.DESCENDING)
                            {
                                result = result.OrderByDescending(row => row.Field<Nullable<float>>(es.ElementName));
                            }
                            else
                            {
                                throw new Exception(ElementSort_InvalidSortDirection_ErrorMessage);
                            }
                        }
                        else
                        {
                            // A sort of an unhandled type, such as ElementSort<byte>, throws the
                            // invalid cast message. Any filters built earlier are dropped with the
                            // query.
                            throw new Exception(ElementSort_InvalidCast_ErrorMessage);
                        }
                    }
                }

                // Create the result table ...
                if (result != null && result.Count() > 0)
                {
                    // Count runs every filter and sort once, and CopyToDataTable runs them again
                    // to build a new table in the sorted order. The check is needed because
                    // CopyToDataTable throws on an empty sequence, so an empty result returns
                    // null.
                    elements = result.CopyToDataTable();
                }
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            if (data != null)
            {
                data.Dispose();
            }
        }

        // null when the streams produced no table or when the filters removed every row.
        return elements;
    }

    /// <summary>
    /// Adds the rows of elementsToInsert to tableSource and writes the combined table to the two
    /// streams. Before any change, it refuses rows whose "Id", read as T, already exists in the
    /// source. When tableSource is null or has no rows, elementsToInsert itself is written instead.
    /// The caller is expected to have read tableSource from these same streams.
    /// </summary>
    public static void InsertElementsByCheckingId<T>(Stream dataStream, Stream schemaStream, DataTable tableSource, DataTable elementsToInsert)
    {
        // T is the .NET type of the "Id" column. It has to be accepted by CheckIdType, and it must
        // also match the column exactly, or the Field<T> calls in the join throw
        // InvalidCastException.
        Type T_Type = typeof(T);
        if (!CheckIdType(T_Type))
        {
            throw new Exception(Invalid_IdType_ErrorMessage);
        }

        if (dataStream == null)
        {
            throw new Exception(DataStream_IsNull_ErrorMessage);
        }

        if (schemaStream == null)
        {
            throw new Exception(SchemaStream_IsNull_ErrorMessage);
        }

        if (elementsToInsert == null)
        {
            throw new Exception(ElementsToInsert_IsNull_ErrorMessage);
        }

        // tableSource may be null, which means an empty store, but when it is given it needs a
        // name for WriteXml.
        if (tableSource != null)
        {
            if (tableSource.TableName == null || tableSource.TableName.Trim() == "")
            {
                throw new Exception(ElementFilter_InvalidTableName_ErrorMessage);
            }
        }

        // The insert table must be named even in the empty-source branch, because its name becomes
        // the element name written to the data stream.
        if (elementsToInsert.TableName == null || elementsToInsert.TableName.Trim() == "")
        {
            throw new Exception(ElementFilter_InvalidTableName_ErrorMessage);
        }

        try
        {
            // In case the table source is empty ...
            if (tableSource == null || tableSource.Rows.Count == 0)
            {
                // Return the table source ...
                elementsToInsert.WriteXmlSchema(schemaStream);
                // In this branch the streams are not truncated, so the schema and data are written
                // from each stream's current position. The caller is expected to pass empty
                // streams here.
                elementsToInsert.WriteXml(dataStream);
            }
            else
            {
                // Checking it is not any duplicated Id ...
                var resultDuplicatedId = from A in tableSource.AsEnumerable()
                                         join B in elementsToInsert.AsEnumerable()
                                         on A.Field<T>("Id") equals B.Field<T>("Id")
                                         select new { A = A, B = B };
                // The join pairs every source row with every inserted row that has the same Id.
                // For example, a source with Ids 1, 2, 3 and an insert with Ids 3, 4 gives one
                // pair, so the call fails. Because this runs before ImportRow, tableSource is left
                // unchanged on failure.
                if (resultDuplicatedId.Count() > 0)
                {
                    throw new Exception(DuplicateId_ErrorMessage);
                }

                // Copy the elements to insert into the table source ...
                if (elementsToInsert.Rows.Count > 0)
                {
                    // ImportRow copies each row's values and row state into tableSource. The rows
                    // in elementsToInsert are not moved, so they stay in their own table.
                    for (int i = 0; i < elementsToInsert.Rows.Count; i++)
                    {
                        tableSource.ImportRow(elementsToInsert.Rows[i]);
                    }
                }

                // Clear the data and schema streams ...
                dataStream.SetLength(0);
                // SetLength(0) discards the old content so the rewritten table replaces it rather
                // than being appended. The streams therefore need to support both seeking and
                // writing, or SetLength throws.
                dataStream.Flush();
                schemaStream.SetLength(0);
                schemaStream.Flush();

                // Return the table source ...
                tableSource.WriteXml(dataStream);
                // After this call the caller's tableSource DataTable holds the inserted rows as
                // well, because the rows were imported into that same object.
                tableSource.WriteXmlSchema(schemaStream);
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the duplicate check, the join casts or the stream calls reach the
            // caller. If the failure comes after ImportRow, tableSource already holds the new rows
            // even though the streams may be incomplete.
            throw ex;
        }
    }

    /// <summary>
    /// Copies every column of each row in elementsToUpdate onto the tableSource row with the same
    /// "Id", read as T, and then rewrites both streams with the whole source table. Rows of
    /// elementsToUpdate whose Id is not in the source are ignored. Source rows with no matching
    /// update keep their values.
    /// </summary>
    public static void UpdateElementsById<T>(Stream dataStream, Stream schemaStream, DataTable tableSource, DataTable elementsToUpdate)
    {
        // As with insert, T must be an accepted id type and must match the Id column's declared
        // type exactly.
        Type T_Type = typeof(T);
        if (!CheckIdType(T_Type))
        {
            throw new Exception(Invalid_IdType_ErrorMessage);
        }

        if (dataStream == null)
        {
            throw new Exception(DataStream_IsNull_ErrorMessage);
        }

        if (schemaStream == null)
        {
            throw new Exception(SchemaStream_IsNull_ErrorMessage);
        }

        // An updates table must always be given, even when it has no rows. An empty updates table
        // changes nothing, but the source is still rewritten.
        if (elementsToUpdate == null)
        {
            throw new Exception(ElementsToUpdate_IsNull_ErrorMessage);
        }

        if (tableSource != null)
        {
            if (tableSource.TableName == null || tableSource.TableName.Trim() == "")
            {
                throw new Exception(ElementFilter_InvalidTableName_ErrorMessage);
            }
        }

        if (elementsToUpdate.TableName == null || elementsToUpdate.TableName.Trim() == "")
        {
            throw new Exception(ElementFilter_InvalidTableName_ErrorMessage);
        }

        try
        {
            // In case the table source is empty ...
            if (tableSource == null || tableSource.Rows.Count == 0)
            {
                // No stored id can match: an empty table is written ...
                DataTable empty = elementsToUpdate.Clone();
                // An empty clone has the columns and name of elementsToUpdate but no rows. Its
                // schema and an empty row set are written at the streams' current positions,
                // without truncating them.
                empty.WriteXmlSchema(schemaStream);
                empty.WriteXml(dataStream);
            }
            else
            {
                // Updated the elements ...
                var resultJoin = from A in tableSource.AsEnumerable()
                                 join B in elementsToUpdate.AsEnumerable()
                                 on A.Field<T>("Id") equals B.Field<T>("Id")
                                 select new { A = A, B = B };
                // The join is an inner join, so only Ids present in both tables produce pairs. If
                // the updates table holds the same Id twice, that source row is written twice, and
                // the later update row's values win.
                foreach (var joinResult in resultJoin)
                {
                    foreach (DataColumn column in elementsToUpdate.Columns)
                    {
                        // Columns are matched by name, so every column of elementsToUpdate must
                        // exist in tableSource, or the indexer throws. Source columns missing from
                        // the updates table keep their values. For example, a source row Id 7,
                        // Name "a", Price 2 updated with Id 7, Name "b" ends as Id 7, Name "b",
                        // Price 2.
                        joinResult.A[column.ColumnName] = joinResult.B[column.ColumnName];
                    }
                }

                // Clear the data and schema streams ...
                dataStream.SetLength(0);
                // The old content is removed before writing, so a shorter result does not leave
                // trailing bytes from the previous XML.
                dataStream.Flush();
                schemaStream.SetLength(0);
                schemaStream.Flush();

                // Return the table source ...
                tableSource.WriteXml(dataStream);
                // The caller's tableSource object now holds the updated values, because its rows
                // were changed in place.
                tableSource.WriteXmlSchema(schemaStream);
            }
        }
        catch (Exception ex)
        {
            // Errors from the join casts, missing columns or the stream calls reach the caller,
            // and rows already changed stay changed in tableSource.
            throw ex;
        }
    }

    /// <summary>
    /// Writes tableSource, minus every row whose "Id" appears in elementsToDelete, back to both
    /// streams. The kept rows are selected with a DataView row filter and copied into a new table,
    /// so the caller's tableSource object keeps all of its rows. T is checked as an id type and
    /// also decides whether ids are written as Guid literals.
    /// </summary>
    public static void DeleteElementsById<T>(Stream dataStream, Stream schemaStream, DataTable tableSource, DataTable elementsToDelete)
    {
        Type T_Type = typeof(T);
        if (!CheckIdType(T_Type))
        {
            throw new Exception(Invalid_IdType_ErrorMessage);
        }

        if (dataStream == null)
        {
            throw new Exception(DataStream_IsNull_ErrorMessage);
        }

        if (schemaStream == null)
        {
            throw new Exception(SchemaStream_IsNull_ErrorMessage);
        }

        // The table of rows to delete must be given. An empty one leaves the filter text empty,
        // which keeps every row.
        if (elementsToDelete == null)
        {
            throw new Exception(ElementsToDelete_IsNull_ErrorMessage);
        }

        if (tableSource != null)
        {
            if (tableSource.TableName == null || tableSource.TableName.Trim() == "")
            {
                throw new Exception(ElementFilter_InvalidTableName_ErrorMessage);
            }
        }

        if (elementsToDelete.TableName == null || elementsToDelete.TableName.Trim() == "")
        {
            throw new Exception(ElementFilter_InvalidTableName_ErrorMessage);
        }

        try
        {
            // In case the table source is empty ...
            if (tableSource == null || tableSource.Rows.Count == 0)
            {
                // Nothing is stored, so nothing is left: an empty table is written ...
                DataTable empty = elementsToDelete.Clone();
                // As in UpdateElementsById, a row-less clone is written at the streams' current
                // positions without truncating them.
                empty.WriteXmlSchema(schemaStream);
                empty.WriteXml(dataStream);
            }
            else
            {
                // Create the filter condition ...
                DataView dataView = new DataView(tableSource);
                // The filter text is built up as one "Id <> value" clause per row to delete,
                // joined with AND, so a row survives only when its Id differs from every listed
                // Id.
                String rowFilter = "";
                // Only the "Id" column of each row is read, so the delete table may carry any
                // other columns.
                foreach (DataRow elementToDelete in elementsToDelete.Rows)
                {
                    // Single quotes are doubled because a quote inside a quoted literal in a
                    // DataView filter is written as two quotes. For example, the Id O'Neil becomes
                    // O''Neil before it is wrapped in quotes.
                    String idValue = elementToDelete["Id"].ToString().Replace("'", "''");
                    // A Guid id is converted to compare as one; the other id types take the
                    // quoted text, which the filter converts to the column's type.
                    String idLiteral = T_Type == typeof(Guid) ? "CONVERT('{" + idValue + "}','System.Guid')" : "'" + idValue + "'";
                    // The first clause is added without a leading AND. For example, Ids 3 and 7
                    // give "Id <> '3' AND Id <> '7'", and a source with Ids 1, 3, 5, 7 keeps 1 and
                    // 5.
                    if (rowFilter == "")
                    {
                        rowFilter = rowFilter + "Id <> " + idLiteral;
                    }
                    else
                    {
                        rowFilter = rowFilter + " AND Id <> " + idLiteral;
                    }
                }
                // Setting RowFilter parses the expression at once. If the source has no Id column,
                // or a literal cannot be converted to the column's type, the call fails here.
                dataView.RowFilter = rowFilter;
                // ToTable copies the visible rows into a new table. Only this method's local
                // variable is reassigned, so the caller's DataTable is not changed.
                tableSource = dataView.ToTable();

                // Clear the data and schema streams ...
                dataStream.SetLength(0);
                // The streams are emptied only after the filtered table has been built, so a
                // failure while filtering leaves them as they were.
                dataStream.Flush();
                schemaStream.SetLength(0);
                schemaStream.Flush();

                // Return the table source ...
                tableSource.WriteXml(dataStream);
                // What is written is the filtered copy, so the stored XML shrinks by the deleted
                // rows while the caller's tableSource still holds them.
                tableSource.WriteXmlSchema(schemaStream);
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
    #endregion

    #region Public Classes
    /// <summary>
    /// One row condition for GetElementsByFilters. The type argument has to match the schema type
    /// of the named column, since it selects both the Field&lt;T&gt; accessor and the null
    /// handling: for example, ElementFilter&lt;Nullable&lt;Int32&gt;&gt; for an Int32 column that
    /// may be empty.
    /// </summary>
    public class ElementFilter<T>
    {
        /// <summary>
        /// Defaults to case-sensitive matching.
        /// </summary>
        private bool _caseInsensitiveCriteria = false;

        /// <summary>
        /// Name of the column to test, passed directly to DataRow.Field&lt;T&gt;. An unknown name
        /// throws when the query runs, not when the filter is added.
        /// </summary>
        public string ElementName
        {
            get;
            set;
        }

        /// <summary>
        /// Value that each row's column is compared with. For the nullable types, a null here
        /// matches only null cells under EQUAL and matches nothing under MAJOR or MINOR.
        /// </summary>
        public T ElementValue
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to EQUAL, the first enum member, when it is never set. It must be supported by
        /// the type argument, or the whole query fails.
        /// </summary>
        public ElementFilterConditionType ConditionType
        {
            get;
            set;
        }

        /// <summary>
        /// Read only by the String branch, where it switches EQUAL, NOT_EQUAL and CONTAINS to
        /// compare upper-cased copies of both sides.
        /// </summary>
        public bool CaseInsensitiveCriteria
        {
            get { return _caseInsensitiveCriteria; }
            set { _caseInsensitiveCriteria = value; }
        }
    }

    /// <summary>
    /// One ordering key for GetElementsByFilters. The type argument selects the Field&lt;T&gt;
    /// accessor used as the sort key, and its position in the list decides its priority: later
    /// items outrank earlier ones.
    /// </summary>
    public class ElementSort<T>
    {
        /// <summary>
        /// New sorts are ascending unless SortDirection is set.
        /// </summary>
        private ElementSortDirection _sortDirection = ElementSortDirection.ASCENDING;
        /// <summary>
        /// Defaults to true, unlike ElementFilter, where it defaults to false.
        /// </summary>
        private bool _caseInsensitiveCriteria = true;

        /// <summary>
        /// Column whose value becomes the sort key. It is read through Field&lt;T&gt; for every
        /// row, so a DBNull cell needs a Nullable type argument.
        /// </summary>
        public string ElementName
        {
            get;
            set;
        }

        public T ElementValue
        {
            get;
            set;
        }

        /// <summary>
        /// ASCENDING maps to OrderBy and DESCENDING to OrderByDescending. Any other value cast into
        /// the enum makes GetElementsByFilters throw the invalid sort direction message.
        /// </summary>
        public ElementSortDirection SortDirection
        {
            get { return _sortDirection; }
            set { _sortDirection = value; }
        }

        public bool CaseInsensitiveCriteria
        {
            get { return _caseInsensitiveCriteria; }
            set { _caseInsensitiveCriteria = value; }
        }
    }
    #endregion
}
