/*
 * Holds the left and right device entities chosen for an update and raises events when they
 * change. SelectDevice first clears the target side through UnSelectDevice, so DeviceUnSelected
 * fires for the old entity before DeviceSelected fires for the new one. For Both, the two slots
 * are filled from a DeviceEntityPair. The query helpers derive monaural and binaural state from
 * which slots are non-null, and Dispose drops subscribers and disposes both entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Fitting.Core.Interfaces.Models;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Web.FirmwareUpdate.Models;

public class UpdateContext : IDisposable
{
    public event Action<IDeviceEntity> DeviceSelected;
    public event Action<IDeviceEntity> DeviceUnSelected;
    public event Func<Task> PrepForConnectionRequested;

    public List<CommunicationInterface> AllowedCommunicationInterfaces { get; }
    public DeviceEntity LeftDeviceEntity { get; set; }
    public DeviceEntity RightDeviceEntity { get; set; }
    public string InitialCommunicationDeviceId { get; set; }
    public List<ExpectedDevice> ExpectedDevices { get; } = [];
    public CommunicationInterface CommunicationInterface { get; set; } = CommunicationInterface.NoahLinkWireless;

    public UpdateContext()
    {
        AllowedCommunicationInterfaces = CommunicationInterface.List();
    }

    public void SelectDevice(EarSide side, IDeviceEntity deviceEntity)
    {
        // A connected device on a single side silently blocks reselection; no connection check is
        // done for Both.
        var device = side.IsMonaural() ? GetDevice(side) : null;
        if (device is not null && device.IsConnected())
        {
            return;
        }

        UnSelectDevice(side);

        switch (side)
        {
            case EarSide.Left:
                // The as cast stores null for a non-DeviceEntity, yet SetSelected(true) below
                // still runs on the passed entity.
                LeftDeviceEntity = deviceEntity as DeviceEntity;
                break;
            case EarSide.Right:
                RightDeviceEntity = deviceEntity as DeviceEntity;
                break;
            case EarSide.Both:
                // For Both the entity must be a DeviceEntityPair, otherwise the cast gives null
                // and reading Left throws NullReferenceException.
                LeftDeviceEntity = (deviceEntity as DeviceEntityPair).Left;
                RightDeviceEntity = (deviceEntity as DeviceEntityPair).Right;
                break;
        }

        // The passed entity (the pair itself for Both) is the one marked and reported.
        deviceEntity.SetSelected(true);

        DeviceSelected?.Invoke(deviceEntity);
    }

    public void UnSelectDevice(EarSide side)
    {
        // A binaural side recurses into Left and Right, so each half is deselected and reported
        // separately.
        if (side.IsBinaural())
        {
            UnSelectDevice(EarSide.Left);
            UnSelectDevice(EarSide.Right);
            return;
        }

        // HasDevice checks the HearingDevice, so an entity whose HearingDevice is null stays in
        // its slot.
        if (HasDevice(side))
        {
            var deviceEntity = GetDeviceEntity(side);
            deviceEntity.SetSelected(false);
            DeviceUnSelected?.Invoke(deviceEntity);

            switch (side)
            {
                case EarSide.Left:
                    LeftDeviceEntity = null;
                    break;
                case EarSide.Right:
                    RightDeviceEntity = null;
                    break;
            }
        }
    }

    public HearingDevice GetDevice(EarSide side)
    {
        // Only Left and Right are valid; any other side throws.
        return side switch
        {
            EarSide.Left => LeftDeviceEntity?.HearingDevice,
            EarSide.Right => RightDeviceEntity?.HearingDevice,
            _ => throw new ArgumentException($"{side} is not valid", nameof(side))
        };
    }

    public Markets.Products.Product GetProduct(EarSide side)
    {
        return GetDevice(side)?.Product;
    }

    public DeviceEntity GetDeviceEntity(EarSide side)
    {
        return side switch
        {
            EarSide.Left => LeftDeviceEntity,
            EarSide.Right => RightDeviceEntity,
            _ => throw new ArgumentException($"{side} is not valid", nameof(side))
        };
    }

    public bool HasDevice(EarSide side)
    {
        return GetDevice(side) is not null;
    }

    public bool HasAnyDevice()
    {
        return LeftDeviceEntity is not null || RightDeviceEntity is not null;
    }

    public bool IsBinaural()
    {
        return LeftDeviceEntity is not null && RightDeviceEntity is not null;
    }

    public bool IsMonaural()
    {
        // XOR is true only when exactly one slot is filled; both filled or neither gives false.
        return LeftDeviceEntity is not null ^ RightDeviceEntity is not null;
    }

    public List<DeviceEntity> DeviceEntities()
    {
        // Left comes before Right, and empty slots are dropped.
        return new List<DeviceEntity>
        {
            LeftDeviceEntity,
            RightDeviceEntity
        }.Where(device => device is not null).ToList();
    }

    public List<HearingDevice> Devices()
    {
        return DeviceEntities().Select(device => device.HearingDevice).ToList();
    }

    public bool IsAnyDeviceConnected()
    {
        return Devices().Any(device => device.IsConnected());
    }

    public async Task PrepForConnection()
    {
        if (PrepForConnectionRequested is not null)
        {
            // Invoking a multicast Func<Task> runs every handler but returns only the last
            // handler's task, so only that one is awaited.
            await PrepForConnectionRequested();
        }
    }

    public void Dispose()
    {
        // Subscribers are released without raising DeviceUnSelected, and the entities are then
        // disposed while still held in their slots.
        DeviceSelected = null;
        DeviceUnSelected = null;
        PrepForConnectionRequested = null;

        LeftDeviceEntity?.Dispose();
        RightDeviceEntity?.Dispose();
    }
}
