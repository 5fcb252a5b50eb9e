namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// Stages to perform
    /// </summary>
    [Serializable]
    public enum Stages
    {
        /// <summary>
        /// Default stages to perform
        /// </summary>
        Default = 0,

        /// <summary>
        /// DSP platform stages
        /// </summary>
        DspPlatform = 1,

        /// <summary>
        /// Algorithm stages
        /// </summary>
        Algorithm = 2,

        /// <summary>
        /// Analog acoustic stages
        /// </summary>
        ElectroAcustic = 3,

        /// <summary>
        /// FDI acoustic stages
        /// </summary>
        ElectroAcusticFDI = 4,

        /// <summary>
        /// Fitting Software stages
        /// </summary>
        FittingSoftware = 5,

        /// <summary>
        /// Production stages
        /// </summary>
        Production = 6,
    }
}
