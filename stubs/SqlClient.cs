// Stand-in for System.Data.SqlClient, the SQL Server client: the members the program calls,
// compiled into it so that they take the place of System.Data's (warning CS0436). The work goes to
// SQLite through Mono.Data.Sqlite. The connection string's Data Source and Initial Catalog pick a
// database file in the folder that the environment variable SPBYSQL_DATA names (default: the
// system temp folder). Only the T-SQL spellings SQLite lacks are rewritten: nvarchar(max) and
// int IDENTITY(seed,1) (an auto-numbered key starting at seed; SQLite steps by 1 only). Errors
// reach the caller as SQLite's exceptions.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        internal SqliteConnection connection;

        public SqlConnection() { }

        public SqlConnection(string connectionString) { ConnectionString = connectionString; }

        public string ConnectionString { get; set; }

        public void Open()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            object server, database;
            builder.TryGetValue("Data Source", out server);
            builder.TryGetValue("Initial Catalog", out database);
            string name = Regex.Replace(server + "_" + database, @"[^\w.-]", "_") + ".sqlite";
            string folder = Environment.GetEnvironmentVariable("SPBYSQL_DATA");
            connection = new SqliteConnection("Data Source=" + Path.Combine(String.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder, name));
            connection.Open();
        }

        public void Close()
        {
            if (connection != null) connection.Close();
            connection = null;
        }

        public void Dispose() { Close(); }
    }

    public class SqlParameterCollection
    {
        internal List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();

        public void AddWithValue(string parameterName, object value)
        {
            values.Add(new KeyValuePair<string, object>(parameterName, value));
        }
    }

    public class SqlCommand : IDisposable
    {
        public SqlCommand() { Parameters = new SqlParameterCollection(); }

        public SqlCommand(string cmdText, SqlConnection connection) : this()
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public SqlConnection Connection { get; set; }

        public SqlParameterCollection Parameters { get; private set; }

        internal SqliteCommand ToSqlite()
        {
            string text = Regex.Replace(CommandText, @"nvarchar\s*\(\s*max\s*\)", "nvarchar", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*1\s*\)", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            SqliteCommand command = new SqliteCommand(text, Connection.connection);
            foreach (KeyValuePair<string, object> value in Parameters.values)
            {
                command.Parameters.Add(new SqliteParameter(value.Key, value.Value));
            }
            return command;
        }

        public int ExecuteNonQuery()
        {
            int rows;
            using (SqliteCommand command = ToSqlite()) rows = command.ExecuteNonQuery();
            // the first number SQLite gives a new table's key is the one after its sqlite_sequence entry
            Match identity = Regex.Match(CommandText, @"^\s*CREATE\s+TABLE\s+\[((?:[^\]]|\]\])+)\].*\bIDENTITY\s*\(\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (identity.Success)
            {
                SqlCommand sequence = new SqlCommand("INSERT INTO sqlite_sequence (name, seq) VALUES (@name, @seq)", Connection);
                sequence.Parameters.AddWithValue("@name", identity.Groups[1].Value.Replace("]]", "]"));
                sequence.Parameters.AddWithValue("@seq", long.Parse(identity.Groups[2].Value) - 1);
                sequence.ExecuteNonQuery();
            }
            return rows;
        }

        public DbDataReader ExecuteReader() { return ToSqlite().ExecuteReader(); }

        public void Dispose() { }
    }

    public class SqlDataAdapter
    {
        public SqlCommand SelectCommand { get; set; }

        public int Fill(DataSet dataSet)
        {
            using (SqliteCommand command = SelectCommand.ToSqlite())
            {
                return new SqliteDataAdapter(command).Fill(dataSet);
            }
        }
    }
}
