/*
 * Base for commands aimed at one BLE device. Subclasses pass their CommandName upward and inherit
 * a DeviceId that callers set after construction.
 */
using System;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    public abstract class DeviceCommandBase : CommandBase
    {
        #region P R O P E R T I E S

        public Guid DeviceId { get; set; }

        #endregion

        #region C O N S T R U C T O R S

        protected DeviceCommandBase(CommandName commandType) : base(commandType)
        { }

        #endregion

        #region M E T H O D S

        public override string ToString()
        {
            // GetType().Name yields the concrete subclass name, so derived commands log correctly
            // without overriding this method.
            return $"{GetType().Name} (DeviceId: {DeviceId}), Id: {Id}";
        }

        #endregion

    }
}
