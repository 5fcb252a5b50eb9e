using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Carries the property of a hearing instrument program whose value changed, and the program.
    /// </summary>
    public class HearingInstrumentPropertyChangedEventArgs : EventArgs
    {
        public HearingInstrumentPropertyChangedEventArgs(HearingInstrumentProperty property)
        {
            Property = property;
        }

        public HearingInstrumentProperty Property { get; private set; }

        /// <summary>
        /// The program the property belongs to; set by the program when it passes the event on.
        /// </summary>
        public HearingInstrumentProgram Program { get; set; }
    }
}
