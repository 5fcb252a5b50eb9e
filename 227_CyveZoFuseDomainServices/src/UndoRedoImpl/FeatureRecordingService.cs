/*
 * Records feature value changes into the static UndoRedo transaction mechanism. Start opens no
 * transaction itself; it only marks one as pending when none is current. The first recorded
 * feature after that starts the transaction with its own state holder, and later records append to
 * the current transaction. End commits the current transaction, if there is one, and clears the
 * pending mark.
 */
namespace CyveZo.Fuse.DomainServices.UndoRedoImpl
{
    using System.Collections.Generic;
    using System.Linq;

    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Common.Validation;
    using CyveZo.Fuse.DomainServices.Common;
    using CyveZo.Fuse.Library.UndoRedo;

    internal class FeatureRecordingService : IFeatureRecordingService
    {
        private readonly IFeatureLocator _Locator;
        private bool _IsTransactionPending;

        public bool IsInTransaction
        {
            get
            {
                return UndoRedo.HasCurrentTransaction;
            }
        }
        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        public FeatureRecordingService(IFeatureLocator locator)
        {
            this._Validator.VerifyNonNull(locator);

            this._Locator = locator;
        }

		/// <summary>
		/// Returns true only when no transaction was current. Callers use this to tell whether they
		/// own the grouping that End will close.
		/// </summary>
		public bool Start()
		{
			bool doneStarted = false;

			if (!this.IsInTransaction)
			{
				doneStarted = true;
				this._IsTransactionPending = true;
			}

			return doneStarted;
		}

		public void End()
		{
			if (this.IsInTransaction)
			{
				// The pending mark is cleared only when a transaction was actually open.
				UndoRedo.EndTransaction(true);
				this._IsTransactionPending = false;
			}
		}

        public void Record(params FeatureRecord[] records)
        {
			// A null array is treated as empty, and records whose IsValid is false are dropped
			// before any lookup.
			var recordsList = (records ?? new FeatureRecord[0]).Where(fr => fr.IsValid).ToList();

			this.RecordRecords(recordsList);
		}

        private void RecordRecords(List<FeatureRecord> recordsList)
        {
            foreach (var currentRecord in recordsList ?? new List<FeatureRecord>())
            {
                var stateHolder = this._Locator.FindFeature(currentRecord.FeatureId, currentRecord.Side);

				// Since IsInTransaction reads HasCurrentTransaction, this branch is taken exactly
				// when no transaction is current. The record then opens a new one instead of being
				// appended.
				if ((this._IsTransactionPending && !this.IsInTransaction) ||
                    !UndoRedo.HasCurrentTransaction)
                {
                    UndoRedo.StartTransaction(string.Empty, stateHolder, "Value");
                    this._IsTransactionPending = false;
                }
                else
                {
                    UndoRedo.Record(stateHolder, "Value");
                }
            }
        }
    }
}
