/*
 * Carries the reason code, its text and the peer address of a disconnect. TerminatedByLocalHost is
 * true only when the code equals 0x16. The address must be non-null, while the reason text may be
 * null.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.CPD.Device
{
    [ExcludeFromCodeCoverage]
    public class DisconnectEventArgs : EventArgs
    {
        public byte Reason { get; }
        public string ReasonText { get; }
        public string Address { get; }
        public bool TerminatedByLocalHost => Reason == 0x16;

        public DisconnectEventArgs(byte reason, string reasonText, string address)
        {
            Reason = reason;
            ReasonText = reasonText;
            Address = address ?? throw new ArgumentNullException(nameof(address));
        }

        [ExcludeFromCodeCoverage]
        public override string ToString() =>
            $"{nameof(Reason)}: {Reason}, " +
            $"{nameof(ReasonText)}: {ReasonText}, " +
            $"{nameof(TerminatedByLocalHost)} : {TerminatedByLocalHost}, " +
            $"{nameof(Address)}: {Address}";
    }
}
