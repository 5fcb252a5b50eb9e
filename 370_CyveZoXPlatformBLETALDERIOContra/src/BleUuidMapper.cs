/*
 * Resolves a characteristic name to its characteristic and service Uuid strings, and a Uuid back
 * to a name, using one static table shared by every BleUuidMapper instance. The table is filled
 * once from the FIT, DFU, HDI, device-information, LEA and Lola constant classes, and it stores
 * each Uuid as text. Name lookups go straight to the dictionary and ignore case. Uuid lookups scan
 * all entries, compare strings and return the first match found. ContainsKey lets callers test a
 * name before using the indexer, which throws on unknown names.
 */
namespace CyveZo.XPlatform.BLE.TALDERIO.Contracts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ble.Contracts;

    public class BleUuidMapper
    {
        /// <summary>
        /// Holds a characteristic Uuid and the Uuid of its owning service, both as strings. A
        /// default instance, such as the one GetByUuid returns when nothing matches, has both
        /// properties null because it bypasses the constructor.
        /// </summary>
        public struct ServiceAndCharacteristicsUuid
        {
            /// <summary>
            /// The constructor is internal, so outside this assembly instances come only from the
            /// mapper. Both arguments must contain a non-whitespace character; null, empty or
            /// all-whitespace input throws ArgumentNullException naming the failing parameter.
            /// </summary>
            internal ServiceAndCharacteristicsUuid(string characteristicsUuid, string serviceUuid)
            {
                if (string.IsNullOrWhiteSpace(characteristicsUuid)) throw new ArgumentNullException(nameof(characteristicsUuid));
                if (string.IsNullOrWhiteSpace(serviceUuid)) throw new ArgumentNullException(nameof(serviceUuid));

                CharacteristicsUuid = characteristicsUuid;
                ServiceUuid = serviceUuid;
            }

            /// <summary>
            /// Characteristic Uuid text. Most entries take it from Uuid.ToString(); the LEA entries
            /// take it from their literal string constants.
            /// </summary>
            public string CharacteristicsUuid { get; }

            public string ServiceUuid { get; }
        }

        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so "fitassign" finds the FITAssign entry. The
        /// collection initializer adds each pair in turn, so two names that are equal ignoring case
        /// would throw when the class initializes. Values may repeat: several characteristic Uuid
        /// strings are shared, and the notify Uuid, for example, appears under FITNotify, DFUNotify
        /// and HDINotify.
        /// </summary>
        private static readonly Dictionary<string, ServiceAndCharacteristicsUuid> Mappings = new Dictionary<string, ServiceAndCharacteristicsUuid>(StringComparer.OrdinalIgnoreCase)
        {
            // FIT
            { BleFitCharacteristics.AssignName, new ServiceAndCharacteristicsUuid(BleFitCharacteristics.AssignUuid.ToString(), BleFitCharacteristics.FittingServiceUuid.ToString()) },
            { BleFitCharacteristics.BatteryStatusName, new ServiceAndCharacteristicsUuid(BleFitCharacteristics.BatteryStatusUuid.ToString(), BleFitCharacteristics.FittingServiceUuid.ToString()) },
            { BleFitCharacteristics.CommandBufferName, new ServiceAndCharacteristicsUuid(BleFitCharacteristics.CommandBufferUuid.ToString(), BleFitCharacteristics.FittingServiceUuid.ToString()) },
            { BleFitCharacteristics.EventName, new ServiceAndCharacteristicsUuid(BleFitCharacteristics.EventUuid.ToString(), BleFitCharacteristics.FittingServiceUuid.ToString()) },
            { BleFitCharacteristics.NotifyName, new ServiceAndCharacteristicsUuid(BleFitCharacteristics.NotifyUuid.ToString(), BleFitCharacteristics.FittingServiceUuid.ToString()) },
            { BleFitCharacteristics.NegotiatedPacketDataLengthName, new ServiceAndCharacteristicsUuid(BleFitCharacteristics.NegotiatedPacketDataLengthUuid.ToString(), BleFitCharacteristics.FittingServiceUuid.ToString()) },
            { BleFitCharacteristics.SecurityCapabilitiesName, new ServiceAndCharacteristicsUuid(BleFitCharacteristics.SecurityCapabilitiesUuid.ToString(), BleFitCharacteristics.FittingServiceUuid.ToString()) },
            { BleFitCharacteristics.SecurityChallengeResponseName, new ServiceAndCharacteristicsUuid(BleFitCharacteristics.SecurityChallengeResponseUuid.ToString(), BleFitCharacteristics.FittingServiceUuid.ToString()) },
            { BleFitCharacteristics.WriteLargeBufferName, new ServiceAndCharacteristicsUuid(BleFitCharacteristics.WriteLargeBufferUuid.ToString(), BleFitCharacteristics.FittingServiceUuid.ToString()) },
            { BleFitCharacteristics.BeepName, new ServiceAndCharacteristicsUuid(BleFitCharacteristics.BeepUuid.ToString(), BleFitCharacteristics.FittingServiceUuid.ToString()) },
            { BleFitCharacteristics.HiState, new ServiceAndCharacteristicsUuid(BleFitCharacteristics.HiStateUuid.ToString(), BleFitCharacteristics.FittingServiceUuid.ToString()) },
            { BleFitCharacteristics.BootCommand, new ServiceAndCharacteristicsUuid(BleFitCharacteristics.BootCommandUuid.ToString(), BleFitCharacteristics.FittingServiceUuid.ToString()) },
            { BleFitCharacteristics.FitReceiverDataCommand, new ServiceAndCharacteristicsUuid(BleFitCharacteristics.FitReceiverDataCommandUuid.ToString(), BleFitCharacteristics.FittingServiceUuid.ToString()) },

            // DFU
            { BleDfuCharacteristics.DfuCertificateWrite, new ServiceAndCharacteristicsUuid(BleDfuCharacteristics.DfuCertificateWriteUuid.ToString(), BleDfuCharacteristics.DfuServiceUuid.ToString()) },
            { BleDfuCharacteristics.DfuCommand, new ServiceAndCharacteristicsUuid(BleDfuCharacteristics.DfuCommandUuid.ToString(), BleDfuCharacteristics.DfuServiceUuid.ToString()) },
            { BleDfuCharacteristics.DfuFlashWrite, new ServiceAndCharacteristicsUuid(BleDfuCharacteristics.DfuFlashWriteUuid.ToString(), BleDfuCharacteristics.DfuServiceUuid.ToString()) },
            { BleDfuCharacteristics.DfuNotify, new ServiceAndCharacteristicsUuid(BleDfuCharacteristics.DfuNotifyUuid.ToString(), BleDfuCharacteristics.DfuServiceUuid.ToString()) },
            { BleDfuCharacteristics.NegotiatedPacketDataLengthName, new ServiceAndCharacteristicsUuid(BleDfuCharacteristics.NegotiatedPacketDataLengthUuid.ToString(), BleDfuCharacteristics.DfuServiceUuid.ToString()) },

            // HDI
            { HdiServiceCharacteristics.HdiCertificateWrite, new ServiceAndCharacteristicsUuid(HdiServiceCharacteristics.HdiCertificateWriteUuid.ToString(), HdiServiceCharacteristics.HdiServiceUuid.ToString()) },
            { HdiServiceCharacteristics.HdiCommand, new ServiceAndCharacteristicsUuid(HdiServiceCharacteristics.HdiCommandUuid.ToString(), HdiServiceCharacteristics.HdiServiceUuid.ToString()) },
            { HdiServiceCharacteristics.HdiFlashWrite, new ServiceAndCharacteristicsUuid(HdiServiceCharacteristics.HdiFlashWriteUuid.ToString(), HdiServiceCharacteristics.HdiServiceUuid.ToString()) },
            { HdiServiceCharacteristics.HdiNotify, new ServiceAndCharacteristicsUuid(HdiServiceCharacteristics.HdiNotifyUuid.ToString(), HdiServiceCharacteristics.HdiServiceUuid.ToString()) },
            { HdiServiceCharacteristics.HdiNegotiatedPacketDataLengthName, new ServiceAndCharacteristicsUuid(HdiServiceCharacteristics.HdiNegotiatedPacketDataLengthUuid.ToString(), HdiServiceCharacteristics.HdiServiceUuid.ToString()) },
      
            // DEV INFO
            { BleDevInfoCharacteristics.DevInfoModelName, new ServiceAndCharacteristicsUuid(BleDevInfoCharacteristics.DevInfoModelUuid.ToString(), BleDevInfoCharacteristics.ServiceUuid.ToString()) },
            { BleDevInfoCharacteristics.DevInfoFWRevisionName, new ServiceAndCharacteristicsUuid(BleDevInfoCharacteristics.DevInfoFWRevisionUuid.ToString(), BleDevInfoCharacteristics.ServiceUuid.ToString()) },

            // LEA
            { BleLeaCharacteristics.BatteryLevelName, new ServiceAndCharacteristicsUuid(BleLeaCharacteristics.BatteryLevelUuidString, BleLeaCharacteristics.ServiceUuidString) },
            { BleLeaCharacteristics.LEAOwnIDName, new ServiceAndCharacteristicsUuid(BleLeaCharacteristics.LEAOwnIDUuidString, BleLeaCharacteristics.ServiceUuidString) },
            { BleLeaCharacteristics.LEAOtherIDName, new ServiceAndCharacteristicsUuid(BleLeaCharacteristics.LEAOtherIDUuidString, BleLeaCharacteristics.ServiceUuidString) },
      
            // LOLA
            { BleLolaCharacteristics.LolaProtocolInfo.Name, new ServiceAndCharacteristicsUuid(BleLolaCharacteristics.LolaProtocolInfo.Uuid.ToString(), BleLolaCharacteristics.LolaServiceUuid.ToString()) },
            { BleLolaCharacteristics.LolaDeviceId.Name, new ServiceAndCharacteristicsUuid(BleLolaCharacteristics.LolaDeviceId.Uuid.ToString(), BleLolaCharacteristics.LolaServiceUuid.ToString()) },
            { BleLolaCharacteristics.LolaInfo.Name, new ServiceAndCharacteristicsUuid(BleLolaCharacteristics.LolaInfo.Uuid.ToString(), BleLolaCharacteristics.LolaServiceUuid.ToString()) },
            { BleLolaCharacteristics.LolaCertificate.Name, new ServiceAndCharacteristicsUuid(BleLolaCharacteristics.LolaCertificate.Uuid.ToString(), BleLolaCharacteristics.LolaServiceUuid.ToString()) },
            { BleLolaCharacteristics.LolaOperation.Name, new ServiceAndCharacteristicsUuid(BleLolaCharacteristics.LolaOperation.Uuid.ToString(), BleLolaCharacteristics.LolaServiceUuid.ToString()) },
            { BleLolaCharacteristics.LolaDspError.Name, new ServiceAndCharacteristicsUuid(BleLolaCharacteristics.LolaDspError.Uuid.ToString(), BleLolaCharacteristics.LolaServiceUuid.ToString()) },
            { BleLolaCharacteristics.LolaRadioError.Name, new ServiceAndCharacteristicsUuid(BleLolaCharacteristics.LolaRadioError.Uuid.ToString(), BleLolaCharacteristics.LolaServiceUuid.ToString()) },
            { BleLolaCharacteristics.LolaPersistedError.Name, new ServiceAndCharacteristicsUuid(BleLolaCharacteristics.LolaPersistedError.Uuid.ToString(), BleLolaCharacteristics.LolaServiceUuid.ToString()) },
        };

        /// <summary>
        /// Converts the Uuid to text and scans the table for the first entry whose characteristic
        /// string is equal to it. The comparison is ordinal and case-sensitive, so the stored text
        /// must match uuid.ToString() character for character. For a shared Uuid, such as the one
        /// behind FITNotify, DFUNotify and HDINotify, only the name enumerated first is returned.
        /// With no match, FirstOrDefault yields a default pair and the result is null.
        /// </summary>
        public string NameFromUuid(Uuid uuid)
        {
            var uuidAsString = uuid.ToString();
            var nameToCharacteristic = Mappings.FirstOrDefault(
                    kvp => kvp.Value.CharacteristicsUuid == uuidAsString);

            return nameToCharacteristic.Key;
        }

        /// <summary>
        /// Runs the same scan as NameFromUuid but returns the entry's value. For a shared Uuid, the
        /// service string is the one from the first matching entry, which need not be the service
        /// the caller had in mind. With no match it returns the default struct with null strings
        /// instead of throwing.
        /// </summary>
        public ServiceAndCharacteristicsUuid GetByUuid(Uuid uuid)
        {
          var uuidAsString = uuid.ToString();
          var nameToCharacteristic = Mappings.FirstOrDefault(
            kvp => kvp.Value.CharacteristicsUuid == uuidAsString);

          return nameToCharacteristic.Value;
        }

        /// <summary>
        /// Looks the name up directly in the dictionary, ignoring case. An unknown name throws
        /// KeyNotFoundException and a null name throws ArgumentNullException, so check with
        /// ContainsKey first when the name may not be registered.
        /// </summary>
        public ServiceAndCharacteristicsUuid this[string characteristicsName]
        {
            get { return Mappings[characteristicsName]; }
        }

        /// <summary>
        /// Returns false for unregistered names such as RptCommand; a null name throws
        /// ArgumentNullException, as it does in the indexer.
        /// </summary>
        public bool ContainsKey(string characteristicsName)
        {
            return Mappings.ContainsKey(characteristicsName);
        }
    }
}
