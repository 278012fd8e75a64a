using System;
using System.Data.SqlClient;

namespace SharePointBySql
{
    public class Setting<T>
    {
        public string Id { get { return _id; } set { _id = value; } }
        public string Value { get { return _value; } set { _value = value; } }

        private string _id;
        private string _value;

        /// <summary>
        /// A null row leaves both fields null; a DBNull cell becomes an empty string, which
        /// GetValue treats the same as no value.
        /// </summary>
        public Setting(System.Data.DataRow row)
        {
            if (row != null)
            {
                if (row["Id"] != null) _id = row["Id"].ToString();
                if (row["Value"] != null) _value = row["Value"].ToString(); 
            }
        }

        public T GetValue()
        {
            T result = default(T);
            if (!String.IsNullOrEmpty(_value))
            {
                // Parses the text as T, so "42" with T as int gives 42; text that cannot be parsed
                // throws instead of returning the default.
                result = (T)Convert.ChangeType(_value, typeof(T));
            }
            return result;
        }
    }
}
