/*
 * Logs an exception at trace level and rethrows an HCI disconnection as NotConnectedException,
 * with the original as inner exception; for any other exception it returns normally.
 */
using System;
using NLog;
using CyveZo.Nibelung.HCI.Exceptions;
using Nibelung.CPD.Exceptions;

namespace Nibelung.CPD
{
    internal static class ExceptionMapper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void RemapNibelungExceptions(Exception ex)
        {
            // The check skips building the trace message when tracing is off.
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(ex, "RemapNibelungExceptions called with {0} - {1}", ex.Message, ex);
            }

            if (ex is HciDisconnectedException)
            {
                throw new NotConnectedException("Not connected to device", ex);
            }
        }
    }
}
