/*
 * Contract for a descriptor under a characteristic, with its UUID, Value, and asynchronous
 * byte-array Read and Write.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    public interface IBleDescriptor
    {
        Uuid Uuid { get; }

        IReadOnlyCollection<byte> Value { get; }

        IBleCharacteristic Characteristic { get; }

        Task<byte[]> Read();

        Task Write(byte[] value, bool writeWithoutResponse);
    }
}
