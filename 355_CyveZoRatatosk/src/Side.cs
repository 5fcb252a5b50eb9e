namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The side of a hearing instrument, or of a communication channel to it. Left and Right are
    /// 0 and 1, the indexes of the two I2C channels of a programmer.
    /// </summary>
    public enum Side
    {
        Left = 0,
        Right = 1,
        Both = 2,
        None = 3,
        Unknown = 4,
        Unspecified = 5,
        Other = 6,
        Paired = 7,
    }
}
