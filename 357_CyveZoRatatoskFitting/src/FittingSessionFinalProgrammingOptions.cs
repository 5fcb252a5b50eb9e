namespace CyveZo.Ratatosk.Fitting
{
    /// <summary>
    /// Which side final programming writes.
    /// </summary>
    public class FittingSessionFinalProgrammingOptions
    {
        public FittingSessionFinalProgrammingOptions(Side side)
        {
            Side = side;
        }

        public Side Side { get; private set; }
    }
}
