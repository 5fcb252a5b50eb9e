namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// Selects whether measurement is run manually or through the wizard.
    /// </summary>
    public enum MeasurementType
    {
        Manual,

        /// <summary>
        /// Wizard to set measurement and settings.
        /// </summary>
        Guided,
    }
}
