namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Enumeration of all possible types of platforms. It is used by the <see cref="CyveZo.Ratatosk.Firmware.PlatformSelectorOutputs"/> parameter.
    /// </summary>
    public enum MechanicalPlatformType
    {
        /// <summary>
        /// Behind the ear (BTE) hearing aid type
        /// </summary>
        BehindTheEar = 0,
        /// <summary>
        /// Behind the ear (BTE) hearing aid with remote mic
        /// </summary>
        RemoteMic = 1,
        /// <summary>
        /// In the ear (ITE) hearing aid type
        /// </summary>
        InTheEar = 2,
    }
}
