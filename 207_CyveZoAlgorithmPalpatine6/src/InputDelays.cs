namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// Structure to represent the delays for the Palpatine6 Platform
    /// </summary>
    public struct InputDelays
    {
        /// <summary>
        /// Representation of delay used to determin which input scource should be prioratized on the hardware side
        /// Values: 0-31
        /// </summary>
        public int HardwareDelay;

        /// <summary>
        /// Value used to determin timingsynch between the two inputsources, scource one being the main (Media in RM3/TAS / Primary mic in ATC) and scourcetwo will be secondary (FrontMic in RM3/TAS and SecondaryMic in ATC)
        /// Values can be 0,1 and 2, where 0 means no integer delay
        /// </summary>
        public int IntegerDelay;
    }
}
