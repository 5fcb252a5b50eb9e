/*
 * Custom exception type whose three constructors pass an optional message and inner exception
 * straight to Exception.
 */
using System;

namespace DRANOZA.Patients.StandAlone.SQL
{
    public class SQLDataContextException : Exception
    {
        public SQLDataContextException()
        {
        }

        public SQLDataContextException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so handlers can still see the underlying
        /// error and its stack trace.
        /// </summary>
        public SQLDataContextException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
