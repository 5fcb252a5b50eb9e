namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// Read result per side; the name says whether one or both sides were expected and which side
    /// lacks data or read OK.
    /// </summary>
    public enum ReadStates
    {
        OneSideNoDataLeft,
        OneSideNoDataRight,
        BothSidesNoDataRight,
        BothSidesNoDataLeft,
        BothSidesNoDataBoth,
        OKBoth,
        OKRight,
        OKLeft,
        Unknown
    }
}
