/*
 * Immutable options for connection-oriented channels: whether credits are given automatically, a
 * credit threshold, a default PDU size, and the send and disconnect timeouts. The parameterless
 * constructor fills in defaults and takes both timeouts from NibelungOptionsDefaults. The full
 * constructor checks the PDU size and both timeouts before accepting them. The copy constructor
 * duplicates another instance field by field.
 */
using System;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    public class ConnectionOrientedChannelSettings
    {
        public bool AutoGiveCredits { get; }
        public ushort AutoCreditsNotifyIsLessThanCredits { get; }
        public ushort DefaultPduSize { get; }
        public TimeSpan CoCSendTimeout { get; }
        public TimeSpan CoCDisconnectTimeout { get; }

        public ConnectionOrientedChannelSettings()
        {
            AutoGiveCredits = true;
            AutoCreditsNotifyIsLessThanCredits = 2000;
            // 0xfffd is 65533, the top of the range the checking constructor accepts, so the
            // default is the largest allowed size.
            DefaultPduSize = 0xfffd;
            CoCSendTimeout = NibelungOptionsDefaults.GetCoCSendTimeout();
            CoCDisconnectTimeout = NibelungOptionsDefaults.GetCoCDisconnectTimeout();
        }

        public ConnectionOrientedChannelSettings(bool autoGiveCredits, ushort autoCreditsNotifyIsLessThanCredits, ushort defaultPduSize, TimeSpan coCSendTimeout, TimeSpan coCDisconnectTimeout)
        {
            // This check runs before any property is set, so a bad size throws at once; for
            // example 22 and 65534 fail, while 23 and 65533 pass.
            if (defaultPduSize < 23 || defaultPduSize > 0xfffd) throw new ArgumentOutOfRangeException(nameof(defaultPduSize), "Valid range is 23 to 65533" );
            AutoGiveCredits = autoGiveCredits;
            AutoCreditsNotifyIsLessThanCredits = autoCreditsNotifyIsLessThanCredits;
            DefaultPduSize = defaultPduSize;
            // The cast truncates toward zero, so a timeout of -0.5 ms becomes 0 and passes, and
            // TimeSpan.Zero is accepted too; only whole negative milliseconds throw.
            if ((long)coCSendTimeout.TotalMilliseconds < 0) throw new ArgumentOutOfRangeException(nameof(coCSendTimeout), "Must be positive" );
            if ((long)coCDisconnectTimeout.TotalMilliseconds < 0) throw new ArgumentOutOfRangeException(nameof(coCDisconnectTimeout), "Must be positive");
            CoCSendTimeout = coCSendTimeout;
            CoCDisconnectTimeout = coCDisconnectTimeout;
        }

        /// <summary>
        /// Values are copied without being checked again, and a null source throws
        /// ArgumentNullException.
        /// </summary>
        public ConnectionOrientedChannelSettings(ConnectionOrientedChannelSettings other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            AutoGiveCredits = other.AutoGiveCredits;
            AutoCreditsNotifyIsLessThanCredits = other.AutoCreditsNotifyIsLessThanCredits;
            DefaultPduSize = other.DefaultPduSize;
            CoCSendTimeout = other.CoCSendTimeout;
            CoCDisconnectTimeout = other.CoCDisconnectTimeout;
        }

        public override string ToString()
        {
            return $"{nameof(AutoGiveCredits)}: {AutoGiveCredits}, " +
                   $"{nameof(AutoCreditsNotifyIsLessThanCredits)}: {AutoCreditsNotifyIsLessThanCredits}, " +
                   $"{nameof(DefaultPduSize)}: {DefaultPduSize}, " +
                   $"{nameof(CoCSendTimeout)}: {CoCSendTimeout}, " +
                   $"{nameof(CoCDisconnectTimeout)}: {CoCDisconnectTimeout}";
        }
    }
}
