/*
 * Names the LED indication types as plain strings, from Undefined and Stop through program,
 * battery, start-up and streamer cases. Each value matches its constant's name except ProgramDAI,
 * whose value is 'ProgramDai' with a lowercase 'ai', so a case-sensitive comparison against the
 * name text would miss it.
 */
namespace CyveZo.Fuse.Common
{
    public class LedTypes
    {
        public const string Undefined = "Undefined";
        public const string Stop = "Stop";
        public const string VolumeChange = "VolumeChange";
        public const string VolumeLimit = "VolumeLimit";
        public const string Program1 = "Program1";
        public const string Program2 = "Program2";
        public const string Program3 = "Program3";
        public const string Program4 = "Program4";
        public const string ProgramAutoPhone = "ProgramAutoPhone";
        public const string ProgramDAI = "ProgramDai";
        public const string LowBatteryWarning = "LowBatteryWarning";
        public const string NormalStart = "NormalStart";
        public const string FlightModeStart = "FlightModeStart";
        public const string StreamerA = "StreamerA";
        public const string StreamerB = "StreamerB";
        public const string StreamerC = "StreamerC";
        public const string ProgramStreaming = "ProgramStreaming";
    }
}
