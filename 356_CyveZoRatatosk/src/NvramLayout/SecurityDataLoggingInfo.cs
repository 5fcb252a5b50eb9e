using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Implementation of the Security Data Logging Info entry.
    /// Contains information used for logging in the FW.
    /// </summary>
    /// <remarks>
    /// Refer to the DHS for security data format.
    /// </remarks>
    public class SecurityDataLoggingInfo
    {
        /// <summary>
        /// Gets the defined length of the SecurityDataLoggingInfo when it is represented as bytes.
        /// </summary>
        public const int SizeInBytes = 4;

        /// <summary>
        /// Stored as ushort so each value encodes into exactly 2 bytes.
        /// </summary>
        private ushort fittingType;

        private ushort serialNumber;

        /// <summary>
        /// Gets or sets the fitting type.
        /// </summary>
        /// <value>The fitting type.</value>       
        public int FittingType
        {
            get { return this.fittingType; }
            set
            {
                // Valid range is 0 to 65535; values outside it throw instead of being truncated.
                if (value < 0)
                {
                    throw new ArgumentException(string.Format(Resources.SizeTooSmall, "0"), "value");
                }

                if (value > ushort.MaxValue)
                {
                    throw new ArgumentException(string.Format(Resources.SizeTooBig, ushort.MaxValue), "value");
                }

                this.fittingType = (ushort) value;
            }
        }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>The serial number.</value>        
        public int SerialNumber
        {
            get { return this.serialNumber; }
            set
            {
                // Valid range is 0 to 65535.
                if (value < 0)
                {
                    throw new ArgumentException(string.Format(Resources.SizeTooSmall, "0"), "value");
                }

                if (value > ushort.MaxValue)
                {
                    throw new ArgumentException(string.Format(Resources.SizeTooBig, ushort.MaxValue), "value");
                }

                this.serialNumber = (ushort)value;
            }
        }
        
        /// <summary>
        /// Creates a new <see cref="SecurityDataLoggingInfo"/> instance from the specified block of bytes.
        /// </summary>
        /// <param name="rawData">The block.</param>        
        /// <returns>A <see cref="SecurityDataLoggingInfo"/> instance.</returns>
        public static SecurityDataLoggingInfo FromBytes(byte[] rawData)
        {
            if (rawData == null)
            {
                throw new ArgumentNullException("rawData", Resources.NullIsNotValid);
            }

            if (rawData.Length != SizeInBytes)
            {
                throw new ArgumentException(
                    string.Format(Resources.LengthMismatch, SizeInBytes.ToString() + " bytes"),
                    "rawData");
            }


            // Bytes 0-1 hold the fitting type and bytes 2-3 the serial number, in host byte order.
            var fittingType = BitConverter.ToUInt16(rawData, 0);
            var serialNumber = BitConverter.ToUInt16(rawData, 2);

            var newEntry = new SecurityDataLoggingInfo
                                        {
                                            FittingType = fittingType,
                                            SerialNumber = serialNumber
                                        };

            return newEntry;
        }

        /// <summary>
        /// Converts the specified instance to its binary representation.
        /// </summary>
        /// <returns>An IEnumerable of bytes that represents the object instance.</returns>
        public IEnumerable<byte> ToBytes()
        {
            var list = new List<byte>();
            
            // Uses the ushort fields so each value adds exactly 2 bytes, 4 in total.
            list.AddRange(BitConverter.GetBytes(this.fittingType));
            list.AddRange(BitConverter.GetBytes(this.serialNumber));

            return list.ToArray();
        }
    }
}
