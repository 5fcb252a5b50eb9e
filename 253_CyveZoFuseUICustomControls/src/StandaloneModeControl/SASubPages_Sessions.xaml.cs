namespace CyveZo.Fuse.UI.CustomControls.StandaloneModeControl
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.StandaloneDomain;

    /// <summary>
    /// Interaction logic for SASubPages_Sessions.xaml
    /// </summary>
    public partial class SASubPages_Sessions : SASubPage
    {
        /// <summary>
        /// Local Strings
        /// </summary>
        private static class LocalStrings
        {
            public const string SessionNotes = "3691";
        }

        /// <summary>
        /// Stand-alone domain object
        /// </summary>
        private SADomain _saDomain = SADomain.Instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="SASubPages_Sessions" /> class.
        /// </summary>
        public SASubPages_Sessions()
        {
            // The local strings are registered before InitializeComponent runs.
            SADomain.Instance.AddStrings("SASubPage_Sessions", typeof(SASubPages_Sessions.LocalStrings));
            this.InitializeComponent();
        }

        /// <summary>
        /// Occurs when the currently selected session gets deleted.
        /// </summary>
        internal event EventHandler SessionDeletedEvent;
        
        /// <summary>
        /// Occurs when save button clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void bSave_Click(object sender, RoutedEventArgs e)
        {
            this._saDomain.CurrentPatient.Save();
        }

        /// <summary>
        /// Occurs when cancel button clicked
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            // Reload discards unsaved edits of the current session only, while Save works on the
            // whole patient.
            this._saDomain.CurrentPatient.CurrentSession.Reload();
        }

        /// <summary>
        /// Sessions the notes text box text changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void SessionNotesTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            // Empty or whitespace-only text does not call ShowData.
            if (!string.IsNullOrWhiteSpace(textBox.Text))
            {
                StandAloneModeControl.ShowData(textBox.DataContext as IStandaloneRecord);
            }
        }

        /// <summary>
        /// Called when [before notes text area focused].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyboardFocusChangedEventArgs"/> instance containing the event data.</param>
        private void OnBeforeFocused(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            SASession session = this._saDomain.CurrentPatient.CurrentSession;
            // With no current session there are no edits to protect, so focus is allowed to move.
            if (session is null)
            {
                return;
            }

            if (session.Equals(textBox.DataContext))
            {
                // Setting Handled here cancels the focus change. That happens only when this box
                // already has focus; otherwise focus moves into the current session's box with no
                // prompt.
                e.Handled = textBox.IsFocused;
                return;
            }

            // Unsaved edits in the current session must be resolved before focus moves to another
            // session. Yes saves them, No reloads to discard them, and Cancel marks the event
            // handled so the move is blocked and the user stays on the edited session.
            if (session.IsDirty)
            {
                switch (MessageBoxDialog.ShowGeneralMessage(SADomain.GetUIString("3678"), SADomain.GetUIString("3679"), MessageBoxButtonOptions.Yes | MessageBoxButtonOptions.No | MessageBoxButtonOptions.Cancel, DialogImages.Information))
                {
                    case MessageBoxButtonOptions.Yes:
                        session.Save();
                        break;
                    case MessageBoxButtonOptions.No:
                        session.Reload();
                        break;
                    case MessageBoxButtonOptions.Cancel:
                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Called when the context menu item clicked to delete the session
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data</param>
        private void cmDeleteSession_Click(object sender, RoutedEventArgs e)
        {
            // Listeners are told only when DeleteSessionMisc reports a deletion, so declined or
            // failed deletes raise nothing.
            if (StandAloneModeControl.DeleteSessionMisc())
            {
                this.OnSessionDeleted();
            }
        }

        /// <summary>
        /// Called when [session deleted].
        /// </summary>
        private void OnSessionDeleted()
        {
            if (SessionDeletedEvent != null)
            {
                // Subscribers get null event args.
                SessionDeletedEvent(this, null);
            }
        }
    }
}
