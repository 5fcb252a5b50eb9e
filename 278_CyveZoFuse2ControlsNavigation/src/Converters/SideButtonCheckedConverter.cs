/*
 * Decides whether one side button (left, right or both) on the global bar shows as checked, from
 * seven bound values: the manual-selection flag, the both-sides flag, the limit flag, the current
 * environment options, the left and right environment IDs, and the button's side. A side counts as
 * active when its ID is positive and equals the current environment's ID. When the environment can
 * select sides, side availability gives a first answer and automatic selection then narrows it.
 * Otherwise only the side that alone holds the environment, or Both under the given flags, is
 * checked.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using System;
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse2.Controls.Navigation.Converters
{
    public class SideButtonCheckedConverter : IMultiValueConverter
    {
        /// <summary>
        /// Incoming: is this a manual selection, are both sides present in this environment, is it currently limited to single-sided selection, the current environment options, the environment IDs of the left and right sides, and the side that the button represents.
        /// Outgoing: true if the side represented by this button should be checked on the global bar, false otherwise.
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any missing or mistyped input yields unchecked rather than an exception, so an
            // incomplete binding just leaves the button clear.
            if (value == null || value.Length != 7 || !(value[0] is bool) ||
                !(value[1] is bool) || !(value[2] is bool) || !(value[3] is EnvironmentOptionsViewModel) || 
                !(value[4] is short) || !(value[5] is short) || !(value[6] is EarSide))
            {
                return false;
            }

            bool manualSelection = (bool)value[0];
            bool bothSides = (bool)value[1];
            bool isLimited = (bool)value[2];
            EnvironmentOptionsViewModel currentEnvOptions = value[3] as EnvironmentOptionsViewModel;
            if (currentEnvOptions == null) { return false; }

            short leftID = (short)value[4];
            short rightID = (short)value[5];
            EarSide side = (EarSide)value[6];

            // A positive ID marks a side as present; zero still passes the >= 0 availability
            // checks below, while a negative ID marks the side unavailable.
            bool leftPresent = leftID > 0;
            bool rightPresent = rightID > 0;

            bool leftActive = leftPresent && leftID == currentEnvOptions.EnvironmentId;
            bool rightActive = rightPresent && rightID == currentEnvOptions.EnvironmentId;

            bool isChecked = false;

            if(currentEnvOptions.CanSelectSides)
            {
                // Environment can select sides
                switch(side)
                {
                    case EarSide.Left:
                        isChecked = leftID >= 0 && currentEnvOptions.HasLeftSide;
                        // Manual selection keeps the availability result; automatic selection
                        // narrows it. For example, with leftID 3, rightID 5, environment 3 and no
                        // limit, Left is active and Right is not, so Left is checked, while all
                        // three terms of Right's test are false.
                        if (isChecked && !manualSelection)
                        {
                            // Under the limit, a single side is picked automatically only when the
                            // other side is unavailable.
                            if(isLimited) { isChecked = rightID < 0; }
                            else
                            {
                                isChecked = rightID < 0 || leftActive && !rightActive || rightPresent && !leftPresent;
                            }
                        }
                        break;
                    case EarSide.Right:
                        isChecked = rightID >= 0 && currentEnvOptions.HasRightSide;
                        if (isChecked && !manualSelection)
                        {
                            if(isLimited) { isChecked = leftID < 0; }
                            else
                            {
                                isChecked = leftID < 0 || !leftActive && rightActive || !rightPresent && leftPresent;
                            }
                        }
                        break;
                    case EarSide.Both:
                        isChecked = (leftID >= 0 && rightID >= 0) && (currentEnvOptions.HasLeftSide && currentEnvOptions.HasRightSide);
                        if (isChecked && !manualSelection)
                        {
                            // Automatic selection never checks Both when the both-sides flag is
                            // set. Without the limit, Both is checked only when both sides are
                            // active, since the ternary equals leftActive && rightActive.
                            if(bothSides) { isChecked = false; }
                            else
                            {
                                if (isLimited) { isChecked = (leftID > 0 && rightID > 0) || (leftID == rightID); }
                                else { isChecked = leftActive != rightActive ? false : leftActive; }
                            }
                        }
                        break;
                }
                return isChecked;
            }

            // Environment can't select sides.
            if(leftActive != rightActive)
            {
                // Without side selection, a button can be checked only when exactly one side holds
                // the current environment; if both or neither do, the method falls through to
                // false.
                switch (side)
                {
                    case EarSide.Left:
                        return leftActive && (manualSelection || !isLimited);
                    case EarSide.Right:
                        return rightActive && (manualSelection || !isLimited);
                    case EarSide.Both:
                        return manualSelection || (isLimited && !bothSides);
                }
            }

            return false;
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // ConvertBack throws, so the converter only suits one-way bindings.
            throw new NotImplementedException();
        }
    }
}
