/*
 * Simple data holders. TableInfo describes one list target (name, view, URL, document-library flag
 * and the name as written in a query) with empty-string defaults. UnhandledFieldException carries
 * only a message. QueryResult bundles the outcome of one statement: success, whether it returned
 * rows, row count, the table and a feedback message.
 */
using System;

namespace SharePointBySql
{
    class TableInfo
    {
        public string ListName { get; set; }
        public string ListView { get; set; }
        public string ListUrl { get; set; }
        public bool IsDocLib { get; set; }
        public string CompleteListNameInQuery { get; set; }

        /// <summary>
        /// Every string starts as "" rather than null, so reading a property before it is assigned
        /// yields an empty string.
        /// </summary>
        public TableInfo()
        {
            ListName = "";
            ListView = "";
            ListUrl = "";
            IsDocLib = false;
            CompleteListNameInQuery = "";
        }
    }

    class UnhandledFieldException : Exception 
    {
        public UnhandledFieldException(string msg) : base(msg) { }
    }

    class QueryResult 
    {
        public bool succeeded { get; set; }
        public bool isNonQuery { get; set; }
        public bool autoCommit { get; set; }
        public int rowsAffected { get; set; }
        public System.Data.DataTable dataTable { get; set; }
        public string feedBackMessage { get; set; }
    }
}
