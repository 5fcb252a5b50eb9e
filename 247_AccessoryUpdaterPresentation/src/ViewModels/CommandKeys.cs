/*
 * Keys under which view models register commands; the accessory update view model uses Exit,
 * Update and Restore.
 */
namespace AccessoryUpdater.Presentation.ViewModels
{
    internal static class CommandKeys
    {
        public const string Exit                           = "Exit";
        public const string Update                         = "Update";
        public const string Restore                        = "Restore";
        public const string WebUpdate = "WebUpdate";
    }
}
