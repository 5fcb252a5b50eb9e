using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Class for containing cached data from SISC/MSG
    /// </summary>
    public class DFSCachedData
    {
        /// <summary>
        /// Raw data from SISC
        /// </summary>
        public string RawDFSData { get; set; }

        /// <summary>
        /// Device serial number which should be for DSP
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Device serial number which should be for Receiver. Typically applicable to Behind the Ear devices.
        /// </summary>
        public string ReceiverSerialNumber { get; set; }

        /// <summary>
        /// Device Ear Side
        /// </summary>
        public EarSide Side { get; set; }

        /// <summary>
        /// Flag to indicate whether the SISC has MSG data available
        /// </summary>
        public bool HasMSGData { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public DFSCachedData()
        {
            // An explicit default so that a new instance says no MSG data and no known side until
            // it is filled in.
            HasMSGData = false;
            Side = EarSide.None;
        }
    }
}
