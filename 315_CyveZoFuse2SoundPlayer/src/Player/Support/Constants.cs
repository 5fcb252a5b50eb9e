/*
 * String constants for volume, sound and frequency titles, usable as compile-time values.
 */
namespace CyveZo.Fuse2.SoundPlayer.Player.Support
{
    internal class Constants
    {
        public const string VolumeTitle = "1538";
        public const string SoundTitle = "3288";
        public const string FrequencyTitle = "1263";
    }
}
