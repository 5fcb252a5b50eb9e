/*
 * Drives an Auricle Plus real ear measurement unit through two injected wrappers. _RhDriver
 * handles login, logout, system identification and error text, while _RemDriver handles probe and
 * output selection, measurement parameters, and starting, polling and stopping measurements. A
 * typical session runs PerformSetup, SetOutputType, SetCalibration, StartMeasurement, repeated
 * UpdateMeasurementData calls, StopMeasuring and finally ReleaseResources. Most results come back
 * as RemOperationResult values or as IsNullObject flags set on the caller's data objects. Between
 * calls the driver keeps only the selected output number and five reused string buffers for system
 * information.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.AuricalPlusImpl
{
    /// <summary>
    /// Provides methods to control the Auricle Plus.
    /// </summary>
    internal class AuricalDriver : IAuricalDriver
    {
        #region Constants

        /// <summary>
        /// The driver name which exposes methods for DLL access.
        /// </summary>
        public const string AuricalDriverName = @"acrh200.dll";

        /// <summary>
        /// These are the probe numbers PerformSetup sends for each ear side; the public SetProbe
        /// passes its own number through without this mapping.
        /// </summary>
        private const int RightProbe = 1;
        private const int LeftProbe = 2;

        #endregion

        private readonly IRhDriverWrapper _RhDriver;
        private readonly IRemDriverWrapper _RemDriver;

        /// <summary>
        /// StartMeasurement selects this output before every start; only SetOutputType sets it, so
        /// it holds 0 until that is called.
        /// </summary>
        private int _SelectedOutput;

        /// <summary>
        /// These five buffers, each with a capacity of 200, are reused by SetSystemInfo for the
        /// name, monitor version, program version, DSP version and serial number, in that order.
        /// </summary>
        private readonly List<StringBuilder> _SystemInfoParameters = new List<StringBuilder>
                                                                         {
                                                                             ByRefString(), ByRefString(),
                                                                             ByRefString(),
                                                                             ByRefString(), ByRefString()
                                                                         };

        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        /// <summary>
        /// This supplies the modulation entries that SetStimulusModulationSequence sends before FFT
        /// parameters are set.
        /// </summary>
        private readonly IStimulusModulator _Modulator = new RandomStimulusModulator();

        #region Constructors
        /// <summary>
        /// Construct an instance of a Auricle driver.
        /// </summary>
        /// <param name="rhDriver">A wrapper for an interface, which depends on the version of the driver used by the Auricle.</param>
        /// <param name="remDriver">A wrapper for an interface, which depends on the version of the driver used by the Auricle.</param>
        internal AuricalDriver(IRhDriverWrapper rhDriver, IRemDriverWrapper remDriver)
        {
            _RhDriver = rhDriver;
            _RemDriver = remDriver;

            // The wrappers and buffer list are checked with the validator at construction, before
            // any device call is made.
            VerifyOrThrow();
        }
        #endregion

        #region Methods

        #region Driver control methods
        /// <summary>
        /// Fills the measurement container with measured data.
        /// </summary>
        /// <param name="data">The container to be filled. </param>
        /// <exception cref="ArgumentNullException"><para>The measurement container is null.</para></exception>
        public void UpdateMeasurementData(MeasurementData data)
        {
            VerifyOrThrow();

            _Validator.ValidateArgument(data);

            MeasurementFactory factory = new MeasurementFactory();
            // GetMode decides which cast applies, so the data's runtime type must match the
            // reported mode, and both Insertion and Fourier need a FourierData. Any other mode,
            // None included, only marks the container as a null object.
            switch (factory.GetMode(data))
            {
                case MeasurementMode.Sweep:
                    UpdateSweepData((SweepData) data);
                    break;
                case MeasurementMode.Insertion:
                case MeasurementMode.Fourier:
                    UpdateFftData((FourierData) data);
                    break;
                default:
                    data.IsNullObject = true;
                    break;
            }
        }

        /// <summary>
        /// Applies the specified measurement parameters.
        /// </summary>
        /// <param name="parameters">A container of measurement settings.</param>
        public RemOperationResult SetCalibration(MeasurementParameters parameters)
        {
            // A null or unrecognised parameters object fails both type tests and falls through to
            // UnspecifiedError.
            FourierParameters fft = parameters as FourierParameters;
            if (fft != null)
            {
                // The modulation sequence is sent first, and the && skips SetFftParameters when
                // that fails; the final argument is always 0.
                bool success = SetStimulusModulationSequence() && _RemDriver.SetFftParameters((int) fft.StimulusType,
                                                                                       fft.StimulusFrequency,
                                                                                       fft.NoiseDelay,
                                                                                       fft.InputDelay,
                                                                                       fft.RmsPrecision,
                                                                                       (int) fft.Sensitivity,
                                                                                       fft.AverageTime,
                                                                                       fft.LowRms,
                                                                                       fft.HighRms,
                                                                                       0);
                return success ? RemOperationResult.SuccessOrReady : RemOperationResult.UnspecifiedError;
            }

            SweepParameters sweepParams = parameters as SweepParameters;
            if (sweepParams != null)
            {
                // Enum and flag settings are passed as ints, and the trailing 0 is a fixed
                // argument like the one in the FFT branch.
                bool success = _RemDriver.SetSweepParameters(sweepParams.StartFrequency, sweepParams.StopFrequency,
                                                       (int) sweepParams.Resolution,
                                                       sweepParams.StimulusAccuracy, (int) sweepParams.Warble,
                                                       sweepParams.IsInputFiltered.IntValue,
                                                       (int) sweepParams.Sensitivity,
                                                       (int) sweepParams.StimulusAdjust,
                                                       sweepParams.IsThdEnabled.IntValue, 0);
                return success ? RemOperationResult.SuccessOrReady : RemOperationResult.UnspecifiedError;
            }

            return RemOperationResult.UnspecifiedError;
        }

        /// <summary>
        /// Begin making a measurement.
        /// </summary>
        /// <param name="mode">The type of measurement to take.</param>
        /// <param name="level">The stimulus level to use.</param>
        public RemOperationResult StartMeasurement(MeasurementMode mode, int level)
        {
            // The stored output is selected on every start, so a SetOutputType call takes effect
            // on the next measurement.
            _RemDriver.SelectOutput(_SelectedOutput);

            VerifyOrThrow();

            if (mode == MeasurementMode.Sweep)
            {
                if (!_RemDriver.StartSweep(level))
                {
                    return RemOperationResult.UnspecifiedError;
                }
            }
            else if (mode != MeasurementMode.None)
            {
                // Every mode other than Sweep and None takes this FFT path, which saves the tube
                // calibration before the FFT is started.
                _RemDriver.SaveTubeCalibration();

                if (!_RemDriver.StartFft(level))
                {
                    return RemOperationResult.UnspecifiedError;
                }
            }
            else
            {
                return RemOperationResult.UnspecifiedError;
            }

            return RemOperationResult.SuccessOrReady;
        }

        /// <summary>
        /// Fetch the most recent error, clearing the buffer.
        /// </summary>
        public RemError GetLastError()
        {
            VerifyOrThrow();

            // The capacity of 200 matches the length passed to GetErrorString below.
            StringBuilder errorMessage = new StringBuilder {Capacity = 200};

            byte errorCode = _RhDriver.GetLastErrorCode();
            _RhDriver.GetErrorString(errorCode, errorMessage, 200);

            return new RemError(errorCode, errorMessage.ToString());
        }

        /// <summary>
        /// Perform cleanup before the application ends.
        /// </summary>
        public RemOperationResult ReleaseResources()
        {
            // Unlike most methods here, this skips VerifyOrThrow, so a null _RhDriver is reported
            // as success. Only a Logout that returns false gives LogoutFailed.
            return _RhDriver != null && !_RhDriver.Logout()
                       ? RemOperationResult.LogoutFailed
                       : RemOperationResult.SuccessOrReady;
        }

        /// <summary>
        /// Prepares the REM for use.
        /// </summary>
        /// <param name="device">The target device.</param>
        /// <param name="side">The side being measured.</param>
        /// <exception cref="ArgumentNullException"><paramref name="device"/> is <c>null</c></exception>
        public RemOperationResult PerformSetup(RemDevice device, EarSide side)
        {
            VerifyOrThrow();
            _Validator.VerifyNonNull(device);

            // Login comes first, and a failure returns LoginFailed without touching the device
            // data.
            if (!_RhDriver.Login())
            {
                return RemOperationResult.LoginFailed;
            }
            // The three steps short-circuit in order, so a failed system-info read skips the
            // status read and probe selection. Any failure yields ObtainingDeviceInfoFailed and
            // leaves the login for ReleaseResources to undo. EarSide.RIGHT_EAR maps to probe 1 and
            // any other side to probe 2.
            if (
                !SetSystemInfo(device) ||
                !SetDeviceStatus(device) ||
                !_RemDriver.SetProbe(side == EarSide.RIGHT_EAR ? RightProbe : LeftProbe))
            {
                return RemOperationResult.ObtainingDeviceInfoFailed;
            }

            return RemOperationResult.SuccessOrReady;
        }

        /// <summary>
        /// Halt the observation currently in process.
        /// </summary>
        public RemOperationResult StopMeasuring()
        {
            VerifyOrThrow();

            return _RemDriver.TerminateMeasurement()
                       ? RemOperationResult.SuccessOrReady
                       : RemOperationResult.UnspecifiedError;
        }

        /// <summary>
        /// Sets the uncomfortable level value for the device.
        /// </summary>
        /// <param name="uncomfortableLevel">The level to be set on the device.</param>
        public RemOperationResult SetUncomfortableLevel(int uncomfortableLevel)
        {
            VerifyOrThrow();

            // The device takes 161 limit entries; only the first and last carry the level, and all
            // others stay -32767. For example, level 110 gives 110, then 159 entries of -32767,
            // then 110.
            int[] limitArray = Enumerable.Repeat(-32767, 161).ToArray();
            limitArray[0] = limitArray[160] = uncomfortableLevel;

            return _RemDriver.SetUncomfortableLevels(limitArray)
                       ? RemOperationResult.SuccessOrReady
                       : RemOperationResult.UnspecifiedError;
        }

        /// <summary>
        /// Sets the probe for the device.
        /// </summary>
        /// <param name="probe">The side to select.</param>
        public void SetProbe(int probe)
        {
            // The number goes straight to the wrapper without the RightProbe/LeftProbe mapping or
            // the wrapper checks, and the wrapper's result is not returned.
            _RemDriver.SetProbe(probe);
        }

        /// <summary>
        /// Selects the specified output to be used for measurements.
        /// </summary>
        public void SetOutputType(OutputPort outputType)
        {
            // This maps the public port to the device's output number; for example,
            // LineOutputRight stores 3. An unmapped port throws and leaves the previous selection
            // unchanged.
            switch (outputType)
            {
                case OutputPort.InternalSpeaker:
                    _SelectedOutput = (int) AuricalPlusConstants.TRemOutput.ro_PowerAmpBuildIn;
                    break;
                case OutputPort.ExternalSpeaker:
                    _SelectedOutput = (int) AuricalPlusConstants.TRemOutput.ro_PowerAmpFreeField;
                    break;
                case OutputPort.LineOutputLeft:
                    _SelectedOutput = (int) AuricalPlusConstants.TRemOutput.ro_LeftLineOutput;
                    break;
                case OutputPort.LineOutputRight:
                    _SelectedOutput = (int) AuricalPlusConstants.TRemOutput.ro_RightLineOutput;
                    break;
                default:
                    throw new ArgumentException("outputType missing from case", "outputType");
            }
        }
        #endregion

        #region Helper Methods

        private void UpdateSweepData(SweepData data)
        {
            VerifyOrThrow();

            _Validator.ValidateArgument(data);

            // Index and count are copied into locals because the wrapper updates them by
            // reference, and the arrays are handed to the wrapper alongside them.
            int rawPosition = data.Raw.DataIndex;
            int rawSize = data.Raw.DataCount;
            int[] rawArray = data.Raw.GetMeasurements();
            int smoothPosition = data.Smooth.DataIndex;
            int smoothSize = data.Smooth.DataCount;
            int[] smoothArray = data.Smooth.GetMeasurements();
            int status = 0;

            bool success = _RemDriver.GetSweepData(data.CurveTypeId, data.FilterLength, ref rawPosition, ref rawSize,
                                                   rawArray, ref smoothPosition,
                                                   ref smoothSize, smoothArray, ref status);

            // The |= keeps an earlier failure flag set, so a later successful poll does not clear
            // it.
            data.IsNullObject |= !success;

            // New Measurement objects are built from the arrays and the returned index and count,
            // whether or not the call succeeded.
            data.Raw = new Measurement(rawArray) { DataIndex = rawPosition, DataCount = rawSize };
            data.Smooth = new Measurement(smoothArray) { DataIndex = smoothPosition, DataCount = smoothSize };
            // The integer status from the driver is cast directly to MeasurementStatus.
            data.Status = (MeasurementStatus)status;
        }

        private void UpdateFftData(FourierData data)
        {
            VerifyOrThrow();
            _Validator.ValidateArgument(data);

            // The previous record count is kept so the change test below can tell whether new
            // records arrived.
            int recordsDone = data.RecordsDone;
            int[] rawData = data.Raw.GetMeasurements();
            int[] smoothData = data.Smooth.GetMeasurements();

            bool success = _RemDriver.GetFftData(data.CurveTypeId, data.FilterLength, data.HighResolution.IntValue,
                                                 ref recordsDone, rawData, smoothData);

            data.IsNullObject |= !success;

            // Raw and Smooth are rebuilt only when the count changed. For example, 3 records
            // before and 5 after gives two measurements with DataCount 5 and sets RecordsDone to
            // 5, while an unchanged count leaves them as they were.
            if (recordsDone != data.RecordsDone)
            {
                data.Smooth = new Measurement(smoothData) { DataCount = recordsDone };
                data.Raw = new Measurement(rawData) { DataCount = recordsDone };
                data.RecordsDone = recordsDone;
            }
        }

        private bool SetSystemInfo(RemDevice device)
        {
            VerifyOrThrow();
            _Validator.VerifyNonNull(device);

            // Setting each length to zero stops text from an earlier call from mixing with the new
            // values, while the capacities are kept.
            _SystemInfoParameters.ForEach(sb => sb.Length = 0);

            bool success = _RhDriver.GetSystemId(
                _SystemInfoParameters[0], _SystemInfoParameters[1],
                _SystemInfoParameters[2], _SystemInfoParameters[3],
                _SystemInfoParameters[4]);
            // On failure the device is flagged as a null object, and its name, versions and serial
            // number keep their old values.
            if (!success)
            {
                device.IsNullObject = true;
                return false;
            }

            device.Name = _SystemInfoParameters[0].ToString();
            device.MonitorVersion = new RemVersion(_SystemInfoParameters[1].ToString());
            device.ProgramVersion = new RemVersion(_SystemInfoParameters[2].ToString());
            device.DspVersion = new RemVersion(_SystemInfoParameters[3].ToString());
            device.SerialNumber = _SystemInfoParameters[4].ToString();
            device.IsNullObject = false;

            return true;
        }

        private bool SetDeviceStatus(RemDevice device)
        {
            VerifyOrThrow();
            _Validator.VerifyNonNull(device);

            int microphoneIsOn = default(int);
            int speakerIsOn = default(int);
            int isRecording = default(int);
            int isReproducing = default(int);

            // Init reports each state as an int, and only a value of exactly 1 counts as on.
            bool success = _RemDriver.Init(ref microphoneIsOn, ref speakerIsOn, ref isRecording, ref isReproducing);

            if (!success)
            {
                device.IsNullObject = true;
                return false;
            }

            device.Status = new RemStatus(microphoneIsOn == 1, speakerIsOn == 1,
                                          isRecording == 1);
            return true;
        }

        /// <summary>
        /// This returns true when every entry was sent, and also when the modulator yields no
        /// entries.
        /// </summary>
        private bool SetStimulusModulationSequence()
        {
            VerifyOrThrow();
            _Validator.VerifyNonNull(_Modulator);

            bool sentCorrectly = true;

            // The parameters are rebuilt before each enumeration, so every FFT calibration sends
            // the newly built sequence.
            _Modulator.BuildModulationParameters();
            foreach (ModulationParameters mod in _Modulator)
            {
                // The non-short-circuit &= keeps sending the remaining entries after one fails,
                // while a null entry counts as a failure and is not sent.
                sentCorrectly &= mod != null && _RemDriver.SetStimulusModSequence(mod.Index, mod.TurnOnTime, mod.OnTime,
                                                                                  mod.TurnOffTime, mod.OffTime,
                                                                                  mod.OffLevel);
            }

            return sentCorrectly;
        }

        /// <summary>
        /// Each system-info buffer gets a capacity of 200 for the wrapper to write into.
        /// </summary>
        private static StringBuilder ByRefString()
        {
            return new StringBuilder { Capacity = 200 };
        }

        /// <summary>
        /// This guard is run by the constructor and many methods, and it checks the buffer list and
        /// both wrappers with the validator.
        /// </summary>
        private void VerifyOrThrow()
        {
            _Validator.VerifyNonNull(_SystemInfoParameters);
            _Validator.VerifyNonNull(_RhDriver);
            _Validator.VerifyNonNull(_RemDriver);
        }
        #endregion

        #endregion
    }
}
