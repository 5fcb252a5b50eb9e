namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    /// Represents the response (or lack thereof) from an IRequestHandler
    /// </summary>
    public class QueryResponse
    {
        /// <summary>
        /// Response can potentially be null. 
        /// </summary>
        public byte[] Response { get; }
        /// <summary>
        /// Did the request handler handle the command, thus preventing further notification to other request handlers
        /// </summary>
        public bool CommandHandled { get; }

        public bool HasResponse => Response != null;

        private QueryResponse (byte[] response, bool commandHandled)
        {
            this.Response = response;
            this.CommandHandled = commandHandled;
        }

        /// <summary>
        /// This is the only way to get CommandHandled false, and it never carries a response.
        /// </summary>
        public static QueryResponse CreateNotHandled()
        {
            return new QueryResponse(null, false);
        }

        /// <summary>
        /// This always counts as handled, even when response is null. So CommandHandled can be true
        /// while HasResponse is false.
        /// </summary>
        public static QueryResponse CreateResponse(byte[] response)
        {
            return new QueryResponse(response, true);
        }
    }
}
