/*
 * Provides a shared, configuration-backed enable property and commands that mute, unmute and read
 * the mute state of the device over a channel. Mute changes go out as firmware events that use the
 * NormalEventTimeout property as their timeout, and the mute state is read back from the firmware
 * variable osAudioMuted. The encoder and decoder map the enable flag to and from the firmware
 * variable osVolumeControlEnable as 1 or 0.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    [Property("VolumeControl.Enable", typeof(Boolean), IsVisibleOn = "*", FromConfiguration = true, IsShared = true, DefaultValue = true, Description = "Volume control enable.")]
    public class VolumeControl : BlackboardComponent
    {
        private const string VolumeControlEnableSymbol = "osVolumeControlEnable";

        [SharedCommand]
        public void SetMuteEnable(Channel channel, bool muteEnable)
        {
            OsEventHandler.Events eventNumber = muteEnable ? OsEventHandler.Events.VolumeMute : OsEventHandler.Events.VolumeUnmute;
            // The event parameter is always 0, because the event itself selects mute or unmute.
            Blackboard.Commands.ExecuteEventWithParameter(channel, eventNumber, 0, (short)Blackboard.Properties["NormalEventTimeout"].Value);
        }

        [SharedCommand]
        public bool GetMuteEnable(Channel channel)
        {
            var muteVar = Blackboard.Firmware.Variables["osAudioMuted"];
            // Read must come before Value so that the value reflects the device on this channel.
            muteVar.Read(channel);
            return Conversions.DspSInt162CsBool((short)muteVar.Value);
        }

        [PropertyEncoder(new[] { "VolumeControl.Enable" })]
        public static FirmwareVariable VolumeControlEnabledEncoder(bool isEnabled)
        {
            return new FirmwareVariable(VolumeControlEnableSymbol, (short)(isEnabled ? 1 : 0));
        }

        [PropertyDecoderAttribute("VolumeControl.Enable")]
        public static bool? VolumeControlEnabledEncoderDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            FirmwareVariable firmwareVariable = vars.FirstOrDefault(va => va.Name == VolumeControlEnableSymbol);
            if (firmwareVariable != null)
            {
                // Only exactly 1 decodes as true, so any other stored value reads as disabled.
                return ((short)firmwareVariable.Value) == 1;
            }
            // Returning null lets the caller tell a missing variable from a stored false.
            return null;
        }
    }
}
