/*
 * Declares a blackboard component with two short-typed properties, each defaulting to zero, and
 * adds no logic of its own beyond these attributes.
 */
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Core;
using CyveZo.Algorithm.Core;

namespace CyveZo.Algorithm.Dooku1
{
    [Ratatosk.Product.Property("CodecSelectIdForFirmware", typeof(short), DefaultValue = (short)0)]
    [Ratatosk.Product.Property("CodecDummyProperty", typeof(short), DefaultValue = (short)0)]
    [Ratatosk.Product.HasManualStateMaintenance]
    public class CodecSelectAddress : Ratatosk.Product.BlackboardComponent
    {
        /// <summary>
        /// The constructor does no setup of its own.
        /// </summary>
        public CodecSelectAddress()
        {
        }
    }
}
