namespace CyveZo.Ratatosk.Fitting
{
    /// <summary>
    /// Which side to boot, and how.
    /// </summary>
    public class FittingSessionBootDeviceOptions
    {
        public FittingSessionBootDeviceOptions(Side side, BootType bootType)
        {
            Side = side;
            BootType = bootType;
        }

        public Side Side { get; private set; }

        public BootType BootType { get; private set; }
    }
}
