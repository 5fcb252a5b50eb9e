using System;
using System.Configuration;
using System.Windows;

namespace AccessoryUpdater.Presentation
{
    /// <summary>
    /// Class for user settings
    /// </summary>
    public class UserSettings : ApplicationSettingsBase
    {

        /// <summary>
        /// The default pixels a window is placed from the left and top of the containing screen.
        /// </summary>
        private const int MaxDistanceFromEdge = 30;

        /// <summary>
        /// Sets the default setting for the window top position from the edge of the screen.
        /// </summary>
        private const double DefaultTopPosition = 50;

        /// <summary>
        /// The default setting for the window left position from the edge of the screen.
        /// </summary>
        private const double DefaultLeftPosition = 100;

        /// <summary>
        /// Gets or sets the application window top position.
        /// </summary>
        /// <value> The window top position. </value>
        [UserScopedSettingAttribute]
        [DefaultSettingValue("50.0")]
        public Double MainWindowTop
        {
            // Falls back to 50 when the stored value is missing, not a double, not above zero, or
            // too close to the bottom edge.
            get
            {
                try
                {
                    Double topPosition = (Double)this["mainWindowTop"];
                    // The position must be at least 30 pixels inside the primary screen; for
                    // example, with a height of 1040, values from 1010 upward are rejected.
                    if (topPosition > 0 && topPosition < SystemParameters.FullPrimaryScreenHeight - MaxDistanceFromEdge)
                    {
                        return topPosition;
                    }
                    
                    return DefaultTopPosition;
                }
                catch
                {
                    // Any read or cast failure returns the default instead of failing the window.
                    return DefaultTopPosition;
                }

            }
            set
            {
                this["mainWindowTop"] = value;
            }
        }

      
        /// <summary>
        /// Gets or sets the application window left position.
        /// </summary>
        /// <value> The window left position. </value>
        [UserScopedSettingAttribute]
        [DefaultSettingValue("100.0")]
        public Double MainWindowLeft
        {
            // Uses the same rule as MainWindowTop, but against the screen width and with a default
            // of 100.
            get
            {
                try
                {
                    Double leftPosition = (Double)this["mainWindowLeft"];
                    // Only the primary screen is checked, so a position on another monitor to the
                    // right is reset.
                    if (leftPosition > 0 && leftPosition < SystemParameters.FullPrimaryScreenWidth - MaxDistanceFromEdge)
                    {
                        return leftPosition;
                    }

                    return DefaultLeftPosition;
                }
                catch
                {
                    return DefaultLeftPosition;
                }
            }
            set
            {
                this["mainWindowLeft"] = value;
            }
        }

    }
}
