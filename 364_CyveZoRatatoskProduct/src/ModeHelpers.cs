namespace CyveZo.Ratatosk.Product
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using NLog;

    using CyveZo.Ratatosk.Communication;

    /// <summary>
    /// Asks a connected device for the mode it is running in, without letting a failure stop the
    /// caller.
    /// </summary>
    internal static class ModeHelpers
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.WorkFlow");

        public static FittingNetworkNodeMode? TryDetectHIRunningMode(Channel channel)
        {
            if (channel == null)
                throw new ArgumentNullException(nameof(channel));

            try
            {
                var mode = channel.GetDeviceMode();
                // Passing null as the conversion fallback leaves unknown modes to
                // ToFittingNetworkNodeMode.
                return mode.ToFittingNetworkNodeMode(null);
            }
            /*
             * Intentionally using a catch-all as we cannot know of all possible exceptions that may occur.
             * Additionally, it is non-critical, if we do indeed get an error. 
             * In such a case, we are just using a "default" mode, as it has been until now.
             */
            catch (Exception e)
            {
                Logger.Warn(e, $"Error detecting device mode for side {channel.Side}: {e.Message}");
            }

            // Null means the mode is unknown, and the caller keeps its default mode.
            return null;
        }
    }
}
