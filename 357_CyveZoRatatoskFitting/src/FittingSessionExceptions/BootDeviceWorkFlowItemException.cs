/*
 * Fitting-session exception that carries a Side and a BootDeviceWorkFlowItemErrorCode, takes its
 * message from the inner exception, and maps the code to a suggested action.
 */
using System.Diagnostics.CodeAnalysis;

using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.FittingSessionExceptions;

namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions {
    public class BootDeviceWorkFlowItemException : FittingSessionSideException<BootDeviceWorkFlowItemErrorCode> {

        public BootDeviceWorkFlowItemException(Side side, BootDeviceWorkFlowItemErrorCode errorCode, System.Exception innerException)
            : base(innerException?.Message ?? string.Empty, side, errorCode, innerException) {
        }

        protected override SuggestedAction GetSuggestedAction(BootDeviceWorkFlowItemErrorCode errorCode) {
            switch(errorCode){
                case (BootDeviceWorkFlowItemErrorCode.BootDeviceException):
                    return SuggestedAction.StartOver;
            }
            // Every code other than BootDeviceException suggests exiting the workflow.
            return SuggestedAction.ExitWorkflow;
        }

        protected override FittingSessionException<BootDeviceWorkFlowItemErrorCode> Convert(System.Exception ex) {
            // The argument is not examined; the current instance is returned as the converted
            // result.
            return this;
        }
    }
}
