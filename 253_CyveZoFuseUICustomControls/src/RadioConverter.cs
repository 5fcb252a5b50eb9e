/*
 * A multi-value converter that turns an ear's ADL logging state into a checked flag. values[0]
 * names the ear as "Right" or "Left", and values[1] carries a WinADLLoggingState. The result is
 * true only when the ear's current state in the session matches the state inside values[1].
 * Missing input and exceptions are logged and produce false, and converting back is not supported.
 */
using System;
using System.Linq;
using System.Windows.Data;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.ADLEVFTCommon;
using System.Globalization;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class RadioConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                ADLLoggingStates ADLstate = ADLLoggingStates.Disabled;
                // Fewer than two values, or a null in either slot, logs an error and returns false
                // instead of throwing.
                if (values.Count() < 2 || values[0] == null || values[1] == null)
                {
                    CyveZo.Fuse.Support.Logger.LogData("ADL Log State Error!", false);
                    return false;
                }
                // Any text other than "Right" or "Left" leaves the state as Disabled. In that case
                // the result is true only when values[1] also holds Disabled.
                switch (values[0].ToString())
                {
                    case "Right":
                        ADLstate = GetADLState(EarSide.RIGHT_EAR);
                        break;

                    case "Left":
                        ADLstate = GetADLState(EarSide.LEFT_EAR);
                        break;
                }
                // If values[1] is not a WinADLLoggingState, the "as" cast gives null and the next
                // line throws. The catch block turns that into a logged false.
                WinADLLoggingState state = values[1] as WinADLLoggingState;
                ADLLoggingStates st = state.ADLState;
                // The two states are compared by their enum names rather than their numeric
                // values.
                if (ADLstate.ToString().Trim() == st.ToString().Trim())
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                CyveZo.Fuse.Support.Logger.LogData("ADL Log MultiValue Converter: " + e.Message, false);
                return false;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads the active product for the given side from the session singleton. If there is no
        /// product or it has no ADL, the method falls back to Disabled.
        /// </summary>
        public ADLLoggingStates GetADLState(EarSide side)
        {
            Domain.ActiveProduct ap = Domain.Session.Instance.GetActiveProduct(side);
            if (ap != null && ap.ADL != null)
            {
                return ap.ADL.LoggingState;
            }
            return ADLLoggingStates.Disabled;
        }

    }
}
