using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2.Calibration
{
    /// <summary>
    /// Holds the channel, both firmware images and the status. A status change here always aborts
    /// through an exception.
    /// </summary>
    internal class DirectionalityCalibrationFirmwareHandlerBase
    {
        private bool _isStarted;

        private const short DspRunningIndication = 0x11E2; // Value used to indicate the DSP is running

        /// <summary>
        /// Last value read for the boot indication.
        /// </summary>
        private short _lastBootIndicator;

        private int _executeFromAddress;

        /// <summary>
        /// by the loader (neuron on ADi)
        /// </summary>
        protected Channel Channel;

        /// <summary>
        /// User firmware
        /// </summary>
        protected Firmware AppFirmware;

        /// <summary>
        /// Os firmware
        /// </summary>
        protected Firmware OsFirmware;

        /// <summary>
        /// The parameterless form allows booting.
        /// </summary>
        public DirectionalityCalibrationFirmwareHandlerBase()
            : this(true)
        {
        }

        protected bool BootAllowedFromClient = true;
        
        protected DirectionalityCalibrationStatus FirmwareStatus = new DirectionalityCalibrationStatus();

        public DirectionalityCalibrationFirmwareHandlerBase(bool bootAllowed)
        {
            _isStarted = false;
            BootAllowedFromClient = bootAllowed;
        }

        /// <summary>
        /// Sets the firmware status.
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="code">status code</param>
        /// <exception cref="DirectionalityCalibrationException"></exception>
        protected void SetFirmwareStatus(string message, DirectionalityCalibrationStatusCode code)
        {
            // With a null status, this returns without throwing, and callers carry on.
            if (FirmwareStatus == null) return;
            FirmwareStatus.Message = message;
            FirmwareStatus.Code = code;
            // Otherwise it always throws, so every call site is an abort point.
            throw new DirectionalityCalibrationException(message, code);
        }

        /// <summary>
        /// Gets the firmware status.
        /// </summary>
        /// <value>The firmware status.</value>
        public DirectionalityCalibrationStatus Status
        {
            get { return FirmwareStatus; }
        }

        /// <summary>
        /// Is Dsp running?
        /// </summary>
        /// <returns></returns>
        protected bool IsDspRunning()
        {
            _lastBootIndicator = AppFirmware.Variables.GetBootIndicator(Channel);
            // Each call stores the indicator read, so DspRunningFlag shows the latest value in
            // error messages.
            _isStarted = (_lastBootIndicator == DspRunningIndication);
            return _isStarted;
        }

        protected short DspRunningFlag
        {
            get { return _lastBootIndicator; }
        }

        /// <summary>
        /// Gets the start address.
        /// </summary>
        /// <value>The start address.</value>
        protected int StartAddress
        {
            get
            {
                // The entry point is read lazily from AppFirmware, which must be set first. A zero
                // result is not cached and is read again on every access.
                if (_executeFromAddress == 0)
                {
                    _executeFromAddress = AppFirmware.EntryPoint;
                }
                return _executeFromAddress;
            }
        }

    }
}
