using System;

namespace SharePointBySql
{
    /// <summary>
    /// Thrown when an INSERT would create an item in a document library.
    /// </summary>
    class InsertIntoDocLibException : Exception
    {
        public InsertIntoDocLibException(string msg) : base(msg) { }
    }
}
