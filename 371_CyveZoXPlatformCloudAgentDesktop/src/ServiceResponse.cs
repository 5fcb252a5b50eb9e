using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudAgentDesktop
{
    /// <summary>
    /// Outcome the cloud service returns for calls that carry no data.
    /// </summary>
    public class ServiceResponse
    {
        public int StatusCode { get; set; }

        public string Message { get; set; }

        public Dictionary<string, string> Errors { get; set; }

        public bool IsSuccess()
        {
            return StatusCode >= 200 && StatusCode < 300;
        }
    }
}
