/*
 * Base for C7 memory space strategies over BLE. Subclasses convert typed values to and from bytes
 * and call ExecuteRead or ExecuteWrite here. Both transfers check the count and address, validate
 * the array range, check Lola is enabled on the side and look up the memory info, in that order,
 * before moving bytes.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Platforms.BLE.C7Strategies
{
    public abstract class BleC7MemorySpaceStrategy<T> : MemorySpaceStrategy<T> where T : struct
    {
        private readonly BluetoothCommunicationDevice _device;
        /// <summary>
        /// This is fixed for every subclass, so all of them address the same space; the qualified
        /// name keeps it apart from the property's own name.
        /// </summary>
        protected SpaceMarker SpaceMarker => Ratatosk.SpaceMarker.Q_Nor_Data_Space; // Ds
        protected int AddressOffset { get; }

        protected abstract int WordSizeInBytes { get; }
        
        protected BleC7MemorySpaceStrategy(BluetoothCommunicationDevice device, Platform platform, int addressOffset)
        {
            _device = device;
            AddressOffset = addressOffset;
        }

        protected void ExecuteRead(Side side, int address, byte[] array, int offset, int count)
        {
            if (count <= 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(count), "Given count should be a postive number");
            }

            if (address < 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(address), "Given address is a negative number");
            }

            Validator.ValidateArray(array, offset, count);
            BLEStrategies.LolaStrategyHelpers.CheckLolaEnabled(_device, side);
            var memoryInfo = BLEStrategies.BleDirectAccessHelpers.GetMemoryInfo(_device, side, SpaceMarker);
            var buffer = BLEStrategies.BleDirectAccessHelpers.ExecuteRead(_device, memoryInfo, side, address, count);
            // Copies exactly as many bytes as the helper returned; BlockCopy throws if that runs
            // past the end of the array.
            System.Buffer.BlockCopy(buffer, 0, array, offset, buffer.Length);
        }

        protected void ExecuteWrite(Side side, int address, byte[] array, int offset, int count)
        {
            if (count <= 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(count), "Given count should be a postive number");
            }

            if (address < 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(address), "Given address is a negative number");
            }

            Validator.ValidateArray(array, offset, count);
            BLEStrategies.LolaStrategyHelpers.CheckLolaEnabled(_device, side);
            var memoryInfo = BLEStrategies.BleDirectAccessHelpers.GetMemoryInfo(_device, side, SpaceMarker);
            
            // Each byte is widened to Int16 and only the first memoryInfo.WordSize bytes of its
            // BitConverter form are kept, so the bytes sent number count times that word size.
            var valueBuffer =
                array.Skip(offset).Take(count).SelectMany(d => BitConverter.GetBytes((Int16)d).Take(memoryInfo.WordSize)).ToArray();
              
            BLEStrategies.BleDirectAccessHelpers.ExecuteWrite(_device, memoryInfo, side, address, valueBuffer);
        }

        protected int AddressMappingToDMem(int address)
        {
            // Example: an offset of 0, a word size of 3 and address 10 give byte address 30.
            return AddressOffset + address*WordSizeInBytes;
        }
    }
}
