using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.TSG.ViewModels
{
    // The events an ear side raises to the TSG view model.
    public delegate void TsgEarSideCanSyncEventDelegate(EarSide earSide);
    public delegate void TsgEarSideSyncEventDelegate(SyncEventArgs args);
    public delegate void TsgWarning70dbEventDelegate();
    public delegate void TsgWarningCannotBeNegativeEventDelegate();
    public delegate void TsgIsStereoEventDelegate();

    /// <summary>
    /// Amplitude modulation levels; the names are the program's value ids of TSG.ModulationLevel.
    /// </summary>
    public enum AmplitudeModulationEnum
    {
        Off,
        Mild,
        Moderate,
        Strong,
    }
}
