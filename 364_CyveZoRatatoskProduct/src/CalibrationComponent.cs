namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// The component that the <see cref="BlackboardsController"/> adds to the blackboard declaring the calibration's
    /// switching property: it ties the calibration to that blackboard.
    /// </summary>
    public class CalibrationComponent : BlackboardComponent
    {
        internal CalibrationComponent(Calibration calibration, string switchingPropertyName, string calibrationPropertyName)
        {
            Calibration = calibration;
            SwitchingPropertyName = switchingPropertyName;
            CalibrationPropertyName = calibrationPropertyName;
        }

        public Calibration Calibration { get; private set; }

        /// <summary>
        /// The shared property whose value selects the calibration set.
        /// </summary>
        public string SwitchingPropertyName { get; private set; }

        /// <summary>
        /// The shared property holding the calibration.
        /// </summary>
        public string CalibrationPropertyName { get; private set; }
    }
}
