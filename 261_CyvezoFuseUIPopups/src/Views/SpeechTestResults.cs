/*
 * Shows speech test results in a rounded dialog, backed by a view model that the constructor
 * builds from the session, the string manager and the dialog's close command. Text edits mark the
 * view model dirty, and typed input goes to the view model for validation. On close, the view
 * model is disposed and the property is cleared.
 */
namespace Cyvezo.Fuse.UI.Popups.Views
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.UI.CustomWindows.DomainBase;
    using CyveZo.Fuse.UI.Popups.ViewModels;

    /// <summary>
    /// Interaction logic for SpeechTestResults.xaml
    /// </summary>
    public partial class SpeechTestResults : RoundedDialog
    {
        public static DependencyProperty SpeechTestResultsViewModelProperty =
            DependencyProperty.Register(
                "SpeechTestResultsViewModel",
                typeof(SpeechTestResultsViewModel),
                typeof(SpeechTestResults));

        public SpeechTestResultsViewModel SpeechTestResultsViewModel
        {
            // The "as" cast gives null while the property is unset or after it is cleared on
            // close, instead of throwing.
            get { return GetValue(SpeechTestResultsViewModelProperty) as SpeechTestResultsViewModel; }
            set { SetValue(SpeechTestResultsViewModelProperty, value); }
        }

        /// <param name="session">the session</param>
        /// <param name="strMgr">text manager</param>
        public SpeechTestResults(ISession session, IStringServiceManager strMgr, bool isDescriptionVisible = true)
        {
            InitializeComponent();

            // Hands the dialog's close command to the view model.
            SpeechTestResultsViewModel = new SpeechTestResultsViewModel(session, strMgr, CloseCommand);

            SpeechTestResultsViewModel.IsDescriptionVisible = isDescriptionVisible;

            Closing += OnSpeechTestResults_Closing;
            Closed += SpeechTestResults_Closed;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The null check covers edits after close; setting the flag only when it is false
            // avoids a write on every keystroke.
            if (null != SpeechTestResultsViewModel && false == SpeechTestResultsViewModel.IsDirty)
            {
                SpeechTestResultsViewModel.IsDirty = true;
            }
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The "as" cast passes null when the sender is not a TextBox.
            SpeechTestResultsViewModel.ValidateInputs(sender as TextBox, e);
        }

        private void OnSpeechTestResults_Closing(object sender, CancelEventArgs e)
        {
        }

        private void SpeechTestResults_Closed(object sender, EventArgs e)
        {
            if (null != SpeechTestResultsViewModel)
            {
                // Disposes first, then clears the property so later handlers see null.
                SpeechTestResultsViewModel.Dispose();
                SpeechTestResultsViewModel = null;
            }
        }
    }
}
