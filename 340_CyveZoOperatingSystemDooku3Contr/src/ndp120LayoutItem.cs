namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    using CyveZo.Ratatosk.NvramLayout;
    using CyveZo.Ratatosk;
    using System.IO;
    using System.Collections.Generic;
    using System;
    using System.Linq;

    /// <summary>
    /// Parses the Ndp120 .h file, containing the firmware image, and stores it in the assigned 
    /// variable-size layout item.
    /// </summary>
    /// <remarks>
    /// Upon loading the .h file, a 4-byte CRC header is prepended, such that the final data blob stored in NVRAM appears as follows:
    ///      byte-0:3    CRC        ... CRC32 of data in byte-4:N
    ///      byte-4:N    Data       ... Actual firmware data blob
    /// </remarks>
    public class ndp120LayoutItem : VariableSizeLayoutItem
    {
        private const string LayoutItemDisplayName = "Ndp120LayoutItem";

        private const int InitialLayoutAddress = 0;

        private const int DefaultSizeInBytes = 1024;

        /// <summary>
        /// Passed to the base constructor as its CRC flag; the CRC is written into the data by
        /// FileName instead.
        /// </summary>
        private const bool NoCrc = true;

        protected override int NumberOfBytesForLength
        {
            // The length of this variable-size item is stored as a four-byte value.
            get { return 4; }
        }

        /// <summary>
        /// Access the path to the Ndp120 file. Must point to the 'ndp120_chirp_stwmicrocode_...h' file.
        /// </summary>
        [FilePath(Extension = ".h", Description = "NameOfNdp120File")]
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                // A null value is ignored and leaves the current name and data unchanged.
                if (value != null)
                {
                    // Any directory part is dropped, so the file is looked up by name only in the
                    // configured locations.
                    _fileName = Path.GetFileName(value);
                    string resolved = Ndp120PathFinder.Resolve(_fileName);
                    if (string.IsNullOrEmpty(resolved))
                    {
                        throw new FileNotFoundException("Could not find Ndp120 file.", _fileName);
                    }
                    List<byte> numbers = new List<byte>();

                    using (var reader = new StreamReader(resolved))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Only lines containing commas are parsed; a value on a line without a
                            // comma is skipped.
                            if (line.Contains(","))
                            {
                                foreach (var item in line.Split(','))
                                {
                                    // Each token containing "0x" is parsed as one hex byte; a
                                    // value above 0xFF makes Convert.ToByte throw.
                                    if (item.Contains("0x"))
                                    {
                                        byte num = Convert.ToByte(item.Trim(), 16);
                                        numbers.Add(num);
                                    }
                                }
                            }
                        }
                    }

                    var data = numbers.ToArray();
                    if(!ValidateNdp120File(data))
                    {
                        throw new ApplicationException("Incorrect embedded CRC32 in " + _fileName);
                    }

                    // This CRC covers all parsed bytes, including the four-byte CRC at the end of
                    // the file.
                    int crc = BitConverter.ToInt32(Crc32.ComputeHash(data), 0);

                    //Store CRC in header so that it appears as:
                    // byteRange00:03 (4bytes) of Ndp120Image: CRC32 of data in byteRange04:N
                    SetRange(0, BitConverter.GetBytes(crc));

                    //Offset byte-4:N such that CRC is stored in first four bytes
                    SetRange(ndp120LayoutItem.StartAddressOfNdp120Data, numbers.ToArray());
                }
            }
        }

        private readonly Crc32 Crc32 = new Crc32();
        private string _fileName;

        /// <summary>
        /// The byte offset at which the first byte of the Ndp120 .h data will appear.
        /// </summary>
        /// <remarks>
        /// It must be offset by 4 bytes, such that byte0-byte3 are reserved for the CRC of the .h data.
        /// </remarks>
        private const int StartAddressOfNdp120Data = 4; 

        public ndp120LayoutItem() : base(LayoutItemDisplayName, InitialLayoutAddress, DefaultSizeInBytes, NoCrc)
        { }

        /// <summary>
        /// Validates the data of the provided Ndp120 file, by calculating the csc32 on the 
        /// Ndp120 data blob.
        /// </summary>
        /// <param name="fileData">The raw input data. Must be at least 4 byte, since 
        /// the embedded CRC must be at the end of the Ndp120 data.</param>
        /// <returns><c>TRUE</c> if the Ndp120 file data is valid, <c>FALSE</c> otherwise.</returns>
        private bool ValidateNdp120File(byte[] fileData)
        {
            // Fewer than four parsed bytes gives a negative array length and throws.
            byte[] workingData = new byte[(fileData.Length - sizeof(UInt32))];

            Array.Copy(fileData, workingData, workingData.Length);
            UInt32 checkSum = Crc32.Compute(0xedb88320, 0xffffffff, workingData);
            // The embedded CRC is the last four bytes, read in the machine's byte order.
            UInt32 embedded = BitConverter.ToUInt32(fileData, fileData.Length - sizeof(UInt32));

            return checkSum == embedded;

        }

        internal static class Ndp120PathFinder
        {
            internal static string Resolve(string fileName, string extension = ".h")
            {
                // The extension is added only if missing, so "x" and "x.h" both search for "x.h".
                string searchPath = fileName.EndsWith(extension) ? fileName : fileName + extension;

                // Locations are searched in order and the first match wins; null is returned when
                // none match.
                string resolved = Configuration.GetLocations().ToList()
                    .SelectMany(loc => Directory.GetFiles(loc, searchPath))
                    .FirstOrDefault();

                return resolved; 
            }
        }
    }


}
