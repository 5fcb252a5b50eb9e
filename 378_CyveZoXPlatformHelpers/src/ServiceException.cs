using System;
using System.Collections.Generic;
using System.Net;

namespace CyveZo.XPlatform.Helpers
{
    /// <summary>
    /// A cloud call that failed, with the HTTP status and the error codes the service returned.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(HttpStatusCode statusCode, string message, IDictionary<string, string> errors = null, Exception innerException = null)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            Errors = errors ?? new Dictionary<string, string>();
        }

        public HttpStatusCode StatusCode { get; }

        public IDictionary<string, string> Errors { get; }
    }
}
