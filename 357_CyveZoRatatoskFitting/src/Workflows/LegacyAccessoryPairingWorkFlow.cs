/*
 * Runs accessory pairing through an AccessoryPairer created from the session's communication
 * device and forwards its discovery, progress and completion events to the base workflow.
 * InnerExecute subscribes the handlers, starts pairing with the duration in whole seconds, then
 * polls every 100 ms until completion is signalled or the pairer is no longer busy. Dispose
 * removes the handlers and disposes the pairer.
 */
using System;
using System.Threading;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal class LegacyAccessoryPairingWorkFlow : AccessoryPairingWorkFlow
    {
        private readonly AccessoryPairer pairer;

        /// <summary>
        /// Set by the completion handler; it ends the polling loop in InnerExecute.
        /// </summary>
        private bool isDone;
        
        public LegacyAccessoryPairingWorkFlow(FittingSession session, TimeSpan duration, AccessoryPairingWorkFlowItem parent) : base(session, duration, parent)
        {
            pairer = AccessoryPairer.Create(session.CommunicationDevice);
        }


        public override void InnerExecute()
        {
            pairer.AccessoryDiscoveredHandler += HearingInstrumentOnAccessoryDiscoveredHandler;
            pairer.AccessoryPairingCompletedHandler += HearingInstrumentOnAccessoryPairingCompletedHandler;
            pairer.AccessoryPairingProgressHandler += HearingInstrumentOnAccessoryPairingProgressHandler;

            // Guard: Ensure, that the timeout can be passed as an int instead of a double
            if (Duration.TotalSeconds > Int32.MaxValue)
            {
                throw new ProductException("Timeout duration cannot be larger than {0} seconds. {1} seconds supplied.",
                    Int32.MaxValue, Duration.TotalSeconds);
            }

            // The cast truncates the duration, so 90.7 seconds becomes 90. The guard above keeps
            // the value within int range.
            pairer.DoPairing((int)Duration.TotalSeconds,FittingSession.RightInstrument,FittingSession.LeftInstrument);
            while (!isDone && pairer.IsBusy)
            {
                // A pending cancel is checked every 100 ms. InnerCancel may be called repeatedly
                // for as long as the pairer stays busy.
                if (IsCancellationPending)
                    InnerCancel();
                Thread.Sleep(100);
            }
        }


        public override void InnerCancel()
        {
            try
            {
                // Exceptions from Cancel are swallowed, so cancelling from the loop or from the
                // progress handler does not throw.
                pairer.Cancel();
            }
            catch
            {
            }
        }


        private void HearingInstrumentOnAccessoryPairingProgressHandler(object sender,
            AccessoryPairingProgressEventArgs ea)
        {
            RaiseProgressEvent(ea);

            // According to spec, we need to cancel when 100% progress has been reported
            if (ea.Percentage >= 100)
                InnerCancel();
        }


        private void HearingInstrumentOnAccessoryPairingCompletedHandler(object sender,
            AccessoryPairingCompletedEventArgs ea)
        {
            // The flag is set before the completion event is raised, so the polling loop exits on
            // its next check whatever the result.
            isDone = true;
            RaiseCompletedEvent(ea.Error);
        }


        private void HearingInstrumentOnAccessoryDiscoveredHandler(object sender, AccessoryDiscoveredEventArgs ea)
        {
            ReportAccessory(ea);
        }


        /// <summary>
        /// The dispose argument is not used. Handlers are removed before the pairer is disposed, so
        /// no event reaches this object afterwards.
        /// </summary>
        public override void Dispose(bool dispose)
        {
            pairer.AccessoryPairingCompletedHandler -= HearingInstrumentOnAccessoryPairingCompletedHandler;
            pairer.AccessoryDiscoveredHandler -= HearingInstrumentOnAccessoryDiscoveredHandler;
            pairer.AccessoryPairingProgressHandler -= HearingInstrumentOnAccessoryPairingProgressHandler;
            pairer.Dispose();
        }

        public override void CancelPairing()
        {
            InnerCancel();
        }
    }
}
