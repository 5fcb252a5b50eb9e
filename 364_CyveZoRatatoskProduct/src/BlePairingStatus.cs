namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// Describes the pairing option of a device
    /// </summary>
    [Serializable]
    public enum BlePairingStatus
    {
        /// <summary>
        /// The device is not paired 
        /// </summary>
        Unpaired, 
        
        /// <summary>
        /// The device is paired with any device of an appropriate kind
        /// </summary>
        Paired, 

        /// <summary>
        /// The device is paired to the newest device of an appropriate kind
        /// </summary>
        NewestPaired
    }
}
