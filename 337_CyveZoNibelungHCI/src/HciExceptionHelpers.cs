/*
 * Builds a message of the form "command : formatted text", logs it through NLog and throws a
 * matching HCI exception, so every public method here ends by throwing. Command-status failures
 * pick their log level from the opcode and status: a warning when reading the remote version info
 * fails because the connection could not be established, no log at all for an LMP transaction
 * collision, and an error for everything else.
 */
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI.Exceptions;
using NLog;

namespace CyveZo.Nibelung.HCI
{
    internal static class HciExceptionHelpers
    {
        public static void LogThrowHciCommandException(Logger logger, string command, CommandOpcode opcode, string format, params object[] args)
        {
            string log = GetLogError(logger, true, command, format, args);
            throw new HciCommandException(opcode, log);
        }

        public static void LogThrowHciCommandStatusException(Logger logger, string command, CommandOpcode opcode, HciErrorCode status, bool logStackTrace, string format, params object[] args)
        {
            // Both branches leave the message unlogged at this point, since GetLogError is called
            // with logError false. The level checks below then decide whether and how it is
            // logged, so the message is written at most once.
            string log = (logStackTrace ? GetLogError(logger, false, command, format, args) : (command + " : " + string.Format(format, args)));
            if (IsReadRemoveVersionConnectError(opcode, status))
            {
                logger.Warn(log);
            }
            else if (!IsLmpCollisionDetectionError(status))
            {
                logger.Error(log);
            }
            throw new HciCommandStatusException(opcode, status, log);
        }

        public static void LogThrowHciCommandTimeoutException(Logger logger, string command, CommandOpcode opcode, string format, params object[] args)
        {
            string log = GetLogError(logger, true, command, format, args);
            throw new HciTimeoutException(opcode, log);
        }

        public static void LogThrowHciInvalidOperationException(Logger logger, string command, string format, params object[] args)
        {
            throw new HciInvalidOperationException(GetLogError(logger, true, command, format, args));
        }

        public static void LogThrowHciUnknownHandleException(Logger logger, string command, string format, params object[] args)
        {
            throw new HciUnknownHandleException(GetLogError(logger, true, command, format, args));
        }

        private static bool IsLmpCollisionDetectionError(HciErrorCode status)
        {
            return (status == HciErrorCode.LmpErrorTransactionCollision);
        }

        private static bool IsReadRemoveVersionConnectError(CommandOpcode opcode, HciErrorCode status)
        {
            return (opcode == CommandOpcode.ReadRemoteVersionInfo && status == HciErrorCode.ConnectionFailedToBeEstablished);
        }

        /// <summary>
        /// For example, command "Reset", format "{0} failed" and argument 5 give "Reset : 5
        /// failed". string.Format throws a FormatException if the format refers to more arguments
        /// than are passed.
        /// </summary>
        private static string GetLogError(ILogger logger, bool logError, string command, string format, params object[] args)
        {
            string result = command + " : " + string.Format(format, args);
            if (logError)
            {
                logger.Error(result);
            }
            return result;
        }
    }
}
