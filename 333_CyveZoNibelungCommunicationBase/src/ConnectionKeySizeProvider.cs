/*
 * Looks up a connection by handle in the injected connection list and reports the key size of its
 * SMP controller, returning 0 when the connection is unknown or its link is not encrypted.
 */
using System;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.Communication.Base.SMP;

namespace CyveZo.Nibelung.Communication.Base
{
    internal class ConnectionKeySizeProvider : IConnectionKeySizeProvider
    {
        private readonly IConnectionList _connectionList;

        public ConnectionKeySizeProvider(IConnectionList connectionList)
        {
            // A null list is rejected here, so later lookups need no null check.
            _connectionList = connectionList ?? throw new ArgumentNullException(nameof(connectionList));
        }

        ///  <summary>
        /// Gets the key size for the connection specified connectionhandle.
        ///  </summary>
        ///  <param name="connectionHandle"></param>
        ///  <returns>
        ///  0 if not found or not established
        ///  </returns>
        public int GetKeySizeForConnection(ConnectionHandle connectionHandle)
        {
            int keysize = 0;

            IConnection connection = _connectionList.GetConnection(connectionHandle);

            if (connection != null)
            {
                ISmpController smpController = connection.GetController<ISmpController>();

                // An unencrypted link reports 0 rather than any KeySize value the SMP controller
                // may hold.
                if (smpController.IsEncrypted)
                {
                    keysize = smpController.KeySize;
                }
            }

            return keysize;
        }
    }
}
