/*
 * Holds what the discovery screen knows about one detected instrument and chooses a template for
 * each stage of discovery. DiscoveredInstrument derives the ear the instrument was last paired to
 * from its device information. StartBeepTimer delays CanBeep: a DispatcherTimer started while
 * CanBeep is false sets it to true on its first tick and asks WPF to re-query command states.
 * DiscoveryTemplateSelector maps a boxed DiscoveryState to one of four assigned templates.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class DiscoveredInstrument
    {
        public DetectedDeviceInformation DeviceInfo { get; set; }
        public Product Product { get; set; }
        public bool CanBeep { get; set; }
        /// <summary>Whether the screen shows the instrument's binaural pairing.</summary>
        public bool CanShowPairedState { get; set; }

        /// <summary>
        /// Computed on each read from DeviceInfo, which must be set first because its
        /// NetworkPairedState is read directly.
        /// </summary>
        public EarSide PreProgrammedSide { get { return GetPreProgrammedSide(); } }

        /// <summary>
        /// Beep delays are in seconds; values outside MinBeepDelay to MaxBeepDelay fall back to
        /// DefaultBeepDelay.
        /// </summary>
        private const int DefaultBeepDelay = 5;
        private const int MaxBeepDelay = 10;
        private const int MinBeepDelay = 0;

        public void StartBeepTimer(int beepDelay)
        {
            // Once CanBeep is true no timer is started; each call made while it is false starts a
            // separate timer that fires once.
            if (!CanBeep)
            {
                DispatcherTimer dt = new DispatcherTimer();
                if (dt == null)
                {
                    return;
                }

                dt.Tick -= OnBeepTimerExpired;
                dt.Tick += OnBeepTimerExpired;
                // For example a delay of 12 or -1 becomes 5 seconds, while any value from 0
                // through 10 is used as given.
                dt.Interval = new TimeSpan(0, 0, 0, ValidateDelay(beepDelay));

                dt.Start();
            }
        }

        private int ValidateDelay(int beepDelay)
        {
            if (beepDelay < MinBeepDelay || beepDelay > MaxBeepDelay)
            {
                return DefaultBeepDelay;
            }
            else
            {
                return beepDelay;
            }
        }

        private EarSide GetPreProgrammedSide()
        {
            // determine in which ear the device was last paired
            DetectedDeviceInformation deviceInfo = DeviceInfo;
            // Left and Right map to a single ear; any other paired state is treated as both ears.
            switch (deviceInfo.NetworkPairedState)
            {
                case PairedState.Left:
                    {
                        return EarSide.LEFT_EAR;
                    }
                case PairedState.Right:
                    {
                        return EarSide.RIGHT_EAR;
                    }
                default:
                    {
                        return EarSide.BOTH_EARS;
                    }
            }
        }

        private void OnBeepTimerExpired(object sender, EventArgs e)
        {
            DispatcherTimer dt = sender as DispatcherTimer;
            if (dt == null)
            {
                return;
            }

            // Unhooking and stopping make the timer fire only once; the invalidate call makes WPF
            // re-evaluate CanExecute, so commands that depend on CanBeep can become enabled.
            dt.Tick -= OnBeepTimerExpired;
            dt.Stop();

            CanBeep = true;

            CommandManager.InvalidateRequerySuggested();
        }
    }

    public class DiscoveryTemplateSelector : DataTemplateSelector
    {
        public DataTemplate UndiscoveredTemplate { get; set; }
        public DataTemplate DiscoveringTemplate { get; set; }
        public DataTemplate DiscoveredTemplate { get; set; }
        public DataTemplate FailedTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A DiscoveryState value outside the four cases, or any other item, falls through to
            // null.
            if (item != null && item is DiscoveryState)
            {
                DiscoveryState discoveryState = (DiscoveryState)item;
                switch (discoveryState)
                {
                    case DiscoveryState.Undiscovered:
                        return UndiscoveredTemplate;
                    case DiscoveryState.Discovering:
                        return DiscoveringTemplate;
                    case DiscoveryState.Discovered:
                        return DiscoveredTemplate;
                    case DiscoveryState.Failed:
                        return FailedTemplate;
                }
            }

            return null;
        }
    }
}
