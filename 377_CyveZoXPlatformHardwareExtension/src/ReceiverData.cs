using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace CyveZo.XPlatform.HardwareExtensions
{
    /// <summary>
    /// Defines a structured format for handling receiver data. 
    /// </summary>
    public class ReceiverData
    {
        /// <summary>
        /// The hash base value to be used with <see cref="GetHashCode"/>.
        /// </summary>
        private const int HashBase = -1521134295;

        /// <summary>
        /// The name of the element ToXml writes.
        /// </summary>
        public const string TagName = "ReceiverData";
        /// <summary>
        /// The required amount of bytes needed to successfully parse the received input.
        /// </summary>
        private const int RequiredReceivedDataLength = 14;
        /// <summary>
        /// The rom version base index where the single bye value will be applied while parsing the transducer data. 
        /// </summary>
        private const int RomVersionBaseIndex = 0;
        /// <summary>
        /// The side base index where the single bye value will be applied while parsing the transducer data. 
        /// </summary>
        private const int SideBaseIndex = 1;
        /// <summary>
        /// The power level base index where the single bye value will be applied while parsing the transducer data. 
        /// </summary>
        private const int PowerLevelBaseIndex = 2;
        /// <summary>
        /// The tube length base index where the single bye value will be applied while parsing the transducer data. 
        /// </summary>
        private const int TubeLengthBaseIndex = 3;
        /// <summary>
        /// The receiver type base index where the single bye value will be applied while parsing the transducer data. 
        /// </summary>
        private const int ReceiverTypeBaseIndex = 4;
        /// <summary>
        /// The base length of the serial number.
        /// </summary>
        private const int SerialNumberBaseLength = 8;
        /// <summary>
        /// The base index of the serial number.
        /// </summary>
        private const int SerialNumberIndex = 6;

        /// <summary>
        /// The CRC polynomial to use for this firmware.
        /// </summary>
        private const byte Polynomial = 213; // 0xD5

        /// <summary>
        /// The CRC seed to use for this firmware.
        /// </summary>
        private const byte Seed = 103; // 0x67

        /// <summary>
        /// These fields are set only through the validating properties below, except _side and
        /// _powerLevel, which keep their default enum value until assigned.
        /// </summary>
        private Version _romVersion;
        private byte _tubeLength;
        private ReceiverType _receiverType;
        private TransducerSide _side;
        private PowerLevel _powerLevel;
        private byte _transducerDataVersion;

        /// <summary>
        /// Gets or sets the serial number of the receiver. 
        /// </summary>
        /// <remarks>
        /// This is also used during the Crc calculation process.
        /// </remarks>
        [CLSCompliant(false)] 
        public ulong SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the rom version of the receiver. 
        /// </summary>
        /// <exception cref="NotSupportedException">
        ///     Major version must be between the range 0-15
        ///     Minor version must be between the range 0-15
        /// </exception>
        /// <remarks>
        /// This is also used during the Crc calculation process.
        /// </remarks>
        public Version RomVersion
        {
            get { return _romVersion; }
            set
            {
                // Major and minor are packed into one byte as two 4-bit halves, so each must fit
                // 0-15. Build and revision are not checked; ToBytes and ToXml drop them, but
                // Equals still compares them.
                if (value.Major < 0 || value.Major > 15)
                {
                    throw new NotSupportedException("Invalid major version. Must be between range [0-15].");
                }
                if (value.Minor < 0 || value.Minor > 15)
                {
                    throw new NotSupportedException("Invalid minor version. Must be between range [0-15].");
                }
                _romVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the transducer data version.
        /// </summary>
        /// <exception cref="NotSupportedException">
        /// Only version 1 and 2 are supported.</exception>
        /// <remarks>
        /// For hardware extensions (external receivers), use version 2. Version 1 is primarily seen with non-upgradeable hardware. (old v3/v4 platform receivers)
        /// </remarks>
        public byte TransducerDataVersion
        {
            get { return _transducerDataVersion; }
            set
            {
                // Selects the byte layout. Version 1 has the transducer fields at index 0-4 and a
                // zero at 5. Version 2 puts a CRC at index 0 and shifts the fields to 1-5. Both
                // layouts are 14 bytes, with the serial number at 6-13.
                if (value != 1 && value != 2)
                {
                    throw new NotSupportedException(
                        $"Invalid TransducerDataVersion: {value}. Supports version 1 and 2.");
                }
                _transducerDataVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the side in which the receiver has been fitted to. 
        /// </summary>
        /// <exception cref="InvalidDataException">Invalid data range provided.</exception>
        public TransducerSide Side
        {
            get { return _side;}
            set
            {
                if (!Enum.IsDefined(typeof (TransducerSide), value))
                {
                    throw new InvalidDataException($"Provided value of Side {value} is out of range of valid values.");
                }
                _side = value;
            }
        }

        /// <summary>
        /// Gets or sets the power level of the receiver.
        /// </summary>
        /// <exception cref="InvalidDataException">Invalid PowerLevel value provided.</exception>
        public PowerLevel PowerLevel
        {
            get { return _powerLevel;}
            set
            {
                if (!Enum.IsDefined(typeof(PowerLevel), value))
                {
                    throw new InvalidDataException($"Provided value of Power Level {value} is out of range of valid values.");
                }
                _powerLevel = value;
            }
        }

        /// <summary>
        ///     Gets or sets the tube length the receiver is using. Valid range 0 - 15.
        /// </summary>
        /// <exception cref="InvalidDataException">Invalid tube length provided, Valid range 0 - 15.</exception>
        public byte TubeLength
        {
            get { return _tubeLength; }
            set
            {
                // The memory layout gives tube length a whole byte, but values are limited to
                // 0-15.
                if (value > 15)
                {
                    throw new InvalidDataException("Invalid tube length. Must be between range [0-15].");
                }
                _tubeLength = value;
            }
        }

        /// <summary>
        /// Gets or sets the receiver type.
        /// </summary>
        /// <exception cref="NotSupportedException">Invalid receiver type provided.</exception>
        public ReceiverType ReceiverType
        {
            get { return _receiverType; }
            set
            {
                if (!Enum.IsDefined(typeof (ReceiverType), value))
                {
                    throw new NotSupportedException(
                        $"Provided value of Receiver Type {value} is out of range of valid values.");
                }
                _receiverType = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiverData"/> class. Using TransducerDataVersion 1.
        /// </summary>
        public ReceiverData()
            :this(1)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiverData"/> class.
        /// </summary>
        /// <param name="transducerDataVersion">The transducer version to use.</param>
        public ReceiverData(byte transducerDataVersion)
        {
            // The version must be set first, because ParseTransducerData takes its offset from it.
            TransducerDataVersion = transducerDataVersion;
            RomVersion = new Version(1, 0);
            ReceiverType = ReceiverType.Undefined;
        }

        /// <summary>
        /// Converts the current object to a specific array of bytes based on the current TransducerDataVersion.
        /// </summary>
        /// <exception cref="System.NotSupportedException">Only versions 1 and 2 are supported.</exception>
        /// <returns>Representation of the current object to encode into the receivers memory.</returns>
        public byte[] ToBytes()
        {

            if (TransducerDataVersion == 1)
            {
                return VersionOneToBytes();
            }
           if (TransducerDataVersion == 2)
            {
                return VersionTwoToBytes();
            }
            throw new NotSupportedException(nameof(TransducerDataVersion));
        }

        /// <summary>
        /// Converts the current object to a specific array of bytes based on TransducerDataVersion 2.
        /// </summary>
        /// <returns>Representation of the current object to encode into the receivers memory.</returns>
        private byte[] VersionTwoToBytes()
        {
            List<byte> data = new List<byte>();

            // Example: RomVersion 2.3 becomes 0x23 (35). These five bytes later occupy index 1-5
            // of the result.
            var transducerData = new byte[]
            {
                (byte) (RomVersion.Major << 4 | RomVersion.Minor),
                (byte) Side,
                (byte) PowerLevel,
                TubeLength,
                (byte) ReceiverType,
            };

            data.AddRange(transducerData);
            // Eight bytes in machine byte order, giving 13 bytes of data in all.
            data.AddRange(BitConverter.GetBytes(SerialNumber));

            // The CRC covers exactly those 13 bytes. FromBytes checks the same span (index 1-13).
            var crc = CrcValidation.CalculateCrcValue(data.ToArray(), Polynomial, Seed);

            // The result is 14 bytes: the CRC at index 0 and the data shifted to index 1-13.
            var dataWithCrc = new byte[data.Count + 1];
            Array.Copy(data.ToArray(), 0, dataWithCrc, 1, data.Count);
            dataWithCrc[0] = crc;

            return dataWithCrc;

        }

        /// <summary>
        /// Converts the current object to a specific array of bytes based on TransducerDataVersion 1.
        /// </summary>
        /// <returns>Representation of the current object to encode into the receivers memory.</returns>
        private byte[] VersionOneToBytes()
        {
            List<byte> data = new List<byte>();
            // Create Transducer Bytes.
            // Index 0 = overall Version.
            // Index 1 = Side 
            // Index 2 = Power
            // Index 3 = Tube
            // Index 4 = Receiver Type
            // Index 5 = EEPROM CRC
            data.AddRange(new byte[]
            {
                // 0
                (byte) (((RomVersion.Major << 4) | RomVersion.Minor)),
                // 1
                (byte) Side,
                // 2
                (byte) PowerLevel,
                // 3
                TubeLength,
                // 4
                (byte) ReceiverType,
                // 5
                0x00
                // 6-13
            });

            // Index 6-13, the serial number.
            data.AddRange(BitConverter.GetBytes(SerialNumber));

            // 14 bytes. Index 5 is always written as zero, and FromBytes never reads it.
            return data.ToArray();
        }

        /// <summary>
        /// Creates from an array of bytes a representation of the receiver data object using version 1. 
        /// </summary>
        /// <remarks>
        /// This a backwards compatibility method. Make sure you specify the correct version.
        /// </remarks>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        [Obsolete("Please use FromBytes(byte[] input, byte version) instead.")]
        public static ReceiverData FromBytes(byte[] input)
        {
            // Version 2 input read this way would take the CRC byte as the ROM version and shift
            // every field by one.
            return FromBytes(input, 1);
        }

        /// <summary>
        /// Creates from an array of bytes a representation of the receiver data object using the given transducer data version. 
        /// </summary>
        /// <exception cref="System.ArgumentNullException">If input parameter is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Must be length of 14 bytes.</exception>
        /// <param name="input">The input.</param>
        /// <param name="transducerDataVersion">The transducer data version.</param>
        /// <returns>The parsed receiver data.</returns>
        public static ReceiverData FromBytes(byte[] input, byte transducerDataVersion)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            if (input.Length != RequiredReceivedDataLength)
            {
                throw new ArgumentOutOfRangeException(nameof(input), "Must be length of 14 bytes.");
            }

            // Both versions need exactly 14 bytes, so the length check above does not depend on
            // the version.
            var result = new ReceiverData(transducerDataVersion);

            // The property setters validate here. An undefined enum byte or a tube length above 15
            // throws before any CRC check is made.
            var offset = result.ParseTransducerData(input);

            // The serial number starts at index 6 in both layouts.
            var serialNumber = input.Skip(SerialNumberIndex).Take(SerialNumberBaseLength).ToArray();
            result.SerialNumber = BitConverter.ToUInt64(serialNumber, 0);

            if (transducerDataVersion == 2)
            {
                // For version 2, offset is 0, so this is the stored CRC at index 0, checked
                // against bytes 1-13. For version 1, offset is -1 and is never used as an index.
                CrcValidation.ValidateCrc(input.Skip(1).ToArray(), input[offset], Polynomial, Seed);
            }

            return result;
        }
        /// <summary>
        /// Takes provided data input and parses into the current receiver data instance.
        /// </summary>
        /// <param name="input">The data being used to create the underlining data.</param>
        /// <returns>The calculated offset (based on version)</returns>
        private int ParseTransducerData(byte[] input)
        {
            // Version 2 data is one byte further along because of the leading CRC.
            var offset = (TransducerDataVersion == 1) ? 0 : 1;
            // Example: byte 0x23 gives version 2.3. Both nibbles are always 0-15, so the setter
            // never rejects them.
            RomVersion = new Version(input[RomVersionBaseIndex + offset] >> 4, input[RomVersionBaseIndex + offset] & 0x0F);
            Side = (TransducerSide)input[SideBaseIndex + offset];
            PowerLevel = (PowerLevel)input[PowerLevelBaseIndex + offset];
            TubeLength = input[TubeLengthBaseIndex + offset];
            ReceiverType = (ReceiverType)input[ReceiverTypeBaseIndex + offset];
            // Returns the index of the CRC byte, or -1 when the layout has none.
            return (TransducerDataVersion == 1) ? - 1 : 0;
        }

        /// <summary>
        /// Convert the current instance into a XML object.
        /// </summary>
        /// <exception cref="System.NotSupportedException">Version not yet supported.</exception>
        public XElement ToXml()
        {
            if (TransducerDataVersion != 1 && TransducerDataVersion != 2)
            {
                throw new NotSupportedException(nameof(TransducerDataVersion));
            }

            // ToString(2) writes "major.minor" only. Enums are written by name, which FromXml
            // reads back with Enum.Parse.
            return new XElement(TagName,
                new XElement("TransducerDataVersion", TransducerDataVersion.ToString()),
                new XElement("RomVersion", RomVersion.ToString(2)),
                new XElement("SerialNumber", SerialNumber),
                new XElement("Side", Side),
                new XElement("PowerLevel", PowerLevel),
                new XElement("TubeLength", TubeLength),
                new XElement("ReceiverType", ReceiverType)
                );
        }

        /// <summary>
        /// Creates an instance of the ReceiverData class from a given XML element. 
        /// </summary>
        /// <param name="xml">The XML element.</param>
        /// <returns>ReceiverData instance.</returns>
        /// <exception cref="System.ArgumentNullException">If xml is null.</exception>
        /// <exception cref="System.Xml.XmlException">Xml does not contain proper raw data.</exception>
        public static ReceiverData FromXml(XElement xml)
        {
            if (xml == null)
            {
                throw new ArgumentNullException(nameof(xml));
            }
            // A missing TransducerDataVersion element falls back to 1. Every other element is
            // required.
            var version = byte.Parse(GetXElementValue(xml, "TransducerDataVersion", "1"));
            // The constructor runs before the initializer. The setters then run in the order
            // listed and reject out-of-range values. Enum.Parse also accepts numeric strings,
            // which the setters check with Enum.IsDefined.
            return new ReceiverData(version)
            {
                SerialNumber = ulong.Parse(GetXElementValue(xml, "SerialNumber")),
                RomVersion = Version.Parse(GetXElementValue(xml, "RomVersion")),
                Side = (TransducerSide)Enum.Parse(typeof(TransducerSide), GetXElementValue(xml, "Side")),
                PowerLevel = (PowerLevel)Enum.Parse(typeof(PowerLevel), GetXElementValue(xml, "PowerLevel")),
                ReceiverType = (ReceiverType)Enum.Parse(typeof(ReceiverType), GetXElementValue(xml, "ReceiverType")),
                TubeLength = byte.Parse(GetXElementValue(xml, "TubeLength"))
            };
        }
        /// <summary>
        /// Gets an XML element value raise if not or more specifically if its null.
        /// </summary>
        private static string GetXElementValue(XElement element, string name)
        {
            var field = element.Element(name);
            // An absent element throws. An empty element returns "", and the caller's Parse then
            // fails.
            if (field == null)
            {
                throw new XmlException("The " + name + " was not found. Provided XML is corrupted.");
            }
            return field.Value;
        }

        /// <summary>
        /// Gets an XML element value raise if not include default value fallback if its null.
        /// </summary>
        private static string GetXElementValue(XElement element, string name, string defaultValue)
        {
            var field = element.Element(name);
            return field == null ? defaultValue : field.Value;
        }

        /// <summary>
        /// TransducerDataVersion is not compared, so a version 1 and a version 2 record with the
        /// same fields are equal. GetHashCode leaves it out as well, so the two stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ReceiverData;
            return other != null && SerialNumber == other.SerialNumber && RomVersion == other.RomVersion && Side == other.Side &&
                   PowerLevel == other.PowerLevel && TubeLength == other.TubeLength &&
                   ReceiverType == other.ReceiverType;

        }

        /// <summary>
        /// Combines the same fields Equals compares, in a fixed order. All of them are settable, so
        /// the hash changes after any setter call. Do not change an instance while it is used as a
        /// dictionary key.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode =
                (((((unchecked(352114184 * HashBase) + SerialNumber.GetHashCode()) * HashBase + RomVersion.GetHashCode())
                   * HashBase + Side.GetHashCode()) * HashBase + PowerLevel.GetHashCode()) * HashBase +
                 TubeLength.GetHashCode()) * HashBase + ReceiverType.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            // Uses \r\n line breaks regardless of platform.
            return $"Version: {RomVersion.ToString(2)}\r\nSerialNumber: {SerialNumber}" +
                   $"\r\nSide: {Side}\r\nPowerLevel: {PowerLevel}\r\nTubeLength: {TubeLength}" +
                   $"\r\nReceiverType: {ReceiverType}";
        }
    }
}
