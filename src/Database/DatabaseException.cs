/*
 * Exception for database failures that can carry the SqlCommand involved; the shorter constructors
 * chain to the full one, leaving the inner exception or command null.
 */
using System;
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
    public class DatabaseException : Exception
    {
        public DatabaseException(string message) : this(message, null, null) { }
        public DatabaseException(string message, Exception innerException) : this(message, innerException, null) { }
        public DatabaseException(string message, Exception innerException, SqlCommand command) : base(message, innerException)
        {
            Command = command;
        }

        public SqlCommand Command { get; private set; }
    }
}
