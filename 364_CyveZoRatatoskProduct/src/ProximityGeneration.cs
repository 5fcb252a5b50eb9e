namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Possible Proximity HW generations
    /// </summary>
    public enum ProximityGeneration : byte
    {
        /// <summary>
        /// No SPU sensitive functionality in HW
        /// </summary>
        Proximity2 = 0,

        /// <summary>
        /// SPU sensitive functionality in HW
        /// </summary>
        Proximity3,


    }
}
