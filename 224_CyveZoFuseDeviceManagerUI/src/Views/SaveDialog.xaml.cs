/*
 * Runs a save dialog: it builds a SaveViewModel from the controller, session, strings and save
 * options together with CloseCommand, and starts the save once the window has loaded. On close it
 * copies a ConnectionWindowResults result, if there is one, and then disposes the view model.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.Support;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.DeviceManager.UI.Views
{
    /// <summary>
    /// Interaction logic for SaveDialog.xaml
    /// </summary>
    public partial class SaveDialog : RoundedDialog
    {
        public static readonly DependencyProperty SaveViewModelProperty = DependencyProperty.Register(nameof(SaveViewModel), typeof(SaveViewModel), typeof(SaveDialog));
       
        private const string EXIT_BUTTON = "ExitButton";
                
        public ConnectionWindowResults ConnectionWindowResult { get; private set; }

        public SaveViewModel SaveViewModel
        {
            get { return (SaveViewModel)GetValue(SaveViewModelProperty); }
            set { SetValue(SaveViewModelProperty, value); }
        }

        /// <summary>
        /// Defaults to saving with DeviceSaveOptions.Both and no services.
        /// </summary>
        public SaveDialog()
            : this(null, null, null, DeviceSaveOptions.Both)
        {
        }       

        public SaveDialog(IFrameWorkController frameworkController, ISession session, IStringServiceManager stringService, DeviceSaveOptions options)
            : base(true, true)
        {
            InitializeComponent();
            SaveViewModel = new SaveViewModel(frameworkController, session, stringService, options, CloseCommand, null);
        }

        private void RoundedDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (SaveViewModel != null)
            {
                // The save starts on Loaded rather than in the constructor, so it only begins once
                // the window has loaded.
                SaveViewModel.StartSave();
            }
        }
        
        private void RoundedDialog_Closed(object sender, EventArgs e)
        {
            // Because of the type test, any other DialogResult value leaves ConnectionWindowResult
            // unset.
            if (DialogResult is ConnectionWindowResults)
            {
                ConnectionWindowResult = (ConnectionWindowResults)DialogResult;
            }

            // The result is captured before Dispose runs.
            this.Dispose();
        }

        /// <summary>
        /// Called from the Closed handler after the result has been captured.
        /// </summary>
        public void Dispose()
        {
            SaveViewModel.Dispose();
        }
    }
}
