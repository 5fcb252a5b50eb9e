/*
 * Gives window size limits from WPF SystemParameters for the primary screen, and forwards Windows
 * display-setting changes through its own static DisplaySettingsChanged event. The minimums aim at
 * 1024 by 768 and drop to the maximized work area only when that area is smaller. The maximums are
 * the maximized work area. Each getter reads SystemParameters anew, so subscribers can query again
 * after the event.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace CyveZo.Fuse.Common
{    
    /// <summary>
    /// This class provides window size limits based on the primary screen
    /// </summary>
    public static class WindowSizingHelper
    {
        private const double desiredMinHeight = 768;
        private const double desiredMinWidth = 1024;

        public static double MinimumWindowHeight
        {
            get
            {
                // For example, a 768-high screen whose maximized area is 728 gives 728, while a
                // 600-high screen still gives 768, which is larger than the screen.
                if (SystemParameters.PrimaryScreenHeight >= desiredMinHeight)
                {
                    if (SystemParameters.MaximizedPrimaryScreenHeight < desiredMinHeight)
                    {
                        return SystemParameters.MaximizedPrimaryScreenHeight;
                    }
                    return desiredMinHeight;
                }
                return desiredMinHeight;
            }
        }

        public static double MinimumWindowWidth
        {
            get
            {
                if (SystemParameters.PrimaryScreenWidth >= desiredMinWidth)
                {
                    if (SystemParameters.MaximizedPrimaryScreenWidth < desiredMinWidth)
                    {
                        return SystemParameters.MaximizedPrimaryScreenWidth;
                    }
                    return desiredMinWidth;
                }
                return desiredMinWidth;
            }
        }

        public static double MaximumWindowHeight
        {
            get
            {
                return SystemParameters.MaximizedPrimaryScreenHeight;
            }
        }

        public static double MaximumWindowWidth
        {
            get
            {
                return SystemParameters.MaximizedPrimaryScreenWidth;
            }
        }

        public static event EventHandler<EventArgs> DisplaySettingsChanged;

        /// <summary>
        /// This runs before the first use of any static member, including adding a
        /// DisplaySettingsChanged handler, so the system event is hooked once and stays hooked.
        /// </summary>
        static WindowSizingHelper()
        {
            // Subscribe to SystemEvents.DisplaySettingsChanged to find out whenever 
            // the settings are changed. OnDisplaySettingsChanged forwards the
            // notification to the subscribers of DisplaySettingsChanged.
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
        }

        private static void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            if(DisplaySettingsChanged != null)
            {
                DisplaySettingsChanged(sender, e);
            }
        }
    }
}
