/*
 * Declares a progress event that reports a fitting-system event id with its percent complete.
 */
namespace CyveZo.Fuse.Common
{
    public delegate void ProgressHandler(FittingSystemEvents CallbackID, double PctComplete);

    public interface IProgress
    {
        event ProgressHandler ProgressEvent;
    }
}
