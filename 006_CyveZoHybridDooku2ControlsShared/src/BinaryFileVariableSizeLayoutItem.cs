/*
 * Loads a .dat file from the configured locations into a variable-size layout item, replacing the
 * item's content. The FileName setter does all the work: it resolves the name, checks the size,
 * clears the item, writes the bytes from address 0 and only then records the name. Every failure
 * throws a BlackboardException before the item is changed.
 */
using System;
using System.IO;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
    public class BinaryFileVariableSizeLayoutItem : VariableSizeLayoutItem
    {
        private const string LayoutItemDisplayName = "BinaryFileVariableSizeLayoutItem";

        private const int InitialLayoutAddress = 0;
        private const int DefaultSizeInBytes = 0x400;

        private const bool NoCrc = false;

        private string _fileName;

        /// <summary>
        /// Adds the extension if missing, then returns the first match across the configured
        /// locations in order, or null when none has the file.
        /// </summary>
        internal static string Resolve(string fileName, string extension = ".dat")
        {
            string searchPath = fileName.EndsWith(extension) ? fileName : fileName + extension;

            return (from loc in Configuration.GetLocations().ToList()
                    from fi in Directory.GetFiles(loc, searchPath)
                    select fi)
                .FirstOrDefault();
        }

        public BinaryFileVariableSizeLayoutItem()
            : base(LayoutItemDisplayName, InitialLayoutAddress, DefaultSizeInBytes, NoCrc)
        { }

        [FilePath(Extension = ".dat", Description = "BinaryFile")]
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                // A null value is ignored and nothing changes.
                if (value != null)
                {
                    var fileName = Path.GetFileName(value);
                    string filepath;
                    try
                    {
                        filepath = Resolve(fileName, ".dat");
                    }
                    catch (Exception)
                    {
                        // Any exception from the location search is replaced by a
                        // BlackboardException naming the file.
                        throw new BlackboardException("Resolving the file '" + fileName + "' failed");
                    }

                    if (string.IsNullOrEmpty(filepath))
                    {                        
                        throw new BlackboardException("The file '" + fileName + "' doesn't exist in valid Firmware-folder");
                    }

                    using (FileStream fileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                    using (BinaryReader reader = new BinaryReader(fileStream))
                    {
                        // Files over 65535 bytes are rejected before anything is read, so the item
                        // keeps its content.
                        if (fileStream.Length > ushort.MaxValue)
                        {
                            throw new BlackboardException(string.Format("The file '{0}' exceeds maximum length of {1} bytes", fileName, ushort.MaxValue));
                        }

                        var bytes = reader.ReadBytes((int)fileStream.Length);

                        // The item is changed only after every check has passed. Clear runs before
                        // the write at address 0.
                        Clear();
                        SetRange(0, bytes);
                    }

                    // The name is recorded last, so after any throw FileName still returns the
                    // previous name.
                    _fileName = fileName;
                }
            }
        }
    }
}
