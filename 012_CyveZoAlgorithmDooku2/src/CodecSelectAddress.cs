using System;

using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Descriptor;
using CyveZo.Ratatosk.Product.NodeStructure;

namespace CyveZo.Algorithm.Dooku2
{
    [HasManualStateMaintenance]
    [Property("CodecSelectIdForFirmware", typeof(Int16), DefaultValue = (Int16)0)]
    [Property("CodecDummyProperty", typeof(Int16), DefaultValue = (Int16)0)]
    public class CodecSelectAddress : BlackboardComponent
    {
        public CodecSelectAddress()
        {
        }
    }
}
