using System;
using System.Collections.Generic;
using System.Data;
using System.IO.IsolatedStorage;

namespace SharePointBySql
{
    class Common
    {
        // the per-user store that holds Settings.xml and Settings.xsd
        public static IsolatedStorageFile GetIsolateStorageFile()
        {
            return IsolatedStorageFile.GetUserStoreForAssembly();
        }

        // to convert settings into the table that XmlConnector reads and writes
        public static DataTable GetDatatableFromItemList<T>(List<Setting<T>> items)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Id", typeof(System.String));
            dt.Columns.Add("Value", typeof(System.String));
            if (items != null)
            {
                foreach (Setting<T> item in items)
                {
                    dt.Rows.Add(item.Id, item.Value);
                }
            }
            return dt;
        }
    }
}
