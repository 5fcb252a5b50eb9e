/*
 * Bundles a file's name, content stream and byte size in one object.
 */
using System.IO;

namespace DRANOZA.DevOps.Common.API.Models
{
    public class FileStreamInfo
    {
        public string FileName { get; set; }
        public Stream Stream { get; set; }
        public long FileSize { get; set; }
    }
}
