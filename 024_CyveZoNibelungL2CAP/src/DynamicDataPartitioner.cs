using System;
using System.Collections.Generic;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.L2CAP
{
    /// <summary>
    /// Class for performing Segmentation and Reassembly of data in Dynamic L2CAP channels as described in Core Spec v.5.0, sec.3.4.4
    /// Messages that are Segmented by an L2CAP implementation consist of a number of segments where the number is minimized.
    /// Messages shall be segmented into N segments, where:
    ///  N = floor((length of SDU + 2) / (Destination MPS))
    /// - Each of the first N - 1 segments shall be Destination MPS octets long.
    /// - The last segment shall be of size: ((length of SDU + 2) mod (Destination MPS)).
    /// The bytes of the SDU shall be transferred in the PDU in order starting with bit 0 of the first octet of the SDU in bit 0 of the first octet of the PDU and proceeding with the bit significance described in Section 3.2
    /// </summary>
    internal class DynamicDataPartitioner : IDynamicDataPartitioner
    {
        private readonly ushort _sduSize;
        private readonly IList<byte[]> EmptyPartitionList;

        public DynamicDataPartitioner(ushort sduSize)
        {
	        // The segment size may not be below 23 bytes.
	        if (sduSize < 23) {
		        throw new ArgumentOutOfRangeException (nameof (sduSize), $"Max SDU size must be at least {23} bytes");
	        }

			EmptyPartitionList = new List<byte[]>();
	        _sduSize = sduSize;
        }

        public IList<byte[]> PartitionDataToSend(byte[] data)
        {
			if (data == null) {
				throw new ArgumentNullException (nameof (data));
			}
	        if (data.Length == 0) {
		        // A single shared list is returned for empty input, so callers must not add to it.
		        return EmptyPartitionList;
	        }

            // The package to send is "data" and this is the payload (dataToSend)
            var dataSizeShort = (ushort) data.Length;
            byte[] dataToSend = new byte[2 + data.Length];
            // The length prefix is little-endian. For 300 bytes it is 0x2C, 0x01, which gives 302
            // bytes to send.
            dataToSend [0] = (byte) (dataSizeShort & 0xff);
            dataToSend [1] = (byte) (dataSizeShort >> 8);
            Buffer.BlockCopy (data, 0, dataToSend, 2, data.Length);

            var partitions = new List<byte[]> (dataToSend.Length / _sduSize);
            // The index advances by the segment size. With 302 bytes and a size of 100, this
            // yields 4 segments.
            for (int index = 0; index < dataToSend.Length; ) {
                partitions.Add (dataToSend.SubArray (index, _sduSize));
                index += _sduSize;
            }

            return partitions;
        }
    }
}
