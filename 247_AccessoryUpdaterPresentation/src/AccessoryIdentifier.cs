/*
 * Plain data holder pairing an identifier string with two ObjectName values, DeviceName and
 * EstimatedMinutes, and a ControlTemplate image.
 */
using System.Windows.Controls;
using CyveZo.Fuse.Common;

namespace AccessoryUpdater.Presentation
{
    public class AccessoryIdentifier
    {
        public string IdentifierString { get; set; }
        public ObjectName DeviceName { get; set; }        
        public ControlTemplate Image { get; set; }
        public ObjectName EstimatedMinutes { get; set; }
    }
}
