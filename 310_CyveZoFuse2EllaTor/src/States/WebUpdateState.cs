/*
 * Handles activation for a web update launch. It flags the launch in the context parameters,
 * raises Ready, loads the WebUpdate module group, shows the background view in the shell content
 * region and brings the main window forward. The module loader and region manager come in through
 * the constructor and are used only during activation. Window work is marshalled through the
 * application dispatcher when activation runs off the UI thread.
 */
namespace CyveZo.Fuse2.EllaTor.States
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using global::Prism.Regions;
    using CyveZo.Fuse2.EllaTor.Support;
    using CyveZo.Fuse2.StateMachineCore;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.Fuse3.Logging.Interfaces;
    using CyveZo.Fuse3.Theme.WPF.Controls;

    /// <summary>
    /// Class WebUpdateState.
    /// </summary>
    /// <seealso cref="CyveZo.Fuse2.EllaTor.States.SystemState" />
    public class WebUpdateState : SystemState
    {
        #region Private Fields

        private readonly IRegionManager _RegionManager;
        private readonly ModuleLoader _ModuleLoader;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WebUpdateState"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="moduleLoader">The module loader.</param>
        public WebUpdateState(
            ISystemContext context,
            ICyveZoLogger logger,
            IRegionManager regionManager,
            ModuleLoader moduleLoader)
            : base(context, logger)
        {
            _RegionManager = regionManager;
            _ModuleLoader = moduleLoader;
        }

        #endregion Public Constructors

        protected override SortedSet<Transition> BuildTransitions()
        {
            return null;
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation();
            // The flag is added before Ready is raised, so handlers of that event can already read
            // LaunchedForWebUpdate from the parameters.
            this.Context.Parameters.Add(SystemParameter.LaunchedForWebUpdate, true);
            this.Context.RaiseReadyEvent();
            _ModuleLoader.Load(ModuleGroup.WebUpdate);
            // With a null region manager the null-conditional call skips navigation, while module
            // loading above still runs.
            _RegionManager?.NavigateTo("JALLERIXBackgroundView").In("ShellContent");

            // Window objects belong to the UI thread. When activation continues on another thread,
            // the work is queued on the dispatcher and awaited, so activation completes only after
            // the window has been updated.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                await Application.Current.Dispatcher.BeginInvoke(new Action(() => ActivateMainWindow()));
            }
            else
            {
                ActivateMainWindow();
            }
        }

        private void ActivateMainWindow()
        {
            // Nothing is done unless the main window is a FlatWindow, and then the loading flags
            // and IsStarting stay as they were.
            if (Application.Current.MainWindow is FlatWindow mainWindow)
            {
                mainWindow.BringToFront();
                if (mainWindow.DataContext is IBaseViewModel viewModel)
                {
                    // In the chained assignment IsLoadingAsync is set to false first, and that
                    // result then sets IsLoading to false.
                    viewModel.IsLoading = viewModel.IsLoadingAsync = false;
                }

                // IsStarting is reset only when the main window also implements ICyveZoWindow.
                if (Application.Current.MainWindow is ICyveZoWindow cyveZoWindow)
                {
                    cyveZoWindow.IsStarting = false;
                }
            }
        }
    }
}
