using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// A property of a hearing instrument program, as the program shows it: one blackboard property, or the pair of an
    /// "Actual" property, read for the value, and a "Desired" property, written with it.
    /// </summary>
    public class HearingInstrumentProperty : IDisposable
    {
        private readonly BlackboardProperty actual;
        private readonly BlackboardProperty desired;

        internal HearingInstrumentProperty(HearingInstrumentProgram program, BlackboardProperty property)
            : this(program, property, property)
        {
        }

        internal HearingInstrumentProperty(HearingInstrumentProgram program, BlackboardProperty actual, BlackboardProperty desired)
        {
            if (actual == null) { throw new ArgumentNullException("actual"); }
            if (desired == null) { throw new ArgumentNullException("desired"); }

            Program = program;
            this.actual = actual;
            this.desired = desired;
            actual.OnPropertyChanged += OnBlackboardPropertyChanged;
        }

        /// <summary>
        /// Raised when the value read from the property changed.
        /// </summary>
        public event EventHandler<HearingInstrumentPropertyChangedEventArgs> HiPropertyChanged;

        public HearingInstrumentProgram Program { get; private set; }

        public string Name
        {
            get { return actual == desired ? actual.Name : actual.Name.Substring("Actual".Length); }
        }

        public Type Type
        {
            get { return desired.Type; }
        }

        public object Value
        {
            get { return actual.Value; }
            set { desired.Value = value; }
        }

        /// <summary>
        /// The values, in text form, the property may take now; null when any value of its type is allowed.
        /// </summary>
        public string[] AllowedValues { get; set; }

        /// <summary>
        /// The coordinators that work out other properties' value domains from this property.
        /// </summary>
        public IEnumerable<ValueDomainCoordinator> OutgoingCoordinators
        {
            get { return desired.Coordinators; }
        }

        private void OnBlackboardPropertyChanged(object sender, BlackboardPropertyChangedEventArgs e)
        {
            HiPropertyChanged?.Invoke(this, new HearingInstrumentPropertyChangedEventArgs(this));
        }

        public void Dispose()
        {
            actual.OnPropertyChanged -= OnBlackboardPropertyChanged;
            HiPropertyChanged = null;
        }
    }
}
