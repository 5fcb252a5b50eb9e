/*
 * Groups ServiceEndpoint entries with the country code, environment name and ValidUntil time they
 * belong to.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData
{
    public class IXDETOREndpoints
    {
        public DateTimeOffset ValidUntil { get; set; }
        public string CountryCode { get; set; }
        public string Environment { get; set; }
        public List<ServiceEndpoint> ServiceEndpoints { get; set; }
    }
}
