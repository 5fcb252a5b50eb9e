namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    /// <summary>
    /// This struct encapsulates the information about a hearing instrument that is required
    /// for a REM SensationLevelMeasurement
    /// </summary>
    public struct HearingInstrument
    {
        /// <summary>
        /// Immutable aggregate: the coupler and battery are value types, so the struct holds its
        /// own copies of them.
        /// </summary>
        private readonly Coupler _Coupler;
        private readonly int _TypeId;
        private readonly int _SignalOutputId;
        private readonly int _TargetRuleNumber;
        private readonly Battery _Battery;

        /// <summary>
        /// The coupler used with this hearing instrument in the measurement
        /// </summary>
        public Coupler Coupler { get { return _Coupler; } }

        /// <summary>
        /// The type of the hearing instrument
        /// </summary>
        public int TypeId { get { return _TypeId; } }

        /// <summary>
        /// A number indicating the type of signal output used in the measurement
        /// </summary>
        public int SignalOutputId { get { return _SignalOutputId; } }

        /// <summary>
        /// A number indicating what target rule the instrument was using in
        /// the measurement
        /// </summary>
        public int TargetRuleNumber { get{ return _TargetRuleNumber;} }

        /// <summary>
        /// A struct encapsulating information about the battery of the hearing instrument
        /// that was used in this measurement
        /// </summary>
        public Battery Battery { get { return _Battery; } }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="coupler">The coupler used with this hearing instrument in the measurement</param>
        /// <param name="typeId">The type of the hearing instrument</param>
        /// <param name="signalOutputId">A number indicating the type of signal output used in the measurement</param>
        /// <param name="targetRuleNumber">A number indicating what target rule the instrument was using in the measurement</param>
        /// <param name="battery">A struct encapsulating information about the battery of the hearing instrument that was used in this measurement</param>
        public HearingInstrument(Coupler coupler, Battery battery, int typeId, int signalOutputId, int targetRuleNumber)
        {
            // The battery comes second in the parameters but is stored last; callers must pass
            // arguments in the parameter order.
            _Coupler = coupler;
            _TypeId = typeId;
            _SignalOutputId = signalOutputId;
            _TargetRuleNumber = targetRuleNumber;
            _Battery = battery;
        }
    }
}
