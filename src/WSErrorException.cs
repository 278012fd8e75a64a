/*
 * An exception that carries only a message, passed to its base Exception.
 */
using System;

namespace SharePointBySql
{
    class WSErrorException : Exception
    {
        public WSErrorException(string msg) : base(msg) { }
    }
}
