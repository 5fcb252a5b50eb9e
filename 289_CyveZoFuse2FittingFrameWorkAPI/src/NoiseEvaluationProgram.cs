/*
 * Runs a temporary ambient program on one ear so its environment classifier can be sampled, then
 * restores the default programs. The constructor creates the program, and StartProgram activates
 * it in the slot for that ear. ReadAmbientNoise runs the classifier read command, and the three
 * level properties read monitor values from the program. Dispose deletes the program and restarts
 * the default programs on the same side, and StartProgram calls it itself when starting fails.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// This class encapsulates program used for noise evaluation.
    /// </summary>
    class NoiseEvaluationProgram : IDisposable
    {
        private IDevicePrograms _DevicePrograms;
        private IProgramWrapper _InstrumentProgram;

        private const string _CommandReadEnvironmentNoise = "EnvironmentalClassifier.ReadEnviromentNoise";
        /*
         * From Palpatine version 6 and onwards a fix in DevToolbox causes the command to be called differently.
         */
        private const string _CommandReadEnvironmentNoisePostPalpatine6 = "EnvironmentalClassifier.ReadEnvironmentNoise";
        private EarSide _Side;

        public NoiseEvaluationProgram(IDevicePrograms devicePrograms, EarSide side)
        {
            // Only Left or Right pass, since StartProgram chooses the program slot by these two
            // values.
            if (side == EarSide.None || side == EarSide.Both)
                throw new NotSupportedException("Invalid EarSide for NoiseEvaluationProgram.");
            _Side = side;
            _DevicePrograms = devicePrograms;

            // The program is built from the shared Ambient program id.
            _InstrumentProgram = _DevicePrograms.CreateProgram(side, (int)SharedProgramID.Ambient);

            if (_InstrumentProgram == null)
                throw new ArgumentNullException(nameof(_InstrumentProgram), "The instrument program can't be null");
        }

        public async Task<bool> StartProgram()
        {
            // The left ear uses the instrument slot and the right ear the binaural slot, with the
            // other slot Off. For example, side Right with ProgramIndex 3 gives binaural 3 and
            // instrument Off, and StartProgramsAsync takes the binaural index before the
            // instrument index.
            int instrumentProgramIndex = _Side == EarSide.Left ? _InstrumentProgram.ProgramIndex : (int)ActiveInstrumentProgramType.Off;
            int binauralProgramIndex = _Side == EarSide.Right ? _InstrumentProgram.ProgramIndex : (int)ActiveInstrumentProgramType.Off;

            var started = await _DevicePrograms.StartProgramsAsync(_Side, binauralProgramIndex, instrumentProgramIndex);
            if (!started)
            {
                // Cleanup runs before the throw, so a failed start deletes the ambient program and
                // restarts the defaults without the caller having to.
                Dispose();
                throw new InvalidOperationException("Could not start ambient program");
            }

            return started;
        }

        public async Task<CommunicationStatusMessage> ReadAmbientNoise()
        {
            var result = CommunicationStatusMessage.Success;
            try
            {
                string cmd = _CommandReadEnvironmentNoise;
                // The older command id is used unless the program exposes the newer one.
                if (_InstrumentProgram.CommandExist(_CommandReadEnvironmentNoisePostPalpatine6))
                {
                    cmd = _CommandReadEnvironmentNoisePostPalpatine6;
                }

                 await _InstrumentProgram.ExecuteCommandAsync(cmd);
            }
            catch (Exception e)
            {
                // Any failure is logged and reported as FatalError rather than thrown, so callers
                // must check the returned status.
                result = CommunicationStatusMessage.FatalError;
                CyveZoLogger.Instance.LogException(e);
            }
            return result;

        }

        public void Dispose()
        {
            _DevicePrograms.DeleteProgram(_InstrumentProgram, false);
            // Blocks until the default programs are restarted, and the start result is not checked
            // here.
            _DevicePrograms.StartProgramsAsync(_Side, (int)ActiveInstrumentProgramType.Default, (int)ActiveInstrumentProgramType.Default).Await();
        }

        public double NoiseMonitorLevel 
        { 
            get
            {             
                // Defaults to 0.0 when the program lacks the property; the cast requires the
                // property to hold a boxed double.
                double noiseProbLevel = 0.0;
                if (_InstrumentProgram != null && _InstrumentProgram.PropertyExist("Classifier.Monitor.NoiseProbability"))
                {
                    noiseProbLevel = (double)_InstrumentProgram.GetProperty("Classifier.Monitor.NoiseProbability").Get();
                }

                return noiseProbLevel; 
            }
        }
        public int PowerMonitorLevel
        {
            get
            {
                // Defaults to 0 when the property is missing; the value must be a boxed int or the
                // cast throws.
                int powerMonitor = 0;
                if (_InstrumentProgram != null && _InstrumentProgram.PropertyExist("Classifier.Monitor.SmoothedBroadBandPower"))
                {
                    powerMonitor = (int)_InstrumentProgram.GetProperty("Classifier.Monitor.SmoothedBroadBandPower").Get();
                }
                return powerMonitor;
            }
        }

        public double[] ProbabilityMonitorLevel
        {
            get
            {
                // Seven zeros are returned when the property is missing; when it is present, the
                // device array replaces them at whatever length it has.
                var probabilityMonitor = new double[7];
                if (_InstrumentProgram != null && _InstrumentProgram.PropertyExist("Classifier.Monitor.EnvironmentProbabilities"))
                {
                    probabilityMonitor = (double[])_InstrumentProgram.GetProperty("Classifier.Monitor.EnvironmentProbabilities").Get();
                }
                return probabilityMonitor;
            }
        }
    }
}
