namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// None is the zero value, so an unset rounding field truncates.
    /// </summary>
    public enum RoundMode
    {
        /// <summary>
        /// No round off. It will truncate.
        /// </summary>
        None = 0,

        /// <summary>
        /// Normal round off. Positive numbers are rounded up and negative numbers down.
        /// </summary>
        Normal = 1,
    }
}
