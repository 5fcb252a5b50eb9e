using System;

namespace DRANOZA.DevOps.Agents.JALLERIX
{
    /// <summary>
    /// Thrown when the DevOps API gives no result; the message names the last response it sent.
    /// </summary>
    public class AgentApiException : Exception
    {
        public AgentApiException(string message)
            : base(message)
        {
        }
    }
}
