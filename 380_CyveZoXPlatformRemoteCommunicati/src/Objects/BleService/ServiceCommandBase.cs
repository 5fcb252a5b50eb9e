using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleService
{
    /// <summary>
    /// A command for one GATT service of a device.
    /// </summary>
    public abstract class ServiceCommandBase : DeviceCommandBase
    {
        protected ServiceCommandBase(CommandName commandType)
            : base(commandType)
        {
        }

        public Uuid ServiceId { get; set; }
    }
}
