namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    /// <summary>
    /// This struct encapsulates information about a RealEar device's battery
    /// </summary>
    public struct Battery
    {
        /// <summary>
        /// Readonly fields with getter-only properties make the struct immutable; a default
        /// instance has every value zero.
        /// </summary>
        private readonly int _TypeId;
        private readonly int _Voltage;
        private readonly int _Impedance;

        /// <summary>
        /// An id number that indicates the type of the battery
        /// </summary>
        public int TypeId { get { return _TypeId; } }

        /// <summary>
        /// The voltage of the battery
        /// </summary>
        public int Voltage { get { return _Voltage; } }

        /// <summary>
        /// The impedance of the battery
        /// </summary>
        public int Impedance { get { return _Impedance; } }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="type">An id number that indicates the type of the battery</param>
        /// <param name="voltage">The voltage of the battery</param>
        /// <param name="impedance">The impedance of the battery</param>
        public Battery(int type, int voltage, int impedance)
        {
            // Plain copies with no range check, so any id, voltage or impedance is accepted as
            // given.
            _TypeId = type;
            _Voltage = voltage;
            _Impedance = impedance;
        }
    }
}
