namespace CyveZo.Fuse3.Shared.Common
{
    //Would have been nice to have done this with the existing strings, but [ ] characters existing in the original strings make that not possible
    public static class EnglishFallBackNamesForBLE
    {
        /// <summary>
        /// Entries are separated by semicolons, so a name must not itself contain one.
        /// </summary>
        public const string ENGLISH_SAS_NAMES = "TV/MiniMic A;TV/MiniMic B;TV/MiniMic C";
        public const string ENGLISH_BTB_NAMES = "Smart Device;Phone Clip+";
        public const string ENGLISH_GENERIC_PROGRAM_NAME = "Program";

        /// <summary>
        /// This is the fallback label used in English.
        /// </summary>
        public const string IPhoneUserEnglish = "IPhone User's HAs";

    }
}
