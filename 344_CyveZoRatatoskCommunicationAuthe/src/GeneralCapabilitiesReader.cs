using System;
using System.Threading.Tasks;
using NLog;
using System.Linq;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Authentication
{
    /// <summary>
    /// Reads the security-capability and fit-protocol characteristics of one device and turns them
    /// into a CapabilitiesResult for each fitting side.
    /// </summary>
    internal class GeneralCapabilitiesReader
    {
        private readonly IBleCharacteristic _securityCapCharacteristic;
        private readonly IBleCharacteristic _fitProtocolConfig;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public GeneralCapabilitiesReader(IBleCharacteristic securityCapCharacteristic, IBleCharacteristic fitProtocolConfig)
        {
            _securityCapCharacteristic = securityCapCharacteristic ?? throw new ArgumentNullException(nameof(securityCapCharacteristic));
            // The fit-protocol characteristic may be null; reads then report mic mode 0 rather
            // than failing.
            _fitProtocolConfig = fitProtocolConfig;
        }

        public static Task<CapabilitiesResult[]> ReadCapabilities(Uuid serviceUuid, IBleDevice device)
        {
            return ReadCapabilities(serviceUuid, device, null);
        }

#pragma warning disable SA1502 // Element must not be on a single line
        /// <summary>
        /// Discovers the service and characteristics, then reads every requested fitting type in
        /// turn. A null or empty fittingTypes means the left and right pair.
        /// </summary>
        public static async Task<CapabilitiesResult[]> ReadCapabilities(Uuid serviceUuid, IBleDevice device, int[] fittingTypes) { if (serviceUuid == null) { throw new ArgumentNullException("serviceUuid"); } if (device == null) { throw new ArgumentNullException("device"); }
            
            var srvs = await device.DiscoverServices(new Uuid[] { serviceUuid }).ConfigureAwait(false);
            if (srvs == null)
                throw new AuthenticationException("Error discovering services");

            var srvArr = srvs.ToArray();
            if (!srvArr.Any())
                throw new AuthenticationException(string.Format("Service not found ({0})", serviceUuid));

            // Only the first matching service is used if discovery returns several.
            var service = srvArr[0];

            var cs = await service.DiscoverCharacteristics(new Uuid[] { AuthConstants.SecurityCapUuid }).ConfigureAwait(false);
            if (cs == null)
                throw new AuthenticationException("SecurityCap Characteristic not found");

            var csArr = cs.ToArray();
            if (csArr.Length < 1)
                throw new AuthenticationException("SecurityCap Characteristic not found");
            var securityCapCharacteristic = csArr.First();

            IBleCharacteristic fitProtocolCharacteristic = null;
            // A null discovery result is tolerated and leaves the fit-protocol characteristic
            // unset, but an empty result throws.
            var fp = await service.DiscoverCharacteristics(new Uuid[] { AuthConstants.FITProtocolConfigUuid }).ConfigureAwait(false);
            if (fp != null)
            {
                var fpArr = fp.ToArray();
                if (fpArr.Length < 1)
                    throw new AuthenticationException("FitProtocolConfig Characteristic not found");
                fitProtocolCharacteristic = fpArr.FirstOrDefault();
            }

            var capabilitiesReader = new GeneralCapabilitiesReader(securityCapCharacteristic, fitProtocolCharacteristic);

            if (fittingTypes == null || fittingTypes.Length == 0)
                fittingTypes = new int[] { (int)FittingType.Left, (int)FittingType.Right }; // Just Pairs.

            // All reads share one characteristic, so they run one after another and each request
            // write is followed by its own read. The results keep the order of fittingTypes.
            var results = new CapabilitiesResult[fittingTypes.Length];
            for (var i = 0; i < fittingTypes.Length; i++)
                results[i] = await capabilitiesReader.ReadCapabilities((ushort)fittingTypes[i]).ConfigureAwait(false);
            return results;
        }
#pragma warning restore SA1502 // Element must not be on a single line

        /// <summary>
        /// Reads left and then right one after another, so each request write is followed by its
        /// own read.
        /// </summary>
        public async Task<CapabilitiesResult[]> ReadCapabilities()
        {
            Logger.Debug("ReadCapabilities()");
            var leftCapRes = await ReadCapabilities((ushort)FittingType.Left).ConfigureAwait(false);
            var rightCapRes = await ReadCapabilities((ushort)FittingType.Right).ConfigureAwait(false);
            return new[] { leftCapRes, rightCapRes };
        }

        public async Task<CapabilitiesResult> ReadCapabilities(ushort fittingType)
        {
            Logger.Debug("ReadCapabilities(fittingType: {0})", fittingType);
            // Packs two unsigned shorts and one byte, giving a 5-byte request such as fittingType
            // 1 gives 01 00 00 00 00 with little-endian packing.
            var authPeerRequest = StructPack.Pack("HHB", new int[] { fittingType, 0, 0 }); // auth_peer_req_t, fixed as all zero in existing implementations

            Logger.Debug("Writing to SecurityCap ({0})", _securityCapCharacteristic);
            // The request must be written before the read, because the reply depends on the
            // fitting type just written.
            await _securityCapCharacteristic.Write(authPeerRequest, true).ConfigureAwait(false);
            var capabilities = await GNGattHelpers.GetCharacteristicValueHandleBusyExceptionAsync(async () =>
            {
                // this may be null from OS Read
                return await _securityCapCharacteristic.Read().ConfigureAwait(false);
            }).ConfigureAwait(false);

            // A null value means the read threw or the OS gave nothing, and both are reported as
            // resource busy.
            if (capabilities == null)
            {
                return new CapabilitiesResult(AuthGnErrorCodes.ResourceBusy);
            }

            // A reply shorter than 5 bytes is an error code. An empty one is mapped to
            // RemoteBoundToAnotherOrOnline, otherwise its first byte is the code.
            if (capabilities.Length < 5)
            {
                // compensate for Empty array after Gatt read
                return new CapabilitiesResult(capabilities.Length == 0 ? (AuthGnErrorCodes.RemoteBoundToAnotherOrOnline) : (AuthGnErrorCodes)capabilities[0]);
            }

            // BitConverter uses machine byte order, so bytes 0-1 are the key version and bytes 2-3
            // the key index, read as little-endian on little-endian hosts.
            var keyVersion = BitConverter.ToUInt16(capabilities, 0);
            var keyIndex = BitConverter.ToUInt16(capabilities, 2);

            var protocolVersion = (capabilities[4] & 0x03); // first two bits - protocol version

            int micMode;
            if (_fitProtocolConfig == null)
            {
                micMode = 0;
            }
            else
            {
                var fitProtocolValues = await GNGattHelpers.GetCharacteristicValueHandleBusyExceptionAsync(async () =>
                {
                    // this may be null from OS Read
                    return await _fitProtocolConfig.Read().ConfigureAwait(false);
                }).ConfigureAwait(false);
                if (fitProtocolValues == null || fitProtocolValues.Length == 0)
                    throw new AuthenticationException("FitProtocolBytes is null or empty. Cannot determine mic capability.");

                // Masking to two bits gives 0 to 3, and only 3 is rejected below.
                micMode = fitProtocolValues[0] & 0x03; // first two bits - mic mode
            }

            if (micMode > 2)
                throw new AuthenticationException($"Unsupported FitProtocol value: {micMode}");

            Logger.Debug("Capabilities: {0}. KeyVersion: {1}, KeyIndex: {2}, protocolVersion: {3}, MicCapability: {4}",
                capabilities.ToHexString(), keyVersion, keyIndex, protocolVersion, micMode);

            return new CapabilitiesResult(
                keyVersion,
                keyIndex,
                (FittingType)fittingType,
                (ProtocolVersionType)protocolVersion,
                (MicModeType)micMode);
        }
    }

    /// <summary>
    /// Turns any read exception into a null result, so callers report busy instead of failing.
    /// </summary>
    internal static class GNGattHelpers
    {
        public static T GetCharacteristicValueHandleBusyException<T>(Func<T> getFunc) where T : class
        {
            try
            {
                return getFunc();
            }
            catch (Exception)
            {
                // On Windows some exceptions are thrown. Cross platform solution: Just
                // assume value is nothing (busy). This gives 'resource busy' result later
                // instead of a hard exception of failing to read... 
                return null;
            }
        }

        public static async Task<T> GetCharacteristicValueHandleBusyExceptionAsync<T>(Func<Task<T>> getFunc) where T : class
        {
            try
            {
                return await getFunc().ConfigureAwait(false);
            }
            catch (Exception)
            {
                // On Windows some exceptions are thrown. Cross platform solution: Just
                // assume value is nothing (busy). This gives 'resource busy' result later
                // instead of a hard exception of failing to read...
                return null;
            }
        }
    }
}
