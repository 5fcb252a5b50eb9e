namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The side of a hearing instrument, or of a communication channel to it.
    /// </summary>
    public enum Side
    {
        None = 0,
        Left = 1,
        Right = 2,
        Both = 3,
        Unknown = 4,
        Unspecified = 5,
        Other = 6,
        Paired = 7
    }
}
