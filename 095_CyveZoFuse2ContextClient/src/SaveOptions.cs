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
    /// <summary>
    /// The save's DFS calibration step first (SaveInvoker.BeginSave's default).
    /// </summary>
    SaveDfsCalibration = 4,
    /// <summary>
    /// A cloud save allowed with instruments connected, or without (read by the save flow's InitiateSaveSuperState).
    /// </summary>
    SaveInstrumentCloud = 8,
    SaveClientCloud = 16,
}
