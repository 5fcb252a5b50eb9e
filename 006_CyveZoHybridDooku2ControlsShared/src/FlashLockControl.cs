/*
 * Sets and queries the external flash write protection of a device. It uses firmware events and
 * variables when direct memory access is granted, and GATT commands over BLE otherwise.
 * SetFlashWriteProtect maps the request to an event/command pair, sends it, waits one second and
 * returns the status read back by GetWriteProtectionStatus. The BLE status read is asynchronous:
 * GetBleWriteProtectionState subscribes DataReceived, writes a request and blocks on
 * _readRequestDone until the handler stores the decoded status. The chosen characteristic names
 * sit in static fields shared by all instances.
 */
using System;
using System.Linq;
using System.Threading;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
public class FlashLockControl : BlackboardComponent
    {
        /// <summary>
        /// Reset to NotLocked before each BLE request, written by DataReceived, and returned once
        /// the wait ends.
        /// </summary>
        FlashWriteProtectStatus _flashProtectionStatus;
        /// <summary>
        /// Time in ms to wait for the lock command's reply notification. Timeout below is the
        /// separate wait for the status reply.
        /// </summary>
        static readonly int DfuCommandTimeOut = 10000;
        static string _gattCharacteristicNotify = "";
        static string _gattCharacteristicCommand = "";
        const int Timeout = 10000; // ms

        /// <summary>
        /// Starts unsignalled. It is reset before each status request and set by DataReceived when
        /// the matching reply arrives.
        /// </summary>
        readonly ManualResetEvent _readRequestDone = new ManualResetEvent(false);

    [SharedCommand]
    public FlashWriteProtectStatus SetFlashWriteProtect(Channel channel, FlashWriteProtectCommand flashWriteProtectCommand)
    {
        OsEventHandlerShared.SharedEvents sharedEvents;
        OsEventHandlerShared.DfuCommands dfuCommand;

        // Any value outside the three commands throws before anything is sent.
        switch (flashWriteProtectCommand)
        {
            case FlashWriteProtectCommand.UnLock:
                sharedEvents = OsEventHandlerShared.SharedEvents.FlashUnlock;
                dfuCommand = OsEventHandlerShared.DfuCommands.FlashUnlock;
                break;
            case FlashWriteProtectCommand.Lock:
                sharedEvents = OsEventHandlerShared.SharedEvents.FlashLock;
                dfuCommand = OsEventHandlerShared.DfuCommands.FlashLock;
                break;
            case FlashWriteProtectCommand.LockPermanent:
                sharedEvents = OsEventHandlerShared.SharedEvents.FlashLockPermanent;
                dfuCommand = OsEventHandlerShared.DfuCommands.FlashLockPermanent;
                break;
            default:
                throw new ArgumentOutOfRangeException("flashWriteProtectCommand", flashWriteProtectCommand, null);
        }

        if (channel.IsDirectMemoryAccessGranted)
        {
            Blackboard.Commands.SharedExecuteEventWithParameter(channel, sharedEvents, 0, 1000);
        }
        else
        {
            CallLockCommand(channel, (short)dfuCommand);
        }

        // Waits a fixed second before reading back. The returned value is the status the device
        // reports afterwards, not the requested state.
        Thread.Sleep(1000);
        return GetWriteProtectionStatus(channel);
    }

    [SharedCommand]
    public FlashWriteProtectStatus GetWriteProtectionStatus(Channel channel)
    {
        var fprotect = channel.IsDirectMemoryAccessGranted 
                           ? GetDirectAccessWriteProtectionState(channel) 
                           : GetBleWriteProtectionState(channel);
        return fprotect;
    }

    static void CallLockCommand(Channel channel, short lockCommand)
    {
        var device = channel.Device as Ratatosk.Communication.IBluetoothLowEnergyDevice;
        if (device == null)
        {
            throw new BlackboardException("DirectMemoryAccess is not granted but Device is not a Ble!");
        }

        // Service mode uses the HDI notify/command pair, and any other mode uses the DFU pair.
        _gattCharacteristicNotify = device.GetConnectedNode(channel.Side).Mode == Ratatosk.FittingNetworkNodeMode.Service ?
            HdiServiceCharacteristics.HdiNotify : BleDfuCharacteristics.DfuNotify;

        _gattCharacteristicCommand = device.GetConnectedNode(channel.Side).Mode == Ratatosk.FittingNetworkNodeMode.Service ?
            HdiServiceCharacteristics.HdiCommand : BleDfuCharacteristics.DfuCommand;

        // Sends the command as a two-byte short and waits up to DfuCommandTimeOut ms for the given
        // four-byte reply on the notify characteristic.
        OsEventHandlerShared.WriteGattAndAwait(channel, _gattCharacteristicCommand, BitConverter.GetBytes(lockCommand),
            _gattCharacteristicNotify, new byte[] {0x20, 0x00, 0x00, 0x00}, DfuCommandTimeOut);
    }
    
    FlashWriteProtectStatus GetDirectAccessWriteProtectionState(Channel channel)
    {
        var varExtFlashStatus = Blackboard.Firmware.Variables["osExtFlashStatusRegister"];
        varExtFlashStatus.Read(channel);

        var value = (short[])varExtFlashStatus.Value;
        // Any of bits 0x001C marks a lock, and only then is 0x0080 checked for a permanent lock.
        // Example: 0x009C gives LockedPermanent, 0x0004 gives Locked, and 0x0080 alone gives
        // NotLocked.
        if ((short)(value[0] & 0x001C) > 0)
        {
            if ((short)(value[0] & 0x0080) != 0)
            {
                return FlashWriteProtectStatus.LockedPermanent;
            }
            return FlashWriteProtectStatus.Locked;
        }
        return FlashWriteProtectStatus.NotLocked;
    }

    FlashWriteProtectStatus GetBleWriteProtectionState(Channel channel)
    {
        var device = channel.Device as Ratatosk.Communication.IBluetoothLowEnergyDevice;
        if (device == null)
        {
            throw new BlackboardException("DirectMemoryAccess is not granted but Device is not a Ble!");
        }

        _gattCharacteristicNotify = device.GetConnectedNode(channel.Side).Mode == Ratatosk.FittingNetworkNodeMode.Service ?
            HdiServiceCharacteristics.HdiNotify : BleDfuCharacteristics.DfuNotify;

        _gattCharacteristicCommand = device.GetConnectedNode(channel.Side).Mode == Ratatosk.FittingNetworkNodeMode.Service ?
            HdiServiceCharacteristics.HdiCommand : BleDfuCharacteristics.DfuCommand;

        _flashProtectionStatus = FlashWriteProtectStatus.NotLocked;
        // Subscribing and resetting the event before the write means a quick reply cannot be
        // missed or answered by an earlier signal.
        channel.SubscribeNotification(_gattCharacteristicNotify, DataReceived);
        _readRequestDone.Reset();
        try
        {
            // Request code 13 is the only reply code DataReceived accepts.
            channel.WriteGatt(_gattCharacteristicCommand, BitConverter.GetBytes((short)13));

            if (!_readRequestDone.WaitOne(Timeout))
            {
                throw new BlackboardException("Timeout for reading FlashLock-status over BLE");
            }
        }
        finally
        {
            // Runs even after a timeout, so the handler is always removed.
            channel.UnsubscribeNotification(_gattCharacteristicNotify, DataReceived);
        }
        return _flashProtectionStatus;
    }

    void DataReceived(object sender, BleNotificationEventArgs args)
    {
        var dt = args.Value.ToArray();
        // The reply carries the echoed command as an int16 at byte 2. Other notifications are
        // ignored and do not end the wait.
        var cmd = BitConverter.ToInt16(dt, 2);
        if (cmd != 13)
        {
            return;
        }
        
        // Status int16 at byte 4: 0 gives NotLocked, 1 gives Locked, and any other value gives
        // LockedPermanent.
        if (BitConverter.ToInt16(dt, 4) == 0)
        {
            _flashProtectionStatus = FlashWriteProtectStatus.NotLocked;
        }
        else
        {
            if (BitConverter.ToInt16(dt, 4) == 1)
            {
                _flashProtectionStatus = FlashWriteProtectStatus.Locked;
            }
            else
            {
                _flashProtectionStatus = FlashWriteProtectStatus.LockedPermanent;
            }
        }

        _readRequestDone.Set();
    }
    }
}
