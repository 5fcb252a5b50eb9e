/*
 * Plain RatatoskException with no error code or side; StartStopProgramException classifies it as
 * SettingsTransferRequiredException, which suggests Close.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.FittingSessionExceptions;

namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class SettingsTransferRequiredException : RatatoskException {
        public SettingsTransferRequiredException() { }
    
        public SettingsTransferRequiredException(string message) : base(message) { } 
    }
}
