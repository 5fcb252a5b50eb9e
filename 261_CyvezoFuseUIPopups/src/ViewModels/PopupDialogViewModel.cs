/*
 * Hosts one of several popup dialogs by picking a child view model from a PopupDialogs value.
 * InitializeViewModel shifts CurrentPopup into PreviousPopup, sets the button and resize modes,
 * and stores the matching child in PopupBaseViewModel. CreateWindowTitleCallback then watches the
 * child's WindowTitle dependency property so that UpdateWindowTitle copies it into this
 * WindowTitle, once at once and again on each change. RevertChanges forwards to the child. Dispose
 * detaches the title listener, disposes the child and sets CurrentPopup back to None.
 */
using System;
using System.ComponentModel;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomWindows.DomainBase.Common;
using CyveZo.Fuse.UI.Support;
using Cyvezo.Fuse.UI.Popups.ViewModels;

namespace CyveZo.Fuse.UI.Popups.ViewModels
{
    public class PopupDialogViewModel : PopupBaseViewModel
    {
        #region DependencyProperty Declaration

        /// <summary>
        /// Signature for UpdatePopupState handlers, which receive the popup kind now shown.
        /// </summary>
        public delegate void UpdatePopupStateEvent(PopupDialogs popupDialog);

        /// <summary>
        /// Until a child supplies a title, the title is an ObjectName built from -1L and an empty
        /// string.
        /// </summary>
        public static readonly DependencyProperty WindowTitleProperty =
            DependencyProperty.Register(nameof(WindowTitle), typeof(ObjectName), typeof(PopupBaseViewModel),
                new PropertyMetadata(new ObjectName(-1L, string.Empty)));

        public static readonly DependencyProperty ButtonModeProperty = DependencyProperty.Register(
            nameof(ButtonMode), typeof(ButtonModes), typeof(PopupBaseViewModel),
            new PropertyMetadata(ButtonModes.None));

        public static readonly DependencyProperty ResizeModeProperty = DependencyProperty.Register(
            nameof(ResizeMode), typeof(ResizeModes), typeof(PopupBaseViewModel),
            new PropertyMetadata(ResizeModes.NoResize));

        public static readonly DependencyProperty PreviousPopupProperty = DependencyProperty.Register(
            nameof(PreviousPopup), typeof(PopupDialogs), typeof(PopupBaseViewModel),
            new PropertyMetadata(PopupDialogs.None));

        public static readonly DependencyProperty CurrentPopupProperty = DependencyProperty.Register(
            nameof(CurrentPopup), typeof(PopupDialogs), typeof(PopupBaseViewModel),
            new PropertyMetadata(PopupDialogs.None));

        /// <summary>
        /// Holds the child view model for the active popup; with no default metadata it is null
        /// until InitializeViewModel assigns one.
        /// </summary>
        public static readonly DependencyProperty PopupBaseViewModelProperty =
            DependencyProperty.Register(nameof(PopupBaseViewModel), typeof(PopupBaseViewModel),
                typeof(PopupBaseViewModel));

        #endregion

        #region Private Variables

        /// <summary>
        /// Descriptor currently listening to the child's WindowTitle, kept so the handler can be
        /// detached before a new child is watched and on Dispose.
        /// </summary>
        private DependencyPropertyDescriptor _WindowTitleDescriptor;

        #endregion

        #region Properties

        public ObjectName WindowTitle
        {
            get => (ObjectName)GetValue(WindowTitleProperty);
            set => SetValue(WindowTitleProperty, value);
        }

        public ButtonModes ButtonMode
        {
            get => (ButtonModes)GetValue(ButtonModeProperty);
            set => SetValue(ButtonModeProperty, value);
        }

        public ResizeModes ResizeMode
        {
            get => (ResizeModes)GetValue(ResizeModeProperty);
            set => SetValue(ResizeModeProperty, value);
        }

        public PopupDialogs PreviousPopup
        {
            get => (PopupDialogs)GetValue(PreviousPopupProperty);
            set => SetValue(PreviousPopupProperty, value);
        }

        public PopupDialogs CurrentPopup
        {
            get => (PopupDialogs)GetValue(CurrentPopupProperty);
            set => SetValue(CurrentPopupProperty, value);
        }

        public PopupBaseViewModel PopupBaseViewModel
        {
            get => (PopupBaseViewModel)GetValue(PopupBaseViewModelProperty);
            set => SetValue(PopupBaseViewModelProperty, value);
        }

        public event UpdatePopupStateEvent UpdatePopupState;

        #endregion

        #region Constructor

        /// <summary>
        /// Passes nulls and None, so a child is created here only in design mode (see the None case
        /// in InitializeViewModel); at run time the instance has no child.
        /// </summary>
        public PopupDialogViewModel() : this(null, null, null, null, PopupDialogs.None)
        {
        }

        /// <summary>
        /// Only the string service and close command go to the base; the rest reach the child
        /// through InitializeViewModel once the empty design and run-time hooks have run.
        /// </summary>
        public PopupDialogViewModel(ISession session, IFrameWorkController frameworkController,
            IStringServiceManager stringService, DelegateCommand closeCommand, PopupDialogs popup) : base(stringService,
            closeCommand)
        {
            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }

            InitializeViewModel(session, frameworkController, stringService, closeCommand, popup);
        }

        #endregion

        #region Private Methods

        private void InitializeRunTimeFields()
        {
            //Intentionally Blank
        }

        private void InitializeDesignFields()
        {
            //Intentionally Blank
        }

        private void InitializeViewModel(ISession session, IFrameWorkController frameworkController,
            IStringServiceManager stringService, DelegateCommand closeCommand, PopupDialogs popup)
        {
            // During construction CurrentPopup still holds its default None, so PreviousPopup
            // becomes None on the first call.
            PreviousPopup = CurrentPopup;
            CurrentPopup = popup;

            // A value with no case here leaves ButtonMode, ResizeMode and the child unchanged, and
            // no title listener is attached.
            switch (popup)
            {
                case PopupDialogs.None:
                    // Outside design mode, None creates no child, so the title and revert calls do
                    // nothing.
                    if (IsInDesignMode)
                    {
                        PopupBaseViewModel = new PhysicalPropertiesViewModel(session, stringService, closeCommand, null,
                            null, ConfigMan.Instance);
                    }

                    break;
                case PopupDialogs.AutoRelate:
                    ButtonMode = ButtonModes.OKCancel;
                    ResizeMode = ResizeModes.NoResize;

                    PopupBaseViewModel = new AutoRelateViewModel(session, stringService, closeCommand);

                    CreateWindowTitleCallback(AutoRelateViewModel.WindowTitleProperty, typeof(AutoRelateViewModel));
                    break;
                case PopupDialogs.ExperienceLevel:
                case PopupDialogs.InSituRecalculate:
                case PopupDialogs.FrequentEnvironments:
                case PopupDialogs.TargetMultiplyer:
                    // FrequentEnvironments gets a single Ok button and the other three get
                    // OK/Cancel; the popup value is passed to OptionsViewModel so one class can
                    // serve all four.
                    ButtonMode = popup == PopupDialogs.FrequentEnvironments ? ButtonModes.Ok : ButtonModes.OKCancel;
                    ResizeMode = ResizeModes.NoResize;

                    PopupBaseViewModel = new OptionsViewModel(session, stringService, closeCommand, popup);

                    CreateWindowTitleCallback(OptionsViewModel.WindowTitleProperty, typeof(OptionsViewModel));
                    break;
                case PopupDialogs.PhysicalProperties:
                    ButtonMode = ButtonModes.OKCancel;
                    ResizeMode = ResizeModes.NoResize;

                    PopupBaseViewModel = new PhysicalPropertiesViewModel(session, stringService, closeCommand, null,
                        null, ConfigMan.Instance);

                    CreateWindowTitleCallback(PhysicalPropertiesViewModel.WindowTitleProperty,
                        typeof(PhysicalPropertiesViewModel));
                    break;
                case PopupDialogs.ManageProgramNames:
                    ButtonMode = ButtonModes.OKCancel;
                    ResizeMode = ResizeModes.NoResize;

                    PopupBaseViewModel = new ManageProgramNamesViewModel(session, stringService, closeCommand);

                    CreateWindowTitleCallback(ManageProgramNamesViewModel.WindowTitleProperty,
                        typeof(ManageProgramNamesViewModel));
                    break;
                case PopupDialogs.ConnectionHelp:
                    ButtonMode = ButtonModes.OKCancel;
                    ResizeMode = ResizeModes.NoResize;

                    PopupBaseViewModel = new ConnectionHelpViewModel(session, stringService, closeCommand);

                    CreateWindowTitleCallback(ConnectionHelpViewModel.WindowTitleProperty,
                        typeof(ConnectionHelpViewModel));
                    break;
            }

            // Raised after the child and title are set, so handlers see the final CurrentPopup.
            UpdatePopupState?.Invoke(CurrentPopup);
        }

        private void CreateWindowTitleCallback(DependencyProperty dependencyProperty, Type type)
        {
            // Without a child there is nothing to watch, and the title stays as it is.
            if (PopupBaseViewModel == null) return;

            // Detaching the old listener first stops a previous child from pushing its title into
            // this instance and from staying referenced by the handler.
            if (null != _WindowTitleDescriptor)
            {
                _WindowTitleDescriptor.RemoveValueChanged(PopupBaseViewModel, UpdateWindowTitle);
                _WindowTitleDescriptor = null;
            }

            // The descriptor is resolved for the given child type, and AddValueChanged reports
            // changes of that property on this child instance only.
            _WindowTitleDescriptor = DependencyPropertyDescriptor.FromProperty(dependencyProperty, type);
            _WindowTitleDescriptor.AddValueChanged(PopupBaseViewModel, UpdateWindowTitle);

            // AddValueChanged reports only later changes, so the current child title is copied
            // once here.
            UpdateWindowTitle(this, EventArgs.Empty);
        }

        private void UpdateWindowTitle(object sender, EventArgs args)
        {
            if (PopupBaseViewModel == null) return;

            // The is-checks guard against a child whose type does not fit CurrentPopup; in that
            // case the title is left unchanged instead of throwing.
            switch (CurrentPopup)
            {
                case PopupDialogs.AutoRelate:
                    if (!(PopupBaseViewModel is AutoRelateViewModel autoRelateViewModel)) break;
                    WindowTitle = autoRelateViewModel.WindowTitle;
                    break;
                case PopupDialogs.ExperienceLevel:
                case PopupDialogs.InSituRecalculate:
                case PopupDialogs.TargetMultiplyer:
                case PopupDialogs.FrequentEnvironments:
                    if (!(PopupBaseViewModel is OptionsViewModel optionsViewModel)) break;
                    WindowTitle = optionsViewModel.WindowTitle;
                    break;
                case PopupDialogs.PhysicalProperties:
                    if (!(PopupBaseViewModel is PhysicalPropertiesViewModel physicalPropertiesViewModel)) break;
                    WindowTitle = physicalPropertiesViewModel.WindowTitle;
                    break;
                case PopupDialogs.ManageProgramNames:
                    if (!(PopupBaseViewModel is ManageProgramNamesViewModel programNamesViewModel)) break;
                    WindowTitle = programNamesViewModel.WindowTitle;
                    break;
                case PopupDialogs.ConnectionHelp:
                    if (!(PopupBaseViewModel is ConnectionHelpViewModel connectionHelpViewModel)) break;
                    WindowTitle = connectionHelpViewModel.WindowTitle;
                    break;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void AnimationCompleted()
        {
        }

        public override void RevertChanges()
        {
            PopupBaseViewModel?.RevertChanges();
        }

        public override void Dispose()
        {
            // Records the popup being closed before CurrentPopup is reset to None.
            PreviousPopup = CurrentPopup;
            CurrentPopup = PopupDialogs.None;

            if (null != _WindowTitleDescriptor)
            {
                _WindowTitleDescriptor.RemoveValueChanged(PopupBaseViewModel, UpdateWindowTitle);
            }

            // Nulling the child after disposing it makes later RevertChanges calls no-ops and
            // makes UpdateWindowTitle return early.
            if (PopupBaseViewModel != null)
            {
                PopupBaseViewModel.Dispose();
                PopupBaseViewModel = null;
            }
        }

        #endregion
    }
}
