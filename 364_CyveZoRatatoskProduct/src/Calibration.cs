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
