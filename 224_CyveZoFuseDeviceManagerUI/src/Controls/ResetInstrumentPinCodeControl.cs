/*
 * Reuses the inherited PIN code control unchanged, except that WPF looks up a default style keyed
 * to this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    public class ResetInstrumentPinCodeControl : ConnectionValidatePinCodeControl
    {
        static ResetInstrumentPinCodeControl()
        {
            // Without this override, the control would keep the default style key it inherits from
            // the base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResetInstrumentPinCodeControl),
                new FrameworkPropertyMetadata(typeof(ResetInstrumentPinCodeControl)));
        }
    }
}
