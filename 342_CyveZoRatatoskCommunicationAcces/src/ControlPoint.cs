/*
 * Wraps the control point characteristic of the accessory service and sends it a single-byte boot
 * command.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Accessories.Ble
{
    internal class ControlPoint
    {
        private readonly IBleCharacteristic _controlPointCharacteristic;

        public ControlPoint(IBleService accessoryService)
        {
            if (accessoryService == null)
                throw new ArgumentNullException("accessoryService");
            // Discovery runs synchronously here by blocking on the task's Result, so the
            // constructor waits until the lookup finishes.
            _controlPointCharacteristic = accessoryService.DiscoverCharacteristics(new Uuid[] {AccessoryUuids.ControlPointUuid}).Result.FirstOrDefault();
        }

        private const byte BootCommand = 0x09;

        /// <summary>
        /// The write payload is exactly one byte, BootCommand.
        /// </summary>
        public Task Boot()
        {
            return _controlPointCharacteristic.Write(new[] { BootCommand }, false);
        }
    }
}
