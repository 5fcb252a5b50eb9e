/*
 * Loads an attribute database from a reader and answers raw requests per connection and ATT MTU.
 */
using System.IO;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.GATT {
    public interface IGattServer {
        void LoadDatabase(StreamReader filename);
        QueryResponse Query(byte[] request, ConnectionHandle connectionHandle, ushort attMtuSize);
    }
}
