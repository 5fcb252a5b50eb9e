/*
 * Carries one progress report from an update operation to event handlers: the operation in
 * progress, a message, a completion percentage and an error flag. All four are fixed when the
 * object is constructed.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Updater
{
    [ExcludeFromCodeCoverage]
    public class Airlink2UpdateProgressEventArgs : EventArgs
    {
        public Airlink2UpdateProgressEventArgs(string operationInProgress, string message, int percentageComplete, bool isError)
        {
            // The percentage must be 0 to 100 inclusive. This range check runs before the null
            // checks, so an out-of-range value throws even when the strings are also null.
            if (percentageComplete < 0 || percentageComplete > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(percentageComplete));
            }

            Message = message ?? throw new ArgumentNullException(nameof(message));
            OperationInProgress = operationInProgress ?? throw new ArgumentNullException(nameof(operationInProgress));
            PercentageComplete = percentageComplete;
            IsError = isError;
        }

        public int PercentageComplete { get; }

        public string OperationInProgress { get; }

        public string Message { get; }

        public bool IsError { get; }
    }
}
