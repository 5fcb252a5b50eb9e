/*
 * Exposes shared commands for coil calibration: two of them fire firmware events, and two read the
 * results straight from firmware memory. The trigger and persist commands pass the
 * MiCalibrationTimeOut property along with each event. The read commands first require a non-null
 * channel with direct memory access and a firmware symbol of the expected name. The calibration
 * data comes back as a layout item holding the raw bytes without their trailing checksum.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    using System;
    using System.Linq;
    using Ratatosk;
    using Ratatosk.NvramLayout;
    using Ratatosk.Product;

    /// <summary>
    /// Dooku 2 specific methods for MCC Module / Toolbox shared commands
    /// </summary>
    public class MiCoilCalibrationHandler : BlackboardComponent
    {
        /// <summary>
        /// Firmware symbol names looked up in Blackboard.Firmware.Variables; they must match the
        /// loaded firmware exactly, or the read commands throw NotSupportedException.
        /// </summary>
        private const string OsMiCalStage = "osMiCalStage";
        private const string OsMiCoilCalibration = "osMiCoilCalibration";

        [SharedCommand]
        public void TriggerMiCoilCalibration(Channel channel)
        {
            // The property is cast straight to short, so it must hold a short; OsConfig declares
            // it that way, with a minimum of 0 and a default of 5000.
            Blackboard.Commands.ExecuteEventWithParameter(
                channel,
                OsEventHandler.Events.EventTriggerMiCoilCalibration,
                0,
                (short)Blackboard.Properties["MiCalibrationTimeOut"].Value);
        }

        [SharedCommand]
        public void PersistMiCoilCalibration(Channel channel)
        {
            Blackboard.Commands.ExecuteEventWithParameter(
                channel,
                OsEventHandler.Events.EventPersistMiCoilCalibration,
                0,
                (short)Blackboard.Properties["MiCalibrationTimeOut"].Value);
        }

        [SharedCommand]
        public MiCalibrationStage ReadMiCalibrationStage(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (!channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException(
                    "Unsupported protocol: " +
                    channel.CurrentProtocol.ToString() +
                    " since Direct memoryaccess is not granted");
            }

            // Checked before indexing, so a firmware image without the symbol reports which key is
            // missing.
            if (!this.Blackboard.Firmware.Variables.Keys.Contains(OsMiCalStage))
            {
                throw new NotSupportedException("The key 'osMiCalStage' is not found as a FirmwareSymbol");
            }

            var osMiCalStageSymbol = this.Blackboard.Firmware.Variables[OsMiCalStage];
            osMiCalStageSymbol.Read(channel);

            // Note: the device could return -1 if not calibrated, to allow the PC to trigg a recal.
            ushort stageId = (ushort)(short)osMiCalStageSymbol.Value;
            MiCalibrationStage returnValue;
            try
            {
                // The symbol value is narrowed to short and then reinterpreted as unsigned, so a
                // stored -1 reaches this cast as 65535.
                returnValue = (MiCalibrationStage)stageId;
            }
            catch (Exception)
            {
                throw new BlackboardException("Wrong Stage-value returned, was the MI-coil calibrated?");
            }

            return returnValue;
        }

        [SharedCommand]
        public MiCoilCalibrationDataLayoutItem ReadMiCoilCalibrationData(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (!channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException(
                    "Unsupported protocol: " +
                    channel.CurrentProtocol.ToString() +
                    " since Direct memoryaccess is not granted");
            }

            if (!this.Blackboard.Firmware.Variables.Keys.Contains(OsMiCoilCalibration))
            {
                throw new NotSupportedException("The key 'osMiCoilCalibration' is not found as a FirmwareSymbol");
            }

            var osMiCoilCalibration = this.Blackboard.Firmware.Variables[OsMiCoilCalibration];
            osMiCoilCalibration.Read(channel);
            // The symbol is read as an array of 16-bit values whose last two hold the checksum, so
            // at least two values are needed for the byte count below to stay non-negative.
            var valuesToIncludeInReport = (short[])osMiCoilCalibration.Value;
            var allCalibrationBytesIncludingChecksum = new byte[(valuesToIncludeInReport.Length * 2) - 4]; // Strip the checksum (last 2 values = 4 bytes)
            // BlockCopy copies raw bytes in the machine's byte order; with 20 values, the first 36
            // of 40 bytes are copied and the two checksum values are dropped.
            Buffer.BlockCopy(valuesToIncludeInReport, 0, allCalibrationBytesIncludingChecksum, 0, allCalibrationBytesIncludingChecksum.Length);

            MiCoilCalibrationDataLayoutItem returnValue = new MiCoilCalibrationDataLayoutItem();
            // The stripped bytes are placed from offset 0 of a fresh layout item, so the returned
            // item carries only calibration data.
            returnValue.SetRange(0, allCalibrationBytesIncludingChecksum);
            return returnValue;
        }
    }
}
