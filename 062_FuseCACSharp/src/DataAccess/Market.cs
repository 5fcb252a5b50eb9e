using System.Collections.Generic;
using System.IO;
using FuseCACSharp.BusinessObjects;

namespace FuseCACSharp.DataAccess
{
    /// <summary>
    /// One market of Markets.xml: its id, display name, image and the files (and folders) it
    /// installs.
    /// </summary>
    internal class Market
    {
        internal int Index { get; set; }
        internal string Id { get; set; }
        internal string DisplayName { get; set; }
        internal string Image { get; set; }
        internal bool IsNordic { get; set; }
        internal string ProductCode { get; set; }

        internal List<TargetFile> Files { get; } = new List<TargetFile>();

        internal List<TargetFile> Directories { get; } = new List<TargetFile>();

        /// <summary>
        /// A source that is a folder is copied as a folder.
        /// </summary>
        internal void AddFile(string name, string destPath, string dest)
        {
            (Directory.Exists(name) ? Directories : Files).Add(new TargetFile(name, destPath, dest));
        }
    }
}
