/*
 * Pairs a file's parsed name and version with that file's path.
 */
using CyveZo.XPlatform.Common;

namespace DRANOZA.Rfu.Service.Client.Models
{
    public class StringVersionPath
    {
        public StringVersion StringVersion { get; set; }
        public string Path { get; set; }
    }
}
