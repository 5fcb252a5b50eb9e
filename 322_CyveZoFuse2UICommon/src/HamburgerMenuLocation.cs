namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// All is 0 and the others are spaced by 100; values that sort or group by number depend on
    /// these gaps.
    /// </summary>
    public enum HamburgerMenuLocation
    {
        All,
        Patient = 100, // Client Location
        Instrument = 200, // Instrument Location
        Fitting = 300, // Fitting Location
        Help = 400, // Help Location
        Notifications = 500, // Notifications Location
        Other = 600 // Other Location
    }
}
