namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Defines the available shift modes.
    /// </summary>
    public enum ShiftMode
    {
        /// <summary>
        /// No shift operation
        /// </summary>
        NoShift = 0x0,

        /// <summary>
        /// Right shift operation
        /// </summary>
        ShiftRightOnce = 0x1,

        /// <summary>
        /// Right shift operation
        /// </summary>
        ShiftRightTwice = 0x2,

        /// <summary>
        /// The only left shift. Codes 0 to 3 fill exactly two bits.
        /// </summary>
        ShiftLeftOnce = 0x3
    }
}
