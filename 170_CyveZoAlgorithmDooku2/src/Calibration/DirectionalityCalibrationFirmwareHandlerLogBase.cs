using System;

namespace CyveZo.Algorithm.Dooku2.Calibration
{
    /// <summary>
    /// Adds a single start/end timer and the read of the calibration symbols.
    /// </summary>
    internal class DirectionalityCalibrationFirmwareHandlerLogBase : DirectionalityCalibrationFirmwareHandlerBase
    {
        /// <summary>
        /// Tells if TIMING is being measured (started and ended)
        /// </summary>
        private bool _isTiming;

        /// <summary>
        /// Value in seconds for the last timing period
        /// </summary>
        private double _timingSeconds;

        /// <summary>
        /// Timing period started.
        /// </summary>
        private DateTime _startTime;

        /// <summary>
        /// Starts a timing period.
        /// </summary>
        internal void StartTiming()
        {
            _startTime = DateTime.Now;
            _isTiming = true;
        }

        /// <summary>
        /// Ends the timing period and returns the result.
        /// </summary>
        /// <returns>TimeSpan.</returns>
        internal TimeSpan EndTiming()
        {
            // There is one end per start. Further calls return TimeSpan.Zero and leave
            // TimingSeconds unchanged.
            if (!_isTiming) return TimeSpan.Zero;
            _isTiming = false;
            // Uses wall-clock time, so a system clock change shifts the result.
            var timeSpan = DateTime.Now - _startTime;
            _timingSeconds = timeSpan.TotalSeconds;
            return timeSpan;
        }

        /// <summary>
        /// Total timing in seconds.
        /// </summary>
        internal double TimingSeconds
        {
            get { return _timingSeconds; }
        }

        /// <summary>
        /// Reads the parameter.
        /// </summary>
        /// <returns></returns>
        internal CalibrationData ReadParameter()
        {
            // Reads every calibration symbol from the device at the time of the call.
            return new CalibrationData(AppFirmware.Variables, Channel);
        }
    }
}
