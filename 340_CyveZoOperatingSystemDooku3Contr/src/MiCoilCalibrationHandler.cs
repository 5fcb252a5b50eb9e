/*
 * Drives MI coil calibration on the instrument. The trigger and persist commands send firmware
 * events, passing the MiCalibrationTimeOut property as a parameter. The read commands fetch
 * firmware variables straight from memory over the channel, which requires direct memory access.
 * Each read checks the channel first, then checks that the firmware symbol exists, before reading.
 */
using System;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using System.Linq;
using CyveZo.OperatingSystem.Dooku2.Controls;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    public class MiCoilCalibrationHandler : BlackboardComponent
    {
        private const String OsMiCalStage = "osMiCalStage";
        private const String OsMiCoilCalibration = "osMiCoilCalibration";

        [SharedCommand]
        public void TriggerMiCoilCalibration(Channel channel)
        {
            // The property value is unboxed as short, so it must be stored as a short. The fixed 0
            // is passed as the event's other argument.
            this.Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.EventTriggerMiCoilCalibration, 0, (short)this.Blackboard.Properties["MiCalibrationTimeOut"].Value);
        }

        [SharedCommand]
        public void PersistMiCoilCalibration(Channel channel)
        {
            this.Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.EventPersistMiCoilCalibration, 0, (short)this.Blackboard.Properties["MiCalibrationTimeOut"].Value);
        }


        [SharedCommand]
        public MiCalibrationStage ReadMiCalibrationStage(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }
            else if (!channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol + " since Direct memoryaccess is not granted");
            }

            if (!this.Blackboard.Firmware.Variables.Keys.Contains(OsMiCalStage))
            {
                throw new NotSupportedException("The key 'osMiCalStage' is not found as a FirmwareSymbol");
            }

            VariableSymbol variable = this.Blackboard.Firmware.Variables[OsMiCalStage];
            variable.Read(channel);
            // The stored short is reinterpreted as unsigned before the enum cast, so -1 becomes
            // 65535 instead of staying negative.
            ushort result = (ushort)(short)variable.Value;
            try
            {
                return (MiCalibrationStage)result;
            }
            catch (Exception)
            {
                throw new BlackboardException("Wrong Stage-value returned, was the MI-coil calibrated?");
            }
        }

        [SharedCommand]
        public MiCoilCalibrationDataLayoutItem ReadMiCoilCalibrationData(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }
            else if (!channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol + " since Direct memoryaccess is not granted");
            }

            if (!this.Blackboard.Firmware.Variables.Keys.Contains(OsMiCoilCalibration))
            {
                throw new NotSupportedException("The key 'osMiCoilCalibration' is not found as a FirmwareSymbol");
            }

            VariableSymbol variable = this.Blackboard.Firmware.Variables[OsMiCoilCalibration];
            variable.Read(channel);
            // The variable is read as an array of 16-bit words.
            var value = (Int16[])variable.Value;
            // The last four bytes are dropped. For example, 10 words give 20 bytes, and 16 of them
            // are copied into the layout item from offset 0. Fewer than two words would make the
            // size negative and throw.
            var byteValues = new Byte[(value.Length * sizeof(Int16)) - sizeof(Int32)];

            Buffer.BlockCopy(value, 0, byteValues, 0, byteValues.Length);

            var calibrationDataLayoutItem = new MiCoilCalibrationDataLayoutItem();
            calibrationDataLayoutItem.SetRange(0, byteValues);

            return calibrationDataLayoutItem;
        }
    }
}
