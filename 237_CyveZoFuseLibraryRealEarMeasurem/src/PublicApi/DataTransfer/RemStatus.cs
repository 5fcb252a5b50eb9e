namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    /// <summary>
    /// Structure encapsulating the REM Status of a device, a status 
    /// indicating internal calibrations of the REM machine
    /// </summary>
	public struct RemStatus
	{
		/// <summary>
		/// Three independent calibration flags; a default status has all three false.
		/// </summary>
		private readonly bool   _InputOutputInitialized;
		private readonly bool   _TubeCalibrationInitialized;
		private readonly bool   _UncomfortableLevelInitialized;

        /// <summary>
        /// Returns true if calibration totally done, false if REM is recalibrated between test_nos
        /// </summary>
        // ReSharper disable InconsistentNaming
        public bool InputOutputInitialized { get { return _InputOutputInitialized; } }
        // ReSharper restore InconsistentNaming

		/// <summary>
        /// true if this remstatus is initialized with respect to tubecalibration
        /// </summary>
        public bool TubeCalibrationInitialized { get { return _TubeCalibrationInitialized; } }

		/// <summary>
        /// true if this remstatus is uncomfortable level initialized
        /// </summary>
        public bool UncomfortableLevelInitialized { get { return _UncomfortableLevelInitialized; } }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="inputOutputInitialized">A bool indicating if input output is initialised</param>
        /// <param name="tubeCalibrationInitialized">A bool indicating if tube calibration is initialised</param>
        /// <param name="uncomfortableLevelInitialized">A bool indicating if uncomfortable level is initialised</param>
        public RemStatus(bool inputOutputInitialized, bool tubeCalibrationInitialized, bool uncomfortableLevelInitialized)
        {
            // Stored unchanged; nothing here requires one flag to imply another.
            _InputOutputInitialized = inputOutputInitialized;
            _TubeCalibrationInitialized = tubeCalibrationInitialized;
            _UncomfortableLevelInitialized = uncomfortableLevelInitialized;
        }

		/// <summary>
        /// Whether this is equal to status
        /// </summary>
        /// <param name="status">A remstatus</param>
        /// <returns>True if this is equal to status, false otherwise</returns>
        public bool Equals(RemStatus status)
        {
            // Equal only when all three flags match.
            return status.InputOutputInitialized == InputOutputInitialized &&
                   status.TubeCalibrationInitialized == TubeCalibrationInitialized &&
                   status.UncomfortableLevelInitialized == UncomfortableLevelInitialized;
        }
	}
}
