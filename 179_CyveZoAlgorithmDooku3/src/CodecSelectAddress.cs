/*
 * Declares a blackboard component with four attribute-declared properties: two Int16 values
 * defaulting to zero, and two Int32 values marked FromConfiguration. These are an echo power
 * threshold ranging 0 to 36 (default 36) and an echo gain depth ranging -42 to -6 (default -42).
 */
using System;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    /******************************************************************
     * Configuration
     *******************************************************************/

    [Property(name: "CodecSelectIdForFirmware", type: typeof(Int16), DefaultValue = (Int16)0)]

    [Property(name: "CodecDummyProperty", type: typeof(Int16), DefaultValue = (Int16)0)]

    [Property(
        name: "CodecEchoPowerThreshold",
        type: typeof(Int32),
        FromConfiguration = true,
        DefaultValue = 36,
        MinValue = 0,
        MaxValue = 36,
        Description = "It controls the echo power threshold for the dual microphone noise reduction")]

    [Property(
        name: "CodecEchoGainDepth",
        type: typeof(Int32),
        FromConfiguration = true,
        DefaultValue = -42,
        MinValue = -42,
        MaxValue = -6,
        Description = "It controls the echo gain depth for the dual microphone noise reduction")]

    [HasManualStateMaintenance]
    public class CodecSelectAddress : BlackboardComponent
    {
        /// <summary>
        /// The constructor is empty, and the class declares no fields or methods of its own, so its
        /// properties are defined only by the attributes above.
        /// </summary>
        public CodecSelectAddress()
        {

        }
    }
}
