/*
 * Declares the volume control properties and drives mute and the volume-control enable flag on the
 * device. Mute is set by sending an OS event and read back from a firmware variable, while
 * VolumeControl.Enable is encoded to and decoded from osVolumeControlEnable as 1 or 0.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{ 
    [Property("Os.VolumeControlStepSize", typeof(float), IsVisibleOn = "GlobalPropertiesProgram", FromConfiguration = true, DefaultValue = 1.5f, MinValue = 0.25f, MaxValue = 3f)] 
    [Property("Os.MuteRate", typeof(short), FromConfiguration = true, DefaultValue = (short)0x66)] 
    
    [Property("VolumeControl.Enable", typeof(bool), IsVisibleOn = "*", IsShared = true, FromConfiguration = true, DefaultValue = true, Description = "Volume control enable.")] 
    
    public class VolumeControl : BlackboardComponent
    {
        #region Private Fields

        private const string VolumeControlEnableSymbol = "osVolumeControlEnable"; 

        #endregion 

        #region Public Methods


        [SharedCommand]
        public void SetMuteEnable(Channel channel, bool muteenable) 
        { 
            OsEventHandler.Events evt = muteenable ? 
                OsEventHandler.Events.VolumeMute : 
                OsEventHandler.Events.VolumeUnmute;

            // Uses a fixed 5000 timeout rather than the LoadPresetTimeOut property, then blocks
            // 500 ms before returning.
            Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"].Invoke(channel, (short)evt, (short)0, (short)5000);

            Thread.Sleep(500);
        } 

        [SharedCommand]
        public bool GetMuteEnable(Channel channel)
        {
            VariableSymbol ev = Blackboard.Firmware.Variables["osAudioMuteEvent"];
            // Reads osAudioMuteEvent from the device on every call.
            ev.Read(channel);

            return Conversions.DspSInt162CsBool((short) ev.Value);
        }
        #region Volume Control Enable Handling

        [PropertyEncoder("VolumeControl.Enable")]
        public static FirmwareVariable VolumeControlEnabledEncoder(bool isEnabled)
        {
            return new FirmwareVariable(VolumeControlEnableSymbol, (isEnabled) ? (short)1 : (short)0);
        }

        [PropertyDecoder("VolumeControl.Enable")]
        public static bool? VolumeControlEnabledEncoderDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var firmwarevarEnabled = vars.FirstOrDefault(va => va.Name == VolumeControlEnableSymbol);
            if (firmwarevarEnabled != null)
            {
                // Only exactly 1 decodes as true; any other value, including other non-zero ones,
                // decodes as false, and a missing variable gives null.
                return ((short) firmwarevarEnabled.Value) == 1;
            }
            return null;
        }
        #endregion
        #endregion 

    }
}
