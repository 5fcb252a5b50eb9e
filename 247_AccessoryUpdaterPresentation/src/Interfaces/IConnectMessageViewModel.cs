/*
 * Contract for the connect message view model: supported accessory names to display, commands
 * added by key, and string constant classes.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using System.Windows.Input;

namespace AccessoryUpdater.Presentation.Interfaces
{
    public interface IConnectMessageViewModel
    {
        IEnumerable<ObjectName> SupportedAccessories { get; }
        void AddCommand(string key, ICommand command);
        void AddStrings(Type constantClass);
    }
}
