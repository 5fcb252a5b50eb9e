/*
 * Runs BLE accessory pairing for a fitting session. InnerExecute builds a pairer over both
 * instruments and the session's communication device, subscribes to its discovery, progress and
 * completion events and forwards them to the base workflow's reporting methods. It then runs
 * temporary bond creation beside a loop that watches for cancellation. InnerCancel, Dispose and
 * CancelPairing all end in one path that clears the pairer field, unsubscribes the handlers and
 * disposes the pairer. Only one pairer may exist at a time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal sealed class BleAccessoryPairingWorkFlow : AccessoryPairingWorkFlow
    {
        /// <summary>
        /// Non-null only while pairing runs. CancelPairing sets it to null, and the watch loop then
        /// treats the pairing as over.
        /// </summary>
        private Ble2AccessoryPairer _pairer;

        public BleAccessoryPairingWorkFlow(FittingSession session, TimeSpan duration, AccessoryPairingWorkFlowItem parent)
            : base(session, duration, parent)
        {
        }

        public override void InnerExecute()
        {
            // A second InnerExecute before CancelPairing has cleared the field throws instead of
            // starting another pairer.
            if (_pairer != null)
            {
                throw new InvalidOperationException("Pairing already in progress");
            }

            _pairer = new Ble2AccessoryPairer(Duration, FittingSession.LeftInstrument, FittingSession.RightInstrument, FittingSession.CommunicationDevice);
            _pairer.AccessoryDiscoveredHandler += HearingInstrumentOnAccessoryDiscoveredHandler;
            _pairer.AccessoryPairingCompletedHandler += HearingInstrumentOnAccessoryPairingCompletedHandler;
            _pairer.AccessoryPairingProgressHandler += HearingInstrumentOnAccessoryPairingProgressHandler;

            // Parallel.ForEach blocks until both actions return. InnerExecute therefore finishes
            // only after CreateTemporaryBonds has returned and the watch loop has seen the pairer
            // cancelled or cleared.
            Parallel.ForEach(
                new Action[]
                    {
                        () =>
                            {
                                _pairer.CreateTemporaryBonds();
                            },
                        IsCancelledAction
                    },
                task => task());
        }

        /// <summary>
        /// Polls every 100 ms. A pending cancellation request calls InnerCancel, which nulls
        /// _pairer, so the check below returns on that same pass.
        /// </summary>
        private void IsCancelledAction()
        {
            while (true)
            {
                if (IsCancellationPending)
                {
                    InnerCancel();
                }

                // A cleared field counts as cancelled through the null-coalescing default of true.
                if (_pairer?.IsCancelled ?? true)
                    return;

                Thread.Sleep(100);
            }
        }

        public override void CancelPairing()
        {
            // The local copy lets the field be cleared first. Later calls then see null and do
            // nothing, so cancel and dispose may both run.
            var pairer = _pairer;
            if (pairer == null)
                return;

            //Note: it is important to unsubscribe before disposing
            _pairer = null;
            pairer.AccessoryDiscoveredHandler -= HearingInstrumentOnAccessoryDiscoveredHandler;
            pairer.AccessoryPairingCompletedHandler -= HearingInstrumentOnAccessoryPairingCompletedHandler;
            pairer.AccessoryPairingProgressHandler -= HearingInstrumentOnAccessoryPairingProgressHandler;
            pairer.Dispose();
        }

        public override void InnerCancel()
        {
            CancelPairing();
        }

        public override void Dispose(bool dispose)
        {
            CancelPairing();
        }

        private void HearingInstrumentOnAccessoryPairingProgressHandler(object sender, AccessoryPairingProgressEventArgs ea)
        {
            RaiseProgressEvent(ea);
        }

        private void HearingInstrumentOnAccessoryPairingCompletedHandler(object sender, AccessoryPairingCompletedEventArgs ea)
        {
            // Only the error from the completion arguments is passed on.
            RaiseCompletedEvent(ea.Error);
        }

        private void HearingInstrumentOnAccessoryDiscoveredHandler(object sender, AccessoryDiscoveredEventArgs ea)
        {
            ReportAccessory(ea);
        }
    }
}
