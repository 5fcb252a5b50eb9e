/*
 * Holds string constants for multimedia sound data: MSND gives a folder prefix, a common subfolder
 * name and an XML name, and MultiMediaConstants gives the short keys for a sound's id, dimension,
 * dimension value, language, intensities and related sounds.
 */
namespace CyveZo.Fuse.Common
{
    public static class MSND
    {
        #region Constants

        /// <summary>
        /// The trailing escaped backslash lets Folder be joined straight onto a name, e.g. Folder +
        /// Common gives MSND\Common.
        /// </summary>
        public const string Folder = "MSND\\";
        public const string Common = "Common";
        public const string XML_MULTI_MEDIA_DATA = "MultiMediaData";

        #endregion
    }

    public static class MultiMediaConstants
    {
        #region Constants

        public const string MM_SOUND_ID = "ID";
        public const string MM_SOUND_DIMENSION = "SDM";
        public const string MM_SOUND_DIMENSION_VALUE = "SDMV";
        public const string MM_SOUND_LANGUAGE = "LN";
        public const string MM_AVG_INTENSITY = "AvgIntensity";
        public const string MM_MIN_INTENSITY = "MinIntensity";
        public const string MM_MAX_INTENSITY = "MaxIntensity";
        public const string MM_RELATED_SOUND_ID = "SoundID";
        public const string MM_RELATED_SOUNDS = "RelatedSounds";
        public const string MM_SOUNDS = "Sounds";
        public const string MM_SOUND_DIMENSIONS = "SoundDimensions";
        /// <summary>
        /// Unlike the other keys, this is a file name with the .msnd extension.
        /// </summary>
        public const string MM_COMMON_SOUNDS = "CommonSounds.msnd";

        #endregion
    }
}
