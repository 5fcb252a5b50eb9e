/*
 * Holds one flag, ClosingDown, whose setter logs every assignment through ApiLoggingHelpers before
 * storing it; the getter returns the stored value.
 */
namespace CyveZo.Nibelung.Communication.Base
{
    using System.Diagnostics.CodeAnalysis;
    using Core;
    using NLog;

    public class NibelungState : INibelungState
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private bool _closingDown;

        public bool ClosingDown
        {
            get
            {
                return _closingDown;
            }

            // Logging happens before the store, so a line is written even when the value does not
            // change.
            set
            {
                ApiLoggingHelpers.LogApiCall(Logger, "Setting ClosingDown({0})", value);
                _closingDown = value;
            }
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return string.Format(
                "ClosingDown: {0}",
                ClosingDown);
        }
    }
}
