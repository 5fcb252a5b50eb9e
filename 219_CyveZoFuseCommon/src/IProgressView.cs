/*
 * Defines a progress window: a title, message, text and an integer value to display, font size and
 * image column width, toggles for the cancel button, message, bar and image, and Show, Hide, Close
 * and ReShow to control visibility.
 */
using System;

namespace CyveZo.Fuse.Common
{
    public interface IProgressView : IWindow
    {
        #region Properties

        /// <summary>
        /// A settable delegate property, not an event, so assigning it replaces any handler already
        /// set rather than adding one.
        /// </summary>
        EventHandler OnProcessCancelledHandler { get; set; }

        // Returns True when the Grid for showing the progress is being displayed
        bool IsShown { get; }

        object ProgressTitle { get; set; }
        object ProgressMessage { get; set; }
        object ProgressText { get; set; }
        int ProgressValue { get; set; }
        int ProgressTextFontSize { get; set; }
        bool CanCancel { get; set; }
        bool ShowCancel { get; set; }
        bool ShowProgressMessage { get; set; }
        bool ShowProgressBar { get; set; }
        bool ShowProgressImage { get; set; }
        double ProgressImageColumnWidth { get; set; }

        #endregion

        #region Methods

        void Show();
        void Hide();
        void Close();
        void ReShow();

        #endregion
    }
}
