using System;
using CyveZo.Nibelung.Communication.Base.HCI;

namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    /// A connection was closed.
    /// </summary>
    public class OnDisconnectEventArgs : EventArgs
    {
        public OnDisconnectEventArgs(IConnection connection, HciErrorCode reason, string reasonText)
        {
            Connection = connection;
            Reason = reason;
            ReasonText = reasonText;
        }

        public IConnection Connection { get; }

        public HciErrorCode Reason { get; }

        public string ReasonText { get; }

        public override string ToString() => $"Reason: {Reason} ({ReasonText})";
    }
}
