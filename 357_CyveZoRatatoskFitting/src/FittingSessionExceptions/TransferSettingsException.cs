using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.FittingSessionExceptions;

namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions{
    public class TransferSettingsException : FittingSessionSideException<TransferSettingsErrorCode> {
        public TransferSettingsException(string message, Side side, TransferSettingsErrorCode errorCode)
            : base(message, side, errorCode) {
        }

        public TransferSettingsException(string message, Side side, TransferSettingsErrorCode errorCode, System.Exception innerException)
            : base(message, side, errorCode, innerException) {
        }

        public TransferSettingsException(System.AggregateException aggregateException, Side side)
            : base(aggregateException, side) {
        }

        protected override SuggestedAction GetSuggestedAction(TransferSettingsErrorCode errorCode) {
            switch (errorCode){
                case TransferSettingsErrorCode.Unknown:
                    return SuggestedAction.Cancel;
                default:
                    return SuggestedAction.Close;
            }
        }

        protected override FittingSessionException<TransferSettingsErrorCode> Convert(System.Exception ex) {
            var e = ex as TransferSettingsException;
            if (e != null)
                return e;
            return new TransferSettingsException(ex.Message, this.Side, TransferSettingsErrorCode.Unknown, ex);
        }
    }
}
