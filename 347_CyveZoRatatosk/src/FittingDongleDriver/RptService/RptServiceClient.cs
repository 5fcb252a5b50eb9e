/*
 * Sends RPT commands to a device over a GATT characteristic in the Lola service and checks the
 * device's reply. The service is discovered once in the constructor, and the command
 * characteristic is looked up on the first send. Each send subscribes to the characteristic's
 * notifications, writes the command and waits up to three seconds for one reply.
 * RptExceptionHelper tags every failure with the device side, logs it at error level and throws,
 * so its calls never return.
 */
using System;
using System.Linq;
using System.Threading;
using NLog;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Ratatosk.Communication.Cpd.Authentication;
using CyveZo.Ratatosk.Exceptions;
using CyveZo.Ratatosk.Extensions;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.FittingDongleDriver.RptService
{
    internal class RptExceptionHelper
    {
        private readonly Logger _logger;
        private readonly Side _side;
        public RptExceptionHelper(Logger logger, Side side)
        {
            _logger = logger;
            _side = side;
        }

        /// <summary>
        /// Formats the message from format and args, then appends the side; the caught exception
        /// becomes the inner exception.
        /// </summary>
        public void LogThrowRptException(Exception ex, string format, params object[] args)
        {
            string message = string.Format(format, args) + string.Format(" (side: {0})", _side);
            _logger.Error("E {0} (side: {1})", message, _side);
            throw new RptException(this._side, message, ex);
        }

        public void LogThrowRptException(string message, params object[] args)
        {
            message = message + string.Format(" (side: {0})", _side);
            _logger.Error("E {0} (side: {1})", message, _side);
            throw new RptException(_side, message);
        }

        /// <summary>
        /// Same as the string overload above, but throws RptTimeOutException.
        /// </summary>
        public void LogThrowRptTimeOutException(string message, params object[] args)
        {
            message = message + string.Format(" (side: {0})", _side);
            _logger.Error("E {0} (side: {1})", message, _side);
            throw new RptTimeOutException(_side, message);
        }
    }
    internal class RptServiceClient : IRptServiceClient
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Ble");
        /// <summary>
        /// How long one send waits for its reply notification.
        /// </summary>
        readonly TimeSpan _rptCommandTimeout = TimeSpan.FromSeconds(3);
        private readonly IService _lolaService;
        private bool _disposed;
        private ICharacteristic _rptCommand;
        /// <summary>
        /// A valid reply is exactly two bytes, with byte 0 and byte 1 both zero on success.
        /// </summary>
        private const int ExpectedRptReceiveLength =2;
        private readonly RptExceptionHelper _rptExceptionHelper;
        public RptServiceClient(IConnection connection, Side side)
        {
            _rptExceptionHelper = new RptExceptionHelper(Logger, side);
            if (connection == null) throw new ArgumentNullException("connection");
            var gattController = connection.GetController<IGattController>();
            // The helper throws, so a missing controller stops construction before the service
            // lookup.
            if (gattController == null) _rptExceptionHelper.LogThrowRptException("Unable to acquire GATT Controller");
            // First takes the first discovered Lola service and throws if discovery returns none.
            _lolaService = gattController.DiscoverSpecificService(BleLolaCharacteristics.LolaServiceUuid.GetAsNibelungUuid(), true).First();
        }

        public void SendRptCommand(byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            // Looked up on the first send and reused by later sends.
            if (_rptCommand == null) _rptCommand = GetCharacteristic(_lolaService, BleLolaCharacteristics.RptCommand.Uuid.GetAsNibelungUuid(), "RptCommand");
            try
            {
                using (var lockObject = new ManualResetEvent(false))
                {
                    // Notification handler
                    bool wasSendSuccessful = false;
                    bool wasExpectedLength = false;
                    bool wasResponseInExpectedFormat = false;

                    // Any notification sets the event, even a null one. A null one leaves all
                    // three flags false and so fails the length check.
                    EventHandler<NotificationEventArgs> eventHandler = (e, v) =>
                    {
                        if (v != null)
                        {
                            Logger.Debug("RPT command: Received " + v.Data.ToHexString());
                            if (v.Data.Length == ExpectedRptReceiveLength) wasExpectedLength = true;
                            // Example: reply 00 00 passes every check; 00 05 has the right length
                            // and first byte but fails on the second; a single byte fails on
                            // length first.
                            if (v.Data.Length > 0 && v.Data[0] == 0) wasResponseInExpectedFormat = true;
                            // Handle nonzero error code received after "send command" request
                            wasSendSuccessful = v.Data.Length > 1 && (v.Data[0] == 0) && (v.Data[1] == 0);
                        }
                        else
                        {
                            Logger.Debug("RPT command: Received null");
                        }
                        lockObject.SafeSet();
                    };

                    // Prevent multiple handlers
                    try
                    {
                        // The handler is attached before notifications are enabled and the command
                        // is written, so a reply arriving right after the write is caught.
                        _rptCommand.OnNotification += eventHandler;
                        _rptCommand.EnableNotification();
                        if (Logger.IsDebugEnabled) Logger.Debug("I send RPT command with {0} of {1} bytes", data.ToHexString(), data.Length);
                        _rptCommand.WriteValue(data);
                        if (!lockObject.SafeWaitOne(_rptCommandTimeout)) _rptExceptionHelper.LogThrowRptTimeOutException("RPT command: Timed out waiting for response");
                        // The checks throw in order, length first, then the first byte, then the
                        // second, so only the first failure is reported.
                        if (!wasSendSuccessful || !wasResponseInExpectedFormat || !wasExpectedLength)
                        {
                            if (!wasExpectedLength) { _rptExceptionHelper.LogThrowRptException("RPT command received data of unexpected length"); }
                            if (!wasResponseInExpectedFormat) { _rptExceptionHelper.LogThrowRptException("RPT command received unexpected return value, testmode might not be enabled"); }
                            if (!wasSendSuccessful) { _rptExceptionHelper.LogThrowRptException("Error received during RPT command"); }
                        }
                    }
                    finally
                    {
                        _rptCommand.OnNotification -= eventHandler;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception from the send, including those the helper threw above, is logged
                // again and rethrown wrapped in a new RptException.
                _rptExceptionHelper.LogThrowRptException(ex, "Unable to send RPT command: " + ex.Message);
            }
        }

        private ICharacteristic GetCharacteristic(IService service, global::Nibelung.Domain.Uuid uuid, string name)
        {
            var charact = service.Characteristics[uuid];
            if (charact == null) _rptExceptionHelper.LogThrowRptException("{0} Characteristic not found", name);
            return charact;
        }

        public void Dispose()
        {
            // The flag makes repeated Dispose calls dispose the service only once.
            if (_disposed) return;
            _lolaService.Dispose();
            _disposed = true;
        }
    }
}
