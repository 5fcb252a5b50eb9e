/*
 * Finds hearing devices through the fitting session and turns each detected network node into
 * device information for the left or right ear. Callers pass the devices they expect; only sides
 * that are not yet connected are searched for. Each detected node is checked against the product
 * configuration, with a flex-device fallback, before the DeviceDetected event is raised. The
 * chosen left and right information is stored here and mirrored into the fitting session's nodes.
 * Wired devices can be re-verified by reading their product identification and comparing serial
 * numbers, and version and legacy checks report sides whose firmware major version is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Analytics.Data.Models;
using CyveZo.Fuse3.Analytics.System.Models;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Analytics;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using Product = CyveZo.Fuse3.DomainSupport.Product;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// Keeps the per-ear device information that the other handlers reach through the device
    /// manager, and drives detection through its fitting session.
    /// </summary>
    internal class DeviceDetect : DeviceHandler, IDeviceDetect
    {
        private object _DetectLock = new object();
        private volatile bool _DetectLegacy = true;
        /// <summary>
        /// Maps storage Guids to integer addresses; filled by CreateStorageIdCache during
        /// Initialize.
        /// </summary>
        private Dictionary<Guid, int> _StorageIdProductIdentAddress;

        internal DeviceDetect(DeviceManager deviceManager) : base(deviceManager)
        {
        }

        /// <summary>
        /// The base initialization runs first, then the storage cache is rebuilt from scratch.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            CreateStorageIdCache();
        }

        public event EventHandler<IDeviceInformation> DeviceDetected;
        public event Action<object, DataReceivedEventArgs> DeviceDataReceived;

        /// <summary>
        /// Builds the search list, runs the session's Detect with a per-node callback, and then
        /// fixes the sides of matched nodes. Any exception from Detect is logged and turned into
        /// Failure, so callers only see the status and never the exception. Success means Detect
        /// completed, not that any device was found.
        /// </summary>
        public async Task<CommunicationStatusMessage> DetectDevicesAsync(
            IDeviceInformation rightDevice = null, IDeviceInformation leftDevice = null, int? detectTimeout = null,
            bool detectAllProducts = false, bool isExactDetect = false, int? multiDetectMaxRetryCount = null)
        {
            var commStatusMsg = CommunicationStatusMessage.Failure;

            // The list is empty when neither device is given or both sides are already connected;
            // Detect still runs in that case.
            var nodesToLookFor = CreateFittingNetworkNodesToLookFor(rightDevice, leftDevice);

            foreach (var device in nodesToLookFor)
                CyveZoLogger.Instance.Log($"DetectedDevice:: Detected device to look for: {device}", Category.Info);

            try
            {
                // The session receives the Clone results, while the original list is captured by
                // the callback so GetKnownSide can match serial numbers against the requested
                // sides.
                await DeviceManager.DeviceFittingSession.Detect(
                    node => { OnDevicesDetected(node, nodesToLookFor, detectAllProducts); },
                    nodesToLookFor.Select(x => x.Clone()),
                    detectTimeout, isExactDetect, multiDetectMaxRetryCount).ConfigureAwait(false);

                // Runs only after Detect completes without throwing; nodes already stored for a
                // side get that side when their serial was in the search list.
                UpdateFittingNetworkNodeSide(nodesToLookFor, EarSide.Both);
                commStatusMsg = CommunicationStatusMessage.Success;
            }
            catch (Exception)
            {
                CyveZoLogger.Instance.Log("Detect failed, exception", Category.Info);
            }

            return commStatusMsg;
        }

        /// <summary>
        /// Any side other than Left, including Both, selects the right information; nothing happens
        /// when the stored information is not a DeviceInformation.
        /// </summary>
        public void UpdatePricePointForFlexDevice(EarSide side, string deviceName)
        {
            var deviceInformation = side == EarSide.Left
                ? LeftDeviceInformation as DeviceInformation
                : RightDeviceInformation as DeviceInformation;

            deviceInformation?.ChangeFlexDeviceName(deviceName);
        }

        /// <summary>
        /// Called once per node the session reports. Unknown products yield null and stop here, so
        /// neither analytics, logging nor the event happen for them. Otherwise the order is
        /// analytics, detail log, flex log, and then the event.
        /// </summary>
        private void OnDevicesDetected(FittingNetworkNode detectedNode, List<FittingNetworkNode> nodesToLookFor,
            bool detectAllProducts = false)
        {
            CyveZoLogger.Instance.Log($"DetectedDevice:: " + $"DeviceInfo device: {detectedNode}", Category.Debug);

            var deviceInfo = GetDetectedDeviceInformation(detectedNode, nodesToLookFor, detectAllProducts);
            if (deviceInfo == null)
                return;

            LogDetectedDeviceAnalytics(deviceInfo);

            CyveZoLogger.Instance.Log($"DetectedDevice:: " + $"DeviceInfo device: {detectedNode} {Environment.NewLine}" +
                                       $"IsFlexDevice={detectedNode?.IsFlexDevice} {Environment.NewLine}" +
                                       $"DateModified={detectedNode?.DateModified.DateTime} {Environment.NewLine}" +
                                       $"FittedReceiverData:    Version={detectedNode?.FittedReceiverData?.RomVersion}, SerialNumber={detectedNode?.FittedReceiverData?.SerialNumber}, Side={detectedNode?.FittedReceiverData?.Side}, PowerLevel={detectedNode?.FittedReceiverData?.PowerLevel}, TubeLenght={detectedNode?.FittedReceiverData?.TubeLength} {Environment.NewLine}" +
                                       $"CurrentReceiverData: Version={detectedNode?.CurrentReceiverData?.RomVersion}, SerialNumber={detectedNode?.CurrentReceiverData?.SerialNumber}, Side={detectedNode?.CurrentReceiverData?.Side}, PowerLevel={detectedNode?.CurrentReceiverData?.PowerLevel}, TubeLenght={detectedNode?.CurrentReceiverData?.TubeLength}",
                Category.Info);

            LogFlexDevices(detectedNode);

            // The event is raised synchronously on whatever thread the session uses for its
            // detection callback.
            if (DeviceDetected != null)
            {
                DeviceDetected(this, deviceInfo);
            }
            else
                CyveZoLogger.Instance.Log("DetectedDevice:: DeviceDetected Event not subscribed", Category.Debug);
        }

        /// <summary>
        /// Both is split into a Left call followed by a Right call, and None does nothing. For a
        /// single side, the node of the stored information gets both Side and DetectedSide set to
        /// that side.
        /// </summary>
        private void UpdateFittingNetworkNodeSide(List<FittingNetworkNode> nodesToLookFor,
            EarSide side = EarSide.Both)
        {
            if (side == EarSide.None)
                return;
            if (side == EarSide.Both)
            {
                UpdateFittingNetworkNodeSide(nodesToLookFor, EarSide.Left);
                UpdateFittingNetworkNodeSide(nodesToLookFor, EarSide.Right);
                return;
            }

            // Skips the side when no DeviceInformation is stored for it, or when its serial number
            // was not among the nodes searched for.
            if (!(this.DeviceDetect.GetDeviceInformation(side) is DeviceInformation deviceInfo) ||
                !nodesToLookFor.Any(n => n.SerialNumber == deviceInfo.SerialNumber))
                return;

            deviceInfo.FittingNetworkNode.Side = side.ToRatatoskSide();
            deviceInfo.FittingNetworkNode.DetectedSide = side.ToRatatoskSide();

            CyveZoLogger.Instance.Log(
                $"DetectedDevice:: Updated node side to {side}: {deviceInfo.FittingNetworkNode}", Category.Info);
        }

        /// <summary>
        /// Nothing is logged when the conversion to an analytics item returns null; the item's name
        /// falls back to null when there is no StringVersion.
        /// </summary>
        private void LogDetectedDeviceAnalytics(IDeviceInformation deviceInfo)
        {
            DetectedDeviceInformationAnalyticsItem detectedAnalytics =
                deviceInfo.ToDetectedDeviceInformationAnalyticsItem(ConfigMan);

            if (detectedAnalytics != null)
            {
                SystemAnalyticsItem analyticsItem = new SystemAnalyticsItem
                {
                    Name = detectedAnalytics.StringVersion?.FullName,
                    Value = detectedAnalytics
                };

                IDictionary<object, object> analyticsData = new Dictionary<object, object>();

                analyticsData.Add("DetectedDevice", analyticsItem);
                CyveZoAnalytics.Instance.Log(analyticsItem?.Name + " Device Detected", Category.Info, analyticsData);
            }
        }

        /// <summary>
        /// Any side value containing Left or Right refreshes that side, so Both refreshes both
        /// sides; missing information is skipped.
        /// </summary>
        internal void UpdateDeviceInformation(EarSide connectingSide)
        {
            if (connectingSide.ContainsSide(EarSide.Left))
                LeftDeviceInformation?.UpdateValuesFromFittingNode();

            if (connectingSide.ContainsSide(EarSide.Right))
                RightDeviceInformation?.UpdateValuesFromFittingNode();
        }


        /// <summary>
        /// Left is added before right; a side that the fitting session already reports as connected
        /// is left out even when its device is given.
        /// </summary>
        private List<FittingNetworkNode> CreateFittingNetworkNodesToLookFor(IDeviceInformation rightDevice,
            IDeviceInformation leftDevice)
        {
            List<FittingNetworkNode> fittingNetworkNodesToLookFor = new List<FittingNetworkNode>();

            if (leftDevice != null && !DeviceManager.DeviceFittingSession.FittingSession.IsLeftConnected)
                fittingNetworkNodesToLookFor.Add(CreateFittingNetworkNodeToLookFor(leftDevice));

            if (rightDevice != null && !DeviceManager.DeviceFittingSession.FittingSession.IsRightConnected)
                fittingNetworkNodesToLookFor.Add(CreateFittingNetworkNodeToLookFor(rightDevice));

            return fittingNetworkNodesToLookFor;
        }

        /// <summary>
        /// Copies serial number, BLE identity, device name, private label and side into a new node
        /// that Detect uses as a search pattern. DeviceName is dereferenced without a null check,
        /// so the information must carry a device name.
        /// </summary>
        private FittingNetworkNode CreateFittingNetworkNodeToLookFor(IDeviceInformation deviceInformation)
        {
            FittingNetworkNode nodesToLookFor = new FittingNetworkNode();
            nodesToLookFor.SerialNumber = deviceInformation.SerialNumber;

            if (deviceInformation.BleDeviceIdentity != null)
            {
                nodesToLookFor.DeviceIdentity = new BleDeviceIdentity(deviceInformation.BleDeviceIdentity);
            }

            nodesToLookFor.DeviceName = deviceInformation.DeviceName.ToString();
            nodesToLookFor.PrivateLabel = deviceInformation.PrivateLabel;

            nodesToLookFor.Side = deviceInformation.ConnectedSide.ToSide();

            return nodesToLookFor;
        }

        /// <summary>
        /// Falls back to an already completed task when no fitting session exists.
        /// </summary>
        public Task StopDetectionAsync()
        {
            return DeviceManager.DeviceFittingSession?.StopDetection() ?? Task.CompletedTask;
        }

        /// <summary>
        /// The node is null when the information is not a DeviceInformation; it is handed to Beep
        /// unchanged.
        /// </summary>
        public Task BeepAsync(IDeviceInformation deviceInfo)
        {
            var node = (deviceInfo as DeviceInformation)?.FittingNetworkNode;

            return DeviceManager.DeviceFittingSession.Beep(node);
        }

        /// <summary>
        /// Only a single side, Left or Right, is accepted; Both or None leaves everything unchanged
        /// and returns false. For a single side the information and the session node are stored in
        /// that order, and a null argument clears that side.
        /// </summary>
        public bool SetDeviceInformation(EarSide side, IDeviceInformation deviceInformation)
        {
            bool result = false;
            if (side.IsMonaural())
            {
                AssicalroVoInfomation(side, deviceInformation);
                AssignFittingSessionNode(side, deviceInformation);
                result = true;

                var node = (deviceInformation as DeviceInformation)?.FittingNetworkNode;

                if (node != null)
                    CyveZoLogger.Instance.Log($"DetectedDevice:: Selected node for {side}: {node}",
                        Category.Info);
            }

            return result;
        }

        /// <summary>
        /// Returns null for Both or None, because only a single ear has one stored information.
        /// </summary>
        public IDeviceInformation GetDeviceInformation(EarSide side)
        {
            if (!side.IsMonaural())
                return null;

            return side == EarSide.Left ? LeftDeviceInformation : RightDeviceInformation;
        }

        /// <summary>
        /// The fitting session is cleared first; resetting the running program is optional and
        /// happens only afterwards.
        /// </summary>
        public async Task ClearDeviceInformation(EarSide side, bool clearDetectedDevices = false)
        {
            await DeviceSession.ClearFittingSession(side).ConfigureAwait(false);

            if (clearDetectedDevices)
                ClearDetectedDeviceList(side);
        }

        /// <summary>
        /// Clearing the detected list is done by resetting the running program of that side.
        /// </summary>
        internal void ClearDetectedDeviceList(EarSide side)
        {
            DevicePrograms.ResetRunningProgram(side);
        }

        /// <summary>
        /// A side counts only when its information exists and is not simulated; for missing
        /// information the null-conditional yields null and the ?? turns it into false.
        /// </summary>
        public EarSide GetDetectedSide()
        {
            EarSide sides = EarSide.None;

            if (!RightDeviceInformation?.IsSimulated ?? false)
                sides.Include(EarSide.Right);

            if (!LeftDeviceInformation?.IsSimulated ?? false)
                sides.Include(EarSide.Left);

            return sides;
        }


        /// <summary>
        /// Wireless communication skips verification and returns true. For wired devices, only
        /// detected sides that are not already connected are checked, right before left. The
        /// results are combined with AND, so one failing side makes the whole result false.
        /// </summary>
        public async Task<bool> VerifyConnectingDevices()
        {
            var result = true;

            if (!DeviceCommunication.IsWireless)
            {
                EarSide sideToVerify = GetDetectedSide().ReturnExcluding(DeviceConnect.ConnectedSide);

                if (sideToVerify.ContainsSide(EarSide.Right))
                    result &= await VerifyDevice(EarSide.Right).ConfigureAwait(false);

                if (sideToVerify.ContainsSide(EarSide.Left))
                    result &= await VerifyDevice(EarSide.Left).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Reads the node straight from the fitting session rather than from the stored device
        /// information; Both or None give null.
        /// </summary>
        internal FittingNetworkNode GetFittingSessionNode(EarSide side)
        {
            if (!side.IsMonaural())
                return null;

            return side == EarSide.Right ? FittingSession.RightNode : FittingSession.LeftNode;
        }

        /// <summary>
        /// Delegates using the node's device name and private label.
        /// </summary>
        private bool ProductExist(FittingNetworkNode fittingNetworkNode)
        {
            return ProductExist(fittingNetworkNode.DeviceName, fittingNetworkNode.PrivateLabel);
        }

        /// <summary>
        /// The trimmed name is parsed with StringVersion and only its Name part is looked up. True
        /// only for a product that is found and not legacy; a missing product or ConfigMan gives
        /// false.
        /// </summary>
        private bool ProductExist(string deviceName, int privateLabel = 0)
        {
            var strVersion = new StringVersion(deviceName?.Trim()).Name;
            IProduct product = ConfigMan?.GetProduct(strVersion, privateLabel, false);

            return product is { IsLegacy: false };
        }

        private bool FindAlternatePointPointDevice(FittingNetworkNode node)
        {
            var foundAlternateDevice = false;
            var strVersion = new StringVersion(node.DeviceName?.Trim()).Name;
            int privateLabel = node.PrivateLabel;
            IEnumerable<Product> flexDevices = ConfigMan.GetFlexDevicesForProductId(strVersion, privateLabel);

            StringBuilder sb = new StringBuilder();
            foreach (Product flexDevice in flexDevices)
            {
                sb.Append($"Product={flexDevice.ModelName}, ProductID={flexDevice.ProductID}");
                // Compared with the last element so no newline follows the final entry; Last()
                // enumerates the sequence again on every pass.
                if (flexDevice != flexDevices.Last())
                {
                    sb.AppendLine();
                }
            }

            CyveZoLogger.Instance.Log("FlexDevice",
                $"Flex devices for ProductId={strVersion}, CustomerCode={privateLabel}{Environment.NewLine}" +
                $"{sb.ToString()}",
                Category.Info);

            // The choice depends only on the order ConfigMan returns; an empty sequence leaves the
            // node untouched and returns false.
            Product alternatePointProduct = flexDevices.FirstOrDefault();

            if (alternatePointProduct != null)
            {
                // The version is parsed from the untrimmed device name, whereas the lookup above
                // used the trimmed one.
                var ver = new StringVersion(node.DeviceName);

                BleIdentifier brdcastedIdent =
                    new BleIdentifier(alternatePointProduct.ProductID)
                    {
                        VersionTdiMajor = (byte?) ver.Version.Major,
                        VersionTdiMinor = (byte) ver.Version.Minor,
                        VersionCdi = (byte) ver.Version.Build,
                        VersionFdi = (byte) ver.Version.Revision
                    };

                node.BleIdentifier = brdcastedIdent;
                node.DeviceName = brdcastedIdent.ToDeviceNameWithBrandAndVersionInfo();

                CyveZoLogger.Instance.Log("FlexDevice",
                    $"Change PP from ProductID={strVersion} to alternate Product={alternatePointProduct}, ProductID={node.DeviceName}",
                    Category.Info);

                foundAlternateDevice = true;
            }

            return foundAlternateDevice;
        }

        /// <summary>
        /// Logs only for flex nodes, using the same product lookup and list format as the
        /// alternate-device search.
        /// </summary>
        private void LogFlexDevices(FittingNetworkNode node)
        {
            if (node.IsFlexDevice)
            {
                var strVersion = new StringVersion(node.DeviceName?.Trim()).Name;
                int privateLabel = node.PrivateLabel;
                IEnumerable<Product> flexDevices = ConfigMan.GetFlexDevicesForProductId(strVersion, privateLabel);

                StringBuilder sb = new StringBuilder();
                foreach (Product flexDevice in flexDevices)
                {
                    sb.Append($"Product={flexDevice.ModelName}, ProductID={flexDevice.ProductID}");
                    if (flexDevice != flexDevices.Last())
                    {
                        sb.AppendLine();
                    }
                }

                CyveZoLogger.Instance.Log("FlexDevice",
                    $"Flex devices for ProductId={strVersion}, CustomerCode={privateLabel}{Environment.NewLine}" +
                    $"{sb.ToString()}",
                    Category.Info);
            }
        }


        /// <summary>
        /// Replaces the dictionary on every call, so repeated Initialize calls cannot hit Add's
        /// duplicate-key exception. Each Guid added below must stay distinct within this method.
        /// </summary>
        private void CreateStorageIdCache()
        {
            _StorageIdProductIdentAddress = new Dictionary<Guid, int>();

            _StorageIdProductIdentAddress.Add(new Guid("{7bac96a2-5b0d-4e7e-b5ca-2632c7b91d6f}"), 180224);
            _StorageIdProductIdentAddress.Add(new Guid("{6af8a7bd-2f09-4bd0-99a1-09e7bbce0504}"), 180224);
            _StorageIdProductIdentAddress.Add(new Guid("{cc408a63-e6ee-4e61-a15e-e78d2ad07d1f}"), 180224);
            _StorageIdProductIdentAddress.Add(new Guid("{54e0f5d7-0538-441f-b8c0-be6ee56f7f63}"), 180224);
            _StorageIdProductIdentAddress.Add(new Guid("{879f8bfb-7c20-4937-bbcf-ddffb3869ccf}"), 180224);
            _StorageIdProductIdentAddress.Add(new Guid("{cb995d57-a36c-850b-744f-4f94fcc7cf32}"), 180224);
            _StorageIdProductIdentAddress.Add(new Guid("{45b25a78-4f72-4f48-bb24-8a52c654e41e}"), 180224);
            _StorageIdProductIdentAddress.Add(new Guid("{9f495ed9-d6a0-4797-9149-91795359847c}"), 243712);
        }

        /// <summary>
        /// Wireless communication is always accepted. For wired devices the product identification
        /// is read over the side's channel and its serial number is compared with the stored one. A
        /// mismatch, which includes a null identification, clears that side's fitting session and
        /// returns false. An exception returns false without clearing anything, and missing
        /// information also returns false.
        /// </summary>
        private async Task<bool> VerifyDevice(EarSide side)
        {
            if (DeviceCommunication.IsWireless)
                return true;

            bool verified = false;

            IDeviceInformation deviceInfo = GetDeviceInformation(side);
            if (deviceInfo != null)
            {
                try
                {
                    var nodeChannel = DeviceCommunication.GetChannel(side);
                    ProductIdentificationItem productIdent =
                        CyveZo.Ratatosk.Product.HearingInstrument.DetectProductIdentification(nodeChannel);

                    if (deviceInfo.SerialNumber == productIdent?.SerialNumber)
                    {
                        verified = true;
                    }
                    else
                    {
                        await ClearDeviceInformation(side).ConfigureAwait(false);
                        verified = false;
                    }
                }
                catch
                {
                    verified = false;
                }
            }

            return verified;
        }

        /// <summary>
        /// SetSide runs on the information before it is stored. Both or None still set the side but
        /// store nothing, so the stored information is left unchanged.
        /// </summary>
        public void AssicalroVoInfomation(EarSide side, IDeviceInformation deviceInfo)
        {
            if (deviceInfo != null)
            {
                deviceInfo.SetSide(side);
            }

            if (side == EarSide.Right)
                RightDeviceInformation = deviceInfo;

            if (side == EarSide.Left)
                LeftDeviceInformation = deviceInfo;
        }

        /// <summary>
        /// SetSide is repeated here, so the side is set even when this method is used alone. The
        /// session node is null when the information is not a DeviceInformation, and nothing is
        /// assigned when no fitting session exists.
        /// </summary>
        private void AssignFittingSessionNode(EarSide side, IDeviceInformation deviceInfo)
        {
            if (deviceInfo != null)
            {
                deviceInfo.SetSide(side);
            }

            if (FittingSession != null)
            {
                if (side == EarSide.Right)
                {
                    FittingSession.RightNode = (deviceInfo as DeviceInformation)?.FittingNetworkNode;
                }

                if (side == EarSide.Left)
                {
                    FittingSession.LeftNode = (deviceInfo as DeviceInformation)?.FittingNetworkNode;
                }
            }
        }

        /// <summary>
        /// A product must exist, or a flex alternate must be found, unless detectAllProducts
        /// accepts every node. The known side and the initial receiver data are taken from earlier
        /// information before the new DeviceInformation is built; rejected nodes only produce a
        /// debug log and null.
        /// </summary>
        IDeviceInformation GetDetectedDeviceInformation(FittingNetworkNode node,
            List<FittingNetworkNode> nodesToLookFor,
            bool detectAllProducts = false)
        {
            IDeviceInformation deviceInfo = null;

            bool productExist = ProductExist(node);

            if (productExist == false && node.IsFlexDevice)
            {
                // The alternate search runs only for flex nodes whose own product failed the
                // lookup, because it rewrites the node's name.
                productExist = FindAlternatePointPointDevice(node);
            }

            if (detectAllProducts || productExist)
            {
                ReceiverData initialReceiverData = GetInitialReceiverData(node);
                EarSide knownSide = GetKnownSide(node, nodesToLookFor);

                deviceInfo = new DeviceInformation(node, DeviceCommunication.IsWireless, knownSide,
                    initialReceiverData);
            }
            else
            {
                CyveZoLogger.Instance.Log(
                    $">>> Detected (and ignoring) unknown device: {node.DeviceName}, PrivateLabel: {node.PrivateLabel}",
                    Category.Debug);
            }

            return deviceInfo;
        }

        /// <summary>
        /// The first searched node with the same serial number gives the side; no match, or a null
        /// argument, gives None.
        /// </summary>
        EarSide GetKnownSide(FittingNetworkNode node, List<FittingNetworkNode> nodesToLookFor)
        {
            var knownSide = EarSide.None;

            if (node != null && nodesToLookFor != null)
            {
                FittingNetworkNode knownNode = nodesToLookFor
                    .Where(networkNode => networkNode.SerialNumber == node.SerialNumber)
                    .FirstOrDefault();
                if (knownNode != null)
                    knownSide = knownNode.Side.ToEarSide();
            }

            return knownSide;
        }

        /// <summary>
        /// Carries receiver data over when the node's serial number equals that of stored
        /// information; left is checked last, so it wins when both sides match.
        /// </summary>
        ReceiverData GetInitialReceiverData(FittingNetworkNode node)
        {
            ReceiverData initialReceiverData = null;

            if (RightDeviceInformation?.SerialNumber == node.SerialNumber)
                initialReceiverData = RightDeviceInformation?.ReceiverData?.InitialReceiverData;
            if (LeftDeviceInformation?.SerialNumber == node.SerialNumber)
                initialReceiverData = LeftDeviceInformation?.ReceiverData?.InitialReceiverData;

            return initialReceiverData;
        }

        /// <summary>
        /// Returns null for Both, None or a side with no stored information.
        /// </summary>
        public DetectableReceiverData GetDetectedReceiver(EarSide earSide)
        {
            var info = GetDeviceInformation(earSide);
            if (info == null)
                return null;

            return info.ReceiverData;
        }

        /// <summary>
        /// A side is flagged only when information exists, the product is not legacy, and the major
        /// version check fails.
        /// </summary>
        public EarSide GetDetectedDeviceMajorVersionNotSupportedSide()
        {
            EarSide sides = EarSide.None;

            if (RightDeviceInformation != null && !IsLegacyProduct(EarSide.Right) &&
                !IsDetectedDeviceMajorVersionSupported(EarSide.Right))
                sides.Include(EarSide.Right);

            if (LeftDeviceInformation != null && !IsLegacyProduct(EarSide.Left) &&
                !IsDetectedDeviceMajorVersionSupported(EarSide.Left))
                sides.Include(EarSide.Left);

            return sides;
        }

        /// <summary>
        /// Returns true unless both versions are known and the detected major is larger; for
        /// example, detected 3.x against firmware 2.x gives false, while 2.x against 2.x gives
        /// true.
        /// </summary>
        private bool IsDetectedDeviceMajorVersionSupported(EarSide side)
        {
            bool result = true;

            if (side.IsMonaural())
            {
                var detectedVersion = GetDeviceInformation(side)?.DeviceName?.Version;
                var currentFirmwareVersion = DeviceUpdate.GetJALLERIXDeviceFirmwareVersionFromCDI(side);

                if (detectedVersion != null && currentFirmwareVersion != null)
                    result = detectedVersion.Major <= currentFirmwareVersion.Major;
            }

            return result;
        }

        /// <summary>
        /// Defaults to false for Both or None, for missing information, or when ConfigMan has no
        /// matching product.
        /// </summary>
        private bool IsLegacyProduct(EarSide side)
        {
            bool isLegacy = false;

            if (side.IsMonaural())
            {
                var detectedDeviceInfo = GetDeviceInformation(side);
                if (detectedDeviceInfo != null)
                {
                    var strVersion = detectedDeviceInfo.DeviceName.Name;
                    var privateLabel = detectedDeviceInfo.PrivateLabel;
                    IProduct product = ConfigMan.GetProduct(strVersion, privateLabel, false);

                    if (product != null)
                        isLegacy = product.IsLegacy;
                }
            }

            return isLegacy;
        }

        /// <summary>
        /// Both clears both sides. FittingSession is dereferenced without a null check here, unlike
        /// in AssignFittingSessionNode.
        /// </summary>
        public void RemoveDeviceInformation(EarSide side)
        {
            if (side.ContainsSide(EarSide.Left))
            {
                LeftDeviceInformation = null;
                FittingSession.LeftNode = null;
            }

            if (side.ContainsSide(EarSide.Right))
            {
                RightDeviceInformation = null;
                FittingSession.RightNode = null;
            }
        }

        /// <summary>
        /// Set privately through AssicalroVoInfomation and RemoveDeviceInformation, and read by the
        /// lookups, checks and detection helpers above.
        /// </summary>
        public IDeviceInformation RightDeviceInformation { get; private set; }
        public IDeviceInformation LeftDeviceInformation { get; private set; }

        public override void Dispose()
        {
        }
    }
}
