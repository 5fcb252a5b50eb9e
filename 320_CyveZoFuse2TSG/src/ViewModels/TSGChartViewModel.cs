/*
 * Coordinates the TSG chart screen: one ear-side chart model per ear plus a notification model,
 * all injected and initialized together. The constructor fixes each child's EarSide before any
 * Initialize, which the ear-side models rely on. Initialize subscribes to the natural sounds, TSG
 * output, program, fitting type and transmitter side events and routes each one to the affected
 * sides. Dispose unsubscribes the same handlers and clears IsInitialized, so a later Initialize
 * subscribes again. IsDbSPL is the one switch for the unit shown on both ears.
 */
using System;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using System.Windows.Input;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Windows.Threading;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

namespace CyveZo.Fuse2.TSG.ViewModels
{
    public class TSGChartViewModel : BaseViewModel
    {
        #region String Constants

        /// <summary>
        /// Registered with AddStrings in the constructor and resolved through the string service.
        /// </summary>
        internal static class StringIDs
        {
            public const string TinnitusSoundGenerator = "1991";
            public const string Ok = "2197";
            public const string DB_HL = "6386";
            public const string DB_SPL = "3802";
        }
        #endregion

        #region Data Members
        private readonly IRegionManager _RegionManager;
        private readonly IEventAggregator _EventAggregator;
        private bool _IsDbSPL = true;
        private readonly ICyveZoLogger _Logger;

        #endregion

        #region Properties

        public NotificationViewModel NotificationViewModel { get; set; }
        public TSGChartEarSideViewModel LeftTSGViewModel { get; set; }
        public TSGChartEarSideViewModel RightTSGViewModel { get; set; }

        /// <summary>
        /// Forwards a real change to both ear-side models, and each one then redraws. Assigning the
        /// current value does nothing.
        /// </summary>
        public bool IsDbSPL
        {
            get { return _IsDbSPL; }
            set
            {
                if (_IsDbSPL != value)
                {
                    SetProperty(ref _IsDbSPL, value);
                    if (RightTSGViewModel != null)
                    {
                        RightTSGViewModel.IsDbSPL = value;
                    }
                    if (LeftTSGViewModel != null)
                    {
                        LeftTSGViewModel.IsDbSPL = value;
                    }
                }
            }
        }
        #endregion

        #region Commands

        public ICommand SwitchTSGModeCommand { get; set; }

        #endregion

        #region Constructor
        public TSGChartViewModel(
            NotificationViewModel notificationViewModel,
            TSGChartEarSideViewModel vmLeftside,
            TSGChartEarSideViewModel vmRightside,
            IEventAggregator eventAggregator,
            ICyveZoDialogService cyvezoDialogService,
            IStringServiceManager stringServiceManager,
            IRegionManager regionManager,
            ICyveZoLogger logger
            )
            : base(stringServiceManager, cyvezoDialogService)
        {
            _RegionManager = regionManager;
            _EventAggregator = eventAggregator;
            _Logger = logger;

            AddStrings(typeof(StringIDs));

            NotificationViewModel = notificationViewModel;
            LeftTSGViewModel = vmLeftside;
            RightTSGViewModel = vmRightside;
            LeftTSGViewModel.EarSide = EarSide.Left;
            RightTSGViewModel.EarSide = EarSide.Right;
        }
        #endregion

        #region Methods

        #region Overriden Methods

        /// <summary>
        /// The IsInitialized guard keeps repeated calls from initializing the children twice or
        /// adding duplicate subscriptions.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();
                LeftTSGViewModel?.Initialize();
                RightTSGViewModel?.Initialize();
                NotificationViewModel?.Initialize();
                _EventAggregator.GetEvent<TSGNaturalSoundsEnabledEvent>().Subscribe(OnNaturalSoundOnOff);
                _EventAggregator.GetEvent<CurrentProgramTsgOutPutChangedEvent>().Subscribe(OnCurrentTSGOutputChanged);
                _EventAggregator.GetEvent<CurrentProgramChangedEvent>().Subscribe(OnCurrentProgramChanged);
                _EventAggregator.GetEvent<FittingTypeChangedEvent>().Subscribe(OnFittingTypeChanged);
                _EventAggregator.GetEvent<TxSideChangedEvent>().Subscribe(OnTxSideChanged);
                
            }

            IsInitialized = true;
        }

        /// <summary>
        /// For each side the event names, as ContainsSide reports, copies the event's OldValue into
        /// that side's IsNaturalSoundsOff.
        /// </summary>
        private void OnNaturalSoundOnOff(EventArgs<EarSide, bool> ea)
        {
            if (ea.Value.ContainsSide(EarSide.Right) && RightTSGViewModel != null)
            {
                RightTSGViewModel.IsNaturalSoundsOff = ea.OldValue;
            }
            if (ea.Value.ContainsSide(EarSide.Left) && LeftTSGViewModel != null)
            {
                LeftTSGViewModel.IsNaturalSoundsOff = ea.OldValue;
            }
        }

        /// <summary>
        /// Rebuilds curves only for the sides the event names, so an event for one ear leaves the
        /// other chart as it is.
        /// </summary>
        private void OnCurrentTSGOutputChanged(EventArgs<EarSide> es)
        {
            if (es.Value.ContainsSide(EarSide.Right))
            {
                RightTSGViewModel?.InitializeCurves();
            }

            if (es.Value.ContainsSide(EarSide.Left))
            {
                LeftTSGViewModel?.InitializeCurves();
            }
        }

        private void OnCurrentProgramChanged(EventArgs<EarSide> es)
        {
            if (es.Value.ContainsSide(EarSide.Right))
            {
                RightTSGViewModel?.InitializeCurves();
            }
            if (es.Value.ContainsSide(EarSide.Left))
            {
                LeftTSGViewModel?.InitializeCurves();
            }
        }

        /// <summary>
        /// A fitting type change can alter which side is restricted or is the CROS transmitter, so
        /// both sides are rebuilt whatever the argument values are.
        /// </summary>
        private void OnFittingTypeChanged(EventArgs<FittingTypes, FittingTypes> args)
        {
            RightTSGViewModel?.InitializeCurves();
            LeftTSGViewModel?.InitializeCurves();
        }

        /// <summary>
        /// Compares with == rather than ContainsSide, so only an exact Right or Left value clears a
        /// side. It clears only when that side already has curves and does not rebuild the other
        /// side.
        /// </summary>
        private void OnTxSideChanged(EventArgs<EarSide> args)
        {
             
            if (args.Value == EarSide.Right && RightTSGViewModel?.TSGCurves?.Count > 0)
            {
                RightTSGViewModel.ClearCurves();
            }

            if (args.Value == EarSide.Left && LeftTSGViewModel?.TSGCurves?.Count > 0)
            {
                LeftTSGViewModel.ClearCurves();
            }
        }
        /// <summary>
        /// An exception while unsubscribing or disposing the notification model is logged by
        /// message only, and IsInitialized is still reset. The notification model is disposed and
        /// dropped, while the ear-side models are kept.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                _EventAggregator.GetEvent<TSGNaturalSoundsEnabledEvent>().Unsubscribe(OnNaturalSoundOnOff);

                _EventAggregator.GetEvent<CurrentProgramTsgOutPutChangedEvent>().Unsubscribe(OnCurrentTSGOutputChanged);
                _EventAggregator.GetEvent<CurrentProgramChangedEvent>().Unsubscribe(OnCurrentProgramChanged);
                _EventAggregator.GetEvent<FittingTypeChangedEvent>().Unsubscribe(OnFittingTypeChanged);
                _EventAggregator.GetEvent<TxSideChangedEvent>().Unsubscribe(OnTxSideChanged);
                if (this.NotificationViewModel != null)
                {
                    this.NotificationViewModel.Dispose();
                    this.NotificationViewModel = null;
                }
            }
            catch (Exception e)
            {
                _Logger.Log(e.Message, Category.Exception);
            }

            IsInitialized = false;
        }
        #endregion
        #endregion
    }
}
