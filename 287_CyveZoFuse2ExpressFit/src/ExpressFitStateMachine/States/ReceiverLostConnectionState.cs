/*
 * View state shown when the receiver connection is lost. It builds no transitions and acts on
 * external actions from its view instead. "Back" triggers a DFS cleanup pass for receivers whose
 * type changed and then requests termination of the context. Any other action restarts
 * connection-loss monitoring and navigates back. The DFS calibration handler is used to check
 * receiver compatibility, check whether the session holds DFS, and clear it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using CyveZo.Fuse3.Shared.Common;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class ReceiverLostConnectionState : ExpressFitViewState
    {
        ISystemStateService _SystemStateService;
        IFittingAPIDfsCalibrationHandler _DfsHandler;

        #region Constructor

        public ReceiverLostConnectionState(IFittingAPIDfsCalibrationHandler dfsHandler, IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemStateService, ISyneNia navigation) : base(context, logger, regionManager, navigation)
        {
            _DfsHandler = dfsHandler;
            _SystemStateService = systemStateService;
        }

        #endregion

        #region Overrides

        protected override SortedSet<Transition> BuildTransitions()
        {
            // No transitions are returned, so this state leaves through OnExternalActionPerformed
            // below.
            return null;
        }

        protected override string ViewName() => "ReceiverConnectionLostView";

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // Null parameters make this check false, so a missing collection takes the go-back
            // branch.
            if (parameters?.Has("Back") == true)
            {
                // The DFS cleanup is awaited before termination is requested, so it completes
                // first.
                await ClearDfsOnReceiverTypeChanged();

                await Context.RequestTermination();
            }
            else
            {
                // Monitoring is restarted before going back, so the previous state runs with loss
                // detection active.
                Context.MonitorReceiverConnectionLoss();
                await Context.GoBack();
            }
        }

        protected Task ClearDfsOnReceiverTypeChanged()
        {
            // Starts as 0, which is no ear side.
            EarSide sidesToClear = 0;

            // Each side is looked at only when its receiver type changed and the handler reports
            // DFS in the session for that side.
            if (IsReceiverTypeChanged(EarSide.Left) == true)
            {
                if (_DfsHandler.DoesSessionHaveDFS(EarSide.Left) == true)
                {
                    sidesToClear.Include(EarSide.Left);
                }
            }

            if (IsReceiverTypeChanged(EarSide.Right) == true)
            {
                if (_DfsHandler.DoesSessionHaveDFS(EarSide.Right) == true)
                {
                    sidesToClear.Include(EarSide.Right);
                }
            }

            // Returns the handler's clear task for the caller to await.
            return _DfsHandler.ClearDFS(sidesToClear);
        }

        private bool IsReceiverTypeChanged(EarSide side)
        {
            // A side value that is not monaural gives false and is never looked up.
            if (side.IsMonaural() == false)
            {
                return false;
            }

            // Left reads LeftDeviceInformation and Right reads RightDeviceInformation. A missing
            // value gives null device info.
            var deviceInfo = side == EarSide.Left ? Context.Parameters["LeftDeviceInformation"]?.GetValueAs<IDeviceInformation>() : Context.Parameters["RightDeviceInformation"]?.GetValueAs<IDeviceInformation>();

            var initialReceiverData = deviceInfo?.ReceiverData?.InitialReceiverData;
            var currentReceiverData = deviceInfo?.ReceiverData?.CurrentReceiverData;

            // Null receiver data is passed through unchanged. The result is true exactly when the
            // handler reports the current and initial receivers as not compatible for DFS.
            return _DfsHandler.ReceiversCompatibleForDFS(currentReceiverData, initialReceiverData) == false;
        }

        #endregion
    }
}
