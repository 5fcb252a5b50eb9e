namespace CyveZo.XPlatform.HardwareExtensions
{
    /// <summary>
    /// Defines the transducer side
    /// </summary>
    public enum TransducerSide : byte
    {
        /// <summary>
        /// Right transducer side
        /// </summary>
        Right = 0,

        /// <summary>
        /// Left transducer side
        /// </summary>
        Left = 1,

        /// <summary>
        /// Transducer which is not assigned to a side
        /// </summary>
        Unassigned = 2,
    }
}
