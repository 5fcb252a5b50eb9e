namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// Describes type of the align error
    /// </summary>
    [Serializable]
    public enum AlignProgramsErrorType
    {
        /// <summary>
        /// Property is not present on target side
        /// </summary>
        MissingPropertyAtTarget,

        /// <summary>
        /// Property types differ on the two sides
        /// </summary>
        PropertyTypesDiffer
    }
}
