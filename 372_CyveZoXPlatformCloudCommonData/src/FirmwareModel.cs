/*
 * Property-only description of one firmware release: ID, status code and description, version
 * string, optional ReleaseDate, and the FormFactor, HardwarePlatform, Brand and BatterySize it
 * targets.
 */
using System;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.XPlatform.CloudCommonData
{
    public class FirmwareModel
    {
        public int FirmwareId { get; set;  }
        public string StatusCode { get;  set; }
        public string CodeDescription { get;  set; }
        public string Version { get;  set; }
        public DateTimeOffset? ReleaseDate { get;  set; }
        public FormFactor FormFactor { get;  set; }
        public HardwarePlatform HardwarePlatform { get;  set; }
        public Brand Brand { get;   set; }
        public BatterySize BatterySize { get;  set; }
    }
}
