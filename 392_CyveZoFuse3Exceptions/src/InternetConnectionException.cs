using System;

namespace CyveZo.Fuse3.Exceptions
{
    /// <summary>
    /// Thrown when a cloud call finds no internet connection.
    /// </summary>
    public class InternetConnectionException : Exception
    {
        public InternetConnectionException()
            : base("No internet connection.")
        {
        }
    }
}
