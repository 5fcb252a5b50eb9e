using System;
using System.Diagnostics.CodeAnalysis;

using CyveZo.Ratatosk.Fitting.Internal;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.FittingSessionExceptions;
using CyveZo.Ratatosk.Product.Launcher;
using CyveZo.Ratatosk.Product.Specifications;

namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class SettingsTransferRequiredException : RatatoskException {
        public SettingsTransferRequiredException() { }
    
        public SettingsTransferRequiredException(string message) : base(message) { } 
    }
}
