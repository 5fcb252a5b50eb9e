/*
 * Defines two plain data holders: a list of firmware names, and one firmware's name with its
 * package content as a string.
 */
namespace CyveZo.XPlatform.CloudAgentDesktop.Models
{
    using System.Collections.Generic;

    public class FirmwareCollection
    {
        public List<string> FirmwareNames { get; set; }
    }

    public class FirmwareFile
    {
        public string FirmwareName { get; set; }
        public string PackageContent { get; set; }
    }
}
