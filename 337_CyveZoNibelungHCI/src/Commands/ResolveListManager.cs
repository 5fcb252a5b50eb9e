/*
 * Sends the three LE resolving-list HCI commands to the controller through the IHciLayer given to
 * the constructor. Each method first logs the call. It then packs the opcode, a length byte of 0
 * and any parameters with StructPack, sends them with SendHciCommand<HciStatusResponse> and
 * returns the Result unchanged. The class holds no state besides the logger and the layer, so this
 * code requires no order between the calls.
 */
using System;
using Nibelung.Domain;
using NLog;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.HCI.Commands
{
    internal class ResolveListManager
    {
        #region Constructor and member variables

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IHciLayer _hciLayer;

        public ResolveListManager(IHciLayer hciLayer)
        {
            // Rejecting a null layer here means no later command can fail with a null reference on
            // _hciLayer.
            _hciLayer = hciLayer ?? throw new ArgumentNullException(nameof(hciLayer));
        }
        #endregion

        /// <summary>
        /// Clears the resolving list. Address Resolution Disabling will be disabled as well if it is enabled.
        /// </summary>
        /// <returns>The result of the clear operation</returns>
        public HciStatusResponse ClearResolvingList()
        {
            ApiLoggingHelpers.LogApiCall(Logger,
                                         "LeClearResolvingList()");

            // The format "HB" packs the opcode followed by a single length byte of 0, and nothing
            // else, because clearing takes no parameters.
            byte[] data = StructPack.Pack("HB",
                                          CommandOpcode.LeClearResolvingList,
                                          0); // Length

            // The opcode is passed both inside the packed buffer and as an argument, so the layer
            // can match the reply to this command.
            HciStatusResponse clearResolvingListResponse =
                _hciLayer.SendHciCommand<HciStatusResponse>(CommandOpcode.LeClearResolvingList,
                                                            data).Result;

            return clearResolvingListResponse;
        }

        /// <summary>
        /// To enable/disable Resolution on Controller
        /// </summary>
        /// <param name="enable"><c>true</c> to enable Resolution on Controller, <c>false</c> to disable it.</param>
        /// <returns>The result of the enable operation</returns>
        public HciStatusResponse SetAddressResolutionEnable(bool enable)
        {
            ApiLoggingHelpers.LogApiCall(Logger,
                                         "LeSetAddressResolutionEnable({0})",
                                         enable);

            // The enable flag travels as one extra byte after the opcode and length: true becomes
            // 1 and false becomes 0.
            byte[] data = StructPack.Pack("HB B",
                                          CommandOpcode.LeSetAddressResolutionEnable,
                                          0, // Length
                                          (byte)(enable ? 1 : 0)); // Address resolution enable

            // bool.ToString gives "True" or "False", which goes along with the command as its
            // extra info.
            string extraInfo = enable.ToString();

            HciStatusResponse setAddressResolutionEnableResponse =
                _hciLayer.SendHciCommand<HciStatusResponse>(CommandOpcode.LeSetAddressResolutionEnable,
                                                            data,
                                                            extraInfo: extraInfo).Result;

            return setAddressResolutionEnableResponse;
        }

        /// <summary>
        /// Adds or replaces peer device(s) identity addresses in the resolving list
        /// </summary>
        /// <param name="peerIdentityAddress">The peer device address</param>
        /// <param name="peerIrk">Peer device IRK; used to generate local and peer resolvable addresses</param>
        /// <param name="localIrk">Local IRK; used to generate a local resolvable address</param>
        /// <returns>The result of the add operation</returns>
        public HciStatusResponse AddDeviceToResolvingList(Address peerIdentityAddress,
                                                             byte[] peerIrk,
                                                             byte[] localIrk)
        {
            // Every argument is checked before anything is logged or sent, so a bad call never
            // reaches the controller.
            if (peerIdentityAddress == null)
            {
                throw new ArgumentNullException(nameof(peerIdentityAddress));
            }

            if (peerIrk == null)
            {
                throw new ArgumentNullException(nameof(peerIrk));
            }

            if (localIrk == null)
            {
                throw new ArgumentNullException(nameof(localIrk));
            }

            // IRKs must be exactly 16 bytes. For example, a 15-byte array throws ArgumentException
            // here, and a 17-byte one does as well.
            if (peerIrk.Length != 16)
            {
                throw new ArgumentException("Must be 128 bits/16 bytes",
                                            nameof(peerIrk));
            }

            if (localIrk.Length != 16)
            {
                throw new ArgumentException("Must be 128 bits/16 bytes",
                                            nameof(localIrk));
            }

            // The check skips formatting the address and both key buffers into strings when API
            // logging is off.
            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiCall(Logger,
                                             "LeAddDeviceToResolvingList():\r\n" +
                                             "\tpeerIdentityAddress:\r\n {0} ({1})\r\n" +
                                             "\tpeerIrk            : {2}\r\n" +
                                             "\tlocalIrk           : {3})",
                                             peerIdentityAddress.AddressBytesAsString(),
                                             peerIdentityAddress.AddressType,
                                             LoggingHelpers.DebugBufferToString(peerIrk),
                                             LoggingHelpers.DebugBufferToString(localIrk));
            }

            // The layout is opcode, length 0, address type as one byte, the six address bytes (the
            // r6b field), then the 16-byte peer IRK and the 16-byte local IRK, in that order.
            byte[] data = StructPack.Pack("HB Br6b 16b 16b",
                                          CommandOpcode.LeAddDeviceToResolvingList,
                                          0,
                                          (byte)peerIdentityAddress.AddressType,
                                          peerIdentityAddress.ToByteArray(),
                                          peerIrk,
                                          localIrk);

            HciStatusResponse addDeviceToResolvingListResponse =
                _hciLayer.SendHciCommand<HciStatusResponse>(CommandOpcode.LeAddDeviceToResolvingList,
                                                            data).Result;

            return addDeviceToResolvingListResponse;
        }
    }
}
