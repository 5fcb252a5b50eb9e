/*
 * Contract for writing a set of byte packets to a BLE characteristic as one batch within a
 * timeout, disposable by callers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.XPlatform.RemoteCommunication.JALVIVIK.BleExtensionsProvider
{
    public interface IBleExtensionsProvider : IDisposable
    {
        Task WriteCharacteristicBatch(IBleCharacteristic characteristic, IEnumerable<byte[]> values, 
            bool writeWithoutResponse, TimeSpan timeout);
    }
}
