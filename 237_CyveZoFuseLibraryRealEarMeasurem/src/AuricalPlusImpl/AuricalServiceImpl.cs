/*
 * Adapts an IAuricalDriver and an ICalibrationDataRepository to the IRemDeviceService contract for
 * the AuricalPlus device. Initialize runs driver setup and picks the stimulus type that the shared
 * MeasurementFactory uses afterwards. PerformMeasurement turns a mode and two levels into
 * factory-built parameters, then drives the sequence of uncomfortable level, calibration and
 * start. Measurement results go from driver to repository in GetMeasurementData, and
 * SaveCalibration persists whatever the repository holds. SetProbeConfiguration must be called
 * before the side-taking PerformMeasurement overload, because the probe number comes from that
 * stored configuration.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.RealEarMeasurement.Common;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;
using System;

namespace CyveZo.Fuse.Library.RealEarMeasurement.AuricalPlusImpl
{
    /// <summary>
    /// Most members run VerifyOrThrow before they touch the driver or the repository.
    /// </summary>
    internal class AuricalServiceImpl : IRemDeviceService
    {
        #region Fields

        private const int AuricalPlusProbe1 = 1;
        private const int AuricalPlusProbe2 = 2;

        /// <summary>
        /// Set only through SetProbeConfiguration; GetProbeNumber switches on it, and until it is
        /// set it holds the enum's default value.
        /// </summary>
        private ProbeConfiguration _ProbeConfig;
        private readonly ICalibrationDataRepository _Repository;
        private readonly ArgumentValidator _Validator = new ArgumentValidator();
        private readonly IAuricalDriver _Driver;
        /// <summary>
        /// Keeps the StimulusType chosen in Initialize, so parameters built later by
        /// PerformMeasurement depend on which device was last set up successfully.
        /// </summary>
        private readonly MeasurementFactory _MeasurementFactory = new MeasurementFactory();

        #endregion

        /// <summary>
        /// Runs VerifyOrThrow here as well, so the non-null checks apply at construction and not
        /// only before each later call.
        /// </summary>
        internal AuricalServiceImpl(ICalibrationDataRepository repository, IAuricalDriver driver)
        {
            _Repository = repository;
            _Driver = driver;
            VerifyOrThrow();
        }

        /// <summary>
        /// A failed setup yields a RemDevice flagged IsNullObject instead of null or an exception,
        /// and it leaves the factory's stimulus type as it was.
        /// </summary>
        public virtual RemDevice Initialize(EarSide side)
        {
            VerifyOrThrow();

            var device = new RemDevice
            {
                DriverType = RemDriverType.AuricalPlus
            };

            var result = _Driver.PerformSetup(device, side);
            if (result != RemOperationResult.SuccessOrReady)
            {
                return new RemDevice { IsNullObject = true };
            }

            // Evaluated only after PerformSetup succeeded on this device object, so the choice
            // follows the device as the driver left it.
            _MeasurementFactory.StimulusType = device.SupportsModulatedSpeechNoise() ? StimulusType.ModulatedSpeechNoise : StimulusType.SpeechNoise;

            return device;
        }

        public virtual RemOperationResult ReleaseResources()
        {
            VerifyOrThrow();

            return _Driver.ReleaseResources();
        }

        /// <summary>
        /// Level becomes NoiseLevel on the factory-built parameters. For Sweep mode the
        /// repository's own parameters get the level too, and its sweep entry is replaced by a new
        /// SweepData before the driver starts.
        /// </summary>
        public virtual RemOperationResult PerformMeasurement(MeasurementMode mode, int level, int uncomfortableLevel)
        {
            VerifyOrThrow();

            var parameters = _MeasurementFactory.BuildParameters(mode);

            parameters.NoiseLevel = level;
            parameters.UncomfortableLevel = uncomfortableLevel;

            if (mode == MeasurementMode.Sweep)
            {
                _Repository.Parameters.NoiseLevel = level;
                _Repository.UpdateData(new SweepData());
            }

            return PerformMeasurement(parameters);
        }

        /// <summary>
        /// Selects the probe before delegating; GetProbeNumber throws ArgumentException for
        /// BOTH_EARS or NO_EARS, so no measurement starts in those cases.
        /// </summary>
        public virtual RemOperationResult PerformMeasurement(MeasurementMode mode, int level, int uncomfortableLevel, EarSide side)
        {
            SetProbe(GetProbeNumber(side));
            return PerformMeasurement(mode, level, uncomfortableLevel);
        }

        public virtual RemOperationResult StopMeasuring()
        {
            VerifyOrThrow();

            return _Driver.StopMeasuring();
        }

        /// <summary>
        /// Always asks the repository for the Sweep entry, whatever mode was last measured.
        /// </summary>
        public virtual MeasurementData GetSavedData()
        {
            VerifyOrThrow();

            return _Repository.GetStoredData(MeasurementMode.Sweep);
        }

        /// <summary>
        /// The repository supplies the object for the mode, the driver fills it, and it is written
        /// back to the repository before that same object is returned.
        /// </summary>
        public virtual MeasurementData GetMeasurementData(MeasurementMode mode)
        {
            VerifyOrThrow();

            var data = _Repository.GetData(mode);

            _Driver.UpdateMeasurementData(data);
            _Repository.UpdateData(data);

            return data;
        }

        public virtual void SaveCalibration()
        {
            VerifyOrThrow();
            _Repository.Persist();
        }

        /// <summary>
        /// Stores data in the repository first, then persists through the parameterless overload,
        /// which runs VerifyOrThrow again.
        /// </summary>
        public virtual void SaveCalibration(MeasurementData data)
        {
            VerifyOrThrow();

            _Repository.UpdateData(data);
            SaveCalibration();
        }

        public virtual RemError GetLastError()
        {
            VerifyOrThrow();

            return _Driver.GetLastError();
        }

        public void SetProbe(int probe)
        {
            _Driver.SetProbe(probe);
        }

        public void SetOutputType(OutputPort outputType)
        {
            _Driver.SetOutputType(outputType);
        }

        public void SetProbeConfiguration(ProbeConfiguration config)
        {
            _ProbeConfig = config;
        }

        /// <summary>
        /// Always reports AuricalPlus; the private setter discards any value.
        /// </summary>
        public RemDeviceID RemDevice
        {
            get { return RemDeviceID.AuricalPlus; }
            private set { }
        }

        /// <summary>
        /// Steps run in a fixed order: uncomfortable level, then calibration, then start. A failure
        /// in either of the first two returns UnspecifiedError and skips the rest, so the driver's
        /// own result is not passed on. The StartMeasurement result is returned unchanged.
        /// </summary>
        private RemOperationResult PerformMeasurement(MeasurementParameters parameters)
        {
            // Validation runs before VerifyOrThrow; the message names the two levels because those
            // are the values the public overload copied into parameters.
            _Validator.ValidateArgument(parameters, "Invalid value for level or uncomfortable level in PerformMeasurement.");

            VerifyOrThrow();

            var result = _Driver.SetUncomfortableLevel(parameters.UncomfortableLevel);
            if (result != RemOperationResult.SuccessOrReady)
            {
                return RemOperationResult.UnspecifiedError;
            }

            result = _Driver.SetCalibration(parameters);
            if (result != RemOperationResult.SuccessOrReady)
            {
                return RemOperationResult.UnspecifiedError;
            }

            return _Driver.StartMeasurement(_MeasurementFactory.GetMode(parameters), parameters.NoiseLevel);
        }

        protected void VerifyOrThrow()
        {
            _Validator.VerifyNonNull(_Driver);
            _Validator.VerifyNonNull(_Repository);
            _Validator.VerifyNonNull(_MeasurementFactory);
        }

        /// <summary>
        /// Example: with LeftAndRightProbesPresent, LEFT_EAR gives 1 and RIGHT_EAR gives 2; with
        /// Probe1Only both sides give 1. A configuration value outside the three cases throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private int GetProbeNumber(EarSide side)
        {
            if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
            {
                throw new ArgumentException("side must be left or right", "side");
            }

            switch (_ProbeConfig)
            {
                case ProbeConfiguration.LeftAndRightProbesPresent:
                    return (side == EarSide.LEFT_EAR ? 1 : 2);
                case ProbeConfiguration.Probe1Only:
                    return 1;
                case ProbeConfiguration.Probe2Only:
                    return 2;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #region IRemDeviceService Members

        /// <summary>
        /// Constant true for this device.
        /// </summary>
        public bool IsLeftSideMeasurement
        {
            get { return true; }
        }

        #endregion
        #region IRemDeviceService Members


        /// <summary>
        /// Both per-side reads throw NotSupportedException; measurement data comes only through
        /// GetMeasurementData.
        /// </summary>
        public MeasurementData GetLeftMeasurementData(MeasurementMode mode)
        {
            throw new NotSupportedException();
        }

        public MeasurementData GetRightMeasurementData(MeasurementMode mode)
        {
            throw new NotSupportedException();
        }

        #endregion


        /// <summary>
        /// Returns 0 unconditionally.
        /// </summary>
        public int GetMeasurementTypes()
        {
            return 0;
        }
    }
}
