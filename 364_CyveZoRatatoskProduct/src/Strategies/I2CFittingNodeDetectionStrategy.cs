/*
 * Detects hearing instruments over a wired channel one side at a time and turns each device's
 * product identification into a FittingNetworkNode. Results live in the DetectedNodes and
 * DetectedLegacyNodes collections, which GetDetectedNode and GetAllDetectedNodes fill through
 * DetectItem and then read back. For each side, detection opens a channel, optionally boots the
 * device, reads its identification, then adds the BLE price point, running mode and configuration
 * details it can obtain. A side whose node is already connected is left untouched.
 */
using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.XPlatform.BleIdentifier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Product.Strategies
{
    /// <summary>
    /// Describes I2C fitting node detection.
    /// </summary>
    [ImplementsFittingNodeDetectionStrategyAttribute(Protocols.I2C, CommunicationDeviceType = typeof(I2CCommunicationDevice), PlatformType = typeof(Platform))]
    public class I2CFittingNodeDetectionStrategy : FittingNodeDetectionStrategy
    {
        /// <summary>
        /// Shares the "Ratatosk.HearingInstrument" logger name, so these messages appear under the
        /// hearing instrument category.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.HearingInstrument");
        
        /// <summary>Constructs a new instance of <see cref="I2CFittingNodeDetectionStrategy"/>.</summary>
        /// <param name="device">Owning device.</param>
        public I2CFittingNodeDetectionStrategy(CommunicationDevice device) : base(device)
        {
        }

        /// <summary>
        /// Updates the two detection collections for one side. It returns early, keeping existing
        /// entries, when a connected node is already known. It also returns early, after the side's
        /// entries have been removed, when no identification can be read.
        /// </summary>
        private void DetectItem(Side side, bool preserveStateDuringWiredDetection)
        {
            // A channel is created for a single side, so Side.Both cannot be detected here.
            if (side == Side.Both)
            {
                throw new NotSupportedException("Only supports detecting one side.");
            }

            // Only the first node recorded for this side is checked for a live connection.
            var fittingNetworkNode = DetectedNodes.FirstOrDefault(n => n.DetectedSide == side);
            if (fittingNetworkNode != null && fittingNetworkNode.IsConnected)
            {
                Logger.Trace("Ignore the already connected node: " + fittingNetworkNode);
                return;
            }

            // Stale entries for this side are removed before the new read, so a failed read leaves
            // the side with no entries rather than old ones.
            DetectedNodes.RemoveAll((FittingNetworkNode n) => n.DetectedSide == side);
            DetectedLegacyNodes.RemoveAll((IProductIdentifier n) => n.DetectedSide == side);

            var channel = Channel.CreateChannel(Device, side);
            // The detected platform is used later, both for the node's Platform and for the
            // processor check that decides whether to read the BLE identifier.
            channel.DetectPlatform(false);

            // With preservation requested the device is not booted, and its current running mode
            // is probed further down instead.
            if (preserveStateDuringWiredDetection)
                Logger.Trace($"Skipping boot into DspStopped as requested (PreserveStateDuringWiredDetection flag not set). Side: {side}");
            else
            {
                Logger.Trace($"Booting into DspStopped as requested (PreserveStateDuringWiredDetection flag set). Side: {side}");
                channel.Boot(BootType.DspStopped);
            }
            
            var productIdentificationItem = HearingInstrument.DetectProductIdentification(channel);

            // There was no PID to read.
            if (productIdentificationItem == null)
            {
                Logger.Trace("Unable to detect any productIdentificationItem from side: " + side);
                return;
            }

            // The identifier is added at most once by equality, and DetectedSide is written only
            // when it is newly added.
            if (!DetectedLegacyNodes.Contains(productIdentificationItem))
            {
                // DetectedSide is set by name through ReflectionHelper, so the per-side lookups
                // and removals find this item.
                ReflectionHelper.SetProperty(productIdentificationItem, "DetectedSide", side);
                DetectedLegacyNodes.Add(productIdentificationItem);
            }

            // Map the information into a FittingNetworkNode.
            var fittingNetworkNodeToAdd = new FittingNetworkNode
            {
                Address = (FittingNetworkAddress) productIdentificationItem.NetworkAddress,
                Protocol = channel.CurrentProtocol,
                BrandInfo = Brand.AlleRen,
                CdiId = productIdentificationItem.CdiId,
                DetectedSide = side,
                DeviceName = productIdentificationItem.DeviceName,
                FdiId = productIdentificationItem.ProductId,
                MasterId = productIdentificationItem.MasterId,
                OptionsForDevice = productIdentificationItem.OptionsForDevice,
                OtherAddress = (FittingNetworkAddress) productIdentificationItem.OtherNetworkAddress,
                OwnProximityAddress = productIdentificationItem.NetworkAddress,
                Platform = channel.Platform,
                SerialNumber = productIdentificationItem.SerialNumber,
                Side = productIdentificationItem.Side,
                DateModified = productIdentificationItem.DateModified,
                PrivateLabel = (int)productIdentificationItem.PrivateLabel,
                FittingBlockVersion = productIdentificationItem.FittingBlockVersion
            };

            // The mode is probed only on the preserve path. After a DspStopped boot, Mode keeps
            // whatever value the initializer leaves it. A null probe result is logged and leaves
            // Mode unset.
            if (preserveStateDuringWiredDetection)
            {
                var runningMode = ModeHelpers.TryDetectHIRunningMode(channel);
                if (runningMode != null) fittingNetworkNodeToAdd.Mode = runningMode.Value;
                else Logger.Warn($"Unable to detect mode for {fittingNetworkNodeToAdd.SerialNumber} / {side}");
            }

            // The certificate is read only for processor types at or above that enum value. Older
            // processors get null, which leads to the warning branch and leaves IsFlexDevice
            // unset.
            var bleIdentifier = channel.Platform.ProcessorType >= ProcessorType.Nordic_nRF52810
                ? GetPricePointCertificateBleIdentifier(channel, productIdentificationItem.StorageLayout.StorageIdentifier.LayoutId)
                : default(long?);

            if (bleIdentifier != null)
            {
                // The X2 format prints the identifier as upper-case hexadecimal with at least two
                // digits.
                Logger.Trace($"BLE identifier value = {bleIdentifier:X2} for {fittingNetworkNodeToAdd.SerialNumber} / {side}");
                // The 64-bit identifier is cast to int before it is wrapped as a BleIdentifier.
                var bleIdentifierValue = new BleIdentifier((int) bleIdentifier.Value);

                fittingNetworkNodeToAdd.IsFlexDevice = bleIdentifierValue.PricePoint == PricePoint.FlexDemo;
            }
            else
            {
                Logger.Warn($"Unable to retrieve BLE identifier for {fittingNetworkNodeToAdd.SerialNumber} / {side}");
            }

            // Copy in the wizard relevant attributes, if they exist.
            if (productIdentificationItem.StorageLayout.MiniIdentificationItem != null)
            {
                // When mini identification data exists, its BrandInfo replaces the brand set in
                // the initializer.
                fittingNetworkNodeToAdd.DeviceConfiguration = productIdentificationItem.StorageLayout.MiniIdentificationItem.DeviceConfiguration;
                fittingNetworkNodeToAdd.BrandInfo = productIdentificationItem.StorageLayout.MiniIdentificationItem.BrandInfo;
            }

            // Equality on FittingNetworkNode decides duplicates; this side's earlier entries were
            // already removed.
            if (!DetectedNodes.Contains(fittingNetworkNodeToAdd))
                DetectedNodes.Add(fittingNetworkNodeToAdd);
        }

        /// <summary>
        /// Finds the child of the storage layout whose DisplayName is "PricePointCertificate",
        /// reads it from the device and returns its BleIdentifier. It returns null when there is no
        /// such child, when the certificate is of another type, or when reading the certificate
        /// throws. SingleOrDefault throws if several children share that name.
        /// </summary>
        private static long? GetPricePointCertificateBleIdentifier(Channel channel, Guid storageGuid)
        {
            var certificateLayoutItem = Configuration.GetChildrenFromParentId<CertificateLayoutItem, StorageLayout>(storageGuid)
                .SingleOrDefault(child => child.DisplayName == "PricePointCertificate");

            if (certificateLayoutItem == null)
                return null;

            // The item must be read over the channel before its Certificate is inspected.
            certificateLayoutItem.Read(channel);
            PricePointAndTimerCertificate pricePointAndTimerCertificateCertificate = null;
            try
            {
                pricePointAndTimerCertificateCertificate = certificateLayoutItem.Certificate as PricePointAndTimerCertificate;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so detection continues with a null
                // identifier.
                Logger.Warn(ex, $"Unable to retrieve Certificate from CertificateLayoutItem on side {channel.Side}.");
            }
            return pricePointAndTimerCertificateCertificate?.BleIdentifier;
        }

        /// <summary>
        /// Gets the first detected node, from the specified side.
        /// </summary>
        /// <param name="side">The side to get wired detected node from.</param>
        /// <param name="preserveStateDuringWiredDetection"></param>
        /// <returns>The detected node.</returns>
        public override Pair<FittingNetworkNode, IProductIdentifier> GetDetectedNode(Side side, bool preserveStateDuringWiredDetection)
        {
            // Detection runs first, so the pair reflects this call's read; either element may be
            // null when nothing was found.
            DetectItem(side, preserveStateDuringWiredDetection);

            return new Pair<FittingNetworkNode, IProductIdentifier>(
                DetectedNodes.FirstOrDefault(n => n.DetectedSide == side),
                DetectedLegacyNodes.FirstOrDefault(n => n.DetectedSide == side));
        }

        ///<inheritdoc />
        public override Task<Pair<List<FittingNetworkNode>, List<IProductIdentifier>>> GetAllDetectedNodes(bool preserveStateDuringWiredDetection)
        {
            // Both sides are detected on a thread-pool task, right before left. Exceptions from
            // DetectItem fault the returned task.
            return Task.Run(() =>
            {
                DetectItem(Side.Right, preserveStateDuringWiredDetection);
                DetectItem(Side.Left, preserveStateDuringWiredDetection);

                return new Pair<List<FittingNetworkNode>, List<IProductIdentifier>>(DetectedNodes, DetectedLegacyNodes);
            });
        }
    }
}
