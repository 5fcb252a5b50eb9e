/*
 * Reads a device's authentication capabilities over GATT. The static entry points check their
 * arguments, discover the requested service, find its security-cap characteristic and its optional
 * fit-protocol characteristic, and build a reader over them. For each fitting type, the reader
 * writes a request to the security-cap characteristic and then reads the reply back from it. It
 * combines that reply with the fit-protocol byte into a CapabilitiesResult.
 */
using System;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.Ratatosk.Extensions;

using Nibelung.Domain;
using System.Linq;
using NLog;

namespace CyveZo.Ratatosk.Communication.Cpd.Authentication
{
    public sealed class CapabilitiesReader
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly ICharacteristic _securityCapCharacteristic;
        /// <summary>
        /// Optional. When it is null, the mic capability is reported as 0 instead of being read.
        /// </summary>
        private readonly ICharacteristic _fitProtocolConfig;

        public CapabilitiesReader(ICharacteristic securityCapCharacteristic, ICharacteristic fitProtocolConfig)
        {
            // Only the security-cap characteristic is required. The fit-protocol characteristic
            // may be null.
            this._securityCapCharacteristic = securityCapCharacteristic ?? throw new ArgumentNullException("securityCapCharacteristic");
            this._fitProtocolConfig = fitProtocolConfig;
        }

        public static CapabilitiesResult[] ReadCapabilities(Uuid serviceUuid, Address address, IGattController gattController)
        {
            // Passing null fitting types makes the full overload query fitting types 1 and 2.
            return ReadCapabilities(serviceUuid, address, gattController, null);
        }

        /// <summary>
        /// Layer 7
        /// Also known as IAPP but the official name is Fitting Application Protocol
        /// Allows to get FItting credentials which can be used to authenticate
        /// </summary>
        /// <param name="serviceUuid"></param>
        /// <param name="address"></param>
        /// <param name="gattController"></param>
        /// <param name="fittingTypes"></param>
        /// <returns></returns>
        public static CapabilitiesResult[] ReadCapabilities(Uuid serviceUuid, Address address, IGattController gattController, int[] fittingTypes)
        {
            if (serviceUuid == null)
            {
                throw new ArgumentNullException("serviceUuid");
            }
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }
            if (gattController == null)
            {
                throw new ArgumentNullException("gattController");
            }
            Logger.Debug("ReadCapabilities(...)");
            
            // We are expecting one service and one characteristics
            var services = gattController.DiscoverSpecificService(serviceUuid, true).ToList();
            // Search for service and security cap char
            if (services.Count == 0)
                throw new AuthenticationException($"Service not found ({serviceUuid})");
            // Only the first discovered service is used, even if discovery returns several.
            var serviceCollection = services[0];
            
            var securityCapCharacteristic = serviceCollection.Characteristics[AuthConstants.SecurityCapUuid.GetAsNibelungUuid()];
            if (securityCapCharacteristic == null)
                throw new AuthenticationException("SecurityCap Characteristic not found");

            // Unlike the security-cap lookup, a null result here is accepted and passed on to the
            // reader, where it yields a mic capability of 0.
            var fitProtocolCharacteristic = serviceCollection.Characteristics[RecognizedUuids.FITProtocolConfig];
            CapabilitiesResult[] result;
            try
            {
                    
                var capabilitiesReader = new CapabilitiesReader(securityCapCharacteristic, fitProtocolCharacteristic);
                // A null or empty array falls back to fitting types 1 and 2.
                if (fittingTypes == null || fittingTypes.Length < 1)
                    fittingTypes = new[] {1, 2}; // If nothing was passed we will override the array with the actual fitting types
                // Each fitting type is queried in order and failed results are dropped, so the
                // returned array may be shorter than the input or empty. An
                // AuthenticationException for an unsupported fit-protocol value propagates out of
                // this call.
                result = fittingTypes.Select(ft => capabilitiesReader.ReadCapabilities((ushort)ft)).Where((capabilities) => capabilities.IsSuccess).ToArray();
            }
            finally
            {
                // Runs even when a read throws, so the security-cap characteristic is disposed on
                // every path once the reader has been built.
                securityCapCharacteristic.Dispose();
            }

            return result;
        }

        
        public CapabilitiesResult[] ReadCapabilities()
        {
            Logger.Debug("ReadCapabilities()");
            // Unlike the static overload, failed results are kept here, so the array always holds
            // two entries: fitting type 1, then fitting type 2.
            return new CapabilitiesResult[2] { this.ReadCapabilities(1), this.ReadCapabilities(2) };
        }

        public CapabilitiesResult ReadCapabilities(ushort fittingType)
        {
            Logger.Debug("ReadCapabilities(fittingType: {0})", fittingType);
            // The request is five bytes: the fitting type and a zero as 16-bit values, then a zero
            // byte.
            var value = StructPack.Pack("HHB", fittingType, 0, 0);
            Logger.Debug("Writing to SecurityCap ({0})", this._securityCapCharacteristic);
            this._securityCapCharacteristic.WriteValue(value);

            // Reads back the reply to the request just written. The helper wraps the read to deal
            // with a busy characteristic.
            var seCapBytes = CyveZo.Ratatosk.Communication.Authentication.GNGattHelpers.GetCharacteristicValueHandleBusyException(() => this._securityCapCharacteristic.ReadValue());

            if (seCapBytes == null)
            {
                return new CapabilitiesResult(AuthGnErrorCodes.EmptyTransportResponse);
            }
            if (seCapBytes.Length < 5)
            {
                // A reply shorter than five bytes is treated as an error. No bytes maps to
                // EmptyCapabilitiesResponse; otherwise the first byte is the error code, so a
                // one-byte reply {0x05} gives error code 5.
                int errCode = seCapBytes.Length == 0 ? (int)AuthGnErrorCodes.EmptyCapabilitiesResponse : seCapBytes[0];
                return new CapabilitiesResult((AuthGnErrorCodes)errCode);
            }
            // Bytes 0–1 hold the key version and bytes 2–3 the key index, decoded by BitConverter
            // in the machine's byte order.
            var keyVersion = BitConverter.ToUInt16(seCapBytes, 0);
            var keyIndex = BitConverter.ToUInt16(seCapBytes, 2);
            // Only the low two bits of byte 4 count, so a byte of 0x06 gives protocol version 2.
            var protocolVersion = seCapBytes[4] & 0x03;
            uint micCapability;

            // Fit protocol is an optional characteristic.
            if (this._fitProtocolConfig == null)
            {
                micCapability = 0;
            }
            else 
            {
                var bytes               = CyveZo.Ratatosk.Communication.Authentication.GNGattHelpers.GetCharacteristicValueHandleBusyException(() => this._fitProtocolConfig.ReadValue());
                // Only the low two bits of the first byte are kept, so the value is 0 to 3.
                micCapability           = bytes[0] & 0x03u;
            }

            // Of the values the mask allows, only 3 is rejected. It throws instead of returning a
            // failed result.
            if (micCapability > 0x02)
            {
                throw new AuthenticationException($"Unsupported FitProtocol value: {micCapability}");
            }

            Logger.Debug("Capabilities: {0}. KeyVersion, {1}. KeyIndex: {2}. " +
                        "ProtocolVersion: {3}. MicCapability: {4}.",
                seCapBytes.ToHexString(), keyVersion, keyIndex, protocolVersion, micCapability);

            return new CapabilitiesResult(keyVersion, keyIndex, (FittingType)fittingType, (ProtocolVersionType)protocolVersion, (MicModeType)micCapability);
        }
    }
}
