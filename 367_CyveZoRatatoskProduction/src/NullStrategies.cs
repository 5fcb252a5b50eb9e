/*
 * Strategies that do no hardware work, meant to be used with a NullCommunication device. Boot does
 * nothing, mode detection always reports Normal, and execute-from-address does nothing. Only the
 * 8-bit memory strategy keeps data: it reads and writes the Buffer of the NullCommunication it was
 * given, and grows that buffer on write. The 16- and 32-bit memory strategies leave the caller's
 * arrays untouched and discard writes, and the register strategies return 0 and discard writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Production
{
    internal class NullBootStrategy : BootStrategy
    {
        public NullBootStrategy(CommunicationDevice device) : base(device) 
        {
            // The device is passed to the base constructor and is also kept in this class's own
            // property.
            CommunicationDevice = device;
        }
       
        /// <summary>
        /// Every BootType value, computed once, so SupportedBootTypes reports all boot types as
        /// supported.
        /// </summary>
        static readonly BootType[] AllBootTypes = typeof(BootType).GetEnumValues().Cast<BootType>().ToArray();

        public CommunicationDevice CommunicationDevice { get; private set; }
        public override IReadOnlyCollection<BootType> SupportedBootTypes {get { return AllBootTypes; } }

        public override void Boot(Side side, BootType bootType)
        {
        }

        public override DetectedMode DetectDeviceMode(Side side)
        {
            return DetectedMode.Normal;
        }

    }

    internal class NullExecuteFromAddressStrategy : ExecuteFromAddressStrategy
    {
        public NullExecuteFromAddressStrategy(CommunicationDevice device) 
        {
            CommunicationDevice = device;
        }

        public override void ExecuteFromAddress(Side side, int address)
        {
        }

        public CommunicationDevice CommunicationDevice { get; private set; }
    }

    internal class NullMemory8Strategy : MemorySpace8Strategy
    {
        public NullMemory8Strategy(CommunicationDevice device, string name) 
        {
            this.MemorySpaceName = name;
            this.CommunicationDevice = device;
        }

        public string MemorySpaceName { get; private set; }
        public CommunicationDevice CommunicationDevice { get; private set; }

        /// <summary>
        /// The cast requires the device to be a NullCommunication; any other device type throws
        /// InvalidCastException the first time Buffer is used.
        /// </summary>
        public List<byte> Buffer { get { return ((NullCommunication)CommunicationDevice).Buffer; } }
        public override void Read(Side side, int address, byte[] array, int offset, int count)
        {
            // Copies count bytes starting at address into the array at offset. GetRange throws if
            // the requested range runs past the bytes written so far.
            Buffer.GetRange(address, count).ToArray().CopyTo(array, offset);
        }

        public override void Write(Side side, int address, byte[] array, int offset, int count)
        {
            // Grows the buffer with zero bytes up to exactly address + count. For example, with
            // Count 4, address 6 and count 2, four zeros are added and Count becomes 8; bytes 4
            // and 5 stay zero.
            if (address + count > Buffer.Count)
                Buffer.AddRange(new byte[(address + count) - Buffer.Count]);

            // The loop stops at count or at the end of the source array, whichever comes first.
            // For example, an array of length 5 with offset 3 and count 4 copies only 2 bytes, and
            // the remaining grown bytes stay zero.
            for (int i = 0; i < count && i < array.Length - offset; i++)
            {
                Buffer[address + i] = array[offset + i];
            }
        }
    }

    internal class NullMemory16Strategy : MemorySpace16Strategy
    {
        public NullMemory16Strategy(CommunicationDevice device, string name)
        {
            this.MemorySpaceName = name;
            this.CommunicationDevice = device;
        }

        public string MemorySpaceName { get; private set; }
        public CommunicationDevice CommunicationDevice { get; private set; }

        /// <summary>
        /// Reads leave the caller's array unchanged, and writes are discarded; the 32-bit strategy
        /// below behaves the same way.
        /// </summary>
        public override void Read(Side side, int address, short[] array, int offset, int count)
        {
        }

        public override void Write(Side side, int address, short[] array, int offset, int count)
        {
        }
    }

    internal class NullMemory32Strategy : MemorySpace32Strategy
    {
        public NullMemory32Strategy(CommunicationDevice device, string name) 
        {
            this.MemorySpaceName = name;
            this.CommunicationDevice = device;
        }

        public string MemorySpaceName { get; private set; }
        public CommunicationDevice CommunicationDevice { get; private set; }

        public override void Read(Side side, int address, int[] array, int offset, int count)
        {
        }

        public override void Write(Side side, int address, int[] array, int offset, int count)
        {
        }
    }

    internal class NullRegister16Strategy : RegisterSpace16Strategy
    {
        public NullRegister16Strategy(CommunicationDevice device, string name)
        {
            this.MemorySpaceName = name;
            this.CommunicationDevice = device;
        }

        public string MemorySpaceName { get; private set; }

        public CommunicationDevice CommunicationDevice { get; private set; }

        /// <summary>
        /// Register reads always return 0 and writes are discarded, as in the 32- and 64-bit
        /// register strategies below.
        /// </summary>
        public override short Read(Side side, int address)
        {
            return 0;
        }

        public override void Write(Side side, int address, short value)
        {
        }
    }

    internal class NullRegister32Strategy : RegisterSpace32Strategy
    {
        public NullRegister32Strategy(CommunicationDevice device, string name)
        {
            this.MemorySpaceName = name;
            this.CommunicationDevice = device;
        }

        public string MemorySpaceName { get; private set; }

        public CommunicationDevice CommunicationDevice { get; private set; }

        public override int Read(Side side, int address)
        {
            return 0;
        }

        public override void Write(Side side, int address, int value)
        {
        }
    }

    internal class NullRegister64Strategy : RegisterSpace64Strategy
    {
        public NullRegister64Strategy(CommunicationDevice device, string name)
        {
            this.MemorySpaceName = name;
            this.CommunicationDevice = device;
        }

        public string MemorySpaceName { get; private set; }

        public CommunicationDevice CommunicationDevice { get; private set; }

        public override long Read(Side side, int address)
        {
            return 0;
        }

        public override void Write(Side side, int address, long value)
        {
        }
    }
}
