/*
 * Writes debug-level trace lines for calls into the BLE layer, each starting with a fixed marker
 * string. Every method first checks IsDebugEnabled, so no message string is built when debug
 * logging is off. The UUID overloads turn the array into a comma-separated list, or "All" when it
 * is empty, and then pass it to the matching LogApiEntry overload as the message.
 * LogEntitiesReceived writes through Debug instead and uses "None" for an empty array.
 */
using System;
using System.Linq;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.XPlatform.RemoteCommunication.Central.Ble
{
    internal class ApiLogger
    {
        private const LogLevel ApiLogLevel = LogLevel.Debug;
        private readonly ILogger _logger;
        private const string LogMatchString = "#BLEAPI#";

        public ApiLogger(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void LogApiEntry(string method, string message = null)
        {
            if (_logger.IsDebugEnabled)
            {
                // An empty or null message gives "#BLEAPI#: Scan()". The message "x" gives
                // "#BLEAPI#: Scan(x)".
                _logger.WriteLog(ApiLogLevel, string.IsNullOrEmpty(message) ? $"{LogMatchString}: {method}()" : $"{LogMatchString}: {method}({message})");
            }
        }

        public void LogApiEntry(string method, Guid deviceId, string message = null)
        {
            if (_logger.IsDebugEnabled)
            {
                // The device id always appears. The message is added as a second parenthesised
                // group, for example "#BLEAPI#: Read(DeviceId=...)(x)".
                _logger.WriteLog(ApiLogLevel, string.IsNullOrEmpty(message) ? $"{LogMatchString}: {method}(DeviceId={deviceId})" : $"{LogMatchString}: {method}(DeviceId={deviceId})({message})");
            }
        }

        public void LogApiEntryWithUuids(string method, Guid deviceId, Uuid[] uuids)
        {
            if (_logger.IsDebugEnabled)
            {
                // An empty array is logged as "All". This marks a call that names no specific
                // UUIDs.
                if (uuids.Any())
                {
                    var idString = string.Join(", ", uuids.Select(u => u.ToString()));
                    LogApiEntry(method, deviceId, idString);
                }
                else
                {
                    LogApiEntry(method, deviceId, "All");
                }
            }
        }

        public void LogApiEntryWithUuids(string method, Uuid[] uuids)
        {
            if (_logger.IsDebugEnabled)
            {
                if (uuids.Any())
                {
                    var idString = string.Join(", ", uuids.Select(u => u.ToString()));
                    LogApiEntry(method, idString);
                }
                else
                {
                    LogApiEntry(method, "All");
                }
            }
        }

        public void LogEntitiesReceived(string header, Uuid[] uuids)
        {
            if (_logger.IsDebugEnabled)
            {
                // string.Join on the Uuid array relies on each element's ToString. This gives the
                // same text as the explicit Select in the other methods.
                var message = uuids.Any() ? string.Join(", ", uuids) : "None";
                _logger.Debug($"{header}: {message}");
            }
        }
    }
}
