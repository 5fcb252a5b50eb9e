/*
 * Holds the left and right hearing-device entities chosen during detection, and tells subscribers
 * through events about selection, refresh, connection preparation and binaural-error changes.
 * SelectDevice and UnSelectDevice are the only methods here that change the two side slots besides
 * the public setters; both flip the entity's selected flag and raise the matching event. Queries
 * such as IsBinaural, Devices and IsAnyDeviceConnected read those same two slots. DisposeAsync
 * disposes both entities and then drops every event subscriber, so events raised afterwards reach
 * no handler.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Markets.Products;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Web.Discovery.Models;

public class DetectionContext: IAsyncDisposable
{
    public event Action<IDeviceEntity>? DeviceSelected;
    public event Action<IDeviceEntity>? DeviceUnSelected;
    public event Action? Refresh;
    public event Func<Task>? PrepForConnectionRequested;
    public event Action? BinauralErrorsChanged;

    public List<CommunicationInterface> AllowedCommunicationInterfaces { get; }
    
    /// <summary>
    /// Backs GetBinauralErrors and SetBinauralErrors and is a separate list from the public
    /// BinauralErrors property, so writing one does not change the other.
    /// </summary>
    private List<DeviceError> _BinauralErrors = [];
    
    public CommunicationInterface CommunicationInterface { get; set; } = CommunicationInterface.NoahLinkWireless;

    public DeviceEntity? LeftDeviceEntity { get; set; }
    public DeviceEntity? RightDeviceEntity { get; set; }
    
    public List<ExpectedDevice> ExpectedDevices { get; } = [];

    /// <summary>
    /// Binaural errors encountered.
    /// </summary>
    public List<DeviceError> BinauralErrors { get; set; } = [];

    /// <summary>
    /// Initial communication interface device ID.
    /// </summary>
    public string? InitialCommunicationDeviceId { get; set; } = null;

    public DetectionContext()
    {
        // By default every interface returned by CommunicationInterface.List() is allowed.
        AllowedCommunicationInterfaces = CommunicationInterface.List();
    }
    
    public void SelectDevice(EarSide side, IDeviceEntity deviceEntity)
    {
        // For a monaural side, a device already connected in that slot keeps it: the new selection
        // is ignored and no event is raised.
        if (side.IsMonaural())
        {
            var device = GetDevice(side);
            if (device != null && device.IsConnected())
            {
                return;
            }
        }

        // Clears the slot first so the previous entity is deselected and DeviceUnSelected fires
        // before the new one is stored; for Both, this clears left and right.
        UnSelectDevice(side);

        switch (side)
        {
            case EarSide.Left:
                LeftDeviceEntity = deviceEntity as DeviceEntity;
                break;
            case EarSide.Right:
                RightDeviceEntity = deviceEntity as DeviceEntity;
                break;
            case EarSide.Both:
                // Both requires a DeviceEntityPair, whose halves fill the two slots.
                LeftDeviceEntity = (deviceEntity as DeviceEntityPair)!.Left;
                RightDeviceEntity = (deviceEntity as DeviceEntityPair)!.Right;
                break;
        }
        // For a pair, SetSelected marks both halves and DeviceSelected receives the pair itself,
        // not each side.
        deviceEntity.SetSelected(true);
        DeviceSelected?.Invoke(deviceEntity);
    }

    public void UnSelectDevice(EarSide side = EarSide.Both)
    {
        // A binaural side recurses into Left and then Right, so each side gets its own
        // DeviceUnSelected event.
        if (side.IsBinaural())
        {
            UnSelectDevice(EarSide.Left);
            UnSelectDevice(EarSide.Right);
            return;
        }
        // HasDevice checks the HearingDevice rather than the entity, so an entity whose
        // HearingDevice is null stays in its slot.
        if (HasDevice(side))
        {
            var device = GetDeviceEntity(side);

            // UI Stuff
            device!.SetSelected(false);

            // Events
            DeviceUnSelected?.Invoke(device);

            // Context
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

    public List<DeviceError> GetBinauralErrors()
    {
        return _BinauralErrors;
    }
    
    public void SetBinauralErrors(List<DeviceError> errors)
    {
        // Stores the caller's list reference as given, then notifies BinauralErrorsChanged.
        _BinauralErrors = errors;
        BinauralErrorsChanged?.Invoke();
    }

    public HearingDevice? GetDevice(EarSide side)
    {
        // Only Left and Right are accepted; Both or any other side throws ArgumentException, which
        // HasDevice and GetProduct then pass on.
        return side switch
        {
            EarSide.Left => LeftDeviceEntity?.HearingDevice,
            EarSide.Right => RightDeviceEntity?.HearingDevice,
            _ => throw new ArgumentException($"{side} is not valid", nameof(side))
        };
    }
    
    public Product? GetProduct(EarSide side)
    {
        return GetDevice(side)?.Product;
    }

    public DeviceEntity? GetDeviceEntity(EarSide side)
    {
        return side switch
        {
            EarSide.Left => LeftDeviceEntity,
            EarSide.Right => RightDeviceEntity,
            _ => throw new ArgumentException($"{side} is not valid", nameof(side))
        };
    }
    
    public bool HasDevice(EarSide side) {
        return GetDevice(side) != null;
    }
    
    public bool HasAnyDevice() {
        return LeftDeviceEntity != null || RightDeviceEntity != null;
    }
    
    public bool IsBinaural() {
        return LeftDeviceEntity != null && RightDeviceEntity != null;
    }

    public bool IsMonaural() {
        // XOR: true only when exactly one slot is filled; both empty or both filled give false.
        return LeftDeviceEntity != null ^ RightDeviceEntity != null;
    }

    public List<DeviceEntity> DeviceEntities() { 
        // Skips empty slots, so the result holds zero, one or two entries, left before right.
        return new List<DeviceEntity> { LeftDeviceEntity, RightDeviceEntity }
            .Where(device => device != null)
            .ToList()!;
    }
    
    public List<HearingDevice> Devices() { 
        // Maps entities one-to-one, so the count always matches DeviceEntities().
        return DeviceEntities().Select(device => device.HearingDevice).ToList()!;
    }
    
    public bool IsAnyDeviceConnected() { 
        return Devices().Any(device => device.IsConnected());
    }
    
    public async Task PrepForConnection()
    {
        // Awaiting a multicast Func<Task> awaits only the task returned by the last subscriber.
        if (PrepForConnectionRequested != null)
        {
            await PrepForConnectionRequested();
        }
    }
    
    public void RefreshAll()
    {
        Refresh?.Invoke();
    }
    
    public async ValueTask DisposeAsync()
    {
        // Left is disposed before Right; a missing side counts as already completed.
        await (LeftDeviceEntity?.DisposeAsync() ?? ValueTask.CompletedTask);
        await (RightDeviceEntity?.DisposeAsync() ?? ValueTask.CompletedTask);
        // Clearing the events after disposal releases the references to subscribers.
        DeviceSelected = null;
        DeviceUnSelected = null;
        Refresh = null;
        PrepForConnectionRequested = null;
        BinauralErrorsChanged = null;
    }
}
