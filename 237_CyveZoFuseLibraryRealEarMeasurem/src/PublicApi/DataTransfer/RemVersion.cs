using System;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    /// <summary>
    /// REM version number struct
    /// </summary>
	public struct RemVersion
	{
        /// <summary>
        /// A default struct has a null string and DateTime.MinValue as its date.
        /// </summary>
        private readonly string   _VersionNumber;
        private readonly DateTime _ReleaseDate;

        /// <summary>
        /// REM version release date
        /// </summary>
        public DateTime ReleaseDate { get { return _ReleaseDate; } }

		/// <summary>
        /// Constructor
        /// </summary>
        /// <param name="version">REM version number</param>
        public RemVersion(string version)
        {
            _VersionNumber = version;
            // Without a date, the date is MinValue, so a beta version built here never counts as
            // later than any cutoff.
            _ReleaseDate = DateTime.MinValue;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="version">REM version number</param>
        /// <param name="releaseDate">REM version release date</param>
        public RemVersion(string version, DateTime releaseDate)
        {
            _VersionNumber = version;
            _ReleaseDate = releaseDate;
        }

		/// <summary>
        /// Whether this version number is some BETA version
        /// </summary>
        /// <returns>True if this version is beta version</returns>
		public bool IsBeta()
        {
            // Beta is a string that starts with '.' or has exactly eight characters; null and
            // empty are not beta.
            return (_VersionNumber != null && 
                   ((_VersionNumber.Length > 0 && _VersionNumber[0] == '.') || _VersionNumber.Length == 8));
        }

        /// <summary>
        /// Text version of the REM version number
        /// </summary>
        /// <returns>Text version of the REM version number</returns>
        public override string ToString()
        {
            return _VersionNumber??string.Empty;
        }

        /// <summary>
        /// Whether this is equals to version
        /// </summary>
        /// <param name="version">A Remversion</param>
        /// <returns>True if this is equal to version, false otherwise</returns>
        public bool Equals(RemVersion version)
        {
            // Compares version strings only; release dates are ignored.
            return version._VersionNumber == _VersionNumber;
        }
	}
}
