/*
 * Holds the selected accessory and the current update state, and raises events so subscribers
 * learn of selection changes, clearing, loading completion and update-state changes. Selecting
 * first unselects the previous entity, so its selected flag is reset instead of two entities
 * staying flagged. Only ClearSelected also resets the update state, and Dispose detaches just the
 * selection and unselection handlers.
 */
using System;
using DRANOZA.Web.AccessoryUpdater.Models;

namespace DRANOZA.Web.AccessoryUpdater.Models;

/// <summary>
/// Update context class is between the frontend and the communication
/// </summary>
public class UpdaterContext : IDisposable
{

    public event Action? AccessorySelected;
    public event Action? AccessoryUnSelected;
    public event Action? ClearSelectedAccessory;
    public event Action? IsLoadingDone;

    public event Action<UpdateState>? UpdateStateChanged;

    public AccessoryEntity? SelectedAccessoryEntity { get; set; }
    public UpdateState UpdateState { get; private set; } = UpdateState.None;


    /// <summary>
    /// Selects a device and set the selected property
    /// </summary>
    /// <param name="accessoryEntity"></param>
    public void SelectDevice(AccessoryEntity accessoryEntity)
    {
        // The old entity's flag is cleared and AccessoryUnSelected fires before the new selection
        // is raised.
        UnSelectDevice();
        accessoryEntity.SetSelected(true);
        SelectedAccessoryEntity = accessoryEntity;
        AccessorySelected?.Invoke();
    }

    /// <summary>
    /// Unselect the current selected device and set the selected property
    /// </summary>
    public void UnSelectDevice()
    {
        // When nothing is selected this does nothing, so AccessoryUnSelected fires only for a real
        // deselection.
        if (SelectedAccessoryEntity != null)
        {
            SelectedAccessoryEntity.SetSelected(false);
            AccessoryUnSelected?.Invoke();
            SelectedAccessoryEntity = null;
        }
    }

    public void ClearSelected()
    {
        // Resets the update state without raising UpdateStateChanged, and raises
        // ClearSelectedAccessory rather than AccessoryUnSelected.
        UpdateState = UpdateState.None;
        SelectedAccessoryEntity?.SetSelected(false);
        SelectedAccessoryEntity = null;
        ClearSelectedAccessory?.Invoke();
    }

    public void SetIsLoadingDone()
    {
        IsLoadingDone?.Invoke();
    }

    public bool HasAnyAccessory()
    {
        return SelectedAccessoryEntity != null;
    }

    public void SetUpdateState(UpdateState updateState)
    {
        UpdateState = updateState;
        UpdateStateChanged?.Invoke(updateState);
    }

    public void Dispose()
    {
        AccessorySelected = null;
        AccessoryUnSelected = null;
    }
}
