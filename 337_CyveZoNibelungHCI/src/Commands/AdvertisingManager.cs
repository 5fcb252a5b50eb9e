/*
 * Builds the three LE advertising HCI commands (parameters, data and enable), packs each with
 * StructPack as the opcode followed by its fields, sends it through the injected HCI layer and
 * returns the status response read from the send's Result. Besides sending, it keeps two flags on
 * that shared layer up to date: whether advertising filters through the whitelist, set from the
 * filter policy, and whether advertising is running, set before the enable command goes out and
 * restored if sending fails. The methods do not check each other's state, so callers choose the
 * order.
 */
using System;
using System.Runtime.ExceptionServices;
using NLog;
using Nibelung.Domain;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core;


namespace CyveZo.Nibelung.HCI.Commands {
	internal class AdvertisingManager {
		private readonly IHciLayerInternals _hciLayer;
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public AdvertisingManager(IHciLayerInternals hciLayer) {
			// Every method dereferences this field, so a missing layer is rejected here rather
			// than on the first command.
			_hciLayer = hciLayer ?? throw new ArgumentNullException("hciLayer");
		}
		public HciStatusResponse SetAdvertisingParameters(ushort advertisingIntervalMin,
			ushort advertisingIntervalMax, AdvertisingType advertisingType,
			AddressType ownAddressType, Address directAddress,
			byte advertisingChannelMap, AdvertisingFilterPolicies advertisingFilterPolicy) {

			if(directAddress == null) {
				throw new ArgumentNullException("directAddress");
			}

			// The binary string and the millisecond conversions are built only when API logging is
			// on; for example a channel map of 7 is logged as 111b.
			if(ApiLoggingHelpers.IsApiLogEnabled(Logger)) {
				String advChannelMap = Convert.ToString(advertisingChannelMap, 2);
				const String infoFormat =
					"LeSetAdvertisingParameters():\r\n" +
					"\tAdvertising-Interval    : {0} mu - {2} mu ({1:0.00} ms - {3:0.00} ms)\r\n" +
					"\tadvertisingType         : {4}\r\n" +
					"\townAddressType          : {5}\r\n" +
					"\tdirectAddress           : {6}\r\n" +
					"\tadvertisingChannelMap   : {7}b\r\n" +
					"\tadvertisingFilterPolicy : {8}";
				ApiLoggingHelpers.LogApiCall(Logger, infoFormat,
					advertisingIntervalMin, MsMuConverter.ToMs(advertisingIntervalMin),
					advertisingIntervalMax, MsMuConverter.ToMs(advertisingIntervalMax),
						advertisingType, ownAddressType, directAddress, advChannelMap,
						advertisingFilterPolicy);
			}

		    // Any of the three whitelist policies marks the whitelist as in use, and every other
		    // value clears the flag. The flag changes before the command is sent and is not
		    // reverted if the send throws.
		    switch (advertisingFilterPolicy)
		    {
		        case AdvertisingFilterPolicies.ProcessScanAndConnectionRequestsOnlyFromWhiteList:
		        case AdvertisingFilterPolicies.ProcessConnectionRequestsOnlyFromWhiteList:
		        case AdvertisingFilterPolicies.ProcessScanRequestsOnlyFromWhiteList:
		            _hciLayer.AdvertisingUsesWhitelist = true;
		            break;
		        default:
		            _hciLayer.AdvertisingUsesWhitelist = false;
		            break;
		    }

		    // The H and B pair writes the opcode with a zero high byte. Unlike the data command,
		    // this buffer's size depends on the length of the array that ToByteArray returns for
		    // the direct address.
		    const string format = "HB " /* Opcode */
				+ "HH " /* min/max */ + "B " /* AdvType */ + "B " /* OwnAddrType */
				+ "Br6b " + "B " /* DirectAddress and channel map */ + "B" /* filter */;
			byte[] buffer = StructPack.Pack(format,
				CommandOpcode.LeSetAdvertisingParameters, 0, // NOTE: Most significant part opcode is zero
				advertisingIntervalMin, advertisingIntervalMax,
				(byte)advertisingType, (byte)ownAddressType,
				(byte)directAddress.AddressType, ((AddressWithoutType)directAddress).ToByteArray(),
				advertisingChannelMap, (byte)advertisingFilterPolicy);

			// And send it
			var response = _hciLayer.SendHciCommand<HciStatusResponse>(
				CommandOpcode.LeSetAdvertisingParameters, buffer).Result;
			return response;
		}

		public HciStatusResponse SetAdvertisingData(byte advertisingDataLength, byte[] advertisingData) {
			// Lengths 0 to 31 are accepted, the size of the fixed advertising data field; a length
			// of 0 with an empty array passes every check.
			if(advertisingDataLength > 31) {
				throw new ArgumentOutOfRangeException("advertisingDataLength");
			}

			if(advertisingData == null) {
				throw new ArgumentNullException("advertisingData");
			}

			// The array may be longer than the length but not shorter, so a length of 10 with an
			// 8-byte array throws.
			if(advertisingData.Length < advertisingDataLength) {
				throw new ArgumentException("advertisingData must be at least advertisingDataLength bytes");
			}

			if(ApiLoggingHelpers.IsApiLogEnabled(Logger)) {
				ApiLoggingHelpers.LogApiCall(Logger,
					"LeSetAdvertisingData({0}, {1})",
					advertisingDataLength, advertisingData.DebugBufferToString());
			}

			// Padd the buffer with zeros - We always need that!
			byte[] paddedAdvertisingData = BufferHelpers.PadBuffer(advertisingData, advertisingDataLength, 31);

			// Prepare the command data
			const String format = "HB " /* Opcode */ + "B" /* AdvertisingDataLentgh */ + "31b";
			// The 31b field always carries 31 bytes, so the command has the same size whatever the
			// length byte says.
			byte[] buffer = StructPack.Pack(format, CommandOpcode.LeSetAdvertisingData, 0,
				advertisingDataLength, paddedAdvertisingData);

			// And send it
			return _hciLayer.SendHciCommand<HciStatusResponse>(
				CommandOpcode.LeSetAdvertisingData, buffer).Result;
		}

		public HciStatusResponse SetAdvertiseEnable(Boolean enable) {
			ApiLoggingHelpers.LogApiCall(Logger, "LeSetAdvertiseEnable({0})", enable);

			// The flag is set before sending, so it already shows the requested state while the
			// command is in flight; the old value is kept for the rollback below.
			bool oldValue = _hciLayer.AdvertisingIsRunning;
			_hciLayer.AdvertisingIsRunning = enable;

			try {
				const string format = "HB " /* Opcode */ + "B" /* Enable */;
				byte[] buffer = StructPack.Pack(format, CommandOpcode.LeSetAdvertiseEnable, 0, (byte)(enable ? 1 : 0));
				String commandInterpretion = enable.ToString();
				var response = _hciLayer.SendHciCommand<HciStatusResponse>(
					CommandOpcode.LeSetAdvertiseEnable, buffer, null, commandInterpretion).Result;
				return response;
			} catch(Exception er) {
				// Any exception, including one raised while reading Result, puts the flag back so
				// it does not claim a state the controller never reached.
				_hciLayer.AdvertisingIsRunning = oldValue;
				// Rethrows the same exception with its original stack trace kept.
				ExceptionDispatchInfo.Capture(er).Throw();
				// HACK: Compiler doesn't see that the Capture(..).Throw() will always throw...
				throw;
			}
		}
	}
}
