/*
 * Gives a rounded dialog that builds its BeepsViewModel from the injected session, config manager
 * and service factory once the window has loaded, then takes a snapshot of it. When the window
 * closes while still active, the DataContext is rolled back to its snapshot. The view model is
 * then disposed and cleared.
 */
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.CustomControls.BeepsVc;
using CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using System.ComponentModel;
using System.Windows;

namespace CyveZo.Fuse.UI.FittingControls.Views 
{
    public partial class BeepsWindow : RoundedDialog 
    {
        #region Fields
        /// <summary>
        /// Backs BeepsViewModel so bindings see it when it is set on load and cleared on close.
        /// </summary>
        public static readonly DependencyProperty BeepsViewModelProperty =
            DependencyProperty.Register(nameof(BeepsViewModel), typeof(BeepsViewModel), typeof(BeepsWindow));

        private readonly ISession _Session;
        private readonly IConfigMan _ConfigMan;
        private readonly IServiceFactory _ServiceFactory;
        #endregion

        #region Properties
        public BeepsViewModel BeepsViewModel
        {
            get => (BeepsViewModel)GetValue(BeepsViewModelProperty);
            set => SetValue(BeepsViewModelProperty, value);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Leaves the three service fields null and hooks no Loaded handler, so no view model is
        /// ever built.
        /// </summary>
        public BeepsWindow() => InitializeComponent();

        public BeepsWindow(ISession session, IConfigMan configMan, IServiceFactory serviceFactory) 
        {
            InitializeComponent();

            _Session = session;
            _ConfigMan = configMan;
            _ServiceFactory = serviceFactory;

            Loaded += BeepsWindow_Loaded;
        }
        #endregion

        private void BeepsWindow_Loaded(object sender, RoutedEventArgs e) 
        {
            // Unhooking first means the view model is built and snapshotted only once, even if
            // Loaded fires again.
            Loaded -= BeepsWindow_Loaded;

            var builder = new BeepsBuilder(_ServiceFactory, _Session, _ConfigMan);
            BeepsViewModel = builder.BuildBeepsViewModel();
            ((UI.Support.Interfaces.ITakeSnapshots)BeepsViewModel)?.TakeSnapshot();
        }

        private void BeepsWindow_Closing(object sender, CancelEventArgs e) 
        {
            // Reverts to the snapshot only when the window is still active.
            if (IsActive) {
                (DataContext as UI.Support.Interfaces.ITakeSnapshots)?.RevertToSnapshot();
            }

            BeepsViewModel?.Dispose();
            BeepsViewModel = null;
        }
    }
}
