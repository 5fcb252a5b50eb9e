using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Xml.Linq;

using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Layout item holding unique identifiers
    /// </summary>
    [SystemLayoutItem]
    public class StorageIdentifier : FixedSizeLayoutItem
    {
        /// <summary>
        /// Field start address of the layout item
        /// </summary>
        private new const int Start = 6;
        
        /// <summary>
        /// The fixed size
        /// </summary>
        private new const short FixedSize = 22;

        /// <summary>
        /// Layout item name
        /// </summary>
        private new const string FixedName = "StorageIdentifier";

        /// <summary>
        /// The offset of the checksum
        /// </summary>
        protected const int ChecksumOffset = 2;
        private const int HostBondingCookieOffset = 0;
        private const int IdentifierOffset = 4;

        /// <summary>
        /// Gets or sets layout item unique identifier
        /// </summary>
        [ReadOnly(true)]
        public Guid LayoutId
        {
            get
            {
                return new Guid(GetRange(IdentifierOffset, Constants.SizeOfGuid));
            }

            set
            {
                // Setting the identifier always refreshes the checksum so both stay consistent.
                SetRange(IdentifierOffset, value.ToByteArray());

                short computedCrc = CalculateCrc(value.ToByteArray());
                Checksum = computedCrc;
            }
        }

        /// <summary>
        /// Used to signal to extension libraries, whether the checksum should be calculated using CalculateCrc or using MD5
        /// </summary>
        protected override bool UsesMd5AsCrc
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or set the Host bonding cookie
        /// </summary>
        public short HostBondingCookie
        {
            get
            {
                return GetInt16(HostBondingCookieOffset);
            }

            set
            {
                SetData(HostBondingCookieOffset, value);
            }
        }

        private short Checksum
        {
            get
            {
                return GetInt16(ChecksumOffset);
            }

            set
            {
                SetData(ChecksumOffset, value);
            }
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="StorageIdentifier"/>.
        /// </summary>
        public StorageIdentifier() : base(FixedName, Start, FixedSize, true)
        {
            // The identifier carries its own checksum over the Guid, so the generic item CRC is
            // switched off.
            IgnoreCrc = true;
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="StorageIdentifier"/>.
        /// </summary>
        /// <param name="name">The name of the item.</param>
        /// <param name="address">The address of the item.</param>
        /// <param name="size">The size of the item.</param>
        protected StorageIdentifier(string name, int address, int size) 
            : base(name, address, size, true)
        {
            IgnoreCrc = true;
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="StorageIdentifier"/>.
        /// </summary>
        /// <param name="row">The database row.</param>
        protected StorageIdentifier(DataRow row)
            : base(row)
        {
            // LayoutId is set before IgnoreCrc, so the stored checksum is filled from the database
            // Guid.
            LayoutId = (Guid)row["Id"];
            IgnoreCrc = true;
        }

        /// <summary>
        /// Fast read the guid from communication, if possible.
        /// </summary>
        /// <param name="channel">The communication channel.</param>
        /// <returns>The guid</returns>
        /// <exception cref="System.ArgumentNullException">If then given channel is null.</exception>
        public static Guid FastRead(Channel channel)
        {
            if (Logger != null && Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1}: channel: {2}", FixedName, "FastRead", channel));
            }

            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (channel.Platform == null)
            {
                throw new CommunicationException(Resources.PlatformNotSetOnChannel);
            }

            try
            {
                // Platforms other than Coyote4Arm try the relocated item first; any failure there
                // falls back to the fixed address.
                if (!(channel.Platform is Coyote4ArmPlatform))
                {
                    return RelocatedStorageIdentifier.FastRead(channel);
                }
            }
            catch (Exception ex)
            {
                Logger.Trace("Failed to read the relocated storage identifier! Error: {0}, Trace: {1}", ex.Message, ex.StackTrace);
            }

            // The buffer holds the checksum followed by the Guid, read from the checksum offset so
            // the cookie is skipped.
            byte[] data = new byte [ChecksumOffset + Constants.SizeOfGuid];
            // A mismatch is retried once before giving up, as a single read can fail the check.
            if (!ReadAndValidate(channel, data) && !ReadAndValidate(channel, data))
            {
                throw new LayoutException(string.Format(Resources.GuidChecksumMismatch, FixedName));
            }

            return new Guid(data.Skip(ChecksumOffset).ToArray());
        }

        private static bool ReadAndValidate(Channel channel, byte[] data)
        {
            return ReadAndValidate(channel, Start + ChecksumOffset, data);
        }

        protected static bool ReadAndValidate(Channel channel, int address, byte[] data)
        {
            channel.Read("Nvram", address, data);
            // The stored checksum is the first two bytes in machine byte order and covers only the
            // Guid bytes.
            return BitConverter.ToInt16(data, 0) == CalculateCrc(data.Skip(ChecksumOffset).ToArray());
        }


        /// <summary>
        /// Fast read the guid from a memory space.
        /// </summary>
        /// <param name="mb">The memory space data.</param>
        /// <returns>The guid</returns>
        /// <exception cref="LayoutException">Checksum mismatch</exception>
        public static Guid FastRead(MemoryBlock mb)
        {
            if (Logger != null && Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1}: mb: {2}", FixedName, "FastRead", mb));
            }

            if (mb == null)
            {
                throw new ArgumentNullException("mb");
            }
            
            // Offsets here are byte offsets, so only blocks with a word size of 1 can be read
            // directly.
            if (mb.MemorySpace.WordSize != 1)
            {
                throw new ArgumentException(string.Format("The given memory block's word size({0}) is not 1", mb.MemorySpace.WordSize), "wordsize");
            }

            try
            {
                return RelocatedStorageIdentifier.FastRead(mb);
            }
            catch (Exception ex)
            {
                Logger.Trace("Failed to read the relocated storage identifier! Error: {0}, Trace: {1}", ex.Message, ex.StackTrace);
            }
            
            byte[] data = new byte [ChecksumOffset + Constants.SizeOfGuid];
            // mb.Data is indexed from zero, so the block must start at NVRAM address zero for the
            // offsets to match.
            Buffer.BlockCopy(mb.Data, Start + ChecksumOffset, data, 0, data.Length);

            const int shortSize = 2;
            short checksum = BitConverter.ToInt16(data, 0);

            const int guidSize = Constants.SizeOfGuid;
            byte[] guidArray = new byte[guidSize];
            for (int i = 0; i < guidSize; ++i)
            {
                guidArray[i] = data[i + shortSize];
            }
            Guid layoutId = new Guid(guidArray);

            if (checksum != CalculateCrc(guidArray))
            {
                throw new LayoutException(string.Format(Resources.GuidChecksumMismatch, FixedName));
            }

            return layoutId;
        }

        /// <summary>
        /// Fast write the guid directly to communication, if possible.
        /// </summary>
        /// <param name="channel">The communication channel.</param>
        /// <param name="storageGuid">The guid.</param>
        /// <exception cref="System.ArgumentNullException">If then given channel is null.</exception>
        public static void FastWrite(Channel channel, Guid storageGuid)
        {
            if (Logger != null && Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1}: channel: {2}, storageGuid: {3}", FixedName, "FastWrite", channel, storageGuid));
            }

            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (channel.Platform == null)
            {
                throw new CommunicationException(Resources.PlatformNotSetOnChannel);
            }

            // Writes checksum and Guid in one call, leaving the cookie at the start untouched.
            byte[] data = new byte [ChecksumOffset + Constants.SizeOfGuid];
            byte[] guidData = storageGuid.ToByteArray();
            guidData.CopyTo(data, 2);
            BitConverter.GetBytes(CalculateCrc(guidData)).CopyTo(data, 0);

            channel.Write("Nvram", Start + ChecksumOffset, data);
        }

        /// <summary>
        /// Called after read specific.
        /// </summary>
        /// <param name="reader">The file reader.</param>
        protected override void ReadSpecific(System.Xml.XmlReader reader)
        {
            try
            {
                LayoutId = new Guid(reader.GetAttribute("LayoutId", string.Empty));
                
                // Seek to the end element.
                reader.Read();
            }
            catch (ArgumentNullException)
            {
                throw new LayoutException("Missing LayoutId attribute.");
            }
            catch (FormatException)
            {
                throw new LayoutException("Invalid value for LayoutId.");
            }
        }

        /// <summary>
        /// Reads the specific.
        /// </summary>
        /// <param name="xml">The XML.</param>
        protected override void ReadSpecific(XElement xml)
        {
            const string GuidAttributeName = "LayoutId";
            try
            {
                // A missing or malformed attribute is reported as LayoutException instead of the
                // underlying exception.
                LayoutId = new Guid(xml.GetAttributeWithCheck(GuidAttributeName).Value);
            }
            catch (ArgumentNullException)
            {
                throw new LayoutException("Missing LayoutId attribute.");
            }
            catch (FormatException)
            {
                throw new LayoutException("Invalid value for LayoutId.");
            }
        }

        /// <summary>
        /// Called when write specific.
        /// </summary>
        /// <param name="writer">The file writer.</param>
        protected override void WriteSpecific(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("LayoutId", LayoutId.ToString());
        }

        /// <summary>
        /// Writes the specific.
        /// </summary>
        /// <param name="xml">The XML.</param>
        protected override void WriteSpecific(System.Xml.Linq.XElement xml)
        {
            xml.Add(new XAttribute("LayoutId", LayoutId.ToString()));
        }
    }
}
