/*
 * Describes one named service endpoint with its subscription key ID and optional deprecation and
 * sunset times. The setter stores the raw URL, and each read of EndpointUrl normalizes the stored
 * value in place.
 */
using System;

namespace CyveZo.XPlatform.CloudCommonData
{
    public class ServiceEndpoint
    {
        string _endPointURL;

        public string EndpointName { get; set; }

        public string EndpointUrl
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_endPointURL))
                {
                    if (!_endPointURL.StartsWith("https"))
                    {
                        _endPointURL = "https://" + _endPointURL;
                    }
                    if (!_endPointURL.EndsWith("/"))
                    {
                        _endPointURL += "/";
                    }
                }
                return _endPointURL;
            }
            set
            {
                _endPointURL = value;
            }
        }
        public string SubscriptionKeyId { get; set; }
        public DateTimeOffset? DeprecationDate { get; set; }
        public DateTimeOffset? SunsetDate { get; set; }
    }
}
