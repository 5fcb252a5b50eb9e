/*
 * Drives melody playback on a device channel and converts the per-melody loudness settings between
 * user levels and the signed values stored in one custom DSP command. Play writes a melody id to a
 * device symbol, Demo and Abort are thin entry points onto it, and IsDone polls the device for
 * completion. MelodyPlayer_LevelEncoder packs every level into one DspCommand's data array, each
 * shifted by the configured LevelOffset. The static decoders each read one entry back through
 * UnpackLevel, which finds that command and reverses the shift and scaling. Encoder and decoders
 * share ToCoyoteLog, so the scale factor and the offset must match on both sides for values to
 * round-trip.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CyveZo.Algorithm.Dooku3
{
    // Nineteen levels, each an int from 0 to 115 with a default of 75, plus LevelOffset, a short
    // read from configuration with a default of 127. The encoder subtracts the scaled offset from
    // each scaled level. With the default offset and the 115 maximum, every level encodes as a
    // negative value.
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
    [Property("MelodyPlayer.ReceiverErrorDetectedLevel", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", MinValue = 0, MaxValue = 115, DefaultValue = 75, IsShared = true)]
    [Property("MelodyPlayer.LevelOffset", typeof(short), DefaultValue = 127, FromConfiguration = true)]
    public class MelodyPlayer : BlackboardComponent
    {
        // Starts a melody by writing its numeric MelodyId, cast to short, to the device symbol
        // melodyplayer_playid_list on the given channel. Demo and Abort both route through here.
        private void Play(Channel channel, MelodyId id)
        {
            Blackboard.Commands.InvokeWriteToDevice(channel, "melodyplayer_playid_list", (short)id);
        }

        // Takes the melody by its enum member name. Enum.Parse is case-sensitive here and throws
        // for a null string or an unknown name, so callers must pass an exact member name. A
        // numeric string also parses and is passed on even if no member has that value.
        public void Demo(Channel channel, string melody)
        {
            Play(channel, (MelodyId)Enum.Parse(typeof(MelodyId), melody));
        }

        // Stops playback by sending MelodyId.Kill through the same play command.
        public void Abort(Channel channel)
        {
            Play(channel, MelodyId.Kill);
        }

        // Reads the device's done flag for this channel on every call. Nothing is cached, so a
        // polling loop queries the device each time.
        public bool IsDone(Channel channel)
        {
            return Blackboard.Commands.InvokeReadFromDevice<MelodyDoneReadSymbolList>(channel).Done;
        }

        // Builds one DspCommand that carries every melody level. The property names listed here
        // line up one to one, in order, with the parameters below, so adding a level means adding
        // a name and a parameter at the same position. The last two values are the id given to the
        // DspCommand and the offset subtracted from each scaled level.
        [PropertyEncoder("MelodyPlayer.Preset1Level",
            "MelodyPlayer.Preset2Level",
            "MelodyPlayer.Preset3Level",
            "MelodyPlayer.Preset4Level",
            "MelodyPlayer.VolumeChangeLevel",
            "MelodyPlayer.VolumeLimitLevel",
            "MelodyPlayer.LowBatWarningLevel",
            "MelodyPlayer.PowerDownLevel",
            "MelodyPlayer.DelayedActivationLevel",
            "MelodyPlayer.AutoPhoneLevel",
            "MelodyPlayer.DAILevel",
            "MelodyPlayer.ExternalStreamingEnabledLevel",
            "MelodyPlayer.WirelessPairingLevel",
            "MelodyPlayer.BluetoothPhoneRingingLevel",
            "MelodyPlayer.DelayedActivationFlightModeLevel",
            "MelodyPlayer.BTBStreamingLevel",
            "MelodyPlayer.DeviceDiagnosticsLevel",
            "MelodyPlayer.WirelessExitLevel",
            "MelodyPlayer.ReceiverErrorDetectedLevel",
            "MelodyPlayer.CommandId",
            "MelodyPlayer.LevelOffset")]
        public static DspCommand MelodyPlayer_LevelEncoder(
            int preset1Level,
            int preset2Level,
            int preset3Level,
            int preset4Level,
            int volumeChangeLevel,
            int volumeLimitLevel,
            int lowBatWarningLevel,
            int powerDownLevel,
            int delayedActivationLevel,
            int autoPhoneLevel,
            int daiLevel,
            int externalStreamingEnabledLevel,
            int wirelessPairingLevel,
            int bluetoothPhoneRingingLevel,
            int delayedActivationFlightModeLevel,
            int btbStreamingLevel,
            int deviceDiagnosticsLevel,
            int wirelessExitLevel,
            int receiverErrorDetectedLevel,
            short melodyCommandId,
            short levelOffset)
        {
            // The offset is scaled the same way as the levels before it is subtracted, so the
            // difference is in device units. With the default 127, this gives (short)(127 *
            // 21.333...) = 2709.
            var offset = ToCoyoteLog(levelOffset);
            // Position in this array is what UnpackLevel reads back as (int)MelodyId - 1, so each
            // entry's index must equal its melody's enum value minus one. Example with offset 127:
            // a level of 100 scales to 2133, and 2133 - 2709 = -576. Levels 0 to 115 give results
            // from -2709 to -256, which fit easily in a short.
            var data = new short[]
            {
                (short)(ToCoyoteLog(preset1Level) - offset),
                (short)(ToCoyoteLog(preset2Level) - offset),
                (short)(ToCoyoteLog(preset3Level) - offset),
                (short)(ToCoyoteLog(preset4Level) - offset),
                (short)(ToCoyoteLog(volumeChangeLevel) - offset),
                (short)(ToCoyoteLog(volumeLimitLevel) - offset),
                (short)(ToCoyoteLog(lowBatWarningLevel) - offset),
                (short)(ToCoyoteLog(powerDownLevel) - offset),
                (short)(ToCoyoteLog(delayedActivationLevel) - offset),
                (short)(ToCoyoteLog(autoPhoneLevel) - offset),
                (short)(ToCoyoteLog(daiLevel) - offset),
                (short)(ToCoyoteLog(externalStreamingEnabledLevel) - offset),
                (short)(ToCoyoteLog(wirelessPairingLevel) - offset),
                (short)(ToCoyoteLog(bluetoothPhoneRingingLevel) - offset),
                (short)(ToCoyoteLog(delayedActivationFlightModeLevel) - offset),
                (short)(ToCoyoteLog(btbStreamingLevel) - offset),
                (short)(ToCoyoteLog(deviceDiagnosticsLevel) - offset),
                (short)(ToCoyoteLog(wirelessExitLevel) - offset),
                (short)(ToCoyoteLog(delayedActivationLevel) - offset),
                (short)(ToCoyoteLog(delayedActivationLevel) - offset),
                (short)(ToCoyoteLog(delayedActivationLevel) - offset),
                (short)(ToCoyoteLog(receiverErrorDetectedLevel) - offset),
            };
            // Each call produces a new command holding all 22 entries, so every level is written
            // together even when only one property changed.
            return new DspCommand(melodyCommandId, false, data);
        }

        // Reverses the encoder for one melody. It finds the custom command with the melody command
        // id, takes the entry at (int)melody - 1, adds back the scaled offset and divides by the
        // scale factor. It returns null when no such command exists or when the data is too short
        // for that index, so the caller gets no level instead of an exception.
        private static int? UnpackLevel(IEnumerable<DspCommand> commands, short melodyCommandId, MelodyId melody, short levelOffset)
        {
            // MelodyId values are treated as 1-based positions in the data array, matching the
            // order in which the encoder writes the levels.
            var index = (int)melody - 1;
            // Only commands flagged IsCustom count. A command with a matching id but without that
            // flag is ignored, and if several commands match, only the first is used.
            var command = commands.FirstOrDefault(c => c.Id == melodyCommandId && c.IsCustom);
            if (command == null || index >= command.CustomData.GetLength(0))
            {
                return null;
            }
            var coyote = command.CustomData[index];
            var offset = ToCoyoteLog(levelOffset);
            // Ceiling undoes the truncation in ToCoyoteLog. With offset 127, the stored -576
            // becomes -576 + 2709 = 2133, and 2133 / 21.333 = 99.98, which rounds up to 100, the
            // level that was encoded. Truncating here instead would return 99.
            var level = (short)Math.Ceiling((double)(coyote + offset) / 21.333333333333333);
            return level;
        }

        // Scales a level into device units by multiplying by 21.333... and truncating toward zero,
        // so 100 gives 2133 and 115 gives 2453. The product must fit in a short, which holds for
        // positive levels up to 1535.
        private static short ToCoyoteLog(int level)
        {
            return (short)(level * 21.333333333333333);
        }

        // Each decoder below maps one property to the MelodyId whose slot holds it and passes on
        // the command id and level offset it declares as dependencies. Here the
        // DelayedActivationLevel property is read from the DelayedActivation10 slot.
        [PropertyDecoder("MelodyPlayer.DelayedActivationLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_DelayedActivationLevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.DelayedActivation10, levelOffset);
        }

        [PropertyDecoder("MelodyPlayer.VolumeChangeLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_VolumeChangeLevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.VolumeChange, levelOffset);
        }

        [PropertyDecoder("MelodyPlayer.VolumeLimitLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_VolumeLimitLevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.VolumeLimit, levelOffset);
        }

        [PropertyDecoder("MelodyPlayer.LowBatWarningLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_LowBatWarningLevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.LowBatWarning, levelOffset);
        }

        [PropertyDecoder("MelodyPlayer.PowerDownLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_PowerDownLevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.PowerDown, levelOffset);
        }

        [PropertyDecoder("MelodyPlayer.Preset1Level")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_Preset1LevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.Preset1, levelOffset);
        }

        [PropertyDecoder("MelodyPlayer.Preset2Level")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_Preset2LevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.Preset2, levelOffset);
        }

        [PropertyDecoder("MelodyPlayer.Preset3Level")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_Preset3LevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.Preset3, levelOffset);
        }

        [PropertyDecoder("MelodyPlayer.Preset4Level")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_Preset4Decoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.Preset4, levelOffset);
        }

        [PropertyDecoder("MelodyPlayer.AutoPhoneLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_AutoPhoneDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.AutoPhone, levelOffset);
        }

        [PropertyDecoder("MelodyPlayer.DAILevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_DAIDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.DAI, levelOffset);
        }

        [PropertyDecoder("MelodyPlayer.ExternalStreamingEnabledLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_ExternalStreamingEnabledDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.ExternalStreamingEnabled, levelOffset);
        }

        // The WirelessPairingLevel property is read from the WirelessPairingSucceeded slot.
        [PropertyDecoder("MelodyPlayer.WirelessPairingLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_WirelessPairingSucceededDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.WirelessPairingSucceeded, levelOffset);
        }

        [PropertyDecoder("MelodyPlayer.BluetoothPhoneRingingLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_BluetoothPhoneRingingDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.BluetoothPhoneRinging, levelOffset);
        }

        // The BTBStreamingLevel property is read from the BTBStreamingEnabled slot.
        [PropertyDecoder("MelodyPlayer.BTBStreamingLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_BTBStreamingDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.BTBStreamingEnabled, levelOffset);
        }

        [PropertyDecoder("MelodyPlayer.DeviceDiagnosticsLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_DeviceDiagnosticsDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.DeviceDiagnostics, levelOffset);
        }

        [PropertyDecoder("MelodyPlayer.WirelessExitLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_WirelessExitDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.WirelessExit, levelOffset);
        }

        [PropertyDecoder("MelodyPlayer.DelayedActivationFlightModeLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_DelayedActivationFlightModeDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.DelayedActivationFlightMode, levelOffset);
        }

        // For this value to round-trip, MelodyId.ReceiverErrorDetected minus one must equal 21,
        // the final index, where the encoder places receiverErrorDetectedLevel.
        [PropertyDecoder("MelodyPlayer.ReceiverErrorDetectedLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId", "MelodyPlayer.LevelOffset")]
        public static int? MelodyPlayer_ReceiverErrorDetectedModeDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, short levelOffset)
        {
            return UnpackLevel(commands, melodyCommandId, MelodyId.ReceiverErrorDetected, levelOffset);
        }
    }
}
