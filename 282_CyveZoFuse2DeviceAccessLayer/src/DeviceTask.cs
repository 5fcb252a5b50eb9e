using CyveZo.Fuse3.Logging;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Fitting.Workflows;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// Serializes device operations through SideOperation queues; one queue is shared by None (no side)
    /// and Binaural, and each other side gets its own queue.
    /// </summary>
    public static class DeviceTask
    {
        private static SideOperation _SideAgnosticOperation = new SideOperation(EarSide.Both);

        /// <summary>
        /// None and Binaural map to the same instance, so requests for either side run one
        /// after another on a single queue.
        /// </summary>
        private static Dictionary<EarSide, SideOperation> _SideOperations = new(){ { EarSide.None, _SideAgnosticOperation},
                                                                                   { EarSide.Both, _SideAgnosticOperation } };

        private static FittingSession _FittingSession;

        private static List<string> _WorkFlowNames = new List<string>()
        {
            "UpdateFirmware",
            "Reconfigure",
            "FinalProgramAsync",
            "StartProgramsAsync",
            "Synchronize",
            "PairAccessoriesAsync",
            "Detect",
            "Connect",
        };

        public static Task CurrentTask => _SideAgnosticOperation.CurrentTask;
        public static bool IsCancelRequested { get; set; } = false;

        public static void Initialize(FittingSession fittingSession)
        {
            _FittingSession = fittingSession;
            _SideAgnosticOperation.StartThread();
        }

        public static void SetFittingSession(FittingSession fittingSession)
        {
            _FittingSession = fittingSession;
        }

        /// <summary>
        /// Workflow commands are always queued on the Binaural queue whatever side is passed, and
        /// they block until the fitting session reports that the operation completed.
        /// </summary>
        public static Task Run(Action action, string commandName = null, EarSide side = EarSide.None)
        {
            DeviceWorkItem workItem;
            CancellationTokenSource _CancelOperationSource = new CancellationTokenSource();

            if (_WorkFlowNames.Contains(commandName))
            {
                workItem = new DeviceWorkItem(commandName, () =>
                {
                    ExecuteWorkflowAction(action);
                }, _CancelOperationSource)
                { IsWorkflowItem = true };
            }
            else
            {
                workItem = new DeviceWorkItem(commandName, action, _CancelOperationSource);
            }

            EnqueueWorkItem(workItem, side);

            return workItem.Task;
        }

        private static void EnqueueWorkItem(DeviceWorkItem workItem, EarSide side)
        {
            CreateSideOperationIfNotExists(side);

            if (workItem.IsWorkflowItem)
            {
                _SideOperations[EarSide.Both].EnqueueWorkItem(workItem);
            }
            else
            {
                _SideOperations[side].EnqueueWorkItem(workItem);
            }
        }

        /// <summary>
        /// New side queues and the shared queue wait on each other, so a side task never overlaps a
        /// binaural task. Left and right queues do not wait on each other.
        /// </summary>
        private static void CreateSideOperationIfNotExists(EarSide side)
        {
            if (!_SideOperations.ContainsKey(side))
            {
                var sideOperation = new SideOperation(side);
                _SideOperations.Add(side, sideOperation);
                _SideAgnosticOperation.AddSideOperationToWaitOnBeforeStartingATask(sideOperation);
                sideOperation.AddSideOperationToWaitOnBeforeStartingATask(_SideAgnosticOperation);
                sideOperation.StartThread();
            }
        }

        /// <summary>
        /// Polls every 100 ms until OnOperationCompleted fires or IsCancelRequested is set. If
        /// neither ever happens this never returns. The flag is cleared afterwards, so each cancel
        /// stops only one wait.
        /// </summary>
        public static void ExecuteWorkflowAction(Action workflowAction)
        {
            bool isCurrentOperationComplete = false;

            EventHandler<OperationCompletedEventArgs> operationCompletedHandler = ((s, e) =>
            {
                isCurrentOperationComplete = true;
            });
            _FittingSession.OnOperationCompleted += operationCompletedHandler;

            workflowAction?.Invoke();

            while (!isCurrentOperationComplete && !IsCancelRequested)
            {
                Task.Delay(100).Wait();
            }

            IsCancelRequested = false;
            _FittingSession.OnOperationCompleted -= operationCompletedHandler;
        }

        /// <summary>
        /// None and Binaural share one instance, so that instance is disposed and awaited
        /// twice.
        /// </summary>
        public async static Task CleanUp()
        {
            foreach (var item in _SideOperations.Values)
            {
                item.Dispose();
                await item.CurrentTask.ConfigureAwait(true);
            }

            _FittingSession = null;
        }
    }
}
