/*
 * Sets a characteristic's CCCD descriptor to one of three fixed two-byte values picked by
 * CccdState, with blocking and awaitable versions. Both versions log the change and then call
 * GetCccdDescriptor, which looks up the CCCD by its UUID on the first call and caches it for later
 * calls. If the lookup fails, an InvalidOperationException is thrown.
 */
using System;
using System.Threading.Tasks;
using NLog;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.GATT.Domain
{
    /// <summary>
    /// This class contains hard-coded knowledge about how the CCCD-Descriptor is implemented.
    /// By use of <see cref="WriteCccdValue"/> a Characteristics CCCD Descriptor can be set to Notify/Indicate/None
    /// </summary>

    class CccdHelper
    {
        readonly ICharacteristic _characteristic;
        readonly ILogger _logger;
        /// <summary>
        /// Holds null until the first lookup succeeds, and is never reset afterwards.
        /// </summary>
        IDescriptor _cccdDescriptor;

        public CccdHelper(ICharacteristic characteristic, ILogger logger)
        {
            _characteristic = characteristic;
            _logger = logger;
        }

        public void WriteCccdValue(Characteristic.CccdState state)
        {
            if(_logger.IsDebugEnabled)
                _logger.Debug("Setting CCCD of handle {0} to {1}", _characteristic.ValueHandle, state);

            var cccdDescriptor = GetCccdDescriptor();
            // The state's integer value is used as the index, so only values 0 to 2 are valid; any
            // other value throws IndexOutOfRangeException.
            var cccdValue = CccdValues[(int)state];

            cccdDescriptor.WriteValue(cccdValue);
        }

        public async Task WriteCccdValueAsync(Characteristic.CccdState state)
        {
            if (_logger.IsDebugEnabled)
                _logger.Debug("Setting CCCD of handle {0} to {1}", _characteristic.ValueHandle, state);

            var cccdDescriptor = GetCccdDescriptor();
            var cccdValue = CccdValues[(int)state];
            
            await cccdDescriptor.WriteValueAsync(cccdValue);
        }

        private IDescriptor GetCccdDescriptor()
        {
            // When the lookup returns null, the field stays null and the next call tries the
            // lookup again.
            if (_cccdDescriptor == null)
            {
                if (_logger.IsDebugEnabled)
                    _logger.Debug($"GetCccdDescriptor({_characteristic.Uuid}) - Loading CCCD Descriptor");

                _cccdDescriptor = _characteristic.Descriptors[GattConsts.Uuids.CccdUuid];
                if (_cccdDescriptor == null)
                    throw new InvalidOperationException($"CCCD not found for Characteristics {_characteristic.Uuid}");

                if (_logger.IsTraceEnabled)
                    _logger.Trace($"GetCccdDescriptor({_characteristic.Uuid}) - Caching CCCD Descriptor");
            }

            return _cccdDescriptor;
        }

        /// <summary>
        /// Each row is two bytes long, and the row order must match the CccdState numbering.
        /// </summary>
        static readonly byte[][] CccdValues =
        {
            new byte[2],
            new byte[] {0x01, 0x00},
            new byte[] {0x02, 0x00}
        };
    }
}
