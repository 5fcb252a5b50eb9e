/*
 * Declares a blackboard component whose two Int16 properties, both defaulting to zero, come from
 * attributes rather than class members.
 */
using System;

using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
    [HasManualStateMaintenance]
    [Property("CodecSelectIdForFirmware", typeof(Int16), DefaultValue = (Int16)0)]
    [Property("CodecDummyProperty", typeof(Int16), DefaultValue = (Int16)0)]
    public class CodecSelectAddress : BlackboardComponent
    {
        /// <summary>
        /// Nothing to set up here, since the class body declares no fields.
        /// </summary>
        public CodecSelectAddress()
        {
        }
    }
}
