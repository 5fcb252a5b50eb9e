using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.FittingDataSerializable.Filter.Interfaces
{
    /// <summary>
    /// Contains the technology-based filter
    /// </summary>
    public interface IFilterSerializable
    {
        /// <summary>
        /// The algorithm package ID for the device
        /// </summary>
        public string AlgoPackage { get; set; }

        /// <summary>
        /// An ID to differentiate different filters
        /// to accomodate different technologies
        /// </summary>
        public string FormFactorFilterString { get; set; }

        /// <summary>
        /// Receiver bandwidth lower limit
        /// </summary>
        public long lBR { get; set; }

        /// <summary>
        /// Receiver bandwidth upper limit
        /// </summary>
        public long lEV { get; set; }

        /// <summary>
        /// Held as a long like the receiver bandwidth limits beside it, and carried through
        /// unchanged with the rest of the filter.
        /// </summary>
        public long lPP { get; set; }

        /// <summary>
        /// Indicates if the filter uses a runtime filter or a direct numeric value
        /// </summary>
        public TBWRunTimeFilter RuntimeFilter { get; set; }
    }
}
