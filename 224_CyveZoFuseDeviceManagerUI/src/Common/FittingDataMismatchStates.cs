namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// Source of fitting data to use when the database and instrument disagree.
    /// </summary>
    public enum FittingDataMismatchStates
    {
        Database,
        Instrument,
        InitialFit,
        Copy
    }
}
