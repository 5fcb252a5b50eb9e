/*
 * Converts between raw ADL byte arrays and ADL properties objects in both directions, choosing a
 * serializer from the algo package number and a format version. Each package with versions has a
 * list of serializers where the list index is the version number. When the caller passes package 0
 * on read, the package is worked out from the data length or from a two-field header. Results are
 * reported through the static Valid and DebugDataLogging properties, which each call resets and
 * fills under one shared lock, so callers read them after the call returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.ADL.Interface;
using CyveZo.XPlatform.ADL.Serializer;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.XPlatform.ADL
{
    public static class ADLHelper
    {
        /// <summary>
        /// Both public methods take this lock so that only one conversion at a time writes the
        /// shared Valid and DebugDataLogging properties. The read method calls itself while holding
        /// it; this works because a C# lock can be re-entered by the thread that already holds it.
        /// </summary>
        private static readonly object Lock = new object();
        /// <summary>
        /// Serializers for package 2, where the index is the version. Index 0 holds a real
        /// serializer, so reading accepts versions 0 and 1, and writing rejects only versions of 2
        /// or more.
        /// </summary>
        private static readonly List<IAdlPropertiesSerialization> AdlPropertiesDooku2 = new List<IAdlPropertiesSerialization>
        {
            new DataLoggingSerialization<ADLPropertiesDooku2>(),
            new DataLoggingSerialization<AdlPropertiesDooku2V1>()
        };

        /// <summary>
        /// Serializers for package 4, where the index is the version and slot 0 is empty. On read,
        /// any version above 3 is clamped to 3. On write, a version above 3 is rejected.
        /// </summary>
        private static readonly List<IAdlPropertiesSerialization> AdlPropertiesDooku3 = new List<IAdlPropertiesSerialization>
        {
            null, // version 0 is not supported
            new DataLoggingSerialization<AdlPropertiesDooku3V1>(),
            new DataLoggingSerialization<AdlPropertiesDooku3V2>(),
            new DataLoggingSerialization<AdlPropertiesDooku3V3>()
        };

        /// <summary>
        /// Serializers for package 3. Both reading and writing reject versions of 0 or less and
        /// versions of 2 or more, so version 1 is the only one accepted.
        /// </summary>
        private static readonly List<IAdlPropertiesSerialization> AdlPropertiesMystique1 = new List<IAdlPropertiesSerialization>
        {
            null, // version 0 is not supported
            new DataLoggingSerialization<AdlPropertiesMystique1V1>()
        };

        /// <summary>
        /// Status of the most recent conversion. Each call sets it to Success first, and it changes
        /// to an error value only when something fails.
        /// </summary>
        public static ValidStatus Valid { get; private set; }
        /// <summary>
        /// Extra detail about the most recent read: either the serializer's own dictionary or a
        /// parameter name mapped to its offending value. A read sets it to null first; a write
        /// leaves it as it was.
        /// </summary>
        public static Dictionary<string, object> DebugDataLogging { get; private set; }

        /// <summary>
        /// Maps the packages that carry a header to their serializer lists. It is used only by
        /// IsPlatformDefined to find the highest version it will accept.
        /// </summary>
        private static readonly Dictionary<AlgoPackage, List<IAdlPropertiesSerialization>> AlgoPackageSelect = new Dictionary<AlgoPackage, List<IAdlPropertiesSerialization>>
        {
            {(AlgoPackage)2, AdlPropertiesDooku2 },
            {(AlgoPackage)4, AdlPropertiesDooku3 },
            {(AlgoPackage) 3, AdlPropertiesMystique1 }
        };

        /// <summary>
        /// Reads the first two Int16 values of data as the package number and the version. Returns
        /// true only if the package fits in a byte, is defined in AlgoPackage, is not 0 or 1, and
        /// the version is between 1 and the list's entry count. For example, a header of 4, 2
        /// returns true with package 4. The caller ignores the out value when the result is false.
        /// </summary>
        private static bool IsPlatformDefined(byte[] data, out AlgoPackage algoPackage)
        {
            // The out parameter is assigned before any early return.
            algoPackage = (AlgoPackage)2;

            var dataLoggingLayoutItemDooku = SerializationReader.GetReader(data);

            short algoPackageNoBase = dataLoggingLayoutItemDooku.ReadInt16();

            byte algoPackageNo;
            try
            {
                // Convert.ToByte throws OverflowException for values outside 0..255, such as -1 or
                // 300. The catch turns that into a "no header" result.
                algoPackageNo = Convert.ToByte(algoPackageNoBase);
            }
            catch
            {
                return false;
            }

            if (!Enum.IsDefined(typeof(AlgoPackage), algoPackageNo))
            {
                return false;
            }

            algoPackage = (AlgoPackage)algoPackageNo;
            if (algoPackage == (AlgoPackage)1 || algoPackage == (AlgoPackage)0)
            {
                return false;
            }

            // The version is read only after the package checks pass, as the second Int16 in the
            // data.
            short version = dataLoggingLayoutItemDooku.ReadInt16();
            var adlPropertiesDookus = AlgoPackageSelect[algoPackage];
            if (version > 0 && version <= adlPropertiesDookus.Count)
            {
                return true;
            }
            algoPackage = (AlgoPackage) 2;
            return false;
        }

        /// <summary>
        ///     This method converts a raw data (type byte[]) from the DataLoggingLayoutItemP6 with the suitable serialization class into the associated ADL Algorithm Properties. This method shall be only used by the
        ///     SyncService.
        /// </summary>
        /// <param name="data">The data that uses the DataLoggingLayoutItemP6 format raw data.</param>
        /// <param name="algoPlatform"></param>
        /// <param name="doNotThrowException">
        ///     The Property <paramref name="doNotThrowException" /> defines if a Exception shall be thrown in case of a inplausible value or rule-violation is encounter. If the value is set to true to call function shall check
        ///     if the property <see cref="Valid" /> does not have the value <see cref="ValidStatus.Success" />. If this is the case access the property <see cref="DebugDataLogging" /> to to determine the reason.
        ///     The value true shall be used in production scenario, where the error shall not crash the application. The value false shall be used in debug scenari, where accurate debugging is need.
        /// </param>
        /// <returns>The associated ADL Algorithm Properties class from the data.</returns>
        public static ADLPropertiesBase GetADLPropertiesFromRawBytes(byte[] data,  AlgoPackage algoPlatform = (AlgoPackage) 0, bool doNotThrowException = true)
        {
            // Everything up to the return, including the probing recursion below, runs under the
            // shared lock.
            lock (Lock)
            {
                // Clears the status left by the previous call so that it shows only this
                // conversion.
                Valid = ValidStatus.Success;
                DebugDataLogging = null;
                ADLPropertiesBase adlProperties = null;

                // Package 0 means "detect the package". P6 data is also package 0, so any call
                // with 0, including one that means P6, goes through detection.
                if (algoPlatform == (AlgoPackage) 0)
                {
                    // An exact length match with the Dooku layout or the P6 layout decides the
                    // package without looking at the content.
                    if (data.Length == DataLoggingLayoutItemDooku.NumberOfBytes)
                    {
                        algoPlatform = (AlgoPackage)1;
                    }
                    else if (data.Length == DataLoggingLayoutItemP6.NumberOfBytes)
                    {
                        algoPlatform = (AlgoPackage) 0;
                    }
                    else if (data.Length == 500 || data.Length == 592)
                    {
                        AlgoPackage algoPackage;
                        if (IsPlatformDefined(data, out algoPackage))
                        {
                            // The first attempt reads the data as package 2 and does not throw on
                            // failure. A failed parse gives null here instead of an exception.
                            ADLPropertiesBase adlPropertiesBefore =
                                GetADLPropertiesFromRawBytes(data, (AlgoPackage)2, true);
                            if (adlPropertiesBefore == null)
                            {
                                // If the package 2 parse failed, the data is read as the package
                                // named in the header. Valid and DebugDataLogging then come from
                                // this inner call.
                                return GetADLPropertiesFromRawBytes(data, algoPackage, true);
                            }
                            var plausibleData = true;
                            // Plausibility checks on the package 2 result. The sum of
                            // HistogramOnInputPowerPreset1 must be within 0.1 of the first
                            // UseTimePerPreset entry, and the sum of all preset use times may
                            // exceed TotalUseTime by no more than 0.1. For example, a histogram
                            // sum of 10.05 against a first preset of 10.0 passes, while 10.2
                            // against 10.0 fails.
                            if (Math.Abs(adlPropertiesBefore.HistogramOnInputPowerPreset1.Sum() -
                                         adlPropertiesBefore.UseTimePerPreset.First()) > 0.1)
                            {
                                plausibleData = false;
                            }
                            if (adlPropertiesBefore.UseTimePerPreset.Sum() - 0.1 > adlPropertiesBefore.TotalUseTime)
                            {
                                plausibleData = false;
                            }
                            // If the package 2 result is implausible, the data is read again as
                            // the header's package. The inner calls always pass true for
                            // doNotThrowException, whatever the caller passed.
                            return plausibleData ? adlPropertiesBefore : GetADLPropertiesFromRawBytes(data, algoPackage, true);
                        }
                        else
                        {
                            // No valid header was found, so data of these two lengths is read as
                            // package 2.
                            algoPlatform = (AlgoPackage)2;
                        }
                    }
                    else
                    {
                        // For any other length, the package number comes from the data. Packages 0
                        // and 1 are sent to package 2 because those two are identified only by
                        // their exact lengths above.
                        var algo = SerializationReader.GetAlgoPackage(data);

                        if (algo == (AlgoPackage)0 || algo == (AlgoPackage)1)
                        {
                            algoPlatform = (AlgoPackage)2;
                        }
                        else
                        {
                            algoPlatform = algo;
                        }
                    }
                }

                // Every exception from the conversions below, including the ArgumentExceptions
                // thrown for unsupported versions, reaches one of the two catch blocks.
                try
                {
                    switch (algoPlatform)
                    {
                        case (AlgoPackage)3:
                        {
                            var version = SerializationReader.GetVersion(data, algoPlatform);
                            var algoDevice = AdlPropertiesMystique1;
                            // The upper bound is the list count, so version 1 is the only version
                            // accepted for package 3.
                            if (version <= 0 || version >= algoDevice.Count)
                            {
                                throw new ArgumentException($" Version number is not supported {version}");
                            }
                            // The finally block copies the serializer's status even when
                            // DeSerialization throws. That way a serializer-specific error
                            // survives, because the catch blocks overwrite Valid only while it
                            // still reads Success.
                            try
                            {
                                adlProperties = algoDevice[version].DeSerialization(data);
                            }
                            finally
                            {
                                Valid = algoDevice[version].Valid;
                                DebugDataLogging = algoDevice[version].DebugDataLogging;
                            }
                            break;
                        }
                        case (AlgoPackage)2:
                        {
                            var version = SerializationReader.GetVersion(data, algoPlatform);
                            var algoDevice = AdlPropertiesDooku2;
                            // Package 2 accepts versions 0 and 1, because slot 0 of its list holds
                            // a serializer.
                            if (version < 0 || version >= algoDevice.Count)
                            {
                                throw new ArgumentException($" Version number is not supported {version}");
                            }
                            try
                            {
                                adlProperties = algoDevice[version].DeSerialization(data);
                            }
                            finally
                            {
                                Valid = algoDevice[version].Valid;
                                DebugDataLogging = algoDevice[version].DebugDataLogging;
                            }
                            break;
                        }
                        case (AlgoPackage)1:
                        {
                            // Valid is set to Success only if the conversion returns.
                            // DebugDataLogging is taken from the layout object in either case.
                            var dataLoggingLayoutItemDooku = new DataLoggingLayoutItemDooku(data);
                            try
                            {
                                adlProperties = dataLoggingLayoutItemDooku.ConvertToProperties();
                                Valid = ValidStatus.Success;
                            }
                            finally
                            {
                                DebugDataLogging = dataLoggingLayoutItemDooku.DebugDataLogging;
                            }
                            break;
                        }
                        case (AlgoPackage)0:
                        {
                            // P6 data has no status of its own: success or an exception are the
                            // only outcomes.
                            var dataLoggingLayoutItemP6 = new DataLoggingLayoutItemP6(data);
                            adlProperties = dataLoggingLayoutItemP6.ConvertToProperties();
                            Valid = ValidStatus.Success;
                            break;
                        }
                        case (AlgoPackage)4:
                            {
                                var version = SerializationReader.GetVersion(data, algoPlatform);
                                var algoDevice = AdlPropertiesDooku3;
                                // Valid is set to an error before throwing, so the catch keeps
                                // this status rather than replacing it.
                                if (version < 0)
                                {
                                    Valid = ValidStatus.ErrorOutOfRange;
                                    throw new ArgumentException($"Version {version} is not supported");
                                }

                                // Versions above the newest entry are clamped. For example,
                                // version 7 is read with the version 3 serializer.
                                version = Math.Min(version, algoDevice.Count - 1);
                                // The expected length is a word count per version multiplied by 4
                                // bytes. Version 2 or 3 needs 176 * 4 = 704 bytes, and version 1
                                // needs 692.
                                var dataLoggingLayoutLength = new[] { 0, 173, 176, 176 }[version] * 4;
                                // Take keeps at most the expected number of bytes, so extra
                                // trailing bytes are dropped. Shorter input gives a shorter array,
                                // which is caught just below.
                                var dataLength = data.Take(dataLoggingLayoutLength).ToArray();

                                if (dataLength.Length != dataLoggingLayoutLength)
                                {
                                    Valid = ValidStatus.ErrorOutOfRange;
                                    throw new ArgumentException($"The raw data is too short, is shall have at least the length of {dataLoggingLayoutLength}");
                                }

                                try
                                {
                                    adlProperties = algoDevice[version].DeSerialization(dataLength);
                                }
                                finally
                                {
                                    Valid = algoDevice[version].Valid;
                                    DebugDataLogging = algoDevice[version].DebugDataLogging;
                                }
                                break;
                            }
                    }
                }
                catch (ArgumentOutOfRangeException ae)
                {
                    if (Valid == ValidStatus.Success)
                    {
                        Valid = ValidStatus.ErrorOutOfRange;
                    }

                    if (!string.IsNullOrEmpty(ae.ParamName))
                    {
                        if (DebugDataLogging == null)
                        {
                            DebugDataLogging = new Dictionary<string, object>();
                        }

                        if (!DebugDataLogging.ContainsKey(ae.ParamName))
                        {
                            DebugDataLogging.Add(ae.ParamName, ae.ActualValue);
                        }
                    }

                    // The status is recorded before the rethrow, so a caller that asked for
                    // exceptions can still read Valid and DebugDataLogging. Using "throw;" keeps
                    // the original stack trace.
                    if (!doNotThrowException)
                    {
                        throw;
                    }
                    adlProperties = null;
                }
                catch (Exception)
                {
                    if (Valid == ValidStatus.Success)
                    {
                        Valid = ValidStatus.ErrorOutOfRange;
                    }
                    if (!doNotThrowException)
                    {
                        throw;
                    }
                    adlProperties = null;
                }
                // Null here means either a failure that was swallowed or a package value that no
                // case handles.
                return adlProperties;
            }
        }

        /// <summary>
        ///     This method converts a adlProp (format ADLPropertiesDooku1 or ADLPropertiesP6) into raw data (byte[]) with the DataLoggingLayoutItemP6 format. This method shall be only a debug purpose.
        /// </summary>
        /// <param name="adlProp">The ADL Algorithm Properties that defines the use of the algorithm.</param>
        /// <param name="algoPlatform"></param>
        /// <param name="doNotThrowException">
        ///     The Property <paramref name="doNotThrowException"/> defines if a Exception shall be thrown in case of a inplausible value or rule-violation is encounter. If the value is set to true to call function shall check
        ///     if the property <see cref="Valid" /> does not have the value <see cref="ValidStatus.Success" />. If this is the case access the property <see cref="DebugDataLogging" /> to to determine the reason.
        ///     The value true shall be used in production scenario, where the error shall not crash the application. The value false shall be used in debug scenari, where accurate debugging is need.
        /// </param>
        /// <returns>The raw bytes that match the ADL Algorithm Properties.</returns>
        public static byte[] GetRawBytesFromADLProperties(ADLPropertiesBase adlProp, AlgoPackage algoPlatform = (AlgoPackage)0, bool doNotThrowException = true)
        {
            // Shares the read method's lock because both write the same static status.
            lock (Lock)
            {
                byte[] bytes = null;
                // Only Valid is reset here; DebugDataLogging keeps the value from the last read.
                Valid = ValidStatus.Success;
                try
                {
                    // No detection is done on write: the given package is used as it is. With the
                    // default of 0, the P6 layout is produced. A package value with no case
                    // returns null while Valid stays Success.
                    switch (algoPlatform)
                    {
                        case (AlgoPackage)0:
                            {
                                var dataLoggingLayoutItemP6 = new DataLoggingLayoutItemP6(adlProp);
                                bytes = dataLoggingLayoutItemP6.RawData;
                                break;
                            }
                        case (AlgoPackage)2:
                            {
                                // For packages 2, 3 and 4, a null adlProp returns null with Valid
                                // still Success.
                                if (adlProp != null)
                                {
                                    var version = SerializationWriter.GetVersion(adlProp);
                                    if (version >= AdlPropertiesDooku2.Count)
                                    {
                                        throw new ArgumentException($" Version number is not supported {version}");
                                    }
                                    // The cast throws InvalidCastException for a properties object
                                    // that is not an AdlPropertiesUpdate. The catch below turns
                                    // that into ErrorOutOfRange.
                                    bytes = AdlPropertiesDooku2[version].Serialization((AdlPropertiesUpdate)adlProp);
                                }
                                break;
                            }
                        case (AlgoPackage)3:
                            {
                                if (adlProp != null)
                                {
                                    var version = SerializationWriter.GetVersion(adlProp);
                                    if (version <= 0 || version >= AdlPropertiesMystique1.Count)
                                    {
                                        throw new ArgumentException($" Version number is not supported {version}");
                                    }
                                    bytes = AdlPropertiesMystique1[version].Serialization((AdlPropertiesUpdate)adlProp);
                                }
                                break;
                            }
                        case (AlgoPackage)1:
                            {
                                // The cast requires an ADLProperties instance. Any other type ends
                                // in the catch.
                                var dataLoggingLayoutItemDooku = new DataLoggingLayoutItemDooku((ADLProperties)adlProp);
                                bytes = dataLoggingLayoutItemDooku.RawData;
                                break;
                            }
                        case (AlgoPackage)4:
                            {
                                if (adlProp != null)
                                {
                                    var version = SerializationWriter.GetVersion(adlProp);
                                    // Unlike reading, writing does not clamp: a version above 3 is
                                    // rejected.
                                    if (version < 0 || version >= AdlPropertiesDooku3.Count)
                                    {
                                        throw new ArgumentException($"Version number is not supported {version}");
                                    }
                                    bytes = AdlPropertiesDooku3[version].Serialization(adlProp);
                                }
                                break;
                            }
                    }
                }
                catch (Exception)
                {
                    Valid = ValidStatus.ErrorOutOfRange;
                    if (!doNotThrowException)
                    {
                        throw;
                    }
                }
                return bytes;
            }
        }
    }
}
