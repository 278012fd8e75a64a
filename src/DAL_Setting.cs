/*
 * Reads and writes Setting<T> records kept in Settings.xml with its schema Settings.xsd, both held
 * in the store that Common.GetIsolateStorageFile returns. XmlConnector gives back DataTables, and
 * each row becomes a Setting<T>. Every method opens the store and both files itself, passes the
 * streams to XmlConnector, and closes the two streams and then the store in a finally block, so
 * nothing stays open between calls. The readers open with FileMode.Open and give null when nothing
 * is found. Insert, Update and Delete first load all stored items through GetAll, then reopen both
 * files with FileMode.OpenOrCreate and hand XmlConnector the current contents and the caller's
 * items as two tables.
 */
using System;
using System.Data;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Web;

namespace SharePointBySql
{
    /// <summary>
    /// Carries only a message, which goes straight to the base Exception; with no access modifier
    /// it is visible only inside this assembly.
    /// </summary>
    class ReadOnlyFieldException : Exception
    {
        public ReadOnlyFieldException(string msg)
            : base(msg)
        {
        }
    }
    
    /// <summary>
    /// Has only static methods and keeps no state between calls. T is used here only as the type
    /// argument of Setting&lt;T&gt;, so every instantiation works on the same two files.
    /// </summary>
    public class DAL_Setting<T>
    {
        /// <summary>
        /// 透過 ID 進行搜尋
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Setting<T> GetById(object id)
        {
            // Stays null if any step below throws. The empty catch turns every failure into a null
            // return, whether the file is missing, the data can't be read, or no row matches.
            Setting<T> item = null;

            IsolatedStorageFileStream dataFileStream = null;
            IsolatedStorageFileStream schemaFileStream = null;
            IsolatedStorageFile isf = null;
            try
            {
                isf = Common.GetIsolateStorageFile();
                dataFileStream = new IsolatedStorageFileStream("Settings.xml", FileMode.Open, isf);
                schemaFileStream = new IsolatedStorageFileStream("Settings.xsd", FileMode.Open, isf);

                DataTable dt = XmlConnector.GetElementById(dataFileStream, schemaFileStream, id);
                // Only the first row is used; if several rows come back, the rest are ignored.
                item = new Setting<T>(dt.Rows[0]);
            }
            catch
            {
            }
            finally
            {
                // Each variable is checked because an exception while opening leaves the later
                // ones null. The streams are closed before the store they were opened in.
                if (dataFileStream != null)
                {
                    dataFileStream.Close();
                }
                if (schemaFileStream != null)
                {
                    schemaFileStream.Close();
                }
                if (isf != null)
                {
                    isf.Close();
                }

            }
            return item;
        }
        
        /// <summary>
        /// 取得整個項目列表
        /// </summary>
        /// <returns></returns>
        public static List<Setting<T>> GetAll()
        {
            // The list stays null until the first row is added. Callers therefore get null, not an
            // empty list, when there are no rows or no file. A file that can't be read throws, so
            // that the write methods, which start from this list, never overwrite it.
            List<Setting<T>> itemList = null;

            IsolatedStorageFileStream dataFileStream = null;
            IsolatedStorageFileStream schemaFileStream = null;
            IsolatedStorageFile isf = null;
            try
            {
                isf = Common.GetIsolateStorageFile();
                dataFileStream = new IsolatedStorageFileStream("Settings.xml", FileMode.Open, isf);
                schemaFileStream = new IsolatedStorageFileStream("Settings.xsd", FileMode.Open, isf);

                // A null table is treated like an empty one and leaves the list null.
                DataTable dt = XmlConnector.GetAllElements(dataFileStream, schemaFileStream);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (itemList == null)
                        {
                            itemList = new List<Setting<T>>();
                        }
                        itemList.Add(new Setting<T>(dr));
                    }
                }
            }
            catch (FileNotFoundException)
            {
            }
            finally
            {
                if (dataFileStream != null)
                {
                    dataFileStream.Close();
                }
                if (schemaFileStream != null)
                {
                    schemaFileStream.Close();
                }
                if (isf != null)
                {
                    isf.Close();
                }

            }
            return itemList;
        }
        
        /// <summary>
        /// 透過elementFilters進行搜尋
        /// </summary>
        /// <param name="elementFilters"></param>
        /// <param name="elementSorts"></param>
        /// <returns></returns>
        public static List<Setting<T>> GetByElementFilters(System.Collections.ArrayList elementFilters, System.Collections.ArrayList elementSorts)
        {
            // A failed read and a result with no matches both give null rather than an empty
            // list.
            List<Setting<T>> itemList = null;

            IsolatedStorageFileStream dataFileStream = null;
            IsolatedStorageFileStream schemaFileStream = null;
            IsolatedStorageFile isf = null;
            try
            {
                isf = Common.GetIsolateStorageFile();
                dataFileStream = new IsolatedStorageFileStream("Settings.xml", FileMode.Open, isf);
                schemaFileStream = new IsolatedStorageFileStream("Settings.xsd", FileMode.Open, isf);

                // The filter and sort lists are passed through unchanged; this method does not
                // look at their contents.
                DataTable dt = XmlConnector.GetElementsByFilters(dataFileStream, schemaFileStream, elementFilters, elementSorts);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (itemList == null)
                        {
                            itemList = new List<Setting<T>>();
                        }
                        itemList.Add(new Setting<T>(dr));
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (dataFileStream != null)
                {
                    dataFileStream.Close();
                }
                if (schemaFileStream != null)
                {
                    schemaFileStream.Close();
                }
                if (isf != null)
                {
                    isf.Close();
                }

            }
            return itemList;
        }

        #region 改寫部分
        /// <summary>
        /// 批次寫入
        /// </summary>
        /// <param name="items"></param>
        public static void Insert(List<Setting<T>> items)
        {
            IsolatedStorageFileStream dataFileStream = null;
            IsolatedStorageFileStream schemaFileStream = null;
            IsolatedStorageFile isf = null;

            DataTable toCheck = null;
            DataTable toRead = null;

            // The items are converted before any stream is opened, so a failure in the conversion
            // leaves both files untouched.
            toCheck = Common.GetDatatableFromItemList(items);
            // The name is set after conversion, replacing whatever name GetDatatableFromItemList
            // gave the table; toRead below gets the same name, so both tables reach XmlConnector
            // named alike.
            toCheck.TableName = "Settings"; //rename datatable name

            // The current contents are read through GetAll before this method opens its own
            // streams, so the file is never open twice at once. GetAll returns null when the file
            // is missing or empty, so toRead is built from that null list; an unreadable file
            // throws there and is left as it is.
            toRead = Common.GetDatatableFromItemList(DAL_Setting<T>.GetAll());
            toRead.TableName = "Settings"; //rename datatable name

            try
            {
                isf = Common.GetIsolateStorageFile();
                // OpenOrCreate, unlike the Open used by the readers, lets the first insert create
                // both files when they don't exist yet. In that case GetAll above has already
                // returned null.
                dataFileStream = new IsolatedStorageFileStream("Settings.xml", FileMode.OpenOrCreate, isf);
                schemaFileStream = new IsolatedStorageFileStream("Settings.xsd", FileMode.OpenOrCreate, isf);

                // toRead holds everything stored so far and toCheck holds the new items; both go
                // to XmlConnector in one call together with the open streams.
                XmlConnector.InsertElementsByCheckingId<System.String>(dataFileStream, schemaFileStream, toRead, toCheck);
            }
            catch (Exception ex)
            {
                // Any failure reaches the caller only after the finally block has closed both
                // streams and the store.
                throw ex;
            }
            finally
            {
                if (dataFileStream != null)
                {
                    dataFileStream.Close();
                }
                if (schemaFileStream != null)
                {
                    schemaFileStream.Close();
                } if (isf != null)
                {
                    isf.Close();
                }
            }
        }

        /// <summary>
        /// 批次更新
        /// </summary>
        /// <param name="items"></param>
        public static void Update(List<Setting<T>> items)
        {
            IsolatedStorageFileStream dataFileStream = null;
            IsolatedStorageFileStream schemaFileStream = null;
            IsolatedStorageFile isf = null;

            DataTable toCheck = null;
            DataTable toRead = null;

            toCheck = Common.GetDatatableFromItemList(items);
            toCheck.TableName = "Settings"; //rename datatable name

            // As in Insert, the whole current contents are read through GetAll before this method
            // opens its own streams. An unreadable file therefore throws here, before anything is
            // opened for writing.
            toRead = Common.GetDatatableFromItemList(DAL_Setting<T>.GetAll());
            toRead.TableName = "Settings"; //rename datatable name

            try
            {
                isf = Common.GetIsolateStorageFile();
                dataFileStream = new IsolatedStorageFileStream("Settings.xml", FileMode.OpenOrCreate, isf);
                schemaFileStream = new IsolatedStorageFileStream("Settings.xsd", FileMode.OpenOrCreate, isf);

                // The same two tables and streams are used as in Insert; only the XmlConnector
                // call differs.
                XmlConnector.UpdateElementsById<System.String>(dataFileStream, schemaFileStream, toRead, toCheck);
            }
            catch (Exception ex)
            {
                // The exception is passed on after the finally block has closed the streams and
                // the store.
                throw ex;
            }
            finally
            {
                if (dataFileStream != null)
                {
                    dataFileStream.Close();
                }
                if (schemaFileStream != null)
                {
                    schemaFileStream.Close();
                } if (isf != null)
                {
                    isf.Close();
                }
            }
        }

        /// <summary>
        /// 批次刪除
        /// </summary>
        /// <param name="items"></param>
        public static void Delete(List<Setting<T>> items)
        {
            IsolatedStorageFileStream dataFileStream = null;
            IsolatedStorageFileStream schemaFileStream = null;
            IsolatedStorageFile isf = null;

            DataTable toCheck = null;
            DataTable toRead = null;

            toCheck = Common.GetDatatableFromItemList(items);
            toCheck.TableName = "Settings"; //rename datatable name

            // The current contents are loaded first, for the same reason as in Insert and Update,
            // so the file is never open twice at once.
            toRead = Common.GetDatatableFromItemList(DAL_Setting<T>.GetAll());
            toRead.TableName = "Settings"; //rename datatable name
          
            try
            {
                isf = Common.GetIsolateStorageFile();
                dataFileStream = new IsolatedStorageFileStream("Settings.xml", FileMode.OpenOrCreate, isf);
                // Because of OpenOrCreate, deleting when the files are missing still creates both
                // files before XmlConnector is called.
                schemaFileStream = new IsolatedStorageFileStream("Settings.xsd", FileMode.OpenOrCreate, isf);

                // The full stored contents and the items to remove are handed over together, in
                // the same order of arguments as in Insert and Update.
                XmlConnector.DeleteElementsById<System.String>(dataFileStream, schemaFileStream, toRead, toCheck);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Cleanup runs whether the delete succeeded or threw, closing whatever was opened
                // before the failure.
                if (dataFileStream != null)
                {
                    dataFileStream.Close();
                }
                if (schemaFileStream != null)
                {
                    schemaFileStream.Close();
                } if (isf != null)
                {
                    isf.Close();
                }
            }
        }        
        #endregion
    }
}
