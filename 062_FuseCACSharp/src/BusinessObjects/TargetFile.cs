/*
 * Holds a file name, an alternate name and destination strings as plain settable properties, with
 * no checks on their values.
 */
namespace FuseCACSharp.BusinessObjects
{
    internal class TargetFile
    {
        internal string Name { get; set; }
        internal string AlternateName { get; set; }
        internal string DestPath { get; set; }
        internal string Dest { get; set; }

        /// <summary>
        /// All three constructor arguments become empty strings here, while AlternateName is left
        /// null.
        /// </summary>
        internal TargetFile() : this("", "", "")
        { }
        internal TargetFile(string name, string destpath, string dest)
        {
            Name = name;
            DestPath= destpath;
            Dest = dest;
        }
    }
}
