/*
 * Contract for starting a web-based updater with a single call.
 */
namespace AccessoryUpdater.Presentation.Interfaces
{
    public interface IWebUpdateLauncher
    {
        void StartWebUpdater();
    }
}
