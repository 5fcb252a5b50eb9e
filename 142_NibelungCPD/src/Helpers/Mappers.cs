/*
 * Converts between the Bluetooth layer's enums and this library's domain types: address types in
 * both directions, advertising event types, device validation results, connect-fail phases and
 * security capability flags. Unknown enum values throw InvalidOperationException, except in
 * MapInvalidReason, which falls back to a generic text. ConstructCpdUpdateParms turns a connection
 * parameter update request from Bluetooth units into milliseconds and hands the converted values
 * to ConnectionUpdateParametersEventArgs.CreateAndAdjustInvalidValues, together with the caller's
 * priority and scheduling base time.
 */
using System;
using Nibelung.CPD.Device;
using Nibelung.CPD.Factory;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.Base.SMP;
using Nibelung.Domain;
using HciConnectFailPhase = CyveZo.Nibelung.Communication.Base.HCI.Response.ConnectFailPhase;

namespace Nibelung.CPD.Helpers
{
    internal static class Mappers
    {
        // Map to NL's Nibelung.Domain.AddressType enum
        public static AddressType MapBleAddressType(this BleAddressType bleAddressType)
        {
            // Only the four listed address types are mapped; MapAddressType below maps the same
            // four values the other way, so a round trip returns the starting value.
            switch (bleAddressType)
            {
                case BleAddressType.PublicDeviceAddress:        return AddressType.PublicDeviceAddress;
                case BleAddressType.PublicIdentityAddress:      return AddressType.PublicIdentityAddress;
                case BleAddressType.RandomDeviceAddress:        return AddressType.RandomDeviceAddress;
                case BleAddressType.RandomIdentityAddress:      return AddressType.RandomIdentityAddress;
                default:
                    // Any value not matched above lands here, including enum values cast from raw
                    // numbers.
                    throw new InvalidOperationException($"Unknown address type: {bleAddressType}");
            }
        }

        // Map from NL's Nibelung.Domain.AddressType enum
        public static BleAddressType MapAddressType(this AddressType addressType)
        {
            // Inverse of MapBleAddressType for the same four types; any other value throws.
            switch (addressType)
            {
                case AddressType.PublicDeviceAddress:                    return BleAddressType.PublicDeviceAddress;
                case AddressType.PublicIdentityAddress:            return BleAddressType.PublicIdentityAddress;
                case AddressType.RandomDeviceAddress:                    return BleAddressType.RandomDeviceAddress;
                case AddressType.RandomIdentityAddress:            return BleAddressType.RandomIdentityAddress;
                default:
                    throw new InvalidOperationException($"Unknown address type: {addressType}");
            }
        }

        /// <summary>
        /// The scanReportMergingOn flag only affects SCAN_RSP; every other event type maps one to
        /// one.
        /// </summary>
        public static AdvertisementTypes MapAdvertisementType(this AdvertisingEventType eventType, bool scanReportMergingOn)
        {
            switch (eventType)
            {
                case AdvertisingEventType.ADV_DIRECT_IND:        return AdvertisementTypes.ADV_DIRECT_IND;
                case AdvertisingEventType.ADV_IND:              return AdvertisementTypes.ADV_IND;
                case AdvertisingEventType.ADV_NONCONN_IND:       return AdvertisementTypes.ADV_NONCONN_IND;
                case AdvertisingEventType.SCAN_RSP:
                    // With merging off, a scan response is reported on its own as SCAN_RSP.
                    if (!scanReportMergingOn)
                        return AdvertisementTypes.SCAN_RSP;
                    else
                        return AdvertisementTypes.ADV_IND | AdvertisementTypes.SCAN_RSP;
                case AdvertisingEventType.ADV_SCAN_IND:          return AdvertisementTypes.ADV_SCAN_IND;
                default:
                    throw new InvalidOperationException($"Unknown Advertisement Type: {eventType}");
            }
        }

        /// <summary>
        /// Turns a validation result into a readable message; unlike the other mappers, it never
        /// throws.
        /// </summary>
        public static string MapInvalidReason(this ValidateDeviceResult reason)
        {
            switch (reason)
            {
                case ValidateDeviceResult.IsValid:
                    return "Is valid";
                case ValidateDeviceResult.FirmwareMismatch:
                    return "Internal firmware version mismatch. Run Upgrader to repair.";
                case ValidateDeviceResult.FirmwareTooOld:
                    return "Firmware too old. Run Upgrader.";
                case ValidateDeviceResult.NonBleDevice:
                    return "Device is not BLE compatible";
                default:
                    // Every result not listed above gets this text.
                    return "Unknown reason";
            }
        }


        public static ConnectionUpdateParametersEventArgs ConstructCpdUpdateParms(OnL2CapSignallingEventArgs eventArgs, bool isHighPriority, double schedulingBaseTimeMs)
        {
            // Connection intervals arrive in 1.25 ms units and the supervision timeout in 10 ms
            // units. For example, ConnIntervalMin 24 gives 30 ms and SupervisionTimeout 400 gives
            // 4000 ms. The casts truncate fractions, so 25 units (31.25 ms) become 31 ms.
            var minConMs = (ushort)(eventArgs.ConnIntervalMin * 1.25);
            var maxConMs = (ushort)(eventArgs.ConnIntervalMax * 1.25);
            var supervisionTimeoutMs = (ushort)(eventArgs.SupervisionTimeout * 10);
            // Latency and the CE lengths are passed on without any unit conversion.
            return ConnectionUpdateParametersEventArgs.CreateAndAdjustInvalidValues(minConMs, maxConMs,
                                                        eventArgs.ConnLatency, supervisionTimeoutMs,
                                                        eventArgs.MinCeLength, eventArgs.MaxCeLength,
                                                        isHighPriority, schedulingBaseTimeMs);
        }

        public static ConnectFailPhase MapConnectFailPhase(this HciConnectFailPhase connectFailPhase)
        {
            switch (connectFailPhase)
            {
                case HciConnectFailPhase.NotFailed: return ConnectFailPhase.NotFailed;
                case HciConnectFailPhase.ConnectPhase: return ConnectFailPhase.ConnectPhase;
                case HciConnectFailPhase.ValidateConnectionPhase: return ConnectFailPhase.ValidateConnectionPhase;
            }
            // Reached only when no case matched, since each case returns directly.
            throw new InvalidOperationException($"Unknown Connect-Fail-Phase Type: {connectFailPhase}");
        }

        public static SecurityCapabilities MapSecurityCapabilities(this NibelungSecurityCapabilities capabilities)
        {
            // Each of the four flags is copied only when it is set in the input, so any other bits
            // are dropped. None as input gives None as output.
            SecurityCapabilities result = SecurityCapabilities.None;
            if (capabilities.HasFlag(NibelungSecurityCapabilities.RequestBonding))
                result |= SecurityCapabilities.RequestBonding;
            if (capabilities.HasFlag(NibelungSecurityCapabilities.RequestMitm))
                result |= SecurityCapabilities.RequestMitm;
            if (capabilities.HasFlag(NibelungSecurityCapabilities.RequestLeSecurePairing))
                result |= SecurityCapabilities.RequestLeSecurePairing;
            if (capabilities.HasFlag(NibelungSecurityCapabilities.RequestKeypress))
                result |= SecurityCapabilities.RequestKeypress;
            return result;
        }
    }
}
