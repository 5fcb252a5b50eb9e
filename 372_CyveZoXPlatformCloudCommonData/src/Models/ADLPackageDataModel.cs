using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    // This is the application data container we use to store the ADL package
    // for each side.

    public class ADLPackageDataModel
    {
        /// <summary>
        /// Sizes ProgramEnvironmentIds; an array set from outside may have a different length.
        /// </summary>
        const int MaxProgramNumber = 7;

        // Hearing instrument EarSide
        public EarSide Side { get; set; }

        // A bitmap of programs that have been fitted for the package.
        // Warning: This maskes the program 0 since we work with programs 1-8 of 0-7.
        public uint FittedPrograms { get; set; }

        // Every program has an Environment Identifier. This array holds the Identifiers.
        public uint[] ProgramEnvironmentIds { get; set; }

        // Base 64 encoded ADL Package.
        public string ADLRawData { get; set; }

        public ADLPackageDataModel()
        {
            // Allocated up front so an empty model still has seven zeroed ids rather than null.
            ProgramEnvironmentIds = new uint[MaxProgramNumber];
        }
    }
}
