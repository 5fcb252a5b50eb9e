using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// The calibration shared by the blackboards of a <see cref="BlackboardsController"/>: the calibration properties
    /// the components declare, and the shared property whose value selects the calibration set in use.
    /// The calibration is itself the value of the shared property named <see cref="Name"/>.
    /// </summary>
    public class Calibration
    {
        private readonly BlackboardsController controller;
        private List<InternalCalibrationProperty> properties = new List<InternalCalibrationProperty>();

        internal Calibration(string name, BlackboardsController controller)
        {
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }
            if (controller == null) { throw new ArgumentNullException("controller"); }

            Name = name;
            this.controller = controller;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The name of the shared property that selects the calibration set; null while no component declares it.
        /// </summary>
        public string NameOfSwitchingProperty { get; private set; }

        public IReadOnlyList<InternalCalibrationProperty> Properties
        {
            get { return properties.AsReadOnly(); }
        }

        /// <summary>
        /// The calibration sets, one for each value of the switching property.
        /// </summary>
        public CalibrationSetCollection Sets { get; private set; }

        /// <summary>
        /// The set that the switching property's value selects; null while it selects none.
        /// </summary>
        public CalibrationSet ActiveSet
        {
            get
            {
                var value = SwitchingProperty?.Value;
                return Sets != null && value != null && Sets.TryGetValue(value.ToString(), out var set) ? set : null;
            }
        }

        public bool IsEmpty => Sets == null || Sets.Count == 0;

        private BlackboardProperty SwitchingProperty => NameOfSwitchingProperty == null ? null
            : controller.Blackboards.Where(b => b.Properties.ContainsKey(NameOfSwitchingProperty)).Select(b => b.Properties[NameOfSwitchingProperty]).FirstOrDefault();

        internal void SetNameOfSwitchingProperty(string name)
        {
            NameOfSwitchingProperty = name;
        }

        /// <summary>
        /// Takes the calibration properties the blackboards now declare, and shows the change on the blackboards.
        /// </summary>
        internal void Update(IEnumerable<InternalCalibrationProperty> calibrationProperties)
        {
            properties = calibrationProperties.ToList();
            // Set i takes the i-th default of each property; the switching property's possible values name the sets.
            var names = SwitchingProperty?.PossibleValues?.ToList() ?? new List<string>();
            var count = properties.Select(p => p.Values?.Length ?? 0).DefaultIfEmpty(0).Max();
            var mapping = Enumerable.Range(0, count).ToDictionary(i => (object)(i < names.Count ? names[i] : i.ToString()), i => i);
            Sets = CalibrationSetCollection.CreateCalibration(this, mapping, properties);
            Update();
        }

        /// <summary>
        /// Sets the calibration again as the value of its property on every blackboard that has it, so the blackboards
        /// raise the change.
        /// </summary>
        internal void Update()
        {
            foreach (var blackboard in controller.Blackboards.Where(b => b.Properties.ContainsKey(Name)))
            {
                blackboard.Properties[Name].SetValueAndRaiseEvent(this);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
