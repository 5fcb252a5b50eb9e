/*
 * Drives a device's melody player and converts per-melody level settings to and from one DSP
 * command. Play, Demo and Abort write a MelodyId number to a device symbol on a channel through
 * the blackboard's commands, and IsDone reads a completion flag back. The property encoder packs
 * the eighteen level properties into a 21-entry array of values relative to LevelOffset, ordered
 * like MelodyId from Preset1. Each decoder finds the custom command carrying the configured id and
 * turns one slot back into a level through UnpackLevel. Encoder and decoders share the scale
 * constant, the offset and the slot order, so a change to one side has to be made on the other
 * too.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    // Each level property is an int from 0 to 115 with default 75; LevelOffset comes from
    // configuration with default 127 and is the reference that every stored slot value is measured
    // against.
    [Property("MelodyPlayer.Preset1Level", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.Preset2Level", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.Preset3Level", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.Preset4Level", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.VolumeChangeLevel", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.VolumeLimitLevel", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.LowBatWarningLevel", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.PowerDownLevel", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.DelayedActivationLevel", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.AutoPhoneLevel", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.DAILevel", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.ExternalStreamingEnabledLevel", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.WirelessPairingLevel", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.BluetoothPhoneRingingLevel", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.DelayedActivationFlightModeLevel", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.BTBStreamingLevel", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.DeviceDiagnosticsLevel", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.WirelessExitLevel", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.LevelOffset", typeof(short), DefaultValue = 127, FromConfiguration = true)]
    public class MelodyPlayer : BlackboardComponent
    {
        // Data units per level step, so a level L becomes L * 64 / 3 data units: 75 maps to
        // exactly 1600 and 127 to 2709.33, which ToCoyoteLog truncates to 2709.
        private const double UdfCommandDataOctaveGain = 64.0 / 3.0;

        // Writes the enum's numeric value, so reordering or inserting MelodyId members changes the
        // number the device receives for every later melody.
        private void Play(Channel channel, MelodyId id)
        {
            this.Blackboard
                .Commands
                .InvokeWriteToDevice(channel, "melodyplayer_playid_list", (short)id);
        }

        public void Demo(Channel channel, string melody)
        {
            // Enum.Parse here is case-sensitive and throws ArgumentException for an unknown name;
            // a numeric string such as "3" is also accepted and yields Preset3, and a number with
            // no matching member passes through as that raw value.
            MelodyId id = (MelodyId)(Enum.Parse(typeof(MelodyId), melody));
            this.Play(channel, id);
        }

        public void Abort(Channel channel)
        {
            // Stopping uses the same write path as playing; only the id differs.
            this.Play(channel, MelodyId.Kill);
        }

        public bool IsDone(Channel channel)
        {
            // The read result is cast to a string-keyed dictionary and its melody_done entry to a
            // short, so any other shape throws InvalidCastException, and a missing key throws
            // KeyNotFoundException.
            var result = (Dictionary<string, object>)this.Blackboard
                             .Commands
                             .InvokeReadFromDevice(channel, "melody_done_readsymbol_list");
            return ((short)result["melody_done"]).FromBool();
        }

        // Reverses the encoder for one melody. It returns null, leaving the property undecoded
        // rather than failing, when no matching custom command exists or the melody's slot lies
        // past the end of that command's data.
        private static int? UnpackLevel(IEnumerable<DspCommand> commands, short melodyCommandId, MelodyId melody, short levelOffset)
        {
            // Idle holds enum value 0 and has no slot, so Preset1 (value 1) reads slot 0 and
            // WirelessExit (value 18) reads slot 17, matching the encoder's array order.
            int index = (int)melody - 1;
            // Only the first command with this id that is marked custom is read; any later one
            // with the same id is ignored.
            var udfCommand = commands.FirstOrDefault(c => c.Id == melodyCommandId && c.IsCustom);
            if (udfCommand == null || index >= udfCommand.CustomData.GetLength(0))
            {
                return null;
            }

            // Slots are stored relative to the offset, so adding the offset's data value back
            // gives the absolute value: a stored -1109 plus 2709 gives 1600, the data value for
            // level 75 with offset 127.
            short meowCoyoteLog = udfCommand.CustomData[index];
            short offsetCoyoteLog = ToCoyoteLog(levelOffset);
            // Ceiling undoes the truncation in ToCoyoteLog: level 1 becomes 21 data units and 21 /
            // 21.33 = 0.984, which rounds up to 1 where a plain cast would give 0; 1600 / 21.33 is
            // exactly 75 and stays 75.
            return (int)(short)Math.Ceiling((meowCoyoteLog + offsetCoyoteLog) / UdfCommandDataOctaveGain);
        }

        // The cast truncates, so level 1 gives 21 and 127 gives 2709; the 0 to 115 property range
        // gives at most 2453, well inside a short.
        private static short ToCoyoteLog(int level)
        {
            return (short)(level * UdfCommandDataOctaveGain);
        }

        // Builds one DSP command whose data is 21 shorts, each a level's data value minus the
        // offset's data value; with every level at the default 75 and offset 127, each slot holds
        // 1600 - 2709 = -1109. Slots follow MelodyId order from Preset1. The DelayedActivation10
        // slot and the last three slots (DelayedActivation20, DelayedActivation30,
        // DelayedActivation5) all take delayedActivationLevel, and Kill and Busy get no slot. The
        // attribute lists property names in the same order as the parameters, so the two lists
        // have to be changed together.
        [PropertyEncoder("MelodyPlayer.Preset1Level", "MelodyPlayer.Preset2Level", "MelodyPlayer.Preset3Level", "MelodyPlayer.Preset4Level", "MelodyPlayer.VolumeChangeLevel", "MelodyPlayer.VolumeLimitLevel", "MelodyPlayer.LowBatWarningLevel", "MelodyPlayer.PowerDownLevel", "MelodyPlayer.DelayedActivationLevel", "MelodyPlayer.AutoPhoneLevel", "MelodyPlayer.DAILevel", "MelodyPlayer.ExternalStreamingEnabledLevel", "MelodyPlayer.WirelessPairingLevel", "MelodyPlayer.BluetoothPhoneRingingLevel", "MelodyPlayer.DelayedActivationFlightModeLevel", "MelodyPlayer.BTBStreamingLevel", "MelodyPlayer.DeviceDiagnosticsLevel", "MelodyPlayer.WirelessExitLevel", "MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static DspCommand MelodyPlayer_LevelEncoder(int preset1Level, int preset2Level, int preset3Level, int preset4Level, int volumeChangeLevel, int volumeLimitLevel, int lowBatWarningLevel, int powerDownLevel, int delayedActivationLevel, int autoPhoneLevel, int daiLevel, int externalStreamingEnabledLevel, int wirelessPairingLevel, int bluetoothPhoneRingingLevel, int delayedActivationFlightModeLevel, int btbStreamingLevel, int deviceDiagnosticsLevel, int wirelessExitLevel, short melodyCommandId, short levelOffset)
        {
            // UnpackLevel adds ToCoyoteLog(levelOffset) back to each slot, so encoder and decoder
            // must be given the same offset or every decoded level shifts by the difference.
            short defaultLevel = ToCoyoteLog(levelOffset);
            var setting = new[]
            {
                (short)(ToCoyoteLog(preset1Level) - defaultLevel),
                (short)(ToCoyoteLog(preset2Level) - defaultLevel),
                (short)(ToCoyoteLog(preset3Level) - defaultLevel),
                (short)(ToCoyoteLog(preset4Level) - defaultLevel),
                (short)(ToCoyoteLog(volumeChangeLevel) - defaultLevel),
                (short)(ToCoyoteLog(volumeLimitLevel) - defaultLevel),
                (short)(ToCoyoteLog(lowBatWarningLevel) - defaultLevel),
                (short)(ToCoyoteLog(powerDownLevel) - defaultLevel),
                (short)(ToCoyoteLog(delayedActivationLevel) - defaultLevel),
                (short)(ToCoyoteLog(autoPhoneLevel) - defaultLevel),
                (short)(ToCoyoteLog(daiLevel) - defaultLevel),
                (short)(ToCoyoteLog(externalStreamingEnabledLevel) - defaultLevel),
                (short)(ToCoyoteLog(wirelessPairingLevel) - defaultLevel),
                (short)(ToCoyoteLog(bluetoothPhoneRingingLevel) - defaultLevel),
                (short)(ToCoyoteLog(delayedActivationFlightModeLevel) - defaultLevel),
                (short)(ToCoyoteLog(btbStreamingLevel) - defaultLevel),
                (short)(ToCoyoteLog(deviceDiagnosticsLevel) - defaultLevel),
                (short)(ToCoyoteLog(wirelessExitLevel) - defaultLevel),
                (short)(ToCoyoteLog(delayedActivationLevel) - defaultLevel),
                (short)(ToCoyoteLog(delayedActivationLevel) - defaultLevel),
                (short)(ToCoyoteLog(delayedActivationLevel) - defaultLevel),
            };

            // The id comes from MelodyPlayer.CommandId, the same value every decoder receives as
            // melodyCommandId and searches for.
            return new DspCommand(melodyCommandId, false, setting);
        }

        // Reads slot 8 (DelayedActivation10), one of the four slots the encoder fills from this
        // single property; the other three are not read back.
        [PropertyDecoder("MelodyPlayer.DelayedActivationLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_DelayedActivationLevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.DelayedActivation10, levelOffset);
        }

        // Reads slot 4, the fifth entry the encoder writes, from volumeChangeLevel.
        [PropertyDecoder("MelodyPlayer.VolumeChangeLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_VolumeChangeLevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.VolumeChange, levelOffset);
        }

        // Reads slot 5, filled from volumeLimitLevel.
        [PropertyDecoder("MelodyPlayer.VolumeLimitLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_VolumeLimitLevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.VolumeLimit, levelOffset);
        }

        // Reads slot 6, filled from lowBatWarningLevel.
        [PropertyDecoder("MelodyPlayer.LowBatWarningLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_LowBatWarningLevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.LowBatWarning, levelOffset);
        }

        // Reads slot 7, filled from powerDownLevel.
        [PropertyDecoder("MelodyPlayer.PowerDownLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_PowerDownLevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.PowerDown, levelOffset);
        }

        // Reads slot 0, the first entry of the encoded array.
        [PropertyDecoder("MelodyPlayer.Preset1Level")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_Preset1LevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.Preset1, levelOffset);
        }

        // Reads slot 1, filled from preset2Level.
        [PropertyDecoder("MelodyPlayer.Preset2Level")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_Preset2LevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.Preset2, levelOffset);
        }

        // Reads slot 2, filled from preset3Level.
        [PropertyDecoder("MelodyPlayer.Preset3Level")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_Preset3LevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.Preset3, levelOffset);
        }

        // Reads slot 3, the last of the four preset slots.
        [PropertyDecoder("MelodyPlayer.Preset4Level")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_Preset4Decoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.Preset4, levelOffset);
        }

        // Reads slot 9, which follows the delayed-activation slot in both the enum and the encoder
        // array.
        [PropertyDecoder("MelodyPlayer.AutoPhoneLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_AutoPhoneDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.AutoPhone, levelOffset);
        }

        // Reads slot 10, filled from daiLevel.
        [PropertyDecoder("MelodyPlayer.DAILevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_DAIDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.DAI, levelOffset);
        }

        // Reads slot 11, filled from externalStreamingEnabledLevel.
        [PropertyDecoder("MelodyPlayer.ExternalStreamingEnabledLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_ExternalStreamingEnabledDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.ExternalStreamingEnabled, levelOffset);
        }

        // The property name says WirelessPairing while the enum member is
        // WirelessPairingSucceeded; both refer to slot 12.
        [PropertyDecoder("MelodyPlayer.WirelessPairingLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_WirelessPairingSucceededDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.WirelessPairingSucceeded, levelOffset);
        }

        // Reads slot 13, filled from bluetoothPhoneRingingLevel.
        [PropertyDecoder("MelodyPlayer.BluetoothPhoneRingingLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_BluetoothPhoneRingingDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.BluetoothPhoneRinging, levelOffset);
        }

        // The property BTBStreamingLevel pairs with the enum member BTBStreamingEnabled, slot 15.
        [PropertyDecoder("MelodyPlayer.BTBStreamingLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_BTBStreamingDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.BTBStreamingEnabled, levelOffset);
        }

        // Reads slot 16, filled from deviceDiagnosticsLevel.
        [PropertyDecoder("MelodyPlayer.DeviceDiagnosticsLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_DeviceDiagnosticsDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.DeviceDiagnostics, levelOffset);
        }

        // Reads slot 17, the last slot with its own property; the three slots after it repeat the
        // delayed-activation level.
        [PropertyDecoder("MelodyPlayer.WirelessExitLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_WirelessExitDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.WirelessExit, levelOffset);
        }

        // Reads slot 14, which has its own property and is separate from the four slots fed by
        // delayedActivationLevel.
        [PropertyDecoder("MelodyPlayer.DelayedActivationFlightModeLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_DelayedActivationFlightModeDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return MelodyPlayer.UnpackLevel(commands, melodyCommandId, MelodyId.DelayedActivationFlightMode, levelOffset);
        }
    }
}
