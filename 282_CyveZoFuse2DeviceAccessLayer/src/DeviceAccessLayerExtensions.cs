using CyveZo.Fuse3.Analytics.Data.Models;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using System;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    public static class DeviceAccessLayerExtensions
    {
        /// <summary>
        /// What analytics records of a detected device: its name and version, label, addresses,
        /// configuration, battery, signal and side. Null for no device.
        /// </summary>
        internal static DetectedDeviceInformationAnalyticsItem ToDetectedDeviceInformationAnalyticsItem(this Fuse3.Shared.Common.IDeviceInformation deviceInformation, IConfigMan configMan)
        {
            if (deviceInformation == null)
            {
                return null;
            }

            return new DetectedDeviceInformationAnalyticsItem
            {
                StringVersion = new StringVersionAnalyticsItem { FullName = deviceInformation.DeviceName?.FullName, FullVersion = deviceInformation.DeviceName?.FullVersion },
                PrivateLabel = deviceInformation.PrivateLabel,
                NetworkAddress = deviceInformation.NetworkAddress,
                OtherNetworkAddress = deviceInformation.OtherNetworkAddress,
                DateModified = deviceInformation.DateModified,
                CurrentConfiguration = deviceInformation.CurrentConfiguration.ToString(),
                BatteryLevel = deviceInformation.BatteryLevel,
                SignalStrength = deviceInformation.SignalStrength,
                ConnectedSide = deviceInformation.ConnectedSide.ToString()
            };
        }

        public static readonly DateTime BaseReferenceTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Monaural and any unlisted value become Right, which differs from ToRatatoskSide, where
        /// Monaural becomes Both.
        /// </summary>
        internal static Side ToSide(this EarSide earSide)
        {
            Side side = Side.Right;
            switch (earSide)
            {
                case EarSide.Both:
                    side = Side.Both;
                    break;
                case EarSide.Left:
                    side = Side.Left;
                    break;
                case EarSide.None:
                case EarSide.Right:
                    side = Side.Right;
                    break;
            }
            return side;
        }

        internal static EarSide ToEarSide(this Side side)
        {
            EarSide earSide = EarSide.None;
            switch (side)
            {
                case Side.Left:
                    earSide = EarSide.Left;
                    break;
                case Side.Right:
                    earSide = EarSide.Right;
                    break;
                case Side.Both:
                    earSide = EarSide.Both;
                    break;
            }
            return earSide;
        }

        internal static EarSide ToEarSide(this TransducerSide side)
        {
            EarSide earSide = EarSide.None;
            switch (side)
            {
                case TransducerSide.Left:
                    earSide = EarSide.Left;
                    break;
                case TransducerSide.Right:
                    earSide = EarSide.Right;
                    break;
            }
            return earSide;
        }

        /// <summary>
        /// The two enums are offset by one, so member n+1 of ReceiverConfiguration maps to member n
        /// of DeviceConfiguration. WithTransducer is the exception and maps by name.
        /// </summary>
        internal static DeviceConfiguration ToDeviceConfiguration(this ReceiverConfiguration configuration)
        {
            if (configuration == ReceiverConfiguration.WithTransducer)
            {
                return DeviceConfiguration.WithTransducer;
            }
            return (DeviceConfiguration)((byte)configuration - 1);
        }

        internal static ReceiverConfiguration ToReceiverConfiguration(this DeviceConfiguration configuration)
        {
            return (ReceiverConfiguration)((byte)configuration + 1);
        }

        public static bool IsBitSet(this byte b, int bitIndex)
        {
            return (b >> bitIndex & 1) != 0;
        }

        public static byte SetBitValue(this byte b, int bitIndex, bool bitValue)
        {
            if (bitValue)
            {
                // Convert.ToByte throws OverflowException if bitIndex is 8 or more, because the
                // result no longer fits in a byte.
                return Convert.ToByte(b | 1 << bitIndex);
            }
            else
            {
                return Convert.ToByte(b & ~(1 << bitIndex));
            }
        }

        public static EarSide GetConnectedSide(this FittingSession fittingSession)
        {
            EarSide connectedSide = EarSide.None;
            if (fittingSession is not null)
            {
                if (fittingSession.IsLeftConnected)
                {
                    // Include writes the combined side back to connectedSide.
                    connectedSide.Include(EarSide.Left);
                }
                if (fittingSession.IsRightConnected)
                {
                    connectedSide.Include(EarSide.Right);
                }
            }
            return connectedSide;
        }

        /// <summary>
        /// Side.Both, like a null session, gives null.
        /// </summary>
        public static HearingInstrument GetHearingInstrument(this FittingSession fittingSession, Side side)
        {
            HearingInstrument hearingInstrument = null;
            if (fittingSession is not null)
            {
                switch (side)
                {
                    case Side.Left:
                        hearingInstrument = fittingSession.LeftInstrument;
                        break;
                    case Side.Right:
                        hearingInstrument = fittingSession.RightInstrument;
                        break;
                }
            }
            return hearingInstrument;
        }
    }
}
