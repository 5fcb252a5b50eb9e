using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core;
using Nibelung.Domain;

namespace CyveZo.Nibelung.HCI.Commands
{
    /// <summary>
    /// Sends the LE white-list commands through the HCI layer. Each single-command method blocks
    /// until the controller responds.
    /// </summary>
    internal class WhiteListManager
    {
        #region Constructor and member variables

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IHciLayer _hciLayer;

        public WhiteListManager(IHciLayer hciLayer)
        {
            // Fails at construction, so later sends never see a null layer.
            _hciLayer = hciLayer ?? throw new ArgumentNullException(nameof(hciLayer));
        }
        #endregion

        /// <summary>
        /// Clears the existing whitelist on the controller and inserts address into whitelist on the controller
        /// </summary>
        /// <param name="addresses">the devices to add to whitelist</param>
        /// <returns>The result of the set whitelist operation</returns>
        public BleStatusResponse SetWhiteList(IEnumerable<Address> addresses)
        {
            if (addresses == null)
            {
                throw new ArgumentNullException(nameof(addresses));
            }

            // The sequence is copied to a list once, so logging and the add loop do not enumerate
            // the caller's sequence twice.
            var addressList = addresses.ToList();

            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiCall(Logger,
                                             "SetWhiteList([{0}])",
                                             String.Join(", ",
                                                         addressList.Select(a => a.AddressBytesAsString())));
            }

            // The list is cleared before any add. If the clear fails, nothing is added and the
            // clear status is returned.
            HciStatusResponse clearWhiteListResult = ClearWhiteList();

            if (!clearWhiteListResult.IsSuccess)
            {
                return new BleStatusResponse(clearWhiteListResult);
            }

            HciStatusResponse addWhiteListResult = null;

            // The loop stops at the first failed add. Entries added before it stay on the
            // controller, so a failure can leave a partial list.
            foreach (Address address in addressList)
            {
                addWhiteListResult = AddDeviceToWhiteList(address);

                if (!addWhiteListResult.IsSuccess)
                {
                    return new BleStatusResponse(addWhiteListResult);
                }
            }

            // For a non-empty input, this returns the status of the last add, which succeeded.
            if (addWhiteListResult != null)
            {
                return new BleStatusResponse(addWhiteListResult);
            }

            // Not having called addWhiteList any entry is consider ok
            return new BleStatusResponse();
        }

        /// <summary>
        /// Clears the existing whitelist on the controller.
        /// </summary>
        /// <returns>The result of the clear operation</returns>
        public HciStatusResponse ClearWhiteList()
        {
            ApiLoggingHelpers.LogApiCall(Logger,
                                         "LeClearWhiteList()");

            byte[] data = StructPack.Pack("HB", CommandOpcode.LeClearWhiteList, 0); // Length

            HciStatusResponse clearWhiteListResponse =
                _hciLayer.SendHciCommand<HciStatusResponse>(CommandOpcode.LeClearWhiteList,
                                                            data).Result;

            return clearWhiteListResponse;
        }

        /// <summary>
        /// To Add a single device to the White list stored in the Controller.
        /// Addresses added to the White List are identified by type (PublicDeviceAddress or RandomDeviceAddress)
        /// and device address (BD_ADDR).  Up to 8 addresses can be stored on the Controller.*
        /// </summary>
        /// <param name="address">The address to add to the white list</param>
        /// <returns>The response to the LeAddDeviceToWhiteList command</returns>
        public HciStatusResponse AddDeviceToWhiteList(Address address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            ApiLoggingHelpers.LogApiCall(Logger,
                                         "LeAddDeviceToWhiteList({0})",
                                         address);

            // Layout is opcode (2), length (1), address type (1) and address (6), which is 10
            // bytes.
            byte[] data = StructPack.Pack("HB Br6b",
                                          CommandOpcode.LeAddDeviceToWhiteList,
                                          0,
                                          (byte)address.AddressType,
                                          address.ToByteArray());

            HciStatusResponse addDeviceToWhiteListResponse =
                _hciLayer.SendHciCommand<HciStatusResponse>(CommandOpcode.LeAddDeviceToWhiteList,
                                                            data).Result;

            return addDeviceToWhiteListResponse;
        }

        /// <summary>
        /// To Remove a single device from the White list stored in the Controller.
        /// </summary>
        /// <param name="address">The peer's identity or public device address</param>
        /// <returns>The response to the LeRemoveDeviceToWhiteList command</returns>
        public HciStatusResponse RemoveDeviceFromWhiteList(Address address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            ApiLoggingHelpers.LogApiCall(Logger,
                                         "LeRemoveDeviceFromWhiteList({0})",
                                         address);

            // Uses the same 10-byte layout as the add command.
            byte[] data = StructPack.Pack("HB Br6b",
                                          CommandOpcode.LeRemoveDeviceFromWhiteList,
                                          0,
                                          (byte)address.AddressType,
                                          address.ToByteArray());

            HciStatusResponse removeDeviceToWhiteListResult =
                _hciLayer.SendHciCommand<HciStatusResponse>(CommandOpcode.LeRemoveDeviceFromWhiteList,
                                                            data).Result;

            return removeDeviceToWhiteListResult;
        }

        /// <summary>
        /// Reads the total number of white list entries that can be stored in the Controller.
        /// </summary>
        /// <returns>The result of the white list size operation</returns>
        public LeReadWhiteListSizeResponse ReadWhiteListSize()
        {
            ApiLoggingHelpers.LogApiCall(Logger,
                                         "LeReadWhiteListSize()");

            byte[] data = StructPack.Pack("HB", CommandOpcode.LeReadWhiteListSize, 0); // Length

            LeReadWhiteListSizeResponse leReadWhiteListSizeResponse =
                _hciLayer.SendHciCommand<LeReadWhiteListSizeResponse>(CommandOpcode.LeReadWhiteListSize,
                                                                      data).Result;

            return leReadWhiteListSizeResponse;
        }
    }
}
