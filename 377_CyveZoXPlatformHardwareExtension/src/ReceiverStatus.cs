using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace CyveZo.XPlatform.HardwareExtensions
{
    /// <summary>
    /// Defines a structured format for handling optional receiver status data. 
    /// </summary>
    public class ReceiverStatus
    {
        /// <summary>
        /// The hash base value to be used with <see cref="GetHashCode"/>.
        /// </summary>
        private const int HashBase = -1521134295;

        /// <summary>
        /// The default receiver data version.
        /// </summary>
        private static readonly Version _defaultReceiverVersion = new Version(0, 1);

        /// <summary>
        /// Version is immutable, so every new status can share this one default object.
        /// </summary>
        private Version _receiverData = _defaultReceiverVersion;

        /// <summary>
        /// Gets or sets the version of the receiver data.
        /// </summary>
        /// <exception cref="InvalidDataException">Please provide a valid receiver version.</exception>
        /// <remarks>
        /// Default version is 0.1
        /// </remarks>
        public Version ReceiverDataVersion
        {
            get { return _receiverData; }
            set
            {
                // The range matches the two 4-bit halves that FromByte builds from a single byte.
                if (value.Major < 0 || value.Major > 15)
                {
                    throw new InvalidDataException("Invalid major version. Must be between range [0-15].");
                }
                if (value.Minor < 0 || value.Minor > 15)
                {
                    throw new InvalidDataException("Invalid minor version. Must be between range [0-15].");
                }
                _receiverData = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to understand whether the receiver is attached.
        /// </summary>
        public bool IsReceiverAttached { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the provided CRC from the receiver was valid.
        /// </summary>
        public bool IsCRCValid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the current receiver rom version is supported.
        /// </summary>
        public bool IsRomVersionSupported { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the side stored is the same as the setting requesting it be.
        /// </summary>
        public bool IsSideChanged { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the power level stored is the same as the setting requesting it be.
        /// </summary>
        public bool IsPowerLevelChanged { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the tube length stored is the same as the setting requesting it be.
        /// </summary>
        public bool IsTubeLengthChanged { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the receiver type stored is the same as the setting requesting it be.
        /// </summary>
        public bool IsReceiverTypeChanged { get; set; }

        /// <summary>
        /// Gets a value indicating whether the safe level guardrails would be applied. (where the power level stored doesn't match.)
        /// </summary>
        public bool IsSafeLevelApplied { get; set; }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ReceiverStatus;
            // Every property takes part, matching GetHashCode.
            return other != null && ReceiverDataVersion == other.ReceiverDataVersion && IsReceiverAttached == other.IsReceiverAttached && IsCRCValid == other.IsCRCValid &&
                   IsRomVersionSupported == other.IsRomVersionSupported && IsSideChanged == other.IsSideChanged &&
                   IsPowerLevelChanged == other.IsPowerLevelChanged && IsTubeLengthChanged == other.IsTubeLengthChanged &&
                   IsReceiverTypeChanged == other.IsReceiverTypeChanged && IsSafeLevelApplied == other.IsSafeLevelApplied;

        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // All properties are settable, so the hash changes after any setter call.
            var hashCode =
                ((((((((unchecked(-1105153599 * HashBase) + ReceiverDataVersion.GetHashCode())
                        * HashBase + IsReceiverAttached.GetHashCode()) * HashBase + IsCRCValid.GetHashCode())
                    * HashBase + IsRomVersionSupported.GetHashCode()) * HashBase + IsSideChanged.GetHashCode())
                   * HashBase + IsPowerLevelChanged.GetHashCode()) * HashBase + IsTubeLengthChanged.GetHashCode())
                 * HashBase + IsReceiverTypeChanged.GetHashCode()) * HashBase + IsSafeLevelApplied.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Calculates a <see cref="ReceiverStatus"/> object from a byte array.
        /// </summary>
        /// <param name="data">The input data to use for calculating the <see cref="ReceiverStatus"/>.</param>
        /// <returns>The <see cref="ReceiverStatus"/>.</returns>
        /// <exception cref="ArgumentNullException">The ReceiverStatus could not be calculated from the given Byte Array.</exception>
        /// <exception cref="NotSupportedException">
        /// TransducerDataVersion {0} not supported.
        /// </exception>
        public static ReceiverStatus FromByte(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Expecting 2 bytes. Info byte + Receiver data version byte.
            if (data.Length != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(data), data.Length, "The expected length is 2 bytes. [0] = version, [1] = data");
            }

            // Byte 0 is the version byte. Byte 1 holds the status flags.
            var receiverVersion = data[0];
            if (receiverVersion != 1 && receiverVersion != 2)
            {
                throw new NotSupportedException($"TransducerDataVersion {receiverVersion} not supported.");
            }

            // Bit 0 means attached. Bits 1-7 count only when bit 0 is set. Example: 0x03 gives
            // attached and CRC valid with the rest false. 0xFE gives all false, because bit 0 is
            // clear.
            var convertedData = data[1];
            var isAttached = (convertedData & (1 << 0)) != 0;

            var receiverStatus = new ReceiverStatus
            {
                ReceiverDataVersion = new Version(receiverVersion >> 4, receiverVersion & 0x0F),
                IsReceiverAttached = isAttached,
                IsCRCValid = isAttached && (convertedData & (1 << 1)) != 0,
                IsRomVersionSupported = isAttached && (convertedData & (1 << 2)) != 0,
                IsSideChanged = isAttached && (convertedData & (1 << 3)) != 0,
                IsPowerLevelChanged = isAttached && (convertedData & (1 << 4)) != 0,
                IsTubeLengthChanged = isAttached && (convertedData & (1 << 5)) != 0,
                IsReceiverTypeChanged = isAttached && (convertedData & (1 << 6)) != 0,
                IsSafeLevelApplied = isAttached && (convertedData & (1 << 7)) != 0
            };

            return receiverStatus;
        }

        /// <summary>
        /// Converts the current instance of <see cref="ReceiverStatus"/> into its XML counterpart.
        /// </summary>
        /// <returns>An instance of <see cref="XElement"/>.</returns>
        public XElement ToXml()
        {
            // XElement writes the flags as "true"/"false", which bool.Parse in FromXml reads back.
            // The version is written with all of its defined parts.
            return new XElement("ReceiverStatus",
                new XElement("ReceiverDataVersion", ReceiverDataVersion),
                new XElement("IsReceiverAttached", IsReceiverAttached),
                new XElement("IsCRCValid", IsCRCValid),
                new XElement("IsRomVersionSupported", IsRomVersionSupported),
                new XElement("IsSideChanged", IsSideChanged),
                new XElement("IsPowerLevelChanged", IsPowerLevelChanged),
                new XElement("IsTubeLengthChanged", IsTubeLengthChanged),
                new XElement("IsReceiverTypeChanged", IsReceiverTypeChanged),
                new XElement("IsSafeLevelApplied", IsSafeLevelApplied)
                );
        }

        /// <summary>
        /// Creates a <see cref="ReceiverStatus"/> from a given XML element.
        /// </summary>
        /// <param name="xml">The XML element used to create the <see cref="ReceiverStatus"/> instance.</param>
        /// <returns>An instance of <see cref="ReceiverStatus"/>.</returns>
        /// <exception cref="System.ArgumentNullException">Please provide a xml.</exception>
        public static ReceiverStatus FromXml(XElement xml)
        {
            if (xml == null)
            {
                throw new ArgumentNullException(nameof(xml));
            }
            return new ReceiverStatus
            {
                ReceiverDataVersion = Version.Parse(GetXElementValue(xml, "ReceiverDataVersion", _defaultReceiverVersion.ToString())),
                IsReceiverAttached = bool.Parse(GetXElementValue(xml, "IsReceiverAttached")),
                IsCRCValid = bool.Parse(GetXElementValue(xml, "IsCRCValid")),
                IsRomVersionSupported = bool.Parse(GetXElementValue(xml, "IsRomVersionSupported")),
                IsSideChanged = bool.Parse(GetXElementValue(xml, "IsSideChanged")),
                IsPowerLevelChanged = bool.Parse(GetXElementValue(xml, "IsPowerLevelChanged")),
                IsTubeLengthChanged = bool.Parse(GetXElementValue(xml, "IsTubeLengthChanged")),
                IsReceiverTypeChanged = bool.Parse(GetXElementValue(xml, "IsReceiverTypeChanged")),
                IsSafeLevelApplied = bool.Parse(GetXElementValue(xml, "IsSafeLevelApplied"))
            };
        }

        /// <summary>
        /// Gets an XML element value raise if not or more specifically if its null.
        /// </summary>
        private static string GetXElementValue(XElement element, string name, string defaultValue = null)
        {
            // A null default means the element is required. An empty element returns "" rather
            // than the default.
            var field = element.Element(name);
            if (field != null)
            {
                return field.Value;
            }

            if (defaultValue != null)
            {
                return defaultValue;
            }

            throw new XmlException("The " + name + " was not found. Provided XML is corrupted.");
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            // The first two values share one line, separated by a space. The rest are split with
            // \r\n.
            return string.Format("ReceiverDataVersion: {0} IsReceiverAttached: {1}\r\nIsCRCValid: {2}\r\nIsRomVersionSupported: {3}\r\nIsSideChanged: {4}", ReceiverDataVersion, IsReceiverAttached, IsCRCValid, IsRomVersionSupported, IsSideChanged) +
                   string.Format("\r\nIsPowerLevelChanged: {0}\r\nIsTubeLengthChanged: {1}\r\nIsReceiverTypeChanged: {2}\r\nIsSafeLevelApplied: {3}", IsPowerLevelChanged, IsTubeLengthChanged, IsReceiverTypeChanged, IsSafeLevelApplied);
        }
    }
}
