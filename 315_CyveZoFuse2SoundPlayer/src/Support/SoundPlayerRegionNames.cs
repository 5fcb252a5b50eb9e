/*
 * Region name strings for the sound player module, where nameof makes each constant's value equal
 * to its own identifier.
 */
namespace CyveZo.Fuse2.SoundPlayer.Support
{
    /// <summary>
    /// Names of the regions of the sound player module
    /// </summary>
    public static class SoundPlayerRegionNames
    {
        /// <summary>
        /// nameof yields only the member's simple name, without the class qualifier, so this value
        /// is "SoundPlayerRegion". Renaming the constant changes the string too, so any place that
        /// spells the region name as a literal must change with it.
        /// </summary>
        public const string SoundPlayerRegion = nameof(SoundPlayerRegionNames.SoundPlayerRegion);
        public const string SoundPlayerInfoRegion = nameof(SoundPlayerRegionNames.SoundPlayerInfoRegion);
        public const string SoundPlayerSoundsRegion = nameof(SoundPlayerRegionNames.SoundPlayerSoundsRegion);
        public const string SoundPlayerSinusoidRegion = nameof(SoundPlayerRegionNames.SoundPlayerSinusoidRegion);
        public const string SoundPlayerControlsRegion = nameof(SoundPlayerRegionNames.SoundPlayerControlsRegion);
        public const string SoundPlayerTimeRegion = nameof(SoundPlayerRegionNames.SoundPlayerTimeRegion);
        public const string SpeakerConfigurationRegion = nameof(SoundPlayerRegionNames.SpeakerConfigurationRegion);
        /// <summary>
        /// The sidebar names differ only by suffix, and the compiler rejects duplicate identifiers
        /// within this class, so every value here stays unique.
        /// </summary>
        public const string SidebarIconRegion = nameof(SoundPlayerRegionNames.SidebarIconRegion);
        public const string SidebarSectionRegion = nameof(SoundPlayerRegionNames.SidebarSectionRegion);
        public const string SidebarSectionProgressRegion = nameof(SoundPlayerRegionNames.SidebarSectionProgressRegion);
        public const string SidebarSectionTimeRegion = nameof(SoundPlayerRegionNames.SidebarSectionTimeRegion);
        public const string SidebarSectionSoundsRegion = nameof(SoundPlayerRegionNames.SidebarSectionSoundsRegion);
        public const string SidebarSectionPlayRegion = nameof(SoundPlayerRegionNames.SidebarSectionPlayRegion);
        public const string SidebarSectionLoopRegion = nameof(SoundPlayerRegionNames.SidebarSectionLoopRegion);
    }
}
