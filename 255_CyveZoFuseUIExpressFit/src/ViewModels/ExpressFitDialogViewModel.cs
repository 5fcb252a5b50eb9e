/*
 * Wraps the inner express-fit view model so a dialog window can bind to it, and copies three
 * values from the inner connection dialog view model into its own dependency properties. Those
 * values are the button mode, a localized base title and, in the DFS state, the DFS view's own
 * title appended to that base title. The constructor builds the inner view model first, then
 * watches three properties through DependencyPropertyDescriptor.AddValueChanged, and only then
 * loads strings and sets the first title. Each handler reads the current value from the inner
 * objects rather than from its event arguments. Dispose removes the watchers, because a descriptor
 * keeps a reference to each handler until it is removed.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomWindows.DomainBase.Common;
using CyveZo.Fuse.UI.Support;
using System;
using System.ComponentModel;
using System.Windows;

namespace CyveZo.Fuse.UI.ExpressFit.ViewModels
{
    public class ExpressFitDialogViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Holds OKCancel until the connection dialog's button mode first changes; from then on
        /// UpdateWindowButtonMode keeps the two equal.
        /// </summary>
        public static readonly DependencyProperty ButtonModeProperty = DependencyProperty.Register("ButtonMode", typeof(ButtonModes), typeof(ExpressFitDialogViewModel), new PropertyMetadata(ButtonModes.OKCancel));
        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register("WindowTitle", typeof(ObjectName), typeof(ExpressFitDialogViewModel));
        public static readonly DependencyProperty ExpressFitViewModelProperty = DependencyProperty.Register("ExpressFitViewModel", typeof(ExpressFitViewModel), typeof(ExpressFitDialogViewModel));

        /// <summary>
        /// Kept so that Dispose can call RemoveValueChanged on the same descriptor and source
        /// object that InitializeViewModels subscribed to.
        /// </summary>
        private DependencyPropertyDescriptor _ButtonModeDescriptor;
        private DependencyPropertyDescriptor _DFSWindowTitleDescriptor;
        private DependencyPropertyDescriptor _CurrentConnectionViewModelStateParameterDescriptor;

        /// <summary>
        /// Holds the string IDs that GetString looks up at run time; AddStrings registers the class
        /// by type before the first lookup.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string ExpressFit = "4151";
        }

        /// <summary>
        /// Each entry pairs a key with a ready ObjectName, so the designer can show a title without
        /// a string service.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> ExpressFit             = new Tuple<string, ObjectName>("ExpressFit", new ObjectName(-1, "Express Fit"));
        }
        public ButtonModes ButtonMode
        {
            set { SetValue(ButtonModeProperty, value); }
            get { return (ButtonModes)GetValue(ButtonModeProperty); }
        }

        public ObjectName WindowTitle
        {
            get { return (ObjectName)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }

        public ExpressFitViewModel ExpressFitViewModel
        {
            get { return (ExpressFitViewModel)GetValue(ExpressFitViewModelProperty); }
            set { SetValue(ExpressFitViewModelProperty, value); }
        }

        /// <summary>
        /// Parameterless form for designers and XAML. Every service is null, and the window state
        /// and power band default to the full express-fit window with all bands.
        /// </summary>
        public ExpressFitDialogViewModel() : this((ISession)null, (IFrameWorkController)null, (IConfigMan)null, (IStringServiceManager)null, ExpressFitWindowState.ExpressFitFull, PowerBands.All, (DelegateCommand)null, false)
        {
        }

        public ExpressFitDialogViewModel(
            ISession session, IFrameWorkController frameworkController, IConfigMan configMan, IStringServiceManager stringService,
            ExpressFitWindowState expressFitWindowState, PowerBands powerBands, DelegateCommand closeCommand, bool showCommDevice) : base(stringService, closeCommand)
        {
            // Runs before the strings are loaded, so the inner view model and its watchers exist
            // before WindowTitle is first set below.
            InitializeViewModels(session, frameworkController, configMan, stringService, expressFitWindowState, powerBands, closeCommand, showCommDevice);

            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }
        }

        private void InitializeViewModels(ISession session, IFrameWorkController frameworkController, IConfigMan configMan, IStringServiceManager stringService, 
                                          ExpressFitWindowState expressFitWindowState, PowerBands powerBand, DelegateCommand closeCommand, bool showCommDevice)
        {
            ExpressFitViewModel = new ExpressFitViewModel(session, frameworkController, configMan, stringService, expressFitWindowState, powerBand, closeCommand, showCommDevice);

            // Each descriptor is resolved for its declaring type and then bound to one instance. A
            // null link anywhere in the chain skips that subscription, and the matching handler
            // never fires.
            _ButtonModeDescriptor = DependencyPropertyDescriptor.FromProperty(ConnectionDialogViewModel.ButtonModeProperty, typeof(ConnectionDialogViewModel));
            if (_ButtonModeDescriptor != null && ExpressFitViewModel != null && ExpressFitViewModel.ConnectionDialogViewModel != null)
            {
                _ButtonModeDescriptor.AddValueChanged(ExpressFitViewModel.ConnectionDialogViewModel, UpdateWindowButtonMode);
            }

            _DFSWindowTitleDescriptor = DependencyPropertyDescriptor.FromProperty(ConnectionDFSViewModel.WindowTitleProperty, typeof(ConnectionDFSViewModel));
            if (_DFSWindowTitleDescriptor != null && ExpressFitViewModel != null && ExpressFitViewModel.ConnectionDialogViewModel != null && ExpressFitViewModel.ConnectionDialogViewModel.ConnectionDFSViewModel != null)
            {
                // The DFS title lives one level deeper, on the DFS child of the connection dialog,
                // so this subscription needs the extra null check.
                _DFSWindowTitleDescriptor.AddValueChanged(ExpressFitViewModel.ConnectionDialogViewModel.ConnectionDFSViewModel, UpdateDFSWindowTitle);
            }

            _CurrentConnectionViewModelStateParameterDescriptor = DependencyPropertyDescriptor.FromProperty(ConnectionDialogViewModel.CurrentConnectionViewModelStateParameterProperty, typeof(ConnectionDialogViewModel));
            if (_CurrentConnectionViewModelStateParameterDescriptor != null && ExpressFitViewModel != null && ExpressFitViewModel.ConnectionDialogViewModel != null)
            {
                _CurrentConnectionViewModelStateParameterDescriptor.AddValueChanged(ExpressFitViewModel.ConnectionDialogViewModel, UpdateCurrentConnectionViewModelStateParameter);
            }
        }

        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
            WindowTitle = GetString(RunTimeStringIDs.ExpressFit);
        }

        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
            WindowTitle = DesignTimeStringIDs.ExpressFit.Item2;
        }

        /// <summary>
        /// Makes the window's buttons follow the current connection step by copying the connection
        /// dialog's ButtonMode.
        /// </summary>
        private void UpdateWindowButtonMode(object sender, EventArgs args)
        {
            if (ExpressFitViewModel != null && ExpressFitViewModel.ConnectionDialogViewModel != null)
            {
                ButtonMode = ExpressFitViewModel.ConnectionDialogViewModel.ButtonMode;
            }
        }

        private void UpdateDFSWindowTitle(object sender, EventArgs args)
        {
            // Starts again from the plain localized title each time, so a DFS suffix is never
            // appended twice.
            WindowTitle = GetString(RunTimeStringIDs.ExpressFit);

            // The suffix is added only while the connection state is DFS. The string forms of both
            // titles are joined with a space; if the DFS title's string is empty, Trim removes the
            // trailing space and the result equals the base title.
            if (ExpressFitViewModel != null && ExpressFitViewModel.ConnectionDialogViewModel != null && ExpressFitViewModel.ConnectionDialogViewModel.ConnectionDFSViewModel != null && 
                ExpressFitViewModel.ConnectionDialogViewModel.CurrentConnectionViewModelStateParameter.ConnectionState == ConnectionViewModelStates.DFS)
            {
                WindowTitle = new ObjectName(-1, (WindowTitle + " " + ExpressFitViewModel.ConnectionDialogViewModel.ConnectionDFSViewModel.WindowTitle).Trim());
            }
        }

        /// <summary>
        /// Any change of connection state resets the title to the plain one, which drops the DFS
        /// suffix. The suffix returns only when the DFS title itself changes while the state is
        /// DFS.
        /// </summary>
        private void UpdateCurrentConnectionViewModelStateParameter(object sender, EventArgs args)
        {
            WindowTitle = GetString(RunTimeStringIDs.ExpressFit);
        }

        /// <summary>
        /// Declared with new, so it hides the base member. It passes the window's
        /// animation-finished signal on to the connection dialog view model when one exists.
        /// </summary>
        internal new void AnimationCompleted()
        {
            if (ExpressFitViewModel != null && ExpressFitViewModel.ConnectionDialogViewModel != null)
            {
                ExpressFitViewModel.ConnectionDialogViewModel.AnimationCompleted();
            }
        }

        /// <summary>
        /// Declared with new, so a call through a BaseViewModel reference reaches only the base
        /// method, while calls through this type or IDisposable reach this one. The watchers are
        /// removed before the inner view model is disposed, because their sources are reached
        /// through it.
        /// </summary>
        public new void Dispose()
        {
            if (_ButtonModeDescriptor != null && ExpressFitViewModel != null && ExpressFitViewModel.ConnectionDialogViewModel != null)
            {
                _ButtonModeDescriptor.RemoveValueChanged(ExpressFitViewModel.ConnectionDialogViewModel, UpdateWindowButtonMode);
            }

            if (_DFSWindowTitleDescriptor != null && ExpressFitViewModel != null && ExpressFitViewModel.ConnectionDialogViewModel != null && ExpressFitViewModel.ConnectionDialogViewModel.ConnectionDFSViewModel != null)
            {
                _DFSWindowTitleDescriptor.RemoveValueChanged(ExpressFitViewModel.ConnectionDialogViewModel.ConnectionDFSViewModel, UpdateDFSWindowTitle);
            }

            if (_CurrentConnectionViewModelStateParameterDescriptor != null && ExpressFitViewModel != null && ExpressFitViewModel.ConnectionDialogViewModel != null)
            {
                _CurrentConnectionViewModelStateParameterDescriptor.RemoveValueChanged(ExpressFitViewModel.ConnectionDialogViewModel, UpdateCurrentConnectionViewModelStateParameter);
            }

            ExpressFitViewModel.Dispose();
            base.Dispose();
        }
    }
}
