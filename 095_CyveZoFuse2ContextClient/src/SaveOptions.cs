namespace CyveZo.Fuse2.ContextClient;

/// <summary>
/// Define options to use when saving data to the database or HIs.
/// </summary>
[Flags]
public enum SaveOptions
{
    /// <summary>
    /// These are combinable bits, so Database | Instrument equals 3 and means saving to both.
    /// </summary>
    None = 0,
    Database = 1,
    Instrument = 2,
}
