/*
 * Detects hearing instruments on a wired or wireless link and writes FDI storage layouts to them.
 * During discovery, the node-discovered handler stores each node in `_NodeCache` and
 * `_NodesDiscovered`, turns new serial numbers into `DetectedDeviceInformation` entries in
 * `DetectedDevices`, and raises `DeviceDetected`. The completion handler then rebuilds
 * `_NodesDiscovered`. On wired links it also looks for a missing side whose do-not-boot flag marks
 * a device update, and reports a status through `DetectProcessCompleted`. `GetFullDetectedData`
 * rereads identification over a channel for one device, and `WriteFDI` loads an XML layout, stamps
 * it with the device's identity, removes excluded and backup items and writes it.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    /// <summary>
    /// Class to detect and write to devices in a network.
    /// </summary>
    public partial class DeviceManager : IDeviceManager
    {
        public DetectedDeviceInformation? GetDetectedDevice(EarSide earSide)
        {
            // `DetectedDeviceInformation` is a struct, so when nothing matches, `FirstOrDefault`
            // returns a default value with no connected side rather than null. The side check
            // below turns that default into null.
            DetectedDeviceInformation? device = DetectedDevices.FirstOrDefault(d => d.ConnectedSide == earSide);
            if (device.HasValue && device.Value.ConnectedSide != earSide)
                device = null;
            return device;
        }

        public void RenameDetectedDeviceName(DetectedDeviceInformation detectedDeviceInformation)
        {
            string serialNumber = detectedDeviceInformation.SerialNumber;
            StringVersion deviceName = detectedDeviceInformation.DeviceName;
            // Joins name and version with a dot, so a name of "X" with version "2" becomes "X.2".
            // The private overload then applies this name to every cache.
            var newDeviceName = $"{deviceName.Name}.{deviceName.Version}";
            RenameDetectedDeviceName(serialNumber, newDeviceName);
        }

        #region Network methods

        /// <summary>
        /// Adds one `NetworkNode` per detected device unless an equal node is already cached. A
        /// paired state of Right gives `Side.Right`; Left and Unassigned both give `Side.Left`.
        /// </summary>
        private void UpdateNodeCache(List<DetectedDeviceInformation> devicesInfoList)
        {
            if (null == devicesInfoList)
                return;

            foreach (var item in devicesInfoList)
            {
                NetworkNode networkNode = new NetworkNode(item.NetworkAddress,
                                                          item.SerialNumber,
                                                          item.NetworkPairedState == PairedState.Right ? Side.Right : Side.Left,
                                                          item.DeviceName.ToString(),
                                                          item.OtherNetworkAddress);
                if (!networkNode.ExistsIn(_NodeCache))
                {
                    _NodeCache.Add(networkNode);
                }
            }
        }

        /// <summary>
        /// Caches a node built from a product identifier, skipping null input and nodes already
        /// present in `_NodeCache`.
        /// </summary>
        private void UpdateNodeCache(IProductIdentifier pi)
        {
            if (pi == null)
            {
                return;
            }
            var node = new NetworkNode(pi.NetworkAddress.Address, pi.SerialNumber, pi.Side,pi.DeviceName, pi.OtherNetworkAddress.Address);

            if ((node != null) && !node.ExistsIn(_NodeCache))
            {
                _NodeCache.Add(node);
            }
        }
        /// <summary>
        /// Builds detection info from a product identifier, or returns null when there is none. The
        /// connected side stays unset when the identifier has no detected side and no matching
        /// serial number is found in `_DevicesToLookFor` on a wireless link.
        /// </summary>
        private DetectedDeviceInformation? GetDeviceInformation(IProductIdentifier productId)
        {
            if (productId == null)
                return null;

            var deviceInfo = new DetectedDeviceInformation();
            deviceInfo.DeviceName = new StringVersion(productId.DeviceName.Trim());
            deviceInfo.PrivateLabel = productId.PrivateLabel;
            deviceInfo.SerialNumber = productId.SerialNumber;
            if (productId.DetectedSide.HasValue)
            {
                // The mapping is crossed: a detected side of `Side.Left` becomes
                // `EarSide.RIGHT_EAR` and any other side becomes `LEFT_EAR`. The completion
                // handler and `GetFullDetectedData` use the same mapping.
                deviceInfo.ConnectedSide = productId.DetectedSide == Side.Left ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR;
            }
            else if (_CommunicationDevice.IsWireless && _DevicesToLookFor != null)
            {
                DetectedDeviceInformation? dev = _DevicesToLookFor.FirstOrDefault(d => d.SerialNumber == deviceInfo.SerialNumber);
                if (dev.HasValue)
                {
                    deviceInfo.ConnectedSide = dev.Value.ConnectedSide;
                }
            }


            // Only wired devices can be marked Unassigned here. On a wireless link the paired
            // state always follows `productId.Side`, even when the other address is 0.
            if (productId.OtherNetworkAddress.Address == 0 && _CommunicationDevice.IsWireless == false)
            {
                deviceInfo.NetworkPairedState = PairedState.Unassigned;  // The product will be considered not paired if the other Network Address is 0.
            }
            else
            {
                deviceInfo.NetworkPairedState = productId.Side == Side.Left ? PairedState.Left : PairedState.Right; 
            }
            deviceInfo.NetworkAddress = productId.NetworkAddress.Address;
            deviceInfo.OtherNetworkAddress = productId.OtherNetworkAddress.Address;
            return deviceInfo;
        }


        /// <summary>
        /// Renames the device with this serial number in `DetectedDevices`, in the left or right
        /// full-detected property, in `_NodeCache` and in `_NodesDiscovered`, and returns the
        /// renamed copy.
        /// </summary>
        private DetectedDeviceInformation RenameDetectedDeviceName(string serialNumber, string newDeviceName, object date = null)
        {
            var device = DetectedDevices.FirstOrDefault(d => d.SerialNumber == serialNumber);
            // The element is a struct copy, so changing it does not change the list entry. The old
            // value is removed and the changed copy is added back at the end of the list.
            DetectedDevices.Remove(device);                       // Remove the detected device from the detected devices list.

            device.DeviceName = new StringVersion(newDeviceName); // Rename the detected device.

            DetectedDevices.Add(device);                       // Add the new renamed device to the detected devices list.

            // Update the interface detected device properties.
            if (device.ConnectedSide == EarSide.RIGHT_EAR)
            {
                RightFullDetectedDevice = device;
            }
            else
            {
                LeftFullDetectedDevice = device;
            }

            // Rename the network node discovered.
            var networkNodesItem = _NodeCache.FirstOrDefault(p => p.SerialNumber == serialNumber);
            if (networkNodesItem != null)
            {
                // The node is taken out and added back around the rename, so the renamed node ends
                // up at the end of the cache.
                _NodeCache.Remove(networkNodesItem);
                networkNodesItem.SetDeviceName(newDeviceName);
                _NodeCache.Add(networkNodesItem);
            }

            // Rename the product identifier discovered.
            var discoveredNodesItem = _NodesDiscovered.FirstOrDefault(p => p.SerialNumber == serialNumber);
            if (discoveredNodesItem != null)
            {
                // The name is set through reflection on the discovered identifier instead of
                // through a property setter on the interface.
                ReflectionHelper.SetProperty(discoveredNodesItem, "DeviceName", newDeviceName);
                if (date != null)
                {
                    if (discoveredNodesItem is ProductIdentificationItem)
                    {
                        // `date` must hold a boxed `DateTimeOffset`; any other non-null type makes
                        // this cast throw `InvalidCastException`.
                        ReflectionHelper.SetProperty((ProductIdentificationItem)discoveredNodesItem, "DateModified", (DateTimeOffset)date);                                        
                    }
                }
            }
            return device;
        }


        /// <summary>
        /// For each side with a value and a non-empty device name, replaces the `DetectedDevices`
        /// entry that has the same serial number, or adds the value if none exists. Right is
        /// handled first, so if both sides share a serial number only the left value remains.
        /// </summary>
        private void CorrectDetectedDevices(DetectedDeviceInformation? left, DetectedDeviceInformation? right)
        {
            if (right != null && right.HasValue)
            {
                if (!right.Value.DeviceName.IsEmpty())
                {
                    var rightDevice = this.GetDetectedDevice(right.Value.SerialNumber);
                    if (rightDevice != null)
                        DetectedDevices.Remove(rightDevice.Value);
                    DetectedDevices.Add(right.Value);
                }
            }

            if (left != null && left.HasValue)
            {
                if (!left.Value.DeviceName.IsEmpty())
                {
                    var leftDevice = this.GetDetectedDevice(left.Value.SerialNumber);
                    if (leftDevice != null)
                        DetectedDevices.Remove(leftDevice.Value);
                    DetectedDevices.Add(left.Value);
                }
            }
        }

        private void RaiseDetectProcessCompleted(FuseWorkerCompletedEventArgs fuseWorkerCompletedEventArgs)
        {
            if (DetectProcessCompleted != null)
            {
                DetectProcessCompleted(this, fuseWorkerCompletedEventArgs);
            }
        }

        /// <summary>
        /// Forwards the discovery percentage to `ProgressChanged`, with no user state.
        /// </summary>
        private void HearingInstrument_NetworkDiscoveryProgressHandler(Object sender, NetworkDiscoveryProgressEventArgs e)
        {
            if (ProgressChanged != null)
            {
                var progressChanged = new ProgressChangedEventArgs(e.Percentage, null);
                ProgressChanged(this, progressChanged);
            }
        }

        /// <summary>
        /// Handles one discovered node. With no `DeviceDetected` subscriber the node is not cached
        /// at all. The event is raised only for serial numbers that are not yet in
        /// `DetectedDevices`.
        /// </summary>
        private void HearingInstrument_NetworkNodeDiscoveredHandler(Object sender, NetworkNodeDiscoveredEventArgs e)
        {
            if (DeviceDetected == null)
                return;

            DetectedDeviceInformation? deviceInformation = null;
            // A discoverer of this version may report the fitting node alone.
            if (e.NetworkNode == null && e.FittingNetworkNode != null)
                e = new NetworkNodeDiscoveredEventArgs(new NetworkNode(e.FittingNetworkNode), e.FittingNetworkNode);
            try
            {
                // Save the network node catched.
                if (e.NetworkNode != null)
                {
                    UpdateNodeCache(e.NetworkNode);
                    // A node with the same serial number and network address replaces the earlier
                    // entry, so a repeated report does not create a duplicate.
                    var deviceDiscovered = _NodesDiscovered.FirstOrDefault(n => n.SerialNumber == e.NetworkNode.SerialNumber && n.NetworkAddress.Address == e.NetworkNode.NetworkAddress.Address);
                    
                    if (deviceDiscovered != null)
                     _NodesDiscovered.Remove(deviceDiscovered);

                    _NodesDiscovered.Add(e.NetworkNode);
                }
                var detectedDevice = GetDetectedDevice(e.NetworkNode.SerialNumber);
                if (detectedDevice == null)
                {
                    deviceInformation = GetDeviceInformation(e.NetworkNode);
                    if (deviceInformation != null)
                    {
                        if (e.NetworkNode.DetectedSide != null)
                        {
                            Logger.LogData("-- Device detected on " + (
                                             (deviceInformation.Value.ConnectedSide == EarSide.RIGHT_EAR) ? "right" : "left")  + " ear");
                        }
                        else
                        {
                            Logger.LogData("-- Wireless device detected");
                        }

                        Logger.LogData("- Device Name: " + deviceInformation.Value.DeviceName.ToString());
                        Logger.LogData("- Product ID: " + deviceInformation.Value.ProductID.ToString());
                        Logger.LogData("- Serial Number: " + deviceInformation.Value.SerialNumber);
                        Logger.LogData("- Private Label: " + deviceInformation.Value.PrivateLabel.ToString());
                        Logger.LogData("- Network Address: " + deviceInformation.Value.NetworkAddress.ToString());
                        Logger.LogData("- Other Network Address: " + deviceInformation.Value.OtherNetworkAddress.ToString());

                        // When product availability is checked, the device is dropped without an
                        // event if no product matches its name. It is also dropped if the product
                        // is private-label, the check is not ignored, and the device's non-zero
                        // private label differs from `UserPLCode`. For example, a label of 7 with
                        // a `UserPLCode` of 3 is rejected, while a label of 0 is accepted.
                        if (_CheckProductAvailability)
                        {
                            var product = Product.GetProductByDeviceName(deviceInformation.Value, true);
                            if (product == null || (product.IsPrivateLabel && !IgnorePrivateLabelCheck && deviceInformation.Value.PrivateLabel != 0 && deviceInformation.Value.PrivateLabel != UserPLCode))
                                return;
                        }
                        DetectedDevices.Add(deviceInformation.Value); // Save detected product.
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure while caching or building the info is logged through the handler. No
                // `DeviceDetected` event is raised in that case.
                ExceptionHandler.HandleException(exception);
                return;
            }
            // The event is raised outside the try block, so exceptions thrown by subscribers are
            // not caught by this handler.
            if (deviceInformation != null)
            {
                DeviceDetected(deviceInformation.Value);
            }
        }

        /// <summary>
        /// Completes a discovery pass. With no `DetectProcessCompleted` subscriber it returns at
        /// once, and `_NodesDiscovered` is not updated.
        /// </summary>
        private void HearingInstrument_NetworkDiscoveryCompletedHandler(Object sender, NetworkDiscoveryCompletedEventArgs e)
        {
            if (DetectProcessCompleted == null)
                return;

            CommunicationStatusMessage communicationStatusMessage = CommunicationStatusMessage.Success;
            FuseWorkerCompletedEventArgs fuseWorkerCompletedEventArgs;
            try
            {
                // Uses `NetworkNodes` when present, and otherwise wraps each fitting node. The
                // `is` test also drops null entries.
                var networkNodeList = (e.NetworkNodes ?? e.FittingNetworkNodes.Select(n => (IProductIdentifier)new NetworkNode(n))).Where(n => n is IProductIdentifier).ToList<IProductIdentifier>();
                if (_CommunicationDevice.IsWireless) //for wireless. 
                {
                    // On wireless links, a connected left or right device that was found in the
                    // previous pass but is missing from this one is carried over. This must run
                    // before `_NodesDiscovered` is replaced, because the lookup reads the previous
                    // list.
                    var rightProdIdnotFound = GetMissingConnectedNode(_RightProductIdentificationItem, networkNodeList);
                    if (rightProdIdnotFound != null)
                        networkNodeList.Add(rightProdIdnotFound);

                    var leftProdIdnotFound = GetMissingConnectedNode(_LeftProductIdentificationItem, networkNodeList);
                    if (leftProdIdnotFound != null)
                        networkNodeList.Add(leftProdIdnotFound);
                }
                _NodesDiscovered = networkNodeList;

                // There wasn't found a device with do not boot flag of 4
                // For the case there is no device that was detected, check if that possibility produce a scenario where 
                // a single detected device means the other side has not been detected because of do not boot flag 4  
                if (!_CommunicationDevice.IsWireless && _NodesDiscovered.Count < 2 && !(e.Canceled))
                {
                    // Checks each `Side` value that no discovered node reports as its detected
                    // side. Left maps to the right ear and Right to the left ear, as in
                    // `GetDeviceInformation`.
                    foreach (var side in (Side[])Enum.GetValues(typeof(Side)))
                    {
                        // device not detected on the other side
                        if (_NodesDiscovered.Count(p => p.DetectedSide == side) == 0)
                        {
                            var earSide = (side == Side.Left) ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR;

                            FuseDoNotBootFlag fuseDoNotBootFlag = FuseDoNotBootFlag.BootOk;
                            var opositeSideProdId = GetProdIdForDoNotBootFlagDeviceUpdate(earSide, ref fuseDoNotBootFlag);
                            // Only a device whose do-not-boot flag includes the `DeviceUpdate` bit
                            // is reported. It is passed through the node handler so that it is
                            // cached and raises `DeviceDetected` like any other discovered node.
                            if(opositeSideProdId != null && ((fuseDoNotBootFlag & FuseDoNotBootFlag.DeviceUpdate)== FuseDoNotBootFlag.DeviceUpdate))
                            {
                                HearingInstrument_NetworkNodeDiscoveredHandler(null, new NetworkNodeDiscoveredEventArgs(opositeSideProdId));
                            }
                        }
                    }
                }

                if (_CommunicationDevice.IsWireless) // for wireless set back platino socket status 
                {
                    FittingDongleSetLedStatus(EarSide.BOTH_EARS, FittingDongleStatus.NotConnected);
                }

                // Cancel takes precedence over an empty result. An exception also reports
                // `DetectCancel`, and only `DetectCancel` sets the cancel flag on the completion
                // arguments.
                if (e.Canceled)
                {
                    communicationStatusMessage = CommunicationStatusMessage.DetectCancel;
                }
                //No devices detected by search
                else if (DetectedDevices.Count() == 0)
                {
                    communicationStatusMessage = CommunicationStatusMessage.NoDeviceAttached;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
                communicationStatusMessage = CommunicationStatusMessage.DetectCancel;
            }

            fuseWorkerCompletedEventArgs = new FuseWorkerCompletedEventArgs(communicationStatusMessage,
                null,
                 communicationStatusMessage == CommunicationStatusMessage.DetectCancel);

            DetectProcessCompleted(this, fuseWorkerCompletedEventArgs);
        }
        #endregion

        /// <summary>
        /// Returns the node from the previous `_NodesDiscovered` whose serial number matches the
        /// given item, but only when that serial number is absent from `detectedNodes`. It returns
        /// null otherwise, and also when the cached entry is not a `NetworkNode`.
        /// </summary>
        private NetworkNode GetMissingConnectedNode(ProductIdentificationItem productIdentificationItem, List<IProductIdentifier> detectedNodes)
        {
            NetworkNode missingConnectedNode = null;

            if (productIdentificationItem != null)
            {
                var prodIdObjectCache = _NodesDiscovered.FirstOrDefault(i => i.SerialNumber == productIdentificationItem.SerialNumber);
                if (prodIdObjectCache != null)
                {
                    var prodIdObjectFound = detectedNodes.FirstOrDefault(i => i.SerialNumber == productIdentificationItem.SerialNumber);
                    if (prodIdObjectFound == null)
                    {
                        missingConnectedNode = prodIdObjectCache as NetworkNode;
                    }
                }
            }
            return missingConnectedNode;

        }

        /// <summary>
        /// Overwrites the device's name, options, side, addresses, paired state, private label,
        /// serial number and CDI id with data read over a channel for its connected side. It always
        /// returns Success; failures surface as exceptions, and a device with no connected side
        /// throws at the `Value` access.
        /// </summary>
        public CommunicationStatusMessage GetFullDetectedData(ref DetectedDeviceInformation detectedDevice)
        {
            var statusMessage = CommunicationStatusMessage.Success;

            if (_CommunicationDevice.IsWireless)
            {
                var serialNumber = detectedDevice.SerialNumber;

                IProductIdentifier leftProductidentifier = null;
                IProductIdentifier rightProductidentifier = null;

                // Link the channels of the connected devices before reading the ProductIdentificationData
                if (_NodesDiscovered != null && _NodesDiscovered.Count() > 0 && _NodesDiscovered.FirstOrDefault(i => i.SerialNumber == serialNumber) != null)
                {
                    // A device on the right ear is linked through the left identifier argument and
                    // any other device through the right one, matching the crossed side mapping.
                    // When the serial number is not among the discovered nodes, both arguments
                    // stay null.
                    if (detectedDevice.ConnectedSide == EarSide.RIGHT_EAR)
                    {
                        leftProductidentifier = _NodesDiscovered.FirstOrDefault(i => i.SerialNumber == serialNumber);
                    }
                    else
                    {
                        rightProductidentifier = _NodesDiscovered.FirstOrDefault(i => i.SerialNumber == serialNumber);
                    }
                }
                ConnectChannels(_CommunicationDevice, rightProductidentifier, leftProductidentifier);
            }

            var productIdentificationItem = HearingInstrument.DetectProductIdentification(RatatoskProduct.CreateChannel(_CommunicationDevice, detectedDevice.ConnectedSide.Value));
            detectedDevice.DeviceName = new StringVersion(productIdentificationItem.DeviceName);
            detectedDevice.OptionsForDevice = productIdentificationItem.OptionsForDevice;
            if (productIdentificationItem.DetectedSide != null)
            {
                // The detected side is preferred. When it is missing, the product's stored `Side`
                // is used with the same crossed mapping.
                detectedDevice.ConnectedSide = productIdentificationItem.DetectedSide.Value == Side.Left ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR;
            }
            else
            {
                detectedDevice.ConnectedSide = productIdentificationItem.Side == Side.Left ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR;
            }

            detectedDevice.NetworkAddress = productIdentificationItem.NetworkAddress.Address;
            // Unlike `GetDeviceInformation`, an other address of 0 marks the device Unassigned on
            // wireless links too.
            if (productIdentificationItem.OtherNetworkAddress.Address == 0)
            {
                detectedDevice.NetworkPairedState = PairedState.Unassigned;  // The product will be considered not paired if the other Network Address is 0.
            }
            else
            {
                detectedDevice.NetworkPairedState = productIdentificationItem.Side == Side.Left ? PairedState.Left : PairedState.Right; // Product considered paired any other Network Address.
            }

            if (productIdentificationItem.OtherNetworkAddress != null)
            {
                detectedDevice.OtherNetworkAddress = productIdentificationItem.OtherNetworkAddress.Address;
            }
            detectedDevice.PrivateLabel = productIdentificationItem.PrivateLabel;
            detectedDevice.SerialNumber = productIdentificationItem.SerialNumber;
            detectedDevice.CdiID = productIdentificationItem.CdiId;

            return statusMessage;
        }




        /// <summary>
        /// A progress text, when given, is kept in `_ProgressText` for later writes. No items are
        /// excluded from the layout.
        /// </summary>
        public CommunicationStatusMessage WriteFDI(EarSide side, String fdiFileName, DetectedDeviceInformation? deviceInformation, ObjectName progessText = null, bool bootDSPRunningWired = true)
        {
            List<string> layoutItemExclusionList = null;

            if (progessText != null)
            {
                _ProgressText = progessText;
            }

            return WriteFDI(side, fdiFileName, deviceInformation, layoutItemExclusionList, bootDSPRunningWired);
        }

        /// <summary>
        /// Writes the layout read from the FDI file to the device on the given side. Any exception,
        /// including a missing file or a forbidden exclusion, is logged and returned as
        /// `PortError`. The reader is always closed, and the running-program field for the side is
        /// always reset.
        /// </summary>
        public CommunicationStatusMessage WriteFDI(EarSide side, string fdiFileName, DetectedDeviceInformation? deviceInformation, List<string> layoutItemExclusionList, bool bootDSPRunningWired = true)
        {
            var communicationStatusMessage = CommunicationStatusMessage.Success;
            System.Xml.XmlReader xmlReader = null;

            try
            {
                UpdateFdiWriteProgress(5);

                var channel = RatatoskProduct.CreateChannel(_CommunicationDevice, side);
                var isWired = !_CommunicationDevice.IsWireless;
                if (isWired)
                {
                    try
                    {
                        // On wired links a failed ping is ignored, so the write goes on.
                        channel.Ping();
                    }
                    catch { }
                }

                if (!File.Exists(fdiFileName))
                {
                    throw new DFuseException(String.Format("WriteFDI failed due to File Not Found {0}", fdiFileName), ExceptionSeverity.Critical, -1);
                }

                xmlReader = StorageLayout.CreateXmlReader(fdiFileName);
                var layout = new StorageLayout();
                layout.Read(xmlReader);

                var productIdentificationItem = layout.ProductIdentificationItem;
                // Device identity fields replace those in the file's identification item, and the
                // side comes from the channel. Name and private label are copied only when the
                // private label is 0 or more, and the private label is narrowed to a short.
                if (deviceInformation != null && deviceInformation.HasValue)
                {
                    productIdentificationItem.Side = channel.Side;
                    productIdentificationItem.SerialNumber = deviceInformation.Value.SerialNumber;
                    productIdentificationItem.NetworkAddress.Address = deviceInformation.Value.NetworkAddress;
                    productIdentificationItem.OtherNetworkAddress.Address = deviceInformation.Value.OtherNetworkAddress;
                    productIdentificationItem.OptionsForDevice = deviceInformation.Value.OptionsForDevice;

                    //only set if a valid Private Label Flag was passed
                    if (deviceInformation.Value.PrivateLabel >= 0)
                    {
                        productIdentificationItem.DeviceName = deviceInformation.Value.DeviceName.ToString();
                        productIdentificationItem.PrivateLabel = (short)deviceInformation.Value.PrivateLabel;
                    }
                }

                var nvramSourceGuid = Guid.Empty;

                // On wired links the device is booted with the DSP running or stopped as
                // requested, and then the NVRAM layout id is read. If either step fails, the
                // device is booted with the DSP stopped and the id stays empty.
                if (isWired)
                {
                    try
                    {
                        if (bootDSPRunningWired)
                        {
                            channel.Boot(BootType.DspRunning);
                        }
                        else
                        {
                            channel.Boot(BootType.DspStopped);
                        }
                        nvramSourceGuid = StorageIdentifier.FastRead(channel);
                    }
                    catch
                    {
                        channel.Boot(BootType.DspStopped);
                    }
                }
                StorageLayout deviceLayout = null;
                try
                {
                    // An empty id is read again here. That includes every wireless write, where no
                    // read has happened yet.
                    if (nvramSourceGuid == Guid.Empty)
                    {
                        nvramSourceGuid = StorageIdentifier.FastRead(channel);
                    }
                    // If the id cannot be read or mapped to a layout, `deviceLayout` stays null
                    // and the address comparison below is skipped.
                    deviceLayout = Configuration.CreateInstance<StorageLayout>(nvramSourceGuid);
                }
                catch { }

                if (layoutItemExclusionList == null)
                {
                    layoutItemExclusionList = new List<string>();
                }
                if (layoutItemExclusionList != null)
                {
                    foreach (string exl in layoutItemExclusionList)
                    {
                        if (layout.LayoutItems.ContainsKey(exl))
                        {
                            LayoutItem item = layout.LayoutItems[exl];
                            // An excluded item starting below `_PageSize`, that is in page zero,
                            // aborts the write. So does one whose start address differs from the
                            // same item in the device's current layout. Otherwise the item is
                            // removed so that it is not written.
                            if (item.StartAddress < _PageSize)
                            {
                                throw new DFuseException(String.Format("WriteFDI Error: Layout item {0} is in exclusion list but resides in page Zero and cannot be removed.", exl), ExceptionSeverity.Critical, -1);
                            }
                            if (deviceLayout != null && deviceLayout.LayoutItems.ContainsKey(exl) && (deviceLayout.LayoutItems[exl].StartAddress != item.StartAddress))
                            {
                                throw new DFuseException(String.Format("WriteFDI Error: Layout Item {0} is in exclusion list but is dissimilar from original.", exl), ExceptionSeverity.Critical, -1);
                            }
                            layout.Remove(item);
                        }
                        else
                        {
                            Logger.LogData(String.Format("WriteFDI Warning: Layout item {0} is in exclusion list but does not exist in storage layout.", exl));
                        }
                    }
                }

                //Remove the Backup items from the layout

                foreach (LayoutItem itemToRemove in layout.LayoutItems.Values.Where(l => l.DisplayName.ToLower().EndsWith(_BackupLayoutItemEndName.ToLower())))
                {
                    layout.Remove(itemToRemove);
                }

                UpdateFdiWriteProgress(10);

                // Progress was set to 5 at the start and 10 here. Later progress is left to
                // `WriteStorageLayout`.
                WriteStorageLayout(channel, layout);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
                communicationStatusMessage = CommunicationStatusMessage.PortError;
            }
            finally
            {
                if (xmlReader != null)
                    xmlReader.Close();
                RatatoskInstrumentPrograms.ResetRunningProgramField(side);
            }

            return communicationStatusMessage;
        }

    }
}
