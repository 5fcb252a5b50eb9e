using System;
using CyveZo.Ratatosk;
using CyveZo.Algorithm.Dooku2;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Specialized;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    /// <summary>
    /// PDS handling upon power off event auto power off event trigger a force save of PDS booking table.
    /// </summary>
    [Property("Os.PdsSaveInterval", typeof(short),
        FromConfiguration = true,
        MinValue = (short)10, MaxValue = (short)3600, DefaultValue = (short)300,
        IsShared = true,
        IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("PdsEventTimeOut", typeof(short),
        FromConfiguration = true,
        MinValue = (short)50, MaxValue = (short)10000, DefaultValue = (short)2000,
        IsVisibleOn = "")]
    [Property("PdsSaveTimeOut", typeof(short), 
        FromConfiguration = true,
        MinValue = (short)0, DefaultValue = (short)2000,
        IsVisibleOn = "")]
    // This will result in the a property Blackboard.Properties["ApplicationPdsHandling.SaveEnable"]
    [Property("ApplicationPdsHandling.SaveEnable", typeof(Boolean),
        DefaultValue = true,
        IsShared = true, 
        IsVisibleOn = "GlobalPropertiesProgram")]
    public class PdsHandling : BlackboardComponent
    {
        /// <summary>
        /// PDS save interval variable name
        /// </summary>
        private const string PdsSaveIntervalName = "VY_PdsSaveInterval";

        /// <summary>
        /// Host connected variable name
        /// </summary>
        private const string HostConnectedName = "VY_HostConnected";

        /// <summary>
        /// Activity indicator variable name
        /// </summary>
        private const string PdsEventResultName = "VY_PdsEventResult";

        /// <summary>
        /// Device PDS saving, which turns ON or OFF, and the opposite in Remote cache 
        /// </summary>
        private const string PdsSaveEnableName = "VY_PdsSaveEnable";

        /// <summary>
        /// The XYRAM.ram buffer name
        /// </summary>
        private const string PdsBufferName = "osPdsBuffer";

        /// <summary>
        /// Values are the 16-bit patterns 0xBEEF and 0xDEAD read as signed shorts.
        /// </summary>
        private enum PdsEventResult : short
        {
            Reset = 0,
            WriteDone = -16657, // 0xBEEF PDS written
            Error = -8531 // 0xDEAD
        }

        /// <summary>
        /// Stores the PDS into NVRAM
        /// </summary>
        /// <remarks>
        /// The equivalent command in LoLA supported by the HiAPI connection when not using HiPro specific APIs 
        /// is called “SavePDS” see Ch 4.9.13 on page 58 in ‘LoLA Communication Protocol for W4v3’.
        /// </remarks>
        /// <param name="channel">Fitting channel</param>
        /// <exception cref="AlgorithmException"> thrown if storing fails </exception>
        [SharedCommand]
        public void DoSave(Channel channel)
        {
            // Check if HostConnect is active
            VariableSymbol hostConnect = Blackboard.Firmware.Variables[HostConnectedName];

            // Saving is refused unless the device reports a host connected, since a zero value
            // throws before anything is written.
            hostConnect.Read(channel);

            if ((short)hostConnect.Value == 0)
            {
                // If not, throw exception
                // TALDERIO and LoLA have very different implmentations.  Each have different variables that use HostConnected for different purposes
                // As such, we can't check for activity.  If this is the desired intent, for now it will throw an exception.  Removing the exceptioin
                // if the host connect check will also behave properly
                throw new AlgorithmException("HostConnected not active - PDS can not be saved...");
            }

            VariableSymbol pdsResVar = Blackboard.Firmware.Variables[PdsEventResultName];
            // Set empty results
            pdsResVar.Value = (short)PdsEventResult.Reset;
            // Result is reset before triggering so a WriteDone left from an earlier save is not
            // mistaken for this one.
            pdsResVar.Write(channel);

            // Routed through the command table, so the protocol-specific event path of
            // ExecuteEventWithParameter applies.
            OsEventHandlerExt.ExecuteEventWithParameter(Blackboard.Commands, channel,
                OsEventHandler.Events.PDSWrite, 0,
                (short)Blackboard.Properties["PdsEventTimeOut"].Value);

            // Wait for response
            var then = DateTime.Now;

            while (true)
            {
                System.Threading.Thread.Sleep(0);

                pdsResVar.Read(channel);

                if ((short)pdsResVar.Value == (short)PdsEventResult.WriteDone)
                {
                    // Done!
                    break;
                }

                if ((short)pdsResVar.Value == (short)PdsEventResult.Error)
                {
                    throw new AlgorithmException("Error doing PDS write...");
                }

                var now = System.DateTime.Now;
                TimeSpan timeDiff = now - then;

                // PdsSaveTimeOut has minimum 0, which makes the wait end after the first read that
                // is neither done nor error.
                if (timeDiff.TotalMilliseconds > (short)Blackboard.Properties["PdsSaveTimeOut"].Value)
                {
                    throw new AlgorithmException(
                        String.Format("Timeout doing PDS write...VY_PdsEventResult=0x{0:X4}", pdsResVar.Value));
                }
            }
        }

        /// <summary>
        /// get Ram size for Pds Booking Table 
        /// </summary>
        /// <param name="channel">The communication channel</param>
        [SharedCommand]
        public int GetSizeRam(Channel channel)
        {
            // One word of the buffer is excluded from the usable size, e.g. a WordCount of 129
            // gives 128.
            return Blackboard.Firmware.Variables[PdsBufferName].WordCount - 1;
        }

        /// <summary>
        /// get Start Address for Pds Booking Table 
        /// </summary>
        /// <param name="channel">The communication channel</param>
        [SharedCommand]
        public int GetAddrRam(Channel channel)
        {
            return Blackboard.Firmware.Variables[PdsBufferName].Address;
        }

        /// <summary>
        /// Read PDS Area
        /// </summary>
        /// <param name="channel">The communication channel</param>
        [SharedCommand]
        public int[] ReadRamBuffer(Channel channel)
        {
            int adrPdsAreaRam = GetAddrRam(channel);
            int sizePdsAreaRam = GetSizeRam(channel);

            var pdsBuffer = new int[sizePdsAreaRam];
            // Read as 32-bit words from the Xyram space.
            MemoryBlock buffer = new MemoryBlock32(new MemorySpace("Xyram", 4), adrPdsAreaRam, pdsBuffer);
            buffer.Read(channel);

            // Validate 
            if (!pdsBuffer.Any(s => s != 0))
            {
                // An all-zero buffer is reported as null, so callers must handle null as no stored
                // content.
                return null;
            }

            return pdsBuffer;
        }

        /// <summary>
        /// Write PDS Area
        /// </summary>
        /// <param name="channel">The communication channel</param>
        /// <param name="xyramBuffer">The buffer to write</param>
        [SharedCommand]
        public void WriteRamBuffer(Channel channel, int[] xyramBuffer)
        {
            int adrPdsAreaRam = GetAddrRam(channel);
            int sizePdsAreaRam = GetSizeRam(channel);
            // Shorter buffers are accepted and written from the start address, leaving the
            // remaining words untouched; a null buffer throws NullReferenceException here.
            if (xyramBuffer.Length > sizePdsAreaRam)
            {
                throw new ArgumentException("xyramBuffer has the wrong length...");
            }
            MemoryBlock buffer = new MemoryBlock32(new MemorySpace("Xyram", 4), adrPdsAreaRam, xyramBuffer);
            buffer.Write(channel);
        }

        /// <summary>
        /// Property encoder for the "PDS Save Interval" property.
        /// </summary>
        /// <param name="saveinterval">The enableValue.</param>
        /// <returns>A corresponding <see cref="FirmwareVariable"/> representing the property state.</returns>

        [PropertyEncoder("Os.PdsSaveInterval")]
        public static FirmwareVariable PdsSaveIntervalEncoder(short saveinterval)
        {
            return new FirmwareVariable(PdsSaveIntervalName, saveinterval);
        }

        /// <summary>
        /// Property decoder for the "Os.PdsSaveInterval" property.
        /// </summary>
        /// <param name="vars">The collection of firmware variables that the property consist of.</param>
        /// <returns>The enabled state.</returns>
        [PropertyDecoder("Os.PdsSaveInterval")]
        public static Int16? PdsSaveIntervalDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // FirstOrDefault yields null when the variable is absent, giving a null property
            // value.
            return (short?)vars.Where(var => var.Name == PdsSaveIntervalName).Select(var => var.Value).FirstOrDefault();
        }

        /// <summary>
        /// Property encoder for the PdsSaveEnable VY variable.
        /// </summary>
        /// <param name="pdsSaveEnable">The enableValue.</param>
        /// <returns>A corresponding <see cref="FirmwareVariable"/> representing the property state.</returns>
        /// <remarks>
        /// VY_PdsSaveEnable is a temporarily setting that is not saved in flash. It is only used during first fitting for HI 
        /// to make sure no content is saved and they need to do Flash Config.
        /// VY_PDSSaveEnable = 0 ⇒ Device PDS saving turned Off 
        /// VY_PdsSaveEnable = 1 ⇒ Device PDS saving turned On 
        /// </remarks>
        [PropertyEncoder("ApplicationPdsHandling.SaveEnable")]
        public static FirmwareVariable PdsSaveEnableEncoder(bool pdsSaveEnable)
        {
            // The bool is stored as a DSP 16-bit value in VY_PdsSaveEnable.
            return new FirmwareVariable(PdsSaveEnableName, Conversions.CsBool2DspSInt16(pdsSaveEnable));
        }

        /// <summary>
        /// Property decoder for the "ApplicationPdsHandling.SaveEnable" property.
        /// </summary>
        /// <param name="vars">The collection of firmware variables that the property consist of.</param>
        /// <returns>The enabled state.</returns>
        [PropertyDecoder("ApplicationPdsHandling.SaveEnable")]
        public static Boolean? PdsSaveEnableDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var val = vars.Where(var => var.Name == PdsSaveEnableName).Select(var => var.Value).FirstOrDefault();
            // Absent variable decodes to null rather than false.
            return val != null ? new Boolean?(((Int16)val).FromBool()) : null;
        }
    }
}
