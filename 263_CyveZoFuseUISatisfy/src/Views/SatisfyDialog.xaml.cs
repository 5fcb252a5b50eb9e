using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using System;
using System.Windows;
using System.Windows.Markup;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.Satisfy.ViewModels;

namespace CyveZo.Fuse.UI.Satisfy.Views
{
    /// <summary>
    /// SatisfyDialog
    /// Interaction logic for SatisfyDialog.xaml
    /// </summary>
    /// <seealso cref="CyveZo.Fuse.UI.CustomWindows.DomainBase.RoundedDialog" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    public partial class SatisfyDialog : RoundedDialog
    {
        /// <summary>
        /// The satisfy dialog view model property
        /// </summary>
        public static readonly DependencyProperty SatisfyDialogViewModelProperty = DependencyProperty.Register(nameof(SatisfyDialogViewModel), typeof(SatisfyMainViewModel), typeof(SatisfyDialog));

        /// <summary>
        /// Static, so every dialog instance shares the last service set by any constructor; a later
        /// dialog replaces it for all.
        /// </summary>
        private static IStringServiceManager _StringServiceManager;

        /// <summary>
        /// Static like the string service; whichever dialog was built last decides the session
        /// every instance reads from here.
        /// </summary>
        private static ISession _Session;

        /// <summary>
        /// Indicates save was pressed to close dialog
        /// </summary>
        public bool IsSaveClosed { get; private set; }

        /// <summary>
        /// Gets or sets the satisfy dialog viewmodel.
        /// </summary>
        /// <value>The satisfy dialog viewmodel.</value>
        public SatisfyMainViewModel SatisfyDialogViewModel
        {
            get => (SatisfyMainViewModel)GetValue(SatisfyDialogViewModelProperty);

            set => SetValue(SatisfyDialogViewModelProperty, value);
        }

        /// <summary>
        /// SatisfyDialog object
        /// </summary>
        public SatisfyDialog()
            : this(null, null, null)
        {
        }

        /// <summary>
        /// SatisfyDialog object
        /// </summary>
        /// <param name="session">Session being passed in</param>
        /// <param name="frameworkController"></param>
        /// <param name="stringService">Reference to a StringService in use</param>
        public SatisfyDialog(ISession session, IFrameWorkController frameworkController, IStringServiceManager stringService)
        {
            InitializeComponent();
            // Must run before the view model is built, because the view model constructor throws
            // on a null session and reads these statics.
            SetProperties(session, frameworkController, stringService);

            SatisfyDialogViewModel = new SatisfyMainViewModel(_Session, _StringServiceManager, CloseCommand);
            // Enter runs save and close only while CanSave is true; Escape closes through the
            // shared close command without saving.
            InputBindings.AddRange(SatisfyDialogViewModel.GetKeyBindings());
            IsSaveClosed = false;
        }

        private void SetProperties(ISession session, IFrameWorkController frameworkController, IStringServiceManager stringService)
        {
            _Session = session ?? Session.Instance;
            _StringServiceManager = stringService ?? ConfigMan.Instance.StrServiceManager;
        }

        // Window has just closed, record whether the changes were saved
        private void FuseBaseDialog_Closed(object sender, EventArgs e)
        {
            if (SatisfyDialogViewModel != null)
            {
                // Read from the view model because the close command cannot set this flag itself;
                // only a successful save sets IsSaved.
                IsSaveClosed = SatisfyDialogViewModel.IsSaved;
            }

            // The view model is released as soon as the window closes, so IsSaveClosed must be
            // read before callers need anything else from the view model.
            Dispose();
        }

        /// <summary>
        /// Dispose function to release the view model.
        /// </summary>
        public void Dispose()
        {
            // The null check covers a close before the view model was assigned or after the
            // dependency property was cleared.
            SatisfyDialogViewModel?.Dispose();
        }
    }
}
