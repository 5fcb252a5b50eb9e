namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Provides constants for the objectids API
    /// </summary>
    public class AlgoPackageName
    {
        /// <summary>
        /// Provides the algo package name 1.0
        /// </summary>
        public const string Palpatine1 = "P14";

        /// <summary>
        /// Provides the algo package name 1.0 Prime
        /// </summary>
        public const string PalpatinePrime = "PP1";

        /// <summary>
        /// Provides the algo package name 2.0
        /// </summary>
        public const string Palpatine2 = "P2";

        /// <summary>
        /// Provides the algo package name 2.0 with some new features but still doing NAL 
        /// </summary>
        public const string Palpatine2Extended = "P22";

        /// <summary>
        /// Provides the algo package name 3.0
        /// </summary>
        public const string Palpatine3 = "P3";

        /// <summary>
        /// Provides the algo package name for an added algo package for 3.0 Extended
        /// </summary>
        public const string Palpatine3Extended = "P32";

        /// <summary>
        /// Provides the algo package name for an added package 2 for 3.0 Extended
        /// </summary>
        public const string Palpatine3Extended2 = "P33";

        /// <summary>
        /// Provided the algo package name 4.0
        /// </summary>
        public const string Palpatine4 = "P4";

        /// <summary>
        /// Provides the algo package name 5.0
        /// </summary>
        public const string Palpatine5 = "P5";

        /// <summary>
        /// Provides the algo package name 5.0 for the Extended 
        /// </summary>
        public const string Palpatine5Extended = "P52";

        /// <summary>
        /// Provides the algo package name 5.0 for the Extended2 Cadet, Luke, Vader
        /// </summary>
        public const string Palpatine5Extended2 = "P53";

        /// <summary>
        /// Provides the algo package name 5.0 for the Extended3 Cadet and Luke
        /// </summary>
        public const string Palpatine5Extended3 = "P54";

        /// <summary>
        /// Package code for Extended4.
        /// </summary>
        public const string Palpatine5Extended4 = "P55";

        /// <summary>
        /// Package code for Extended5.
        /// </summary>
        public const string Palpatine5Extended5 = "P56";

        /// <summary>
        /// Provides the algo package name 5.0 for the Extended6 Darth, Cadet, Luke, Vader(VXP R)
        /// </summary>
        public const string Palpatine5Extended6 = "P57";
    }
}
