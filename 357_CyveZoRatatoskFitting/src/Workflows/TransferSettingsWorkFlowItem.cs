/*
 * Transfers settings to the right instrument and then the left one, running a
 * TransferSettingsSingleSide operation per selected side. Each operation's progress events are
 * routed through a side-specific local handler into TransferSettingsProgressSide. That method
 * records per-side percentages in _progressDictionary and raises a merged percentage once both
 * sides have entries.
 */
using CyveZo.Ratatosk.Extensions;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal class TransferSettingsWorkFlowItem : WorkFlowItem
    {
        /// <summary>
        /// Latest reported percentage per side. The number of keys decides whether progress is
        /// averaged.
        /// </summary>
        private readonly Dictionary<Side, int> _progressDictionary;

        public TransferSettingsWorkFlowItem(FittingSession session) : base(session)
        {
            this._progressDictionary = new Dictionary<Side, int>();
        }

        internal FittingSessionTransferSettingsOptions Options { get; set; }

        protected override void InnerExecute()
        {
            void TransferSettingsRightOnProgressChanged(object sender, OperationProgressEventArgs e)
            {
                TransferSettingsProgressSide(Side.Right, e.Percentage, e.Description);
            }
            void TransferSettingsLeftOnProgressChanged(object sender, OperationProgressEventArgs e)
            {
                TransferSettingsProgressSide(Side.Left, e.Percentage, e.Description);
            }

            RaiseProgressEvent("TransferSettings", 0);
            
            // Seeding the dictionary with 0 for each selected side means the average counts an
            // untouched left side as 0 while the right side is running.
            if (Options.Side == Side.Both)
            {
                _progressDictionary[Side.Left] = 0;
                _progressDictionary[Side.Right] = 0;
            }
            else
            {
                _progressDictionary[Options.Side] = 0;
            }

            if (Options.Side.IncludesSide(Side.Right))
            {
                // The right side is always processed before the left, one after the other.
                TransferSettingsSingleSide rightOperation = new TransferSettingsSingleSide(this.FittingSession, this.Options, Side.Right);
                try
                {
                    rightOperation.OnProgressChanged += TransferSettingsRightOnProgressChanged;
                    rightOperation.TransferSettings();
                }
                finally
                {
                    // The handler is detached in finally, so a failing transfer does not leave the
                    // operation subscribed.
                    rightOperation.OnProgressChanged -= TransferSettingsRightOnProgressChanged;
                }
            }

            if (Options.Side.IncludesSide(Side.Left))
            {
                TransferSettingsSingleSide leftOperation = new TransferSettingsSingleSide(this.FittingSession, this.Options, Side.Left);
                try
                {
                    leftOperation.OnProgressChanged += TransferSettingsLeftOnProgressChanged;
                    leftOperation.TransferSettings();
                }
                finally
                { 
                    leftOperation.OnProgressChanged -= TransferSettingsLeftOnProgressChanged;
                }
            }

            RaiseProgressEvent(100, "TransferSettings");
        }

        private void TransferSettingsProgressSide(Side side, int prc, string description)
        {
            _progressDictionary[side] = prc;
            // With two sides the progress is their integer average. For example, right at 100 and
            // left at 41 gives (141)/2 = 70, while a single side passes its own value through.
            if (_progressDictionary.Count == 2)
            {
                int mergedPrc = (int)(_progressDictionary[Side.Left] + _progressDictionary[Side.Right]) / 2;
                RaiseProgressEvent(mergedPrc, description);
            }
            else
            {
                RaiseProgressEvent(prc, description);
            }
        }
    }
}
