/*
 * Holds one toggle switch view model, created through the extended controls factory and exposed
 * for binding.
 */
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Presentation;

namespace CyveZo.Fuse2.Patient.Models;
public class ObjectToggleSwitchItemViewModel : BaseViewModel
{
    private IObjectToggleSwitchViewModel _ToggleSwitch;

    #region Properties

    public IObjectToggleSwitchViewModel ToggleSwitch
    {
        get => _ToggleSwitch;
        private set => SetProperty(ref _ToggleSwitch, value);
    }

    #endregion

    public ObjectToggleSwitchItemViewModel(IControlsExtendedFactory controlsExtendedFactory) 
    {
        // A null factory leaves ToggleSwitch null instead of throwing.
        ToggleSwitch = controlsExtendedFactory?.CreateObjectToggleSwitchViewModel();
    }
}
