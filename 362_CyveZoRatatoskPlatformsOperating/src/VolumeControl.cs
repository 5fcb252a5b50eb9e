namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using CyveZo.Ratatosk.Numeric;
    using CyveZo.Ratatosk.Product;

    /// <summary>
    /// Class for controlling volume on Dooku1.
    /// </summary>
    [Property("VolumeControl.Enable", typeof(bool), IsVisibleOn = "*", FromConfiguration = true, IsShared = true, DefaultValue = true, Description = "Volume control enable.")]
    public class VolumeControl : BlackboardComponent
    {
        /// <summary>
        /// The constant that stores the VC enable symbol.
        /// </summary>
        private const string VolumeControlEnableSymbol = "osVolumeControlEnable";

        /// <summary>
        /// Enables and Disable the mute function.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="muteEnable">If true the mute function will be enabled, if false it will be disabled.</param>
        [SharedCommand]
        public void SetMuteEnable(Channel channel, bool muteEnable)
        {
            var newState = muteEnable ? OsEventHandler.Events.VolumeMute : OsEventHandler.Events.VolumeUnmute;
            // The event parameter is unused and is passed as 0. The 5000 value is the same one
            // every command in these files passes.
            Blackboard.Commands.ExecuteEventWithParameter(channel, newState, 0, 5000);
            // The extra 500 ms wait applies only over the wireless protocol. Removing it lets the
            // next command follow immediately after the mute event.
            if (channel.CurrentProtocol.IsWireless())
            {
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Gets the state of the mute function
        /// </summary>
        /// <param name="channel">The Channel</param>
        /// <returns>True if mute function is enabled, and false if it is disabled.</returns>
        [SharedCommand]
        public bool GetMuteEnable(Channel channel)
        {
            // This reads the live firmware state on the channel rather than a cached value, so it
            // reflects mute changes made on the device itself.
            VariableSymbol variableSymbol = Blackboard.Firmware.Variables["osAudioMuted"];
            variableSymbol.Read(channel);
            // The value is cast to short before the bool conversion, matching the 16-bit signed
            // encoding used by the other device variables.
            return Conversions.DspSInt162CsBool((short)variableSymbol.Value);
        }

        /// <summary>
        /// Encodes the VolumeControlEnabled from the Algorithm.
        /// </summary>
        /// <param name="isEnabled">Bool indicate if VolumeControl is active</param>
        /// <returns>The firmware variable encoding the VolumeControlEnabled value.</returns>
        [PropertyEncoder("VolumeControl.Enable")]
        public static FirmwareVariable VolumeControlEnabledEncoder(bool isEnabled)
        {
            // True is written as 1 and false as 0. The decoder below treats only exactly 1 as
            // enabled.
            return new FirmwareVariable(VolumeControlEnableSymbol, (short)(isEnabled ? 1 : 0));
        }

        /// <summary>
        /// Decodes the VC algorithm property.
        /// </summary>
        /// <param name="vars">The firmware variables.</param>
        /// <returns>The decoded VolumeControlEnabled.</returns>
        [PropertyDecoder("VolumeControl.Enable")]
        public static bool? VolumeControlEnabledEncoderDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // The variable is looked up by the osVolumeControlEnable symbol. If it is absent, the
            // result is null.
            FirmwareVariable filterSaveEnable = vars.FirstOrDefault(va => va.Name == VolumeControlEnableSymbol);
            if (filterSaveEnable != null)
            {
                // Any value other than 1, including other non-zero values, decodes as disabled.
                return (short)filterSaveEnable.Value == 1;
            }

            return null;
        }
    }
}
