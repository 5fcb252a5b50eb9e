namespace Cyvezo.Fuse2.Instruments.ViewModels.Interfaces
{
    /// <summary>
    /// View model of the RestoreInstrumentView; the view takes it as its data context.
    /// </summary>
    public interface IRestoreInstrumentViewModel
    {
    }
}
