/*
 * Defines a per-side program wrapper with index, preset type and name, property and command
 * lookup, and command execution online or offline.
 */
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces
{
    public interface IProgramWrapper
    {
        EarSide Side { get; }
        int ProgramIndex { get; set; }
        ProgramPresetMode ProgramPresetType { get; set; }
        string Name { get; set; }
        void ClearDirty();
        bool PropertyExist(string propertyID);
        IPropertyWrapper GetProperty(string propertyID);
        bool CommandExist(string commandName);
        /// <summary>
        /// CommandExist lets callers test a name before executing; arguments are passed as an
        /// untyped params object array.
        /// </summary>
        Task<object> ExecuteCommandAsync(string commandName, params object[] parameters);
        Task<object> ExecuteCommandOffline(string commandName, params object[] parameters);
        void SetBLEDeviceBrandName(string brandName);
    }
}
