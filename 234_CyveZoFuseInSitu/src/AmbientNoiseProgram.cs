using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// A sound-processing program started on one instrument for the environment task: each read asks
    /// the instrument's classifier to measure the room, then its noise, power and environment
    /// monitors are read. EnvironmentTask uses it;
    /// a monitor the program does not have reads as 0.
    /// </summary>
    public class AmbientNoiseProgram : IDisposable
    {
        private const string CommandReadEnvironmentNoise = "EnvironmentalClassifier.ReadEnviromentNoise";
        private const string CommandReadEnvironmentNoiseNewer = "EnvironmentalClassifier.ReadEnvironmentNoise";

        private IRatatoskProgram _Program;

        public AmbientNoiseProgram(IActiveProduct product)
        {
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            _Program = product.FrameWorkController.CreateInstrumentProgram(product.EarSide);
            if (_Program == null)
            {
                throw new InvalidOperationException("The instrument program can't be null");
            }

            _Program.Start();
        }

        public CommunicationStatusMessage ReadAmbientNoise()
        {
            try
            {
                string command = _Program.DoesCommandExistOnProgram(CommandReadEnvironmentNoiseNewer) ? CommandReadEnvironmentNoiseNewer : CommandReadEnvironmentNoise;
                _Program.ExecuteCommand(command);
                return CommunicationStatusMessage.Success;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return CommunicationStatusMessage.CommandFailed;
            }
        }

        public double NoiseMonitorLevel
        {
            get { return Read("Classifier.Monitor.NoiseProbability", 0.0); }
        }

        public int PowerMonitorLevel
        {
            get { return Read("Classifier.Monitor.SmoothedBroadBandPower", 0); }
        }

        public double[] ProbabilityMonitorLevel
        {
            get { return Read("Classifier.Monitor.EnvironmentProbabilities", new double[7]); }
        }

        private T Read<T>(string propertyID, T absent)
        {
            if (_Program != null && _Program.DoesPropertyExistOnProgram(propertyID))
            {
                return (T)_Program.GetPropertyObject(propertyID).Get();
            }
            return absent;
        }

        public void Dispose()
        {
            if (_Program != null)
            {
                _Program.Delete();
                _Program = null;
            }
        }
    }
}
