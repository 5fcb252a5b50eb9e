/*
 * Saves the device's persistent data space and reads or writes its RAM buffer, and maps two
 * properties to firmware variables. DoSave checks that the host-connected flag is set, resets a
 * result variable, raises the PDSWrite event through the blackboard command for
 * OsEventHandler.ExecuteEventWithParameter, then polls that result variable until it shows done or
 * error or PdsSaveTimeOut passes. ReadRamBuffer and WriteRamBuffer locate the buffer through
 * GetAddrRam and GetSizeRam before each transfer. The static encoder and decoder pairs convert
 * property values to and from named firmware variables.
 */
using System;
using System.Linq;
using System.Threading;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Specialized;
using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    /// <summary>
    /// PdsEventTimeOut (50 to 10000, default 1000) becomes the event timeout in DoSave, and
    /// PdsSaveTimeOut (minimum 0, default 2000) bounds the polling for the result that follows.
    /// </summary>
    [Property("Os.PdsSaveInterval", typeof(short), FromConfiguration = true, MinValue = (short)10, MaxValue = (short)3600, DefaultValue = (short)300, IsShared = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("PdsEventTimeOut", typeof(short), FromConfiguration = true, MinValue = (short)50, MaxValue = (short)10000, DefaultValue = (short)1000, IsVisibleOn = "")]
    [Property("PdsSaveTimeOut", typeof(short), FromConfiguration = true, MinValue = (short)0, DefaultValue = (short)2000, IsVisibleOn = "")]
    [Property("ApplicationPdsHandling.SaveEnable", typeof(bool), DefaultValue = true, IsShared = true, IsVisibleOn = "GlobalPropertiesProgram")]
    public class PdsHandling : BlackboardComponent
    {
        /// <summary>
        /// Values compared against the result variable; the hex values exceed short.MaxValue, hence
        /// the unchecked casts.
        /// </summary>
        enum PdsEventResult : short
        {
            Reset = 0x0,
            WriteDone = unchecked((short)0xBEEF),
            Error = unchecked((short)0xDEAD),
        }

        private const string VY_PdsSaveIntervalName = "VY_PdsSaveInterval";
        private const string VY_HostConnectedName = "VY_HostConnected";
        private const string VY_PdsAddrRamName = "VY_PdsAddrRam";
        private const string VY_PdsSizeName = "VY_PdsSize";
        private const string VY_PdsEventResultName = "VY_PdsEventResult";
        private const string VY_PdsSaveEnableName = "VY_PdsSaveEnable";

        [SharedCommand]
        public void DoSave(Channel channel)
        {
            VariableSymbol vyHostConnected = Blackboard.Firmware.Variables[VY_HostConnectedName];
            vyHostConnected.Read(channel);
            if ((short)vyHostConnected.Value == 0)
                throw new AlgorithmException("HostConnected not active - PDS can not be saved...");

            VariableSymbol vyPdsEventResult = Blackboard.Firmware.Variables[VY_PdsEventResultName];
            // Resetting first keeps a WriteDone left over from an earlier save from being taken as
            // success.
            vyPdsEventResult.Value =(short) PdsEventResult.Reset;
            vyPdsEventResult.Write(channel);

            // The event is raised by command name through the blackboard, with param 0 and the
            // PdsEventTimeOut property as its timeout.
            Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"].Invoke(channel, new object[] { OsEventHandler.Events.PDSWrite, (short)0, (short)Blackboard.Properties["PdsEventTimeOut"].Value });

            DateTime t0 = DateTime.Now;
            TimeSpan tDelta;
            do
            {
                // Sleep(0) only yields, so polling is a tight loop of reads with no fixed delay.
                Thread.Sleep(0); // yield
                vyPdsEventResult.Read(channel);
                if ((short)vyPdsEventResult.Value == (short)PdsEventResult.WriteDone)
                    return;
                else if ((short)vyPdsEventResult.Value == (short)PdsEventResult.Error)
                    throw new AlgorithmException("Error doing PDS write...");
                tDelta = DateTime.Now - t0;
            } while (tDelta.TotalMilliseconds <= (short)Blackboard.Properties["PdsSaveTimeOut"].Value);

            throw new AlgorithmException(string.Format("Timeout doing PDS write...VY_PdsEventResult=0x{0:X4}", vyPdsEventResult.Value));
        }

        [SharedCommand]
        public int GetSizeRam(Channel channel)
        {
            VariableSymbol vyPdsSize = Blackboard.Firmware.Variables[VY_PdsSizeName];
            vyPdsSize.Read(channel);
            // The size is one less than the stored value, so a stored 101 yields a 100-word
            // buffer.
            return ((short)vyPdsSize.Value) - 1;
        }

        [SharedCommand]
        public int GetAddrRam(Channel channel)
        {
            VariableSymbol vyPdsAddrRam = Blackboard.Firmware.Variables[VY_PdsAddrRamName];
            vyPdsAddrRam.Read(channel);
            // Casting through short sign-extends, so a stored 0x9000 comes back as -28672.
            return (int)(short)vyPdsAddrRam.Value;
        }

        [SharedCommand]
        public int[] ReadRamBuffer(Channel channel)
        {
            int addrRam = GetAddrRam(channel);
            int sizeRam = GetSizeRam(channel);

            int[] xytemp = new int[sizeRam];

            bool isEmpty = true;
            // Reads sizeRam 32-bit words starting at addrRam in the Xyram space into xytemp.
            new MemoryBlock32(new MemorySpace("Xyram", 4), addrRam, xytemp).Read(channel);
            for (int idx = 0; idx < sizeRam; idx++)
                if (xytemp[idx] != 0)
                    isEmpty = false;

            // An all-zero buffer, including a zero-length one, is returned as null, so callers
            // must handle null.
            if (isEmpty)
                return null;
            else
                return xytemp;
        }

        [SharedCommand]
        public void WriteRamBuffer(Channel channel, int[] xyrambuffer)
        {
            int addrRam = GetAddrRam(channel);
            int sizeRam = GetSizeRam(channel);

            // The length must match GetSizeRam exactly; with a stored size of 101 the buffer needs
            // 100 entries.
            if (xyrambuffer.Length != sizeRam)
                throw new ArgumentException("xyrambuffer has the wrong length...");

            new MemoryBlock32(new MemorySpace("Xyram", 4), addrRam, xyrambuffer).Write(channel);
        }

        [PropertyEncoder("Os.PdsSaveInterval")]
        public static FirmwareVariable PdsSaveIntervalEncoder(short saveinterval)
        {
            return new FirmwareVariable(VY_PdsSaveIntervalName, saveinterval);
        }

        [PropertyDecoder("Os.PdsSaveInterval")]
        public static short? PdsSaveIntervalDecoder(System.Collections.ObjectModel.ReadOnlyCollection<FirmwareVariable> vars)
        {
            // The decoder takes the first variable with the matching name and returns null when
            // none is present.
            var value = from variable in vars where variable.Name == VY_PdsSaveIntervalName select variable.Value;
            if (!value.Any())
                return null;
            return (short)value.First();
        }

        [PropertyEncoder("ApplicationPdsHandling.SaveEnable")]
        public static FirmwareVariable PdsSaveEnableEncoder(bool pdssaveenable)
        {
            return new FirmwareVariable(VY_PdsSaveEnableName, Conversions.CsBool2DspSInt16(pdssaveenable));
        }

        [PropertyDecoder("ApplicationPdsHandling.SaveEnable")]
        public static bool? PdsSaveEnableDecoder(System.Collections.ObjectModel.ReadOnlyCollection<FirmwareVariable> vars)
        {
            // Returns null when the variable is absent, otherwise converts the stored 16-bit value
            // back to bool.
            var value = from variable in vars where variable.Name == VY_PdsSaveEnableName select variable.Value;
            if (value.Any())
                return Conversions.DspSInt162CsBool((short)value.First());
            return null;
        }
    }
}
