using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    /// <summary>
    /// This struct encapsulates information about a coupler used in a measurement
    /// </summary>
	public struct Coupler
	{
        /// <summary>
        /// Both fields are set once in the constructor, so a coupler never changes after it is
        /// built.
        /// </summary>
        private readonly IntegerBool _UseRealEarCoupler;
        private readonly int _CouplerTypeId;

        /// <summary>
        /// A flag specifying whether we are using RealEar's coupler to make
        /// the measurement
        /// </summary>
        public IntegerBool UseRealEarCoupler { get { return _UseRealEarCoupler; } }

        /// <summary>
        /// An id number that indicates the type of the coupler
        /// </summary>
        public int CouplerTypeId { get { return _CouplerTypeId; } }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="useRealEarCoupler">A flag specifying whether we are using RealEar's coupler to make the measurement</param>
        /// <param name="couplerTypeId">An id number that indicates the type of the coupler</param>
        public Coupler ( IntegerBool useRealEarCoupler, int couplerTypeId)
        {
            // The flag and id are stored unchecked; a default Coupler holds the default
            // IntegerBool and type id zero.
            _UseRealEarCoupler = useRealEarCoupler;
            _CouplerTypeId = couplerTypeId;
        }
	}
}
