/*
 * Carries the details of a failed connect-and-read attempt as event data. The exception is
 * required and the constructor throws ArgumentNullException without it, while SerialNumber and
 * BleAddress may be null.
 */
using System;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk
{
    public class FatalConnectAndReadErrorEventArgs: EventArgs
    {
        public Exception Exception { get; }
        public string SerialNumber { get; }
        public string BleAddress { get; }

        /// <summary>
        /// The constructor leaves this unset, and only code in the same assembly can assign it, so
        /// ToString prints it as empty until then.
        /// </summary>
        public FittingNetworkNode Node { get; internal set; }

        public FatalConnectAndReadErrorEventArgs(Exception exception, string serialNumber, string bleAddress)
        {
            Exception = exception ?? throw new ArgumentNullException(nameof(exception));
            SerialNumber = serialNumber;
            BleAddress = bleAddress;
        }

        public override string ToString()
        {
            return $"{nameof(SerialNumber)}: {SerialNumber} - {nameof(Node)}: {Node} ({BleAddress}) - {nameof(Exception)}: {Exception}";
        }
    }
}
