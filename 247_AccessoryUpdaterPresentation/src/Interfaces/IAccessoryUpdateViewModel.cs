/*
 * Contract for the accessory update view model: a Shaded flag, the initial accessory load, string
 * constant classes and a bindable command table.
 */
using System;
using CyveZo.Fuse.UI.Support.ViewModelSupport;

namespace AccessoryUpdater.Presentation.Interfaces
{
    public interface IAccessoryUpdateViewModel : IDisposable
    {
        bool Shaded { get; set; }
        void LoadInitialAccessory();
        void AddStrings(Type constantClass);
        BindableCommandHash Commands { get; }
    }
}
