/*
 * Holds one Metadata record per Brand, plus a separate FSNotify record outside that map.
 */
using CyveZo.XPlatform.BleIdentifier;
using System.Collections.Generic;

namespace CyveZo.XPlatform.Common.Configuration.Cloud
{
    public class SoftwareMetadata
    {
        public Dictionary<Brand, Metadata> BrandMetadata { get; set; }
      
        public Metadata FSNotifyMetadata { get; set; }        
    }
}
