/*
 * Encrypts outgoing and decrypts incoming application-layer data through the given IDataEncryptor.
 * The handle overloads transform only when the base's TransformThisHandle approves that handle,
 * passing false for outgoing and true for incoming; otherwise they return the input array
 * unchanged. The handle-less overloads transform on every call. Each call writes a debug log line.
 */
using System;
using NLog;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.XPlatform.Security;

namespace CyveZo.Ratatosk.Communication.Cpd
{
    internal class SimpleAppLayerEncryptor : AppLayerDataTransformerBase
    {
        private readonly IDataEncryptor _dataEncryptor;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public SimpleAppLayerEncryptor(IDataEncryptor dataEncryptor, IAppLayerDataTransformer baseEncryptor)
        {
            if (dataEncryptor == null) throw new ArgumentNullException(nameof(dataEncryptor));

            // Only a base transformer derived from AppLayerDataTransformerBase takes part in
            // CopyHandles with this instance; a null or other base is ignored.
            if (baseEncryptor is AppLayerDataTransformerBase encryptor)
            {
                encryptor.CopyHandles(this);
            }
            _dataEncryptor = dataEncryptor;
        }

        public override byte[] TransformOutgoingData(AttributeHandle handle, byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var shouldTransform = TransformThisHandle(handle, false);
            // The encryptor type name is looked up only when transforming, and it is empty in the
            // log for passed-through data.
            var encryptorName = shouldTransform ? _dataEncryptor.GetType().Name : "";
            Logger.Debug("TransformOutgoingData: {0} - {1} ({2})", handle, shouldTransform, encryptorName);
            return shouldTransform ? _dataEncryptor.Encrypt(data) : data;
        }

        public override byte[] TransformIncomingData(AttributeHandle handle, byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var shouldTransform = TransformThisHandle(handle, true);
            var encryptorName = shouldTransform ? _dataEncryptor.GetType().Name : "";
            Logger.Debug("TransformIncomingData: {0} - {1} ({2})", handle, shouldTransform, encryptorName);
            return shouldTransform ? _dataEncryptor.Decrypt(data) : data;
        }

        public override byte[] TransformOutgoingData(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            Logger.Debug("TransformOutgoingData");
            // No handle is involved here, so no TransformThisHandle check applies.
            return _dataEncryptor.Encrypt(data);
        }

        public override byte[] TransformIncomingData(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            Logger.Debug("TransformIncomingData");
            return _dataEncryptor.Decrypt(data);
        }
    }
}
