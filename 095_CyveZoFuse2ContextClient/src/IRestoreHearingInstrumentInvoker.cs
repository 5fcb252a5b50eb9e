namespace CyveZo.Fuse2.ContextClient;

/// <summary>
/// Contract for restoring instrument settings from storage.
/// </summary>
public interface IRestoreHearingInstrumentInvoker
{
    /// <summary>
    /// Restore instruments from storage.
    /// </summary>
    Task RestoreInstruments();
}
