/*
 * Wraps a CPD GATT characteristic and exposes its capability flags plus read, write and
 * notification calls, along with the Uuid given at construction. If an operation fails while the
 * owning device reports it is disconnected, a NotConnectedException naming the calling method is
 * thrown with the original exception as its inner exception; otherwise the original exception is
 * rethrown.
 */
using System;
using System.Runtime.CompilerServices;
using Nibelung.CPD;
using CyveZo.XPlatform.Ble.Contracts.Exceptions;
using GATT = Nibelung.CPD.GATT;
using Device = Nibelung.CPD.Device;
using Uuid = CyveZo.XPlatform.Ble.Contracts.Uuid;

namespace CyveZo.Ratatosk.Communication.FittingDongleDriver.Internals
{
    internal class CpdCharacteristic
    {
        readonly GATT.ICharacteristic _characteristic;

        public bool CanNotify
        {
            get { return _characteristic.CanNotify; }
        }

        public bool CanWrite
        {
            get { return _characteristic.CanWrite; }
        }

        public bool CanRead
        {
            get { return _characteristic.CanRead; }
        }

        public bool CanIndicate
        {
            get { return _characteristic.CanIndicate; }
        }

        /// <summary>
        /// Supplied by the creator (CpdService resolves it through UuidStore) rather than read from
        /// the wrapped characteristic.
        /// </summary>
        public Uuid Uuid { get; }

        public CpdCharacteristic(GATT.ICharacteristic characteristic, Uuid uuid)
        {
            _characteristic = characteristic;
            Uuid = uuid;
        }

        public void EnableNotification(Device.NotificationCallback callback)
        {
            try
            {
                _characteristic.EnableNotification(callback);
            }
            catch (Exception ex)
            {
                // If the device is still connected, this returns and the following throw; rethrows
                // the original exception with its stack trace unchanged.
                ThrowIfNotConnected(ex);
                throw;
            }
        }

        public void WriteValueWithoutResponse(byte[] value)
        {
            try
            {
                _characteristic.WriteValueWithoutResponse(value);
            }
            catch (Exception ex)
            {
                ThrowIfNotConnected(ex);
                throw;
            }
        }

        public void WriteValue(byte[] value)
        {
            try
            {
                _characteristic.WriteValue(value);
            }
            catch (Exception ex)
            {
                ThrowIfNotConnected(ex);
                throw;
            }
        }

        public GATT.GattValue ReadValue()
        {
            try
            {
                return _characteristic.ReadValue();
            }
            catch (Exception ex)
            {
                ThrowIfNotConnected(ex);
                throw;
            }
        }

        /// <summary>
        /// The connection is checked only after an operation has failed. CallerMemberName fills in
        /// the calling method, so a failed WriteValue on a disconnected device reads "Device
        /// disconnected during WriteValue".
        /// </summary>
        void ThrowIfNotConnected(Exception exception, [CallerMemberName] string operation = null)
        {
            if (!_characteristic.Service.Device.IsConnected)
            {
                throw new NotConnectedException($"Device disconnected during {operation}", exception);
            }
        }

        public override string ToString()
        {
            return $"Uuid={Uuid}";
        }
    }
}
