/*
 * Keeps one message transformer per Side and applies it to BLE characteristic data: outgoing data
 * is transformed through TransformOutgoingMessage and incoming data through
 * TransformIncomingMessage. Both apply only to characteristics that BleEncryptionHandler reports
 * as encrypted; data for other characteristics passes through unchanged. The dictionary is guarded
 * by _dataEncryptorsLock, and each transformer instance is also locked during a transform, so
 * calls for the same side run one at a time. Add replaces any transformer already registered for
 * that side.
 */
namespace CyveZo.Ratatosk.Communication.WebLink
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using FittingAuthentication;
    using XPlatform.Ble.Contracts;
    using XPlatform.Logging;

    internal class GNMessageTransformerProvider : IGNMessageTransformerProvider
    {
        private readonly ILogger _logger;
        private readonly IDictionary<Side, IGNMessageTransformer> _messageTransformers;
        private readonly object _dataEncryptorsLock;

        /// <summary>
        /// The logger is stored without a null check, and every use is guarded by an Is*Enabled
        /// property.
        /// </summary>
        [CLSCompliant(false)]
        public GNMessageTransformerProvider(ILogger logger)
        {
            _logger = logger;
            _messageTransformers = new Dictionary<Side, IGNMessageTransformer>();
            _dataEncryptorsLock = new object();
        }

        /// <summary>
        /// The registration check comes before the encryption check, so even data from an
        /// unencrypted characteristic throws CommunicationException when no transformer is
        /// registered for the side.
        /// </summary>
        public byte[] ProcessDataFromCharacteristic(Side side, string characteristicUuid, byte[] data)
        {
            if (!HasMessageTransformer(side))
            {
                throw new CommunicationException(side, string.Format("No message transformer registered for {0} for decrypting", side));
            }

            if (!BleEncryptionHandler.IsCharacteristicEncrypted(characteristicUuid))
            {
                return data;
            }

            if (_logger.IsDebugEnabled)
            {
                _logger.Debug(string.Format("Processing incoming encrypted data for characteristic: {0} from side: {1}.", characteristicUuid, side));
            }

            IGNMessageTransformer dataEncryptor;
            lock (_dataEncryptorsLock)
            {
                dataEncryptor = _messageTransformers[side];
            }

            lock (_messageTransformers[side])
            {
                // A MicErrorException from the transformer is rethrown as
                // MicVerificationException, with the original kept as the inner exception.
                try
                {
                    return dataEncryptor.TransformIncomingMessage(data);
                }
                catch (MicErrorException ex)
                {
                    throw new MicVerificationException("MIC error occurred while reading data!", ex);
                }
            }
        }

        /// <summary>
        /// The encryption check comes first, so unencrypted data is returned even when no
        /// transformer is registered. Only encrypted data with no transformer logs an error and
        /// throws CommunicationException.
        /// </summary>
        [CLSCompliant(false)]
        public byte[] EncryptBleCharacteristicData(Side side, IBleCharacteristic bleCharacteristic, byte[] data)
        {
            if (!BleEncryptionHandler.IsCharacteristicEncrypted(bleCharacteristic))
            {
                return data;
            }

            if (_logger.IsTraceEnabled)
            {
                _logger.Trace(string.Format("Transforming encrypted outgoing data for characteristic: {0}, side: {1}.", bleCharacteristic, side));
            }

            var messageTransformer = Get(side);
            if (messageTransformer == null)
            {
                var errorMessage = $"Can not find messageTransformer for side {side} (characteristics {bleCharacteristic})";
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error(errorMessage);
                }
                throw new CommunicationException(errorMessage);
            }

            // Locking the transformer instance keeps outgoing transforms from running at the same
            // time as incoming ones on that side.
            lock (messageTransformer)
            {
                return messageTransformer.TransformOutgoingMessage(data);
            }
        }

        /// <summary>
        /// Overwrites any transformer already stored for the side instead of throwing.
        /// </summary>
        [CLSCompliant(false)]
        public void Add(Side side, IGNMessageTransformer messageTransformer)
        {
            lock (_dataEncryptorsLock)
            {
                _messageTransformers[side] = messageTransformer;
            }
        }

        /// <summary>
        /// Returns null for an unregistered side. The nested HasMessageTransformer call takes the
        /// same lock again, which works because Monitor locks are reentrant.
        /// </summary>
        [CLSCompliant(false)]
        [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1404:CodeAnalysisSuppressionMustHaveJustification", Justification = "Reviewed.")]
        public IGNMessageTransformer Get(Side side)
        {
            lock (_dataEncryptorsLock)
            {
                return HasMessageTransformer(side) ? _messageTransformers[side] : null;
            }
        }

        public bool HasMessageTransformer(Side side)
        {
            lock (_dataEncryptorsLock)
            {
                return _messageTransformers.ContainsKey(side);
            }
        }

        /// <summary>
        /// Clearing a side that has no transformer does nothing.
        /// </summary>
        public void Clear(Side side)
        {
            lock (_dataEncryptorsLock)
            {
                if (HasMessageTransformer(side))
                {
                    _messageTransformers.Remove(side);
                }
            }
        }
    }
}
