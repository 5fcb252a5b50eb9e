using CyveZo.Fuse.Common;
namespace CyveZo.Fuse.DomainSupport
{
    /// <summary>
    /// Class that caches data reloaded from the FM DB after user logs
    /// in and keeps it till user logout in case the FM data base is down.
    /// </summary>
    public class DFSCachedData
    {
        /// <summary>
        /// Raw data from the Repair table
        /// </summary>
        public string RawDFSData { get; set; }
        /// <summary>
        /// Serial number of the device cached data is about.
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// Ear side of the device cached device is about.
        /// </summary>
        public EarSide Side { get; set; }
        /// <summary>
        /// Indication of whether or not MSG data has been saved and can be used in the
        /// connected data kept for the repair.
        /// </summary>
        public bool HasMSGData { get; set; }
    }
}
