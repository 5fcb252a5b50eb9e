/*
 * Reconfigures hearing instruments to the device configuration each ear's product requests, and
 * moves UI calibration data between programs and instruments. ReconfigureAsync compares each
 * product's requested configuration with the detected device's current one. It then calls
 * Reconfigure either once for both ears or once per ear, right first. Reconfigure builds
 * ReconfigurationValues from the product ID, applies them through the fitting session on a device
 * task, updates the mini identification and stores the configuration on the fitting network nodes.
 * The calibration methods each work on a single ear through programs obtained from DevicePrograms.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    internal class DeviceReconfigure : DeviceHandler, IDeviceReconfigure
    {
        internal DeviceReconfigure(DeviceManager deviceManager) : base(deviceManager)
        {
        }
        
        /// <summary>
        /// Returns false without doing anything when no communication device is available or both
        /// products are null. Otherwise it returns true unless a reconfigure step returns false or
        /// throws.
        /// </summary>
        public async Task<bool> ReconfigureAsync(IProduct rightProduct, IProduct leftProduct)
        {
            if (FittingSession.CommunicationDevice?.IsAvailable != true || rightProduct == null && leftProduct == null)
                return false;

            var allSuccessful = true;

            try
            {
                string? rightProductId = rightProduct?.ProductID;
                string? leftProductId = leftProduct?.ProductID;

                // A missing product falls back to the default configuration, so the equality test
                // further down can still compare both sides.
                DeviceConfiguration rightDeviceConfiguration = rightProduct?.ReconfigureDeviceConfig ?? default(DeviceConfiguration);
                DeviceConfiguration leftDeviceConfiguration = leftProduct?.ReconfigureDeviceConfig ?? default(DeviceConfiguration);
                // Only sides whose detected current configuration differs from the product's
                // requested one are considered, and a side with no detected device information is
                // left out.
                EarSide side = EarSide.None;
                if (rightProduct != null &&
                    DeviceDetect.RightDeviceInformation != null &&
                    DeviceDetect.RightDeviceInformation.CurrentConfiguration != rightProduct.ReconfigureDeviceConfig)
                {
                    side.Include(EarSide.Right);
                }

                if (leftProduct != null &&
                    DeviceDetect.LeftDeviceInformation != null &&
                    DeviceDetect.LeftDeviceInformation.CurrentConfiguration != leftProduct.ReconfigureDeviceConfig)
                {
                    side.Include(EarSide.Left);
                }

                // A single combined call is used only when both ears need it, share the same
                // product ID and configuration, and the communicator is not a HiProCommunicator.
                // Otherwise each ear is handled separately.
                if (side == EarSide.Both && rightProductId == leftProductId && rightDeviceConfiguration == leftDeviceConfiguration &&
                    !(DeviceManager.DeviceFittingSession.DeviceCommunicator is HiProCommunicator))
                {
                    allSuccessful = await Reconfigure(EarSide.Both, rightProduct.ProductID, rightDeviceConfiguration).ConfigureAwait(false);
                    return allSuccessful;
                }

                if (side != EarSide.None)
                {
                    // Right runs first, and the left step is skipped if the right one fails, so a
                    // false result may leave the left ear unchanged.
                    if (side.ContainsSide(EarSide.Right))
                        allSuccessful = await Reconfigure(EarSide.Right, rightProductId, rightDeviceConfiguration).ConfigureAwait(false);

                    if (allSuccessful && side.ContainsSide(EarSide.Left))
                        allSuccessful = await Reconfigure(EarSide.Left, leftProductId, leftDeviceConfiguration).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // Exceptions raised while reading products or detection data are logged and
                // reported as false instead of propagating.
                CyveZoLogger.Instance.LogException(e);
                allSuccessful = false;
            }

            return allSuccessful;
        }

        /// <summary>
        /// Returns false without touching any device when neither ear is connected in the fitting
        /// session. With a null product ID, the task does nothing but still reports true.
        /// </summary>
        private async Task<bool> Reconfigure(EarSide side, string? productId, DeviceConfiguration deviceConfiguration)
        {
            var didReconfigure = false;

            if (FittingSession.IsLeftConnected || FittingSession.IsRightConnected)
            {
                try
                {
                    await DeviceTask.Run(() =>
                    {
                        if (productId != null)
                        {
                            // The steps run in order: fitting session reconfigure, then mini
                            // identification update, then each fitting network node whose ear is
                            // included in side receives the new configuration. If an earlier step
                            // throws, the later ones are skipped.
                            var reconfigurationValue = GetReconfigurationValue(productId, deviceConfiguration);
                            FittingSession.Reconfigure(reconfigurationValue, DeviceAccessLayerExtensions.ToSide(side));
                            UpdateMiniIdentification(reconfigurationValue, side);
                            FittingNetworkNode? node = DeviceDetect.GetFittingSessionNode(EarSide.Left);

                            if (node != null && side.ContainsSide(EarSide.Left))
                                node.DeviceConfiguration = deviceConfiguration;

                            node = DeviceDetect.GetFittingSessionNode(EarSide.Right);

                            if (node != null && side.ContainsSide(EarSide.Right))
                                node.DeviceConfiguration = deviceConfiguration;
                        }

                        didReconfigure = true;
                    }, "Reconfigure").ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // An exception inside the device task, such as the serial number mismatch from
                    // UpdateMiniIdentification, is logged and turned into false.
                    CyveZoLogger.Instance.LogException(e);
                    didReconfigure = false;
                }
            }

            return didReconfigure;
        }

        /// <summary>
        /// For Both, this method recurses once per ear, right then left. For one ear, it stores the
        /// configuration value as text in the DeviceCalibrationSetup property and in the mini
        /// identification item.
        /// </summary>
        private void UpdateMiniIdentification(ReconfigurationValues reconfigurationValues, EarSide side)
        {
            if (side == EarSide.Both)
            {
                UpdateMiniIdentification(reconfigurationValues, EarSide.Right);
                UpdateMiniIdentification(reconfigurationValues, EarSide.Left);
            }
            else
            {
                HearingInstrument hearingInstrument = DeviceSession.GetHearingInstrument(side);
                hearingInstrument.HearingInstrumentProperties["DeviceCalibrationSetup"].Value = reconfigurationValues.DeviceConfiguration.Value.ToString();

                if(hearingInstrument.StorageLayout.MiniIdentificationItem.DeviceConfiguration != reconfigurationValues.DeviceConfiguration.Value)
                    hearingInstrument.StorageLayout.MiniIdentificationItem.DeviceConfiguration = reconfigurationValues.DeviceConfiguration.Value;

                // Only for non-wireless communication, the instrument's stored serial number must
                // match the detected node before the mini identification item is written to that
                // ear's channel. A mismatch throws.
                if (DeviceCommunication.IsWireless == false)
                {
                    if (hearingInstrument.StorageLayout.MiniIdentificationItem.SerialNumber != DeviceDetect.GetFittingSessionNode(side)?.SerialNumber)
                        throw new Exception("Hearinginstrument serialnumber does not correspond detected serialnumber!");

                    Channel channel = DeviceCommunication.GetChannel(side);
                    ((LayoutItem)hearingInstrument.StorageLayout.MiniIdentificationItem).Write(channel);
                }
            }
        }

        /// <summary>
        /// Only the BLE identifier derived from the product ID and the configuration are set; the
        /// price point info is left null.
        /// </summary>
        private ReconfigurationValues GetReconfigurationValue(string productId, DeviceConfiguration deviceConfiguration)
        {
            BleIdentifier bleId = new BleIdentifier(productId);

            ReconfigurationValues reconfigurationValues = new ReconfigurationValues();
            reconfigurationValues.BleIdentifier = bleId.ToBleIdentifier();
            reconfigurationValues.PricePointInfo = null;
            reconfigurationValues.DeviceConfiguration = deviceConfiguration;
            return reconfigurationValues;
        }

        /// <summary>
        /// Acts only for a single ear that is currently connected, and only if that program offers
        /// the read command. Otherwise it returns without effect.
        /// </summary>
        public async Task  ReadUICalibrationFromDevicesAsync(EarSide side, int programIndex)
        {
            if (side.IsMonaural() && DeviceConnect.ConnectedSide.ContainsSide(side))
            {
                IProgramWrapper? program = DevicePrograms.GetProgram(side, programIndex);

                if (program != null && program.CommandExist("FittingSoftwareCalibration.ReadUICalibrationFromOnLineDevice"))
                {
                    await program.ExecuteCommandAsync("FittingSoftwareCalibration.ReadUICalibrationFromOnLineDevice").ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Runs only for a single ear that is not connected, writing cached calibration values
        /// offline through a temporary program created with argument 8. The finally block deletes
        /// that program even when the command fails.
        /// </summary>
        public async Task WriteUICalibrationToHearingInstrument(EarSide side)
        {
            if (side.IsMonaural() && !DeviceConnect.ConnectedSide.ContainsSide(side))
            {
                IProgramWrapper? instrumentProgram = null;


                try
                {
                    instrumentProgram = DevicePrograms.CreateProgram(side, 8);

                    if (instrumentProgram != null && instrumentProgram.CommandExist("FittingSoftwareCalibration.PutBackCachedCalibrationValues"))
                    {
                        await instrumentProgram.ExecuteCommandOffline("FittingSoftwareCalibration.PutBackCachedCalibrationValues").ConfigureAwait(false);
                    }
                }
                finally
                {
                    DevicePrograms.DeleteProgram(instrumentProgram);
                }
            }
        }

        /// <summary>
        /// Returns null when the side is not a single ear, when there is no main program or
        /// property, or when the property value is not a two-dimensional double array.
        /// </summary>
        public double[,]   GetUICalibrationData(EarSide side)
        {
            double[,]? data = null;
            if (side.IsMonaural())
            {

                IPropertyWrapper ?property = DevicePrograms.GetMainProgram(side)?.GetProperty("UICalibrationData");
                
                if (property != null)
                {
                    data = property.Get() as double[,];
                }
            }
            return data;
        }


        public override void Dispose()
        {
        }
    }
}
