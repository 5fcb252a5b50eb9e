namespace CyveZo.Fuse2.Controls.Support
{
    /// <summary>
    /// What a navigation item shows, which picks its template in the navigation bar.
    /// </summary>
    public enum NavigationDataType
    {
        Default,
        Battery,
        CyveZoToolBarMenu,
        EnvironmentOptions,
        EnvironmentType,
        ObjectSegment,
        SeparatorDefault,
        Toast
    }
}
