/*
 * Turns a raw advertising byte buffer into decoded data-type objects. DecodeDataTypes calls
 * DecodeType repeatedly, sharing one index passed by ref. Each call reads a length byte, a type
 * byte and a payload, moves the index past them, and returns one BaseDataType, or null to end
 * parsing. Field types listed in DataTypeDecoders are built with StructPack.Unpack. Any other type
 * becomes UnsupportedDataType or UnknownDataType, depending on whether DataFieldType defines the
 * value. The results are grouped by Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using NLog;
using Nibelung.Domain;
using Nibelung.Domain.DataTypes;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.Communication.Base.HCI.Advertising
{
    /// <summary>
    /// Decoder of <see cref="DataFieldType"/> types.
    /// </summary>
    public class DataTypeDecoder
    {
        /// <summary>
        /// Decodes the data types.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>A <see cref="DecodedDataTypes"/> instance.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public DecodedDataTypes DecodeDataTypes(byte[] data)
        {
            if(data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The guard skips building the hex string when debug logging is off.
            if(Logger.IsDebugEnabled)
            {
                Logger.Debug("DecodeDataTypes: {0}", data.ToHexString());
            }

            var types = new List<BaseDataType>();

            var index = 0;

            BaseDataType decodeType;
            // Decoding ends at the first null from DecodeType. A zero length byte, or too few
            // remaining bytes, drops everything after that point.
            while((decodeType = DecodeType(data, ref index)) != null)
            {
                types.Add(decodeType);
            }

            // Entries with the same Name are collected into one array, in the order they appeared
            // in the buffer. Buffers shorter than three bytes give an empty dictionary.
            return new DecodedDataTypes(types.GroupBy(t => t.Name).ToDictionary(g => g.Key, v => v.ToArray()));
        }

        private static BaseDataType DecodeType(byte[] data, ref int index)
        {
            // Check if there's a data-length and a data-type somewhere inside data
            if(index + 2 >= data.Length)
            {
                // Parsing continues only when at least three bytes remain from index. For example,
                // with a 5-byte buffer and index 3, 3 + 2 >= 5 holds, so a trailing length and
                // type pair with a single payload byte is never decoded.
                return null;
            }

            // The length byte counts the type byte plus the payload, so it is one more than the
            // payload size.
            var dataLength = data[index++];

            if(dataLength == 0)
            {
                // A zero length stops parsing altogether instead of skipping the field.
                return null;
            }

            var dataFieldValue = data[index++];

            // The cast accepts any byte, even one that DataFieldType does not define. That case is
            // handled in the else branch below.
            var dataType = (DataFieldType)dataFieldValue;

            // length = 1 byte (data-type) + datalength field value
            dataLength--;

            // The check below handles a payload that comes back shorter than dataLength because
            // the buffer ended early.
            var payload = data.SubArray(index, dataLength);

            // Determine actual payload size (might differ from announced size)
            var payloadLength = (byte)payload.Length;

            // Example: bytes 05 09 41 42 announce 4 payload bytes. If the payload comes back with
            // 2 bytes, a warning is logged and dataLength becomes 2.
            if(payloadLength < dataLength)
            {
                // Starting at index - 2 includes the length and type bytes, so the logged bytes
                // show the whole malformed field.
                var errorData = data.SubArray(index - 2, payloadLength + 2);

                Logger.Warn(
                    $"Size of data for type '{dataType}' too small. Header indicate {dataLength} bytes of data but only got {payloadLength} bytes. " +
                    $"Forcing length to {payloadLength}: {errorData.ToHexString()}");

                dataLength = payloadLength;
            }

            // The index moves by the payload bytes actually obtained, so the next call starts
            // right after this field.
            index = index + payloadLength;

            if(DataTypeDecoders.TryGetValue(dataType, out var dataTypeClass))
            {
                // The format is the byte count followed by "b". For example, a 4-byte payload
                // gives "4b", which StructPack.Unpack uses together with the target class.
                var format = $"{dataLength}b";
                try
                {
                    return StructPack.Unpack(dataTypeClass, format, payload) as BaseDataType;
                }
                catch(ArgumentException ex)
                {
                    Logger.Error("Unpacker threw unexpected argument exception for AD-type: {0} ({1}): {2} (format: {3})\r\n{4}",
                                 dataType, dataTypeClass, ex.Message, format, ex);
                    // Rethrowing through ExceptionDispatchInfo keeps the original stack trace.
                    // These argument, cast and missing-method failures abort the whole decode.
                    ExceptionDispatchInfo.Capture(ex).Throw();
                    throw;
                }
                catch(InvalidCastException ex)
                {
                    Logger.Error("Unpacker threw unexpected cast exception for AD-type: {0} ({1}): {2} (format: {3})\r\n{4}",
                                 dataType, dataTypeClass, ex.Message, format, ex);
                    ExceptionDispatchInfo.Capture(ex).Throw();
                    throw;
                }
                catch(System.MissingMethodException ex)
                {
                    Logger.Error("Unpacker threw unexpected method exception for AD-type: {0} ({1}): {2} (format: {3})\r\n{4}",
                                 dataType, dataTypeClass, ex.Message, format, ex);
                    ExceptionDispatchInfo.Capture(ex).Throw();
                    throw;
                }
                catch(DecodeDataTypeException ex)
                {
                    // A decode failure for one field becomes a BadFormattedDataType. This keeps
                    // the payload and message, and the loop goes on with the next field.
                    return new BadFormattedDataType(dataType,
                                                    payload,
                                                    ex.Message);
                }
                catch (System.Reflection.TargetInvocationException ex)
                {
                    // The same decode failure can arrive wrapped in a TargetInvocationException.
                    // It is unwrapped and handled like the direct case. Since index has already
                    // advanced, the logged bytes are those after this field.
                    if (ex.InnerException is DecodeDataTypeException)
                    {
                        Logger.Warn(ex.InnerException,
                            $"Badly formatted {dataType} ({(int) dataType}) AD Data Type received " +
                            $"({data.Skip(index).ToArray().DebugBufferToString()})");

                        return new BadFormattedDataType(dataType,
                                                        payload,
                                                        ex.InnerException.Message);
                    }
                    // Any other wrapped failure is logged and rethrown with its stack intact.
                    Logger.Error(ex, $"Error decoding AD Data Type ({data.Skip(index).ToArray().DebugBufferToString()})");
                    ExceptionDispatchInfo.Capture(ex).Throw();
                    throw;
                }
            }
            else
            {
                // A value that DataFieldType defines, but that has no decoder class, becomes
                // UnsupportedDataType. An undefined byte becomes UnknownDataType, which carries
                // the raw type value.
                if(Enum.IsDefined(typeof(DataFieldType), dataType))
                {
                    return new UnsupportedDataType(dataType, payload);
                }

                return new UnknownDataType((byte)dataType, payload);
            }
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps each decodable field type to the class that StructPack.Unpack builds from its
        /// payload. Adding an entry here moves that type from UnsupportedDataType to full decoding.
        /// </summary>
        private static readonly Dictionary<DataFieldType, Type> DataTypeDecoders = new Dictionary<DataFieldType, Type>
                                                                                   {
                                                                                       {DataFieldType.Flags, typeof(FlagsDataType)},
                                                                                       {DataFieldType.ManufacturerSpecificData, typeof(ManufacturerSpecificDataType)},
                                                                                       {DataFieldType.ShortenedLocalName, typeof(ShortenedLocalNameDataType)},
                                                                                       {DataFieldType.CompleteLocalName, typeof(CompleteLocalNameDataType)},
                                                                                       {DataFieldType.CompleteUuid128, typeof(CompleteUuid128DataType)},
                                                                                       {DataFieldType.IncompleteUuid128, typeof(IncompleteUuid128DataType)},
                                                                                       {DataFieldType.CompleteUuid32, typeof(CompleteUuid32DataType)},
                                                                                       {DataFieldType.IncompleteUuid32, typeof(IncompleteUuid32DataType)},
                                                                                       {DataFieldType.CompleteUuid16, typeof(CompleteUuid16DataType)},
                                                                                       {DataFieldType.IncompleteUuid16, typeof(IncompleteUuid16DataType)},
                                                                                       {DataFieldType.TxPowerLevel, typeof(TxPowerLevelDataType)},
                                                                                       {DataFieldType.SlaveConnectionInterval, typeof(SlaveConnectionIntervalRangeDataType)},
                                                                                       {DataFieldType.Appearance, typeof(AppearanceDataType)},
                                                                                       {DataFieldType.AdvertisingInterval, typeof(AdvertisingIntervalDataType)},
                                                                                       {DataFieldType.LERole, typeof(LeRoleDataType)},
                                                                                       {DataFieldType.LEBTDeviceAddress, typeof(LeDeviceAddressDataType)},
                                                                                       {DataFieldType.PublicTargetAddress, typeof(PublicTargetAddressDataType)},
                                                                                       {DataFieldType.RandomTargetAddress, typeof(RandomTargetAddressDataType)},
                                                                                       {DataFieldType.ServiceDataUuid16, typeof(ServiceData16DataType)},
                                                                                       {DataFieldType.ServiceDataUuid32, typeof(ServiceData32DataType)},
                                                                                       {DataFieldType.ServiceDataUuid128, typeof(ServiceData128DataType)},
                                                                                       {DataFieldType.ServiceSolicitationUuid16, typeof(ServiceSolicitation16DataType)},
                                                                                       {DataFieldType.ServiceSolicitationUuid32, typeof(ServiceSolicitation32DataType)},
                                                                                       {DataFieldType.ServiceSolicitationUuid128, typeof(ServiceSolicitation128DataType)},
                                                                                   };
    }
}
