/*
 * Holds the short string codes of the algorithm packages as constants, so that callers compare
 * against one spelling.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class AlgoPackageName
    {
        public const string Palpatine1          = "P14";
        public const string PalpatinePrime      = "PP1";
        /// <summary>
        /// "P2" is a prefix of "P22", and "P3" of "P32" and "P33", so a StartsWith test would also
        /// match the extended packages; compare whole codes.
        /// </summary>
        public const string Palpatine2          = "P2";
        public const string Palpatine2Extended  = "P22";
        public const string Palpatine3          = "P3";
        public const string Palpatine3Extended  = "P32";
        public const string Palpatine3Extended2 = "P33";
        public const string Palpatine4          = "P4";
        public const string Palpatine5          = "P5";
        public const string Palpatine5Extended  = "P52";
        public const string Palpatine5Extended2 = "P53";
    }
}
