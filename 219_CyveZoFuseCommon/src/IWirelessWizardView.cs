/*
 * Defines a wireless wizard window exposing the left and right detected devices, which may be
 * null, an Effect for the main window, a close callback, and a Show that returns a communication
 * status.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;

namespace CyveZo.Fuse.Common
{
    public interface IWirelessWizardView : IWindow
    {
        #region Properties

        bool IsShown { get; }
        DetectedDeviceInformation? LeftDevice { get; }
        DetectedDeviceInformation? RightDevice { get; }  

        Effect EffectOnMainWindow { get; set; }

        Action OnWindowClosed { get; set; }

        #endregion

        #region Methods

        CommunicationStatusMessage Show();

        #endregion
    }
}
