/*
 * Saves the persistent data space by firing the PDSWrite firmware event and then polling a result
 * variable. It also gives raw access to a RAM buffer of 249 32-bit words at 0x2F00 in the "Xyram"
 * space. DoSave requires a connected host, resets the result, and runs the event through the
 * shared ExecuteEventWithParameter command with PdsEventTimeOut. It then polls until WriteDone,
 * Error, or PdsSaveTimeOut. The static encoders and decoders map the save-interval and save-enable
 * properties to their firmware variables.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Specialized;
using CyveZo.Ratatosk.Product.Environment;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Algorithm.Dooku1;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    [PropertyAttribute("Os.PdsSaveInterval", typeof(short), FromConfiguration = true, MinValue = (short)10, MaxValue = (short)3600, DefaultValue = (short)300, IsShared = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [PropertyAttribute("PdsEventTimeOut", typeof(short), FromConfiguration = true, MinValue = (short)50, MaxValue = (short)10000, DefaultValue = (short)2000, IsVisibleOn = "")]
    [PropertyAttribute("PdsSaveTimeOut", typeof(short), FromConfiguration = true, MinValue = (short)0, DefaultValue = (short)2000, IsVisibleOn = "")]
    [PropertyAttribute("ApplicationPdsHandling.SaveEnable", typeof(bool), DefaultValue = true, IsShared = true, IsVisibleOn = "GlobalPropertiesProgram")]
    public class PdsHandling : BlackboardComponent
    {
        private const string PdsSaveIntervalName = "VY_PdsSaveInterval";
        private const string HostConnectedName = "VY_HostConnected";
        private const string PdsEventResultName = "VY_PdsEventResult";
        private const string PdsSaveEnableName = "VY_PdsSaveEnable";

        [SharedCommand]
        public void DoSave(Channel channel)
        {
            VariableSymbol hostConnected = Blackboard.Firmware.Variables[HostConnectedName];
            hostConnected.Read(channel);

            // A zero value means no host is connected, and the save is refused before anything is
            // written.
            if ((short)hostConnected.Value == 0)
            {
                throw new AlgorithmException("HostConnected not active - PDS can not be saved...");
            }

            VariableSymbol pdsEventResult = Blackboard.Firmware.Variables[PdsEventResultName];
            // Resetting first means a WriteDone left over from an earlier save cannot end the poll
            // below early.
            pdsEventResult.Value = (short)PdsEventResult.Reset;
            pdsEventResult.Write(channel);

            // The event wait has its own timeout. The save poll only starts after the event call
            // returns, so the two timeouts add up.
            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.PDSWrite, 0, (short)Blackboard.Properties["PdsEventTimeOut"].Value);

            DateTime timeStarted = DateTime.Now;
            TimeSpan timeElapsed;

            // At least one read happens. The poll ends on WriteDone (0xBEEF), throws on Error
            // (0xDEAD), and keeps going on any other value.
            do
            {
                Thread.Sleep(0);

                pdsEventResult.Read(channel);

                if ((PdsEventResult)pdsEventResult.Value == PdsEventResult.WriteDone)
                {
                    return;
                }
                else if ((PdsEventResult)pdsEventResult.Value == PdsEventResult.Error)
                {
                    throw new AlgorithmException("Error doing PDS write...");
                }

                timeElapsed = DateTime.Now - timeStarted;
            }
            while (timeElapsed.TotalMilliseconds <= (short)Blackboard.Properties["PdsSaveTimeOut"].Value);

            // Reports the last value read in hex; 0x0000 means the result never moved from Reset.
            throw new AlgorithmException(string.Format("Timeout doing PDS write...VY_PdsEventResult=0x{0:X4}", pdsEventResult.Value));
        }

        [SharedCommand]
        public int GetSizeRam(Channel channel)
        {
            return 249;
        }

        [SharedCommand]
        public int GetAddrRam(Channel channel)
        {
            return 0x2F00;
        }

        [SharedCommand]
        public int[] ReadRamBuffer(Channel channel)
        {
            int addrRam = GetAddrRam(channel);
            int[] xyramBuffer = new int[GetSizeRam(channel)];
            new MemoryBlock32(new MemorySpace("Xyram", 4), addrRam, xyramBuffer).Read(channel);

            // An all-zero read returns null, so callers cannot tell an all-zero buffer from an
            // empty one.
            if (xyramBuffer.Any(s => s != 0) == false)
            {
                return null;
            }

            return xyramBuffer;
        }

        [SharedCommand]
        public void WriteRamBuffer(Channel channel, int[] xyramBuffer)
        {
            int addrRam = GetAddrRam(channel);
            int sizeRam = GetSizeRam(channel);
            // A shorter buffer is allowed and is written from the start address. Only a buffer
            // longer than 249 words is rejected.
            if (xyramBuffer.Length > sizeRam)
            {
                throw new ArgumentException("xyramBuffer has the wrong length...");
            }
            new MemoryBlock32(new MemorySpace("Xyram", 4), addrRam, xyramBuffer).Write(channel);
        }

        [PropertyEncoder("Os.PdsSaveInterval")]
        public static FirmwareVariable PdsSaveIntervalEncoder(short saveinterval)
        {
            return new FirmwareVariable(PdsSaveIntervalName, saveinterval);
        }

        [PropertyDecoder("Os.PdsSaveInterval")]
        public static short? PdsSaveIntervalDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // FirstOrDefault gives null when the variable is missing, so the decoder returns null
            // instead of throwing.
            return (short?)(from variable in vars
                            where variable.Name == PdsSaveIntervalName
                            select variable.Value).FirstOrDefault();
        }

        [PropertyEncoder("ApplicationPdsHandling.SaveEnable")]
        public static FirmwareVariable PdsSaveEnableEncoder(bool pdsSaveEnable)
        {
            return new FirmwareVariable(PdsSaveEnableName, Conversions.CsBool2DspSInt16(pdsSaveEnable));
        }

        [PropertyDecoder("ApplicationPdsHandling.SaveEnable")]
        public static bool? PdsSaveEnableDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {

            object rawValue = (from variable in vars
                               where variable.Name == PdsSaveEnableName
                               select variable.Value).FirstOrDefault();

            // A missing variable gives null; otherwise the stored 16-bit value is converted back
            // to a bool with FromBool.
            return (rawValue != null) ? new bool?(((short)rawValue).FromBool()) : null;
        }

        private enum PdsEventResult : short
        {
            Reset = 0x0000,
            WriteDone = unchecked((short)0xBEEF),
            Error = unchecked((short)0xDEAD),
        }
    }
}
