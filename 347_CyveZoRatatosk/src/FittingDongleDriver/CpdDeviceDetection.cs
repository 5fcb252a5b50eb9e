/*
 * Finds a scanned CPD BLE device that matches a fitting node, then reads its advertisement to
 * refresh the node's mode, discoverability, signal strength and flags. DetectDeviceAndUpdateMode
 * calls the node-based DetectDevice. That overload builds candidate addresses from the node's
 * device identity, or from a device already known for its address, and passes them to the
 * list-based DetectDevice. The list-based overload subscribes to scan updates, starts a scan and
 * blocks until a newly added device resolves against the identity or matches an address, or the
 * timeout runs out. An optional predicate makes the caller rescan until the updated node satisfies
 * it, within one overall deadline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using Nibelung.CPD;
using Nibelung.CPD.Device;
using Nibelung.CPD.Exceptions;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Advertisement;
using CyveZo.Ratatosk.Communication.Advertisement.AD;
using CyveZo.Ratatosk.Communication.Advertisement.BLE;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.Ratatosk.Communication.BLE;
using CyveZo.Ratatosk.Communication.Cpd.Advertisement.CpdImplementations;
using CyveZo.Ratatosk.Communication.Cpd.Ble;
using CyveZo.Ratatosk.Communication.Cpd.Helpers;
using CyveZo.Ratatosk.FittingDongleDriver.Helpers;
using CyveZo.Ratatosk.Helpers;
using CyveZo.Ratatosk.Communication.Advertisement.Extensions;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.FittingDongleDriver
{
    internal class CpdDeviceDetection
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs detection with no predicate, so the first matched device is returned after a single
        /// update of the node.
        /// </summary>
        public static IBleDevice DetectDeviceAndUpdateMode(ICPDevice cpDevice, FittingNetworkNode node, TimeSpan timeout)
        {
            return DetectDeviceAndUpdateMode(cpDevice, node, timeout, null, null);
        }

        public static IBleDevice DetectDeviceAndUpdateMode(ICPDevice cpDevice, FittingNetworkNode node, TimeSpan timeout,
                                                           Predicate<FittingNetworkNode> predicate, ILoggerFactory loggerFactory = null)
        {
            // The deadline is fixed once here; each retry gets only the time left until it.
            var start = DateTime.UtcNow;
            var end = start + timeout;
            do
            {
                // A device that is not found within the timeout makes DetectDevice throw, which
                // ends the loop without a retry.
                var bleDevice = DetectDevice(cpDevice, node, timeout);
                var adStore = new CpdAdStoreWrapper().CreateAdStoreWrapper(bleDevice, null);
                var deviceId = DeviceIdHelpers.CreateDeviceIdFromBleDevice(bleDevice);
                var advertisementResult =
                    new BleAdvertisementResult(
                        new CpdBleDevice(null, bleDevice, deviceId, loggerFactory ??
                                                                    new NullLoggerFactory()), adStore);

                // An advertisement without a mode counts as PushCam; a mode outside the six mapped
                // values throws NotSupportedException.
                node.Mode = AdvertisementNodeModeToFittingNetworkNodeMode(advertisementResult.Mode ?? AdvertisementNodeMode.PushCam);
                node.IsNotDiscoverable = advertisementResult.IsNotBleDiscoverable ?? false;
                node.SignalStrength = new BleSignalStrengthValue((short)advertisementResult.BleSignalStrengthValue);
                // The flag is OR-ed in, so once a node has been seen supporting connect-and-read
                // it stays marked that way.
                node.IsConnectAndReadFlagSupported |= advertisementResult.ConnectAndReadFlag ?? false;
                // The push counter reaches the predictor only for PushCam nodes; a missing counter
                // is passed as 0.
                if (node.Mode == FittingNetworkNodeMode.PushCam)
                {
                    node.PushButtonNotificationPredictor.UpdatePushButtonCounter(advertisementResult.PushToDetectCounter ?? 0);
                }

                if (predicate != null && !predicate(node))
                {
                    //Try again until timeout
                    timeout = end - DateTime.UtcNow;
                    // continue jumps to the loop condition, so another scan starts only before the
                    // deadline; past it the loop exits and throws.
                    continue;
                }
                return bleDevice;
            } while (DateTime.UtcNow < end);
            throw new InvalidOperationException(string.Format("Unable to detect node with missing DeviceIdentity and missing device. Node={0}", node));
        }

        internal static IBleDevice DetectDevice(ICPDevice cpDevice, FittingNetworkNode node, TimeSpan timeout)
        {
            var deviceIdentity = NibelungDeviceIdentityHelpers.NibelungDeviceIdentityFromNode(node);
            var addressList = new List<string>();
            // With an identity, two candidates are tried: the public address derived from it and
            // the mangled form of its address.
            if (deviceIdentity != null)
            {
                addressList.Add(NibelungDeviceIdentityHelpers.PublicAddressFromNibelungDeviceIdentity(deviceIdentity));
                addressList.Add(AddressMangleHelpers.MangleAddress(deviceIdentity.Address));
            }
            else
            {
                //Try with another method to obtain the BleDevice
                var nodeKnownDevice = CPDHelpers.GetCpdBleDeviceFromAddress(node.Address);
                // Without an identity, a device already known for the node's address supplies the
                // candidates, its address and its mangled form. If neither source exists, the node
                // cannot be detected.
                if (nodeKnownDevice != null)
                {
                    addressList.Add(nodeKnownDevice.Address);
                    addressList.Add(AddressMangleHelpers.MangleAddress(nodeKnownDevice.Address));
                }
                else
                {
                    throw new InvalidOperationException(string.Format("Unable to detect node with missing DeviceIdentity and missing device. Node={0}", node));
                }
            }
            return DetectDevice(cpDevice, addressList, deviceIdentity, timeout);
        }

        public static IBleDevice DetectDevice(ICPDevice cpDevice, ICollection<string> addressList, DeviceIdentity deviceIdentity, TimeSpan timeout)
        {
            if (cpDevice == null) throw new ArgumentNullException("cpDevice");
            // At least one way of matching is required: a non-empty address list or an identity.
            if (!addressList.Any() && deviceIdentity == null)
                throw new InvalidOperationException("Must have information about device to detect.");
            var identityString = deviceIdentity == null ? "na" : "present";
            Logger.Debug("DetectDevice: DeviceIdentity=" + identityString + "|AddressList=" + String.Join(",", addressList));
            // Addresses of every added device seen are collected only for the log message when
            // detection fails.
            List<string> inspectedAddressList = new List<string>();
            IBleDevice newDevice = null;
            using (var resetEvent = new ManualResetEvent(false))
            {
                // Called for each scan update. newDevice is written before the event is set and
                // read only after the wait succeeds.
                EventHandler<ScannedDeviceUpdateEventArgs> handler = (sender, e) =>
                {
                    if (e.Added == false) return; // New devices that have been added since we last checked
                    else
                    {
                        // Identity resolution is tried first and counts as a match on any
                        // non-negative result; addresses are compared only when it does not match.
                        inspectedAddressList.Add(e.BleDevice.Address);
                        //Try map from DeviceIdentity
                        if (deviceIdentity != null && e.BleDevice.SecurityManager.ResolveDeviceIdentity(deviceIdentity) >= 0)
                        {
                            newDevice = e.BleDevice;
                            resetEvent.Set();
                        }
                        else
                        //Try to find BleDevice matching address signature 
                        if (addressList.Any())
                        {
                            var bleDeviceAddress = e.BleDevice.Address;
                            foreach (var address in addressList)
                            {
                                // Addresses are compared ignoring case, so upper- and lower-case
                                // hex forms of one address match.
                                if (bleDeviceAddress.Equals(address, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    newDevice = e.BleDevice;
                                    resetEvent.Set();
                                    return;
                                }
                            }
                        }
                    }
                };
                try
                {
                    // Subscribing before the scan starts means devices reported by the scan reach
                    // the handler.
                    cpDevice.OnScannedDevicesUpdates += handler;
                    //provide RT discovery handler, although it is not used, because of Timeout reason 
                    //StartScanning(timeout) will not stop for known devices which are not advertising anymore
                    //CPD: Unable to detect FCC if CPD is still paired and bonded but not advertising anymore
                    cpDevice.StartScanning(new StartScanParameters(true, true, timeout + TimeSpan.FromMilliseconds(2000), new ScanTiming(scanInterval: 100, scanWindow: 60)));
                    // The scan above is requested for the timeout plus 2000 ms, outlasting this
                    // wait, so the wait decides when detection gives up.
                    if (!resetEvent.WaitOne(timeout))
                    {
                        Logger.Error(String.Format("Timeout:Was unable to detect ble device matching: AddressList={0}, DeviceIdentity={1}, inspectedAddressList={2}",
                            String.Join(",", addressList), deviceIdentity,String.Join(",",inspectedAddressList)));
                        throw new TimeoutException(String.Format("Was unable to detect ble device matching: AddressList={0}, DeviceIdentity={1}", String.Join(",", addressList), deviceIdentity));
                    }
                    return newDevice;
                }
                catch (TimeoutException)
                {
                    // A timeout passes through unchanged, while every other failure is wrapped in
                    // CPDDeviceException with the original as inner exception.
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Error(String.Format("DetectDevice:Error while calling DetectDevice. AddressList={0}, DeviceIdentity={1}, inspectedAddressList={2}",
                        String.Join(",", addressList), deviceIdentity,String.Join(",",inspectedAddressList)));
                    throw new CPDDeviceException(String.Format("Error while calling DetectDevice. AddressList={0}, DeviceIdentity={1}", String.Join(",", addressList), deviceIdentity), e);
                }
                finally
                {
                    // Unsubscribing and stopping the scan run on success, timeout and error alike,
                    // so no handler or scan outlives the call.
                    cpDevice.OnScannedDevicesUpdates -= handler;
                    cpDevice.StopScanning();
                }
            }
        }
        

        /// <summary>
        /// Maps each of the six advertisement modes to the fitting-node mode of the same name.
        /// </summary>
        static FittingNetworkNodeMode AdvertisementNodeModeToFittingNetworkNodeMode(AdvertisementNodeMode mode)
        {
            switch (mode)
            {
                case AdvertisementNodeMode.LoanPairing:
                    return FittingNetworkNodeMode.LoanPairing;
                case AdvertisementNodeMode.ClassicPairing:
                    return FittingNetworkNodeMode.ClassicPairing;
                case AdvertisementNodeMode.MultiPairing:
                    return FittingNetworkNodeMode.MultiPairing;
                case AdvertisementNodeMode.PushCam:
                    return FittingNetworkNodeMode.PushCam;
                case AdvertisementNodeMode.MitePairing:
                    return FittingNetworkNodeMode.MitePairing;
                case AdvertisementNodeMode.NoahLinkPairing:
                    return FittingNetworkNodeMode.NoahLinkPairing;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
