/*
 * Declares splitting one outgoing byte array into a list of pieces.
 */
using System.Collections.Generic;

namespace CyveZo.Nibelung.L2CAP
{
    interface IDynamicDataPartitioner
    {
        IList<byte[]> PartitionDataToSend(byte[] data);
    }
}
