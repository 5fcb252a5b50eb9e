/*
 * Provides ILogger extension methods that put "TypeName.Member() - " in front of each message,
 * with the member filled in by CallerMemberName. One overload of each takes an object and logs its
 * runtime type; the other takes a Type, for static code such as the read operation's result
 * callback. The read, write and I2C classes all share LoggerName.
 */
using System;
using System.Runtime.CompilerServices;
using NLog;

namespace CyveZo.Ratatosk.HiCommandingService
{
    static class HiCommandingServiceLoggingUtilities
    {
        public const string LoggerName = "Ratatosk.Platforms.HiCommandingService";

        public static void Trace(this ILogger logger, object sender, string message, [CallerMemberName] string memberName = "")
        {
            // A null logger raises InvalidOperationException, not ArgumentNullException.
            if (logger == null)
            {
                throw new InvalidOperationException("Null source.");
            }
            logger.Trace($"{sender.GetType().Name}.{memberName}() - {message}");
        }

        public static void Trace(this ILogger logger, Type sender, string message, [CallerMemberName] string memberName = "")
        {
            if (logger == null)
            {
                throw new InvalidOperationException("Null source.");
            }
            logger.Trace($"{sender.Name}.{memberName}() - {message}");
        }

        public static void Debug(this ILogger logger, object sender, string message, [CallerMemberName] string memberName = "")
        {
            if (logger == null)
            {
                throw new InvalidOperationException("Null source.");
            }
            logger.Debug($"{sender.GetType().Name}.{memberName}() - {message}");
        }

        public static void Debug(this ILogger logger, Type sender, string message, [CallerMemberName] string memberName = "")
        {
            if (logger == null)
            {
                throw new InvalidOperationException("Null source.");
            }
            logger.Debug($"{sender.Name}.{memberName}() - {message}");
        }
    }
}
