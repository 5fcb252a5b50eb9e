/*
 * A menu item that carries a toggle-switch view model from the supplied factory and keeps it in
 * step with the item. Setting Command or IsChecked stores the value through the base property,
 * then copies it onto the switch. The switch is its own command parameter, and title presses leave
 * the menu open.
 */
using CyveZo.Fuse3.Controls.Extended.Interfaces;

namespace CyveZo.Fuse2.UICommon;

public class CyveZoToggleSwitchMenuItem : CyveZoToolTipMenuItem
{
    public override System.Windows.Input.ICommand? Command
    {
        get
        {
            return base.Command;
        }

        set
        {
            base.Command = value;
            ToggleSwitch.Command = base.Command;
        }
    }

    public override bool IsChecked
    {
        get
        {
            return base.IsChecked;
        }
        set
        {
            base.IsChecked = value;
            ToggleSwitch.IsChecked = base.IsChecked;
        }
    }

    public IObjectToggleSwitchViewModel ToggleSwitch { get; private set; }

    public CyveZoToggleSwitchMenuItem(IControlsExtendedFactory controlsExtendedFactory) : base()
    {
        CloseOnTitlePress = false;

        ToggleSwitch = controlsExtendedFactory?.CreateObjectToggleSwitchViewModel()!;

        ToggleSwitch.CommandParameter = ToggleSwitch;
    }
}
