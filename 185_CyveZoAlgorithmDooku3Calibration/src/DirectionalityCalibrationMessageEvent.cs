using System.Linq;

namespace CyveZo.Algorithm.Dooku3.Calibration
{
    /// <summary>
    /// The delegate (handler) type to be asigned for events from the calibration process
    /// </summary>
    /// <param name="sender">The sender, probably the DirectionalityCalibration object which currently is executing</param>
    /// <param name="args">The specific event args structure for the event that has occurred</param>
    public delegate void DirectionalityCalibrationMessageEvent(object sender, DirectionalityCalibrationEventArgs args);
}
