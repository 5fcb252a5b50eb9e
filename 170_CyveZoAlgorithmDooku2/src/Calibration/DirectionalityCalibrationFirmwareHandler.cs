using System;
using System.IO;
using System.Linq;
using System.Threading;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2.Calibration
{
    /// <summary>
    /// Class DirectionalityCalibrationFirmwareHandler.
    /// </summary>
    internal class DirectionalityCalibrationFirmwareHandler : DirectionalityCalibrationFirmwareHandlerLogBase
    {
        /// <summary>
        /// Application blackboard
        /// </summary>
        private readonly Blackboard _appBlackboard = new Blackboard();

        /// <summary>
        /// Os blackboard
        /// </summary>
        private readonly Blackboard _osBlackboard;

        /// <summary>
        /// Blackboard for command synchronizer
        /// </summary>
        private readonly DspCommandSynchronizer _myAppCmdSync = new DspCommandSynchronizer();

        /// <summary>
        /// Blackboard for firmware synchronizer
        /// </summary>
        private readonly FirmwareVariableSynchronizer _myAppFwVarSync = new FirmwareVariableSynchronizer();

        /// <summary>
        /// Null until ReadCalibration reads the data successfully. StartCalibration clears it, so
        /// GetData never returns results from an earlier run.
        /// </summary>
        private CalibrationData _calibrationData;

        /// <summary>
        /// Gets the spent measurement time
        /// </summary>
        private double _measurementTimeSpent;

        /// <summary>
        /// The hearing instrument
        /// </summary>
        private  readonly HearingInstrument _hearingInstrument;

        /// <summary>
        /// Gets or sets a value indicating whether [reset FRM filter coefficients].
        /// </summary>
        /// <value><c>true</c> if [reset FRM filter coefficients]; otherwise, <c>false</c>.</value>
        private bool _resetFrmFilterCoefficients;

        /// <summary>
        /// The time in seconds the calibration measurement takes
        /// </summary>
        private short _measurementTime = 15;

        /// <summary>
        /// The amount of times to try and read the boot indicator
        /// </summary>
        private const short AllowedNumberOfBootRead = 20;

        /// <summary>
        /// The calibration running
        /// </summary>
        private short _calibrationRunning;

        /// <summary>
        /// The name of the application firmware
        /// </summary>
        private const string AppFirmwareFilename = "App_IADCal602";

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectionalityCalibrationFirmwareHandler"/> class.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="hearingInstrument">The hearing instrument.</param>
        /// <param name="bootAllowed">The boot allowed flag,, can be false on v.2 and newer to prevent change of entry point modifier</param>
        /// <exception cref="System.ArgumentException">
        /// The Channel must be a valid object instance. - channel
        /// or
        /// The HearingInstrument must be a valid object instance. - hearingInstrument
        /// </exception>
        public DirectionalityCalibrationFirmwareHandler(Channel channel, HearingInstrument hearingInstrument, bool bootAllowed)
        {
            // Both arguments are checked before any use. Null throws ArgumentException, not
            // ArgumentNullException.
            if (channel == null)
                throw new ArgumentException("The Channel must be a valid object instance.", "channel");
            if (hearingInstrument == null)
                throw new ArgumentException("The HearingInstrument must be a valid object instance.", "hearingInstrument");
            _hearingInstrument = hearingInstrument;
            Channel = channel;
            BootAllowedFromClient = bootAllowed;
            _osBlackboard = _hearingInstrument.Program.Blackboard;
            OsFirmware = _osBlackboard.Firmware;
            _resetFrmFilterCoefficients = false;

            // Try to get firmware from project specific location
            var soundProcessProgram = _hearingInstrument.Programs.FirstOrDefault(p => p.ProgramType == ProgramType.SoundProcessing);
            // The calibration firmware is looked up in the project folder of the first
            // SoundProcessing program.
            if (soundProcessProgram == null)
            {
                throw new AlgorithmException("No program of type SoundProcessing could be found on the HearingInstrument. Unable to determine the location of firmware needed for calibrating this device.");
            }
            var appFirmwarePathStrp = Path.Combine(
                soundProcessProgram.Blackboard.ProjectName,
                AppFirmwareFilename + ".strp");
            var appFirmwarePathElf = Path.Combine(
                soundProcessProgram.Blackboard.ProjectName,
                AppFirmwareFilename + ".elf");

            // The .strp file wins when both files exist. With neither present, construction fails.
            if (File.Exists(appFirmwarePathStrp)) AppFirmware = new Firmware(appFirmwarePathStrp);
            else if (File.Exists(appFirmwarePathElf)) AppFirmware = new Firmware(appFirmwarePathElf);
            else throw new FileNotFoundException("Proper calibration file (.strp or .elf) could not be found");

            // The firmware must be assigned before the synchronizers are added and the blackboard
            // is initialized below.
            _appBlackboard.Firmware = AppFirmware;

            // Load my application blackboard
            _appBlackboard.Add(_myAppCmdSync);
            _appBlackboard.Add(_myAppFwVarSync);

            // Set the OS variables into the App type firmware
            _appBlackboard.Firmware.GetType().GetProperty(@"OsVariables",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(
                    _appBlackboard.Firmware, _osBlackboard.Firmware.Variables, null);

            // Initialize only after we setup the OsVariables to users firmware Variables, so the FindSymbol includes the OS variables
            _appBlackboard.Initialize();
        }

        /// <summary>
        /// Load firmware and configure blackboard
        /// </summary>
        /// <exception cref="DirectionalityCalibrationException"></exception>
        public void LoadFirmware()
        {
            //Boot standard firmware
            if (BootAllowedFromClient)
            {
                // Any boot failure is rethrown as DirectionalityCalibrationException with the
                // original as inner exception. Without boot permission, the running application is
                // stopped instead.
                try
                {
                    Channel.Boot(BootType.Normal);
                }
                catch (Exception ex)
                {
                    throw new DirectionalityCalibrationException("Unable to boot the device. Please check the connection.", ex);
                }
            }
            else
            {
                StopApplication();
            }
            
            //Start the calibration algorithm
            if (StartAddress == 0) throw new DirectionalityCalibrationException("The start address in firmware was not found. Unable to perform calibration.", DirectionalityCalibrationStatusCode.FirmwareConfigurationError);
            // The zero entry point check above comes first, so nothing is written to the device
            // when the address is missing.
            AppFirmware.Write(Channel);
            _appBlackboard.Firmware.Variables.SetAppDownloaded(true, Channel);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [reset FRM filter coefficients].
        /// </summary>
        /// <value><c>true</c> if [reset FRM filter coefficients]; otherwise, <c>false</c>.</value>
        public bool ResetFrmFilterCoefficients
        {
            set { _resetFrmFilterCoefficients = value; }
        }

        /// <summary>
        /// Starts the calibration
        /// </summary>
        /// <param name="iadCalibration">if set to <c>true</c> [IAD calibration].</param>
        public void StartCalibration(bool iadCalibration, double maximumTime)
        {
            // StartApplication reports failure by throwing through SetFirmwareStatus. This early
            // return is reached only when FirmwareStatus is null.
            if(!StartApplication()) return;
            var startTime = DateTime.Now;
            _calibrationData = null;
            // The firmware measures 5 s less than the maximum, and the loop below waits up to the
            // maximum plus 1 s. For example, a maximum of 20 gives 15 s measured and a 21 s wait.
            // The cast truncates, so 20.7 also gives 15.
            _measurementTime = (short)(maximumTime - 5);

            // Configure symbols
            ConfigureSymbols(iadCalibration);
            _calibrationRunning = 1;

            // Check for loud sound level
            var checkSignalLevel = true;
            // Polling stops when the firmware clears the enable flag or the wait limit passes. The
            // flag stays nonzero on timeout, which ReadCalibration checks.
            while (_calibrationRunning != 0 && DateTime.Now.Subtract(startTime).TotalSeconds < (maximumTime + 1))
            {
                // Polling is slow (1 s) while the block counter stays above 1000. The first
                // reading of 1000 or less switches permanently to 100 ms, because of the continue
                // below.
                Thread.Sleep(checkSignalLevel ? 1000 : 100);
                _calibrationRunning = AppFirmware.Variables.GetCalibrationEnableEnd(Channel);
                
                if (!checkSignalLevel) continue;
                checkSignalLevel = AppFirmware.Variables.GetBlockCounter(Channel) > 1000;
            }
            // Wall time from start-up to loop exit, including the application start. It is exposed
            // by ActualMeasurementTime.
            _measurementTimeSpent = (DateTime.Now - startTime).TotalSeconds;
        }

        /// <summary>
        /// Reads the calibration symbols
        /// </summary>
        /// <returns></returns>
        public bool ReadCalibration()
        {
            // Check if signal is to loud
            var bitShiftMax = AppFirmware.Variables.GetBitShiftMax(Channel);
            var bitShiftAll = AppFirmware.Variables.GetBitShiftAll(Channel);
            // SetFirmwareStatus throws, so a loud signal ends ReadCalibration here and the steps
            // below are skipped.
            if (bitShiftMax > bitShiftAll) SetFirmwareStatus("Signal too loud", DirectionalityCalibrationStatusCode.SoundLevelToHigh);

            // Check for timeout
            if (_calibrationRunning != 0) SetFirmwareStatus("Calibration code timed out.", DirectionalityCalibrationStatusCode.FirmwareTimedOut);
            else
            {
                //Read the parameters into calibration data
                _calibrationData = ReadParameter();
            }

            // Reached only when no status was thrown. The return value is true only when data were
            // read.
            StopApplication();
            return _calibrationData != null;
        }

        /// <summary>
        /// Gets the spent measurement time
        /// </summary>
        public double ActualMeasurementTime
        {
            get { return _measurementTimeSpent; }
        }

        /// <summary>
        /// Configures the symbols.
        /// </summary>
        private void ConfigureSymbols(bool iadCalibration)
        {
            // Force shutdown prior to change in pre settings to ensure reset of buffers inside firmware
            AppFirmware.Variables.SetCalibrationEnableEnd(0, Channel);
            AppFirmware.Variables.SetMeasurementTime(_measurementTime, Channel);

            // Fmm Filter
            SetFmmFilter(iadCalibration);

            // Frm Filter
            if (_resetFrmFilterCoefficients)
            {
                // The reset coefficients are written into the program blackboard, so they stay
                // there after calibration and are what SetFrmFilter sends next.
                _hearingInstrument.Program.Blackboard.Properties["FrmFilterCoefficients"].Value = new FilterCoefficients(new Vector(new double[] { 1, 0, 0, 0, 0, 0, 0, 0 }), new Vector(1, 0));
            }
           
            SetFrmFilter((FilterCoefficients)_hearingInstrument.Program.Blackboard.Properties["FrmFilterCoefficients"].Value);

            // Copied from the program's force-direct FRM property so the calibration runs with the
            // same setting.
            AppFirmware.Variables.SetValue<short>("frm_force_direct", _hearingInstrument.Program.Blackboard.Properties.GetForceDirectFrmFilter().ToBool(), Channel);
            // Set program reset to 1, a value of 1 which just have been written will cause a reset.
            AppFirmware.Variables.SetProgramReset(1, Channel);
            // Short pauses let the reset take effect before the enable, and let the enable take
            // effect before polling starts.
            Thread.Sleep(10);
            AppFirmware.Variables.SetCalibrationEnableEnd(1, Channel);
            Thread.Sleep(100);
        }

        /// <summary>
        /// Gets the calibration data.
        /// </summary>
        /// <value>The calibration data.</value>
        public CalibrationData GetData()
        {
            return _calibrationData;
        }

        /// <summary>
        /// Starts the application.
        /// </summary>
        /// <returns><c>true</c> if started OK</returns>
        /// <exception cref="DirectionalityCalibrationException">The firmware application could not be started.</exception>
        private bool StartApplication()
        {
            var startAppFromCargoCommand = _osBlackboard.Commands[@"StartHandler." + @"StartApplicationFirmware"];

            // OK to try to start cargo
            if (StartAddress != 0)
            {
                // The timer starts once, and only the first EndTiming in the loop records time.
                // TimingSeconds therefore covers start-up to the first boot indicator read.
                StartTiming();
                startAppFromCargoCommand.Invoke(Channel, _appBlackboard.Firmware);
                Thread.Sleep(1000);
                var attempts = 0;
                // Up to AllowedNumberOfBootRead reads, back to back with no pause after the
                // initial 1 s wait.
                while (attempts++ < AllowedNumberOfBootRead)
                {
                    EndTiming();
                    if (IsDspRunning())
                        return true;
                }
                // Reports the last boot indicator read, in hex, and throws.
                SetFirmwareStatus("The firmware application could not be started.\n\nBootIndicator = 0x" + DspRunningFlag.ToString("X") + "\n\nTime out after " + TimingSeconds.ToString("N") + " seconds.", DirectionalityCalibrationStatusCode.FirmwareStartFailed);
            }
            else SetFirmwareStatus("Start address is wrong.", DirectionalityCalibrationStatusCode.FirmwareConfigurationError);
            return false;
        }

        /// <summary>
        /// Stops the application.
        /// </summary>
        private void StopApplication()
        {
            BlackboardCommand resetCommand;
            // When the program has no stop command, nothing is done.
            if (!_hearingInstrument.Program.Blackboard.Commands.TryGetValue(@"StartHandler." + @"StopApplicationFirmware", out resetCommand)) return;

            try
            {
                // A BlackboardException while stopping is ignored, so stopping never fails the
                // caller.
                resetCommand.Invoke(Channel);
            }
            catch (BlackboardException)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Sets the fmm filter.
        /// </summary>
        /// <param name="fmmFilterEnabled">if set to <c>true</c> [FMM filter enabled].</param>
        private void SetFmmFilter(bool fmmFilterEnabled)
        {
            AppFirmware.Variables.SetFmmEnable(fmmFilterEnabled, Channel);
        }

        /// <summary>
        /// Sets the frm filter.
        /// </summary>
        /// <param name="frmFilterCoefficients">The FRM filter coefficients.</param>
        private void SetFrmFilter(FilterCoefficients frmFilterCoefficients)
        {
            // Coefficients are converted to the firmware's one-pole symbol layout before being
            // written.
            var firmware = new OnePoleFilterFirmware(frmFilterCoefficients);
            AppFirmware.Variables.SetFrmFilter(firmware.SymbolValue, Channel);
        }

    }
}
