/*
 * String constants naming properties; each value matches its identifier, except DURATION and
 * PROGRESS, whose upper-case names hold mixed-case values.
 */
namespace CyveZo.Fuse2.SoundPlayer.Player.Support
{
    internal class PropertyNames
    {
        public const string DURATION = "Duration";
        public const string PROGRESS = "Progress";
        public const string CurrentMedia = "CurrentMedia";
        public const string TimelineCompleted = "TimelineCompleted";
    }
}
