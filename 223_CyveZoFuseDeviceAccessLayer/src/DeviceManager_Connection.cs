/*
 * Handles the link between the communication device and up to two hearing instruments, right and
 * left: detection, connecting channels, checking serial numbers, wireless reconnection and
 * association. DetectAsync clears the earlier results and starts detection. ConnectSync runs the
 * connect on the caller's thread, while ConnectAsync and ReconnectAsync hand it to AsyncManager,
 * which runs OnConnectChannels. Each path ends in ConnectChannels(list), which reads index 0 as
 * right and index 1 as left, matches serial numbers against _NodesDiscovered, stores the product
 * identification items and rebuilds RightFullDetectedDevice and LeftFullDetectedDevice.
 * AssociateDevices then pushes those items into the hearing instruments. The _Reconnecting flag is
 * set by ReconnectAsync and cleared at the end of every ConnectChannels(list) run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.Fuse.Library;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    public partial class DeviceManager
    {
        #region Public Methods

        /// <summary>
        /// Copies each side's product identification item, as read during the connect, into that
        /// instrument's storage layout, then associates the instruments with the communication
        /// device. A simulateSide of LEFT_EAR or RIGHT_EAR keeps that side out of the per-side
        /// association. Success is returned whenever the outer check passes, even if no Associate
        /// call ran.
        /// </summary>
        public CommunicationStatusMessage AssociateDevices(EarSide simulateSide = EarSide.NO_EARS)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.ErrorAttachingDevice;

            // When this check fails, nothing is copied or associated and the method returns
            // ErrorAttachingDevice.
            if ((_CommunicationDevice != null && _RightHearingInstrument != null) || (_LeftHearingInstrument != null))
            {
                if (_LeftProductIdentificationItem != null && _LeftHearingInstrument != null)
                {
                    // The copy must come before Associate, so the instrument carries the
                    // identification read during the connect rather than an older one.
                    _LeftHearingInstrument.StorageLayout.ProductIdentificationItem.SetFrom(_LeftProductIdentificationItem);
                }
                if (_RightProductIdentificationItem != null && _RightHearingInstrument != null)
                {
                    _RightHearingInstrument.StorageLayout.ProductIdentificationItem.SetFrom(_RightProductIdentificationItem);
                }
                // The single binaural call needs both sides to have an item and an instrument, and
                // simulateSide must not count as monaural. Otherwise each side is associated
                // separately below.
                if (!simulateSide.IsMonaural() && 
                    _LeftProductIdentificationItem != null && _LeftHearingInstrument != null && 
                    _RightProductIdentificationItem != null && _RightHearingInstrument != null)
                {
                    HearingInstrument.Associate(_CommunicationDevice, _RightHearingInstrument, _LeftHearingInstrument);
                }
                else
                {
                    // Example: with simulateSide RIGHT_EAR and both sides present, only this left
                    // call runs, because the right block below is skipped.
                    if (_LeftProductIdentificationItem != null && _LeftHearingInstrument != null && simulateSide != EarSide.LEFT_EAR)
                    {
                        HearingInstrument.Associate(_CommunicationDevice, null, _LeftHearingInstrument);
                    }
                    if (_RightProductIdentificationItem != null && _RightHearingInstrument != null && simulateSide != EarSide.RIGHT_EAR)
                    {
                        HearingInstrument.Associate(_CommunicationDevice, _RightHearingInstrument, null);
                    }
                }
                result = CommunicationStatusMessage.Success;
            }
            return result;
        }

        /// <summary>
        /// Blocks until the connect finishes. The list order, right then left, is what
        /// ConnectChannels(list) reads by index.
        /// </summary>
        public CommunicationStatusMessage ConnectSync(DetectedDeviceInformation? rightDeviceInfo, DetectedDeviceInformation? leftDeviceInfo)
        {
            var connectParams = new List<DetectedDeviceInformation?> { rightDeviceInfo, leftDeviceInfo };
            return ConnectChannels(connectParams);
        }

        /// <summary>
        /// Used to reconnect back to the logged devices.  Will be mainly used for wireless devices.
        /// </summary>
        /// <param name="side">Option ear side to reconnect.  Default is both.</param>
        public void ReconnectAsync(EarSide side = EarSide.NO_EARS)
        {
            // Set before connecting, so a failed connect keeps RightFullDetectedDevice and
            // LeftFullDetectedDevice for a later retry. ConnectChannels(list) clears the flag in
            // its finally block.
            _Reconnecting = true;
            // Rebuilds a missing full detected device from an instrument that is still connected,
            // so the connect below has a serial number to look up.
            CheckDetectedDeviceValues(side);
            ConnectAsync(RightFullDetectedDevice, LeftFullDetectedDevice);
        }

        /// <summary>
        /// Async call to use either the right, left or both detected devices to finish connection.
        /// </summary>
        /// <param name="rightDeviceInfo">Right detected device information.</param>
        /// <param name="leftDeviceInfo">Left detected device information.</param>
        public void ConnectAsync(DetectedDeviceInformation? rightDeviceInfo, DetectedDeviceInformation? leftDeviceInfo)
        {
            var arg = new List<DetectedDeviceInformation?> { rightDeviceInfo, leftDeviceInfo };
            // OnConnectChannels does the work, with arg passed as e.Argument, and
            // ConnectProcessCompleted receives the result. This method returns before the connect
            // finishes.
            AsyncManager.Run(OnConnectChannels, null, ConnectProcessCompleted, arg, true);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Wraps the status in a FuseWorkerResult and places it in e.Result so the completion
        /// handler can read it. When e is null, no work runs and no result is set.
        /// </summary>
        private void OnConnectChannels(object sender, DoWorkEventArgs e)
        {
            if (e != null)
            {
                var result = new FuseWorkerResult();
                var argument = (List<DetectedDeviceInformation?>)e.Argument;
                result.Result = ConnectChannels(argument);
                e.Result = result;
            }
        }

        /// <summary>
        /// Connects the channels of the given products (a command-based, wireless device connects to
        /// their nodes; a wired device's channels need no connecting) and returns the product
        /// identifications read on the sides given.
        /// </summary>
        private static List<IProductIdentifier> ConnectChannels(CommunicationDevice device, IProductIdentifier right, IProductIdentifier left)
        {
            // Only a command-based device needs its fitting network nodes connected. For any other
            // device the cast gives null and this step is skipped.
            var commandBasedDevice = device as CommandBasedCommunicationDevice;
            if (commandBasedDevice != null)
            {
                // A side with no product is passed as a null node, so only the requested sides are
                // connected.
                commandBasedDevice.ConnectChannels(right == null ? null : new FittingNetworkNode(right), left == null ? null : new FittingNetworkNode(left));
            }

            // Identifications are read over a new channel for each present side, right first.
            // Callers find entries by serial number, so they do not rely on this order.
            var products = new List<IProductIdentifier>();
            if (right != null)
            {
                products.Add(HearingInstrument.DetectProductIdentification(RatatoskProduct.CreateChannel(device, EarSide.RIGHT_EAR)));
            }
            if (left != null)
            {
                products.Add(HearingInstrument.DetectProductIdentification(RatatoskProduct.CreateChannel(device, EarSide.LEFT_EAR)));
            }
            return products;
        }

        /// <summary>
        /// Reconnects with the current full detected devices, in the same right/left order that
        /// ConnectChannels(list) expects.
        /// </summary>
        private CommunicationStatusMessage ConnectChannels()
        {
            var argument = new List<DetectedDeviceInformation?> { RightFullDetectedDevice, LeftFullDetectedDevice };
            return ConnectChannels(argument);
        }

        /// <summary>
        /// Connects the right and left channels based on the original detected devices.  If we are reconnecting with another
        /// device, we set the detected device to null if we fail the connection so there isn't a device at the wrong
        /// side.
        /// </summary>
        /// <param name="listDevices">The detected devices.</param>
        /// <returns></returns>
        private CommunicationStatusMessage ConnectChannels(List<DetectedDeviceInformation?> listDevices)
        {
            // The result stays Success unless an exception reaches the catch block.
            var result = CommunicationStatusMessage.Success;
            // Cleared at the start of every connect. Nothing in this method sets it back to true.
            DeviceBooted = false;
            try
            {
                Logger.LogTimeStudyStart("DeviceManagerConnectChannels");

                // A null entry or a missing serial number leaves that side's product null, and the
                // side is then cleared further down.
                string rightSerial = listDevices[0]?.SerialNumber;
                string leftSerial = listDevices[1]?.SerialNumber;

                // Get product set
                var rightProduct =
                    string.IsNullOrEmpty(rightSerial)
                        ? null
                        : _NodesDiscovered.FirstOrDefault(i => i.SerialNumber == rightSerial);

                // The serial must match a discovered node. A serial that is not among
                // _NodesDiscovered is treated like an absent side.
                var leftProduct =
                    string.IsNullOrEmpty(leftSerial)
                        ? null
                        : _NodesDiscovered.FirstOrDefault(i => i.SerialNumber == leftSerial);

                // Fallback used when neither serial matched and more than one node was discovered:
                // the right side takes the first node whose Side is Right, and the left side stays
                // empty. Example: two nodes found and both entries null gives a right-only
                // connect.
                if (rightProduct == null && leftProduct == null && _NodesDiscovered.Count() > 1)
                {
                    rightProduct = _NodesDiscovered.FirstOrDefault(x => x.Side == Side.Right);
                    rightSerial = rightProduct?.SerialNumber;
                }

                EarSide connectedSide = EarSide.NO_EARS;
                // The channels must be connected before identifications can be read. productSet
                // holds one entry for each non-null product.
                var productSet = ConnectChannels(_CommunicationDevice, rightProduct, leftProduct);

                // A side that is not connected keeps BootOk.
                var doNotBootFlagRight = FuseDoNotBootFlag.BootOk;
                var doNotBootFlagLeft = FuseDoNotBootFlag.BootOk;

                // Connect the Right side product if it is present
                if (!string.IsNullOrEmpty(rightSerial) && rightProduct != null)
                {
                    // The cast gives null if the matching entry is not a
                    // ProductIdentificationItem, and that null is then stored as the side's item.
                    var productIdentification = productSet.FirstOrDefault(p => p.SerialNumber == rightSerial) as ProductIdentificationItem;

                    // Wireless devices and unmatched entries are stored as they are. A wired
                    // device is read again over a fresh channel, and its serial number must match;
                    // a mismatch throws, and the catch block turns that into ErrorAttachingDevice.
                    if (_CommunicationDevice.IsWireless || productIdentification == null)
                    {
                        _RightProductIdentificationItem = productIdentification;
                    }
                    else
                    {
                        var detectedProductIdentification = HearingInstrument.DetectProductIdentification(RatatoskProduct.CreateChannel(_CommunicationDevice, EarSide.RIGHT_EAR));

                        if (detectedProductIdentification.SerialNumber == productIdentification.SerialNumber)
                        {
                            _RightProductIdentificationItem = productIdentification;
                            // Only DateModified is taken from the fresh read. The other fields
                            // stay as read by the helper above.
                            _RightProductIdentificationItem.DateModified = detectedProductIdentification.DateModified;
                        }
                        else
                        {
                            throw new DFuseException("Wrong Right Device");
                        }
                    }

                    // The do-not-boot flag is read, and the side is added to connectedSide, only
                    // when an item was stored.
                    if (_RightProductIdentificationItem != null)
                    {
                        doNotBootFlagRight = DetectDoNotBootFlag(EarSide.RIGHT_EAR);
                        connectedSide = connectedSide.GetCombinedSide(EarSide.RIGHT_EAR);
                    }
                }
                else
                {
                    // Clearing the stale item here stops AssociateDevices from using a device from
                    // an earlier connect on this side.
                    _RightProductIdentificationItem = null;
                }

                // Connect the Left side product if it is present
                if (!string.IsNullOrEmpty(leftSerial) && leftProduct != null)
                {
                    // Same steps as the right side, using the left serial number and LEFT_EAR
                    // channels.
                    var productIdentification = productSet.FirstOrDefault(p => p.SerialNumber == leftSerial) as ProductIdentificationItem;

                    if (_CommunicationDevice.IsWireless || productIdentification == null)
                    {
                        _LeftProductIdentificationItem = productIdentification;
                    }
                    else
                    {
                        var detectedProductIdentification = HearingInstrument.DetectProductIdentification(RatatoskProduct.CreateChannel(_CommunicationDevice, EarSide.LEFT_EAR));

                        if (detectedProductIdentification.SerialNumber == productIdentification.SerialNumber)
                        {
                            _LeftProductIdentificationItem = productIdentification;
                            _LeftProductIdentificationItem.DateModified = detectedProductIdentification.DateModified;
                        }
                        else
                        {
                            throw new DFuseException("Wrong Left Device");
                        }
                    }

                    if (_LeftProductIdentificationItem != null)
                    {
                        doNotBootFlagLeft = DetectDoNotBootFlag(EarSide.LEFT_EAR);
                        connectedSide = connectedSide.GetCombinedSide(EarSide.LEFT_EAR);
                    }
                }
                else
                {
                    // Same reason as the right side: no stale left item is left behind.
                    _LeftProductIdentificationItem = null;
                }

                // A null item gives a null full detected device, so a side that failed or was not
                // requested ends up empty.
                RightFullDetectedDevice = GetFullDeviceInformation(_RightProductIdentificationItem, doNotBootFlagRight);
                LeftFullDetectedDevice = GetFullDeviceInformation(_LeftProductIdentificationItem, doNotBootFlagLeft);

                // Note the argument order here: left first, then right.
                CorrectDetectedDevices(LeftFullDetectedDevice, RightFullDetectedDevice);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = CommunicationStatusMessage.ErrorAttachingDevice;
                // On a normal connect failure, both full detected devices are dropped. While
                // reconnecting they are kept, so a later ReconnectAsync can try again. Product
                // items set before the exception keep their new values.
                if (!_Reconnecting)
                {
                    LeftFullDetectedDevice = null;
                    RightFullDetectedDevice = null;
                }
            }
            finally
            {
                Logger.LogTimeStudyEnd("DeviceManagerConnectChannels",
                                       "DeviceManager ConnectChannels time.");
                // Cleared on every exit, so each ReconnectAsync affects only one connect run.
                _Reconnecting = false;
            }

            return result;
        }

        public void ResetRunningProgram(EarSide side)
        {
            RatatoskInstrumentPrograms.ResetRunningProgramField(side);
        }

        /// <summary>
        /// Checks the connecting devices to see if they are correct for the detection.
        /// </summary>
        /// <param name="connectedSide">The side we are verifying.</param>
        /// <returns>If communication was cancelled through verification, this is the return message.</returns>
        public CommunicationStatusMessage VerifyConnectingDevices(EarSide connectedSide)
        {
            // Wireless devices are not checked here and always report Success.
            if (_CommunicationDevice.IsWireless)
            {
                return CommunicationStatusMessage.Success;
            }

            var result = true;
            // Only the sides that GetFilteredSide picks from the detected side and connectedSide
            // are checked.
            var sideToCheck = GetDetectedSide().GetFilteredSide(connectedSide);

            if (sideToCheck.ContainsSide(EarSide.RIGHT_EAR))
            {
                // Using &= instead of returning early means the left side is still checked, and
                // cleared if wrong, even after the right side fails.
                result &= VerifyDevice(EarSide.RIGHT_EAR);
            }

            if (sideToCheck.ContainsSide(EarSide.LEFT_EAR))
            {
                result &= VerifyDevice(EarSide.LEFT_EAR);
            }

            return result ? CommunicationStatusMessage.Success : CommunicationStatusMessage.ErrorAttachingDevice;
        }

        /// <summary>
        /// Reads the live serial number over a new channel and compares it with the detected device
        /// for that side. A missing detected device, a different serial number or any exception
        /// clears the side through ClearDevice and returns false.
        /// </summary>
        private bool VerifyDevice(EarSide side)
        {
            bool result = false;
            try
            {
                var detectedProductIdentification = HearingInstrument.DetectProductIdentification(RatatoskProduct.CreateChannel(_CommunicationDevice, side));

                var detectedDevice = GetDetectedDevice(side);

                if (detectedDevice != null && detectedDevice.Value.SerialNumber == detectedProductIdentification.SerialNumber)
                {
                    result = true;
                }
                else
                {
                    ClearDevice(side);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                ClearDevice(side);
            }
            return result;
        }

        public void ReestablishWirelessConnectionASync()
        {
            // Runs in the background, reporting through ProgressChanged, and
            // WirelessReconnectProcessCompleted receives the status.
            AsyncManager.Run(OnReestablishWirelessConnection, ProgressChanged, WirelessReconnectProcessCompleted, false);
        }

        private void OnReestablishWirelessConnection(object sender, DoWorkEventArgs e)
        {
            e.Result = ReestablishWirelessConnection();
        }

        /// <summary>
        /// In order to reestablish a wireless connection of TCMP devices, this will reestablish the connection
        /// </summary>
        private CommunicationStatusMessage ReestablishWirelessConnection()
        {
            // Returns ErrorAttachingDevice at once when the device is unavailable, missing or
            // wired, before any progress is reported.
            if (!IsCommunicationDeviceAvailable() || _CommunicationDevice == null || !_CommunicationDevice.IsWireless)
            {
                return CommunicationStatusMessage.ErrorAttachingDevice;
            }

            var result = CommunicationStatusMessage.Success;
            // Starts true and is ANDed with CheckConnection for each side that has an instrument.
            // Once it turns false, the left check is skipped. Any exception in the checks sets it
            // to false, which leads to the ReEstablishConnection call below.
            var isCommunicationDown = true;

            try
            {
                if (isCommunicationDown && _RightHearingInstrument != null)
                {
                    Channel channel = RatatoskProduct.CreateChannel(_CommunicationDevice, EarSide.RIGHT_EAR);
                    isCommunicationDown &= channel.CheckConnection();
                }
                if (isCommunicationDown && _LeftHearingInstrument != null)
                {
                    Channel channel = RatatoskProduct.CreateChannel(_CommunicationDevice, EarSide.LEFT_EAR);
                    isCommunicationDown &= channel.CheckConnection();
                }
            }
            catch
            {
                isCommunicationDown = false;
            }

            try
            {
                // Progress goes to _DefaultDiscorveryTime with the string from resource 3954, and
                // to 100 in the finally block whatever the outcome.
                AsyncManager.UpdateProgress(_DefaultDiscorveryTime, GetString("3954"));

                if (!isCommunicationDown)
                {
                    ((IWireless)_CommunicationDevice).ReEstablishConnection();
                }

                // I don't want to lose or redetect the left and right hearing instruments if the serial numbers are the same
                CheckDetectedDeviceValues();

                // After the link is back, the running program field is reset for both ears and
                // beeping is stopped, in that order.
                RatatoskInstrumentPrograms.ResetRunningProgramField(EarSide.BOTH_EARS);

                StopBeeping(EarSide.BOTH_EARS);
            }
            catch (CommunicationException)
            {
                result = CommunicationStatusMessage.ErrorAttachingDevice;
            }
            catch (Exception e)
            {
                result = CommunicationStatusMessage.ErrorAttachingDevice;
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                AsyncManager.UpdateProgress(100, "");
            }

            return result;
        }

        /// <summary>
        /// Fills only a side whose full detected device is null and whose instrument is still
        /// connected. A missing product item is taken from the instrument's storage layout. The
        /// device is added to DetectedDevices only if its serial number is not already there, so
        /// repeated calls add no duplicates.
        /// </summary>
        private void CheckDetectedDeviceValues(EarSide side = EarSide.BOTH_EARS)
        {
            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                if (RightFullDetectedDevice == null && _RightHearingInstrument != null && _RightHearingInstrument.IsConnected)
                {
                    if (_RightProductIdentificationItem == null)
                    {
                        _RightProductIdentificationItem = _RightHearingInstrument.StorageLayout.ProductIdentificationItem;
                    }
                    RightFullDetectedDevice = GetFullDeviceInformation(_RightProductIdentificationItem);
                    // GetDetectedDevice returns null when the serial number is not in
                    // DetectedDevices, and only then is the device added.
                    if (GetDetectedDevice(_RightProductIdentificationItem.SerialNumber) == null)
                    {
                        DetectedDevices.Add(RightFullDetectedDevice.Value);
                    }
                }
            }
            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                if (LeftFullDetectedDevice == null && _LeftHearingInstrument != null && _LeftHearingInstrument.IsConnected)
                {
                    if (_LeftProductIdentificationItem == null)
                    {
                        _LeftProductIdentificationItem = _LeftHearingInstrument.StorageLayout.ProductIdentificationItem;
                    }
                    LeftFullDetectedDevice = GetFullDeviceInformation(_LeftProductIdentificationItem);
                    if (GetDetectedDevice(_LeftProductIdentificationItem.SerialNumber) == null)
                    {
                        DetectedDevices.Add(LeftFullDetectedDevice.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no device or the device is wired. Otherwise it asks the
        /// wireless device to re-establish its connection.
        /// </summary>
        private void ReestablishWirelessConnection(Channel channel)
        {
            if (_CommunicationDevice == null || !_CommunicationDevice.IsWireless)
            {
                return;
            }

            ((IWireless)_CommunicationDevice).ReEstablishConnection();
        }

        /// <summary>
        /// Reads the product identification of a device to update the details of it.
        /// </summary>
        /// <param name="productIdentification">The product identification item from ratatosk.</param>
        /// <param name="doNotBootFlag">Used to see if we have the specialty of not booting
        /// when that flag is set.</param>
        /// <returns></returns>
        private DetectedDeviceInformation? GetFullDeviceInformation(ProductIdentificationItem productIdentification,
                                                                FuseDoNotBootFlag doNotBootFlag = FuseDoNotBootFlag.BootOk)
        {
            // A null item gives null, which the callers use to mean that side has no device.
            if (productIdentification == null)  return null;

            // The device name is trimmed before being wrapped in a StringVersion, and PrivateLabel
            // is cast to int.
            var fullProductIdentification = new DetectedDeviceInformation
            {
                DeviceName = new StringVersion(productIdentification.DeviceName.Trim()),
                PrivateLabel = (int)productIdentification.PrivateLabel,
                SerialNumber = productIdentification.SerialNumber,
                NetworkAddress = productIdentification.NetworkAddress.Address,
                OptionsForDevice = productIdentification.OptionsForDevice,
                DateModified = productIdentification.DateModified,
                DoNotBootFlag = doNotBootFlag
            };

            // DetectedSide is preferred over the stored Side. Any value other than Right maps to
            // LEFT_EAR.
            if (productIdentification.DetectedSide != null)
            {
                fullProductIdentification.ConnectedSide = (productIdentification.DetectedSide.Value == Side.Right) ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR;
            }
            else
            {
                fullProductIdentification.ConnectedSide = (productIdentification.Side == Side.Right) ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR;
            }

            // A zero partner address means the device is unpaired. Otherwise the paired state
            // follows the stored Side, not DetectedSide. Example: Side Left with partner address 5
            // gives PairedState.Left.
            if (productIdentification.OtherNetworkAddress.Address == 0)
            {
                fullProductIdentification.NetworkPairedState = PairedState.Unassigned;
            }
            else
            {
                fullProductIdentification.NetworkPairedState = (productIdentification.Side == Side.Right) ? PairedState.Right : PairedState.Left;
            }

            if (productIdentification.OtherNetworkAddress != null)
            {
                fullProductIdentification.OtherNetworkAddress = productIdentification.OtherNetworkAddress.Address;
            }

            // CdiID is copied as it is.
            fullProductIdentification.CdiID = productIdentification.CdiId;

            return fullProductIdentification;
        }

        /// <summary>
        /// Returns null for BOTH_EARS and NO_EARS. Any other value that is not RIGHT_EAR returns
        /// the left item.
        /// </summary>
        private ProductIdentificationItem GetProductIdentificationItem(EarSide side)
        {
            ProductIdentificationItem item = null;

            if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
            {
                item = side == EarSide.RIGHT_EAR ? _RightProductIdentificationItem : _LeftProductIdentificationItem;
            }
            
            return item;
        }

        #endregion

        #region Events and Delegates

        /// <summary>
        /// DetectProcessCompleted is raised through RaiseDetectProcessCompleted, which DetectAsync
        /// calls when detection cannot start.
        /// </summary>
        public event FuseWorkerCompletedEventHandler DetectProcessCompleted;
        public event DeviceDetectedHandler DeviceDetected;
        
        #endregion

        #region Properties

        /// <summary>
        /// Created in InitializeDetection. Only this class can replace the collection, but
        /// ClearDetectedDevices and CheckDetectedDeviceValues change its contents.
        /// </summary>
        public ObservableCollection<DetectedDeviceInformation> DetectedDevices { get; private set; }

        public int DiscoveryTime { get; set; }

        public int UserPLCode { get; set; }

        public bool IgnorePrivateLabelCheck { get; set; }

        /// <summary>
        /// The wireless strength settings are static, so every DeviceManager shares them, and each
        /// call to InitializeDetection resets them.
        /// </summary>
        public static short WirelessStrengthDetectionRate { get; set; }

        public static short WirelessStrengthAverageRate { get; set; }

        public static bool WirelessStrengthEnabled { get; set; }
        
        #endregion

        /// <summary>
        /// Must run before DetectedDevices is used, because it creates the collection. It also
        /// restores the default discovery time and wireless strength settings.
        /// </summary>
        private void InitializeDetection()
        {
            DiscoveryTime = _DefaultDiscorveryTime;
            WirelessStrengthDetectionRate = _DefaultWirelessStrengthDetectionRate;
            WirelessStrengthAverageRate = 3;
            WirelessStrengthEnabled = true;
            DetectedDevices = new ObservableCollection<DetectedDeviceInformation>();

        }

        /// <summary>
        /// Stores the target list for UpdateNodeCache, sets the dongle LED, optionally clears
        /// earlier results, then starts detection: wireless with a timeout and node cache, wired
        /// after resetting both running program fields. The communication device is always unlocked
        /// afterwards. On failure the return value is ErrorAttachingDevice, but the raised event
        /// carries NoCommunicationDeviceAttached.
        /// </summary>
        public CommunicationStatusMessage DetectAsync(List<DetectedDeviceInformation> devicesToLookFor, int? discoveryTime = null,
                                                      EarSide connectedSide = EarSide.NO_EARS, bool clearDevices = true)
        {
            _DevicesToLookFor = devicesToLookFor;

            var result = CommunicationStatusMessage.Success;

            // Example: with DiscoveryTime 10, a null discoveryTime gives a timeout of 10 and 5
            // gives 5. The DiscoveryTime property itself is never changed here.
            var timeout = DiscoveryTime;

            try
            {
                if (IsCommunicationDeviceAvailable())
                {
                    // A solid purple LED means an open search. A blinking purple LED means
                    // specific devices are being looked for.
                    if (devicesToLookFor == null || devicesToLookFor.Count == 0)
                    {
                        FittingDongleSetLedStatus(EarSide.BOTH_EARS, FittingDongleStatus.Purple);
                    }
                    else
                    {
                        FittingDongleSetLedStatus(EarSide.BOTH_EARS, FittingDongleStatus.BlinkingPurpleA);
                    }

                    if (discoveryTime != null)
                    {
                        timeout = discoveryTime.Value;
                    }

                    // With clearDevices false, earlier detected devices and nodes stay, and new
                    // results are added to them.
                    if (clearDevices)
                    {
                        ClearDetectedDevices(connectedSide);
                    }

                    if (_CommunicationDevice.IsWireless)
                    {
                        UpdateNodeCache(_DevicesToLookFor);
                        _CommunicationDevice.Detect(timeout, _NodeCache);
                    }
                    else
                    {
                        RatatoskInstrumentPrograms.ResetRunningProgramField(EarSide.RIGHT_EAR);
                        RatatoskInstrumentPrograms.ResetRunningProgramField(EarSide.LEFT_EAR);
                        _CommunicationDevice.Detect();
                    }
                }
                else
                {
                    // Throwing here sends the no-interface case through the same catch path, so
                    // the completion event is still raised.
                    throw new Exception(@"No Selected Communication Interface attached");
                }
            }
            catch (Exception ex)
            {
                result = CommunicationStatusMessage.ErrorAttachingDevice;
                ExceptionHandler.HandleException(ex);
                RaiseDetectProcessCompleted(new FuseWorkerCompletedEventArgs(CommunicationStatusMessage.NoCommunicationDeviceAttached, ex, true));
            }
            finally
            {
                UnlockCommunicationDevice();
            }

            return result;
        }

        /// <summary>
        /// Used to clear the detected devices but leave the connected details around.
        /// </summary>
        /// <param name="connectedSide">The side that is connected.</param>
        private void ClearDetectedDevices(EarSide connectedSide)
        {
            // Remembers the detected device and the discovered node for each side in
            // connectedSide, empties both lists, then adds back only those entries. Devices on
            // other sides are dropped.
            DetectedDeviceInformation? rightDdi = null;
            DetectedDeviceInformation? leftDdi = null;
            IProductIdentifier rightNode = null;
            IProductIdentifier leftNode = null;

            if (connectedSide.ContainsSide(EarSide.RIGHT_EAR))
            {
                rightDdi = GetDetectedDevice(EarSide.RIGHT_EAR);
                if (rightDdi != null)
                {
                    rightNode = _NodesDiscovered.FirstOrDefault(p => p.SerialNumber == rightDdi.Value.SerialNumber);
                }
            }
            
            if (connectedSide.ContainsSide(EarSide.LEFT_EAR))
            {
                leftDdi = GetDetectedDevice(EarSide.LEFT_EAR);
                if (leftDdi != null)
                {
                    leftNode = _NodesDiscovered.FirstOrDefault(p => p.SerialNumber == leftDdi.Value.SerialNumber);
                }
            }

            // The values were captured before clearing. Reading them after this line would find
            // nothing.
            DetectedDevices.Clear();

            if (rightDdi != null)
            {
                DetectedDevices.Add(rightDdi.Value);
            }

            if (leftDdi != null)
            {
                DetectedDevices.Add(leftDdi.Value);
            }

            _NodesDiscovered.Clear();

            if (rightNode != null)
            {
                _NodesDiscovered.Add(rightNode);
            }

            if (leftNode != null)
            {
                _NodesDiscovered.Add(leftNode);
            }
        }

        /// <summary>
        /// Cancels only when detection is busy. The LED is returned to default blue either way.
        /// Exceptions are handled, not thrown, and the device is always unlocked.
        /// </summary>
        public void StopDetect()
        {
            try
            {
                if (_CommunicationDevice.IsDetectBusy)
                {
                    _CommunicationDevice.CancbrilaNixt();
                    FittingDongleSetLedStatus(EarSide.BOTH_EARS, FittingDongleStatus.BlueDefault);
                }

                // Indicate that the communication device is no longer attempting to detect hearing instruments
                FittingDongleSetLedStatus(EarSide.BOTH_EARS, FittingDongleStatus.BlueDefault);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                UnlockCommunicationDevice();
            }
        }

        public DetectedDeviceInformation? GetDetectedDevice(string serialNumber)
        {
            // DetectedDeviceInformation is a struct, so when nothing matches, FirstOrDefault
            // returns a default value instead of null, and the nullable still has a value.
            DetectedDeviceInformation? detectedDevice = DetectedDevices.FirstOrDefault(d => d.SerialNumber == serialNumber);

            if (detectedDevice != null)
            {
                // This check turns the default result into null. Example: searching for a serial
                // number that is absent gives a default entry whose SerialNumber is null, which
                // differs from the search value, so null is returned.
                if (detectedDevice.Value.SerialNumber != serialNumber)
                {
                    detectedDevice = null;
                }
            }

            return detectedDevice;
        }
    }
}
