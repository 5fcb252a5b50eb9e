/*
 * Declares the driver-level operations for a real-ear measurement device: initialization, sweep
 * and FFT setup, starting a measurement and reading its data, tube calibration, and probe and
 * output selection. Each call reports success as a bool. Other results come back through ref
 * arguments or through arrays the caller supplies.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.AuricalPlusImpl
{
    public interface IRemDriverWrapper
    {
        /// <summary>
        /// Besides the bool, the driver can write back all four ref arguments, so callers must pass
        /// variables rather than values.
        /// </summary>
        bool Init(ref int ioInitialized, ref int tcInitialized, ref int uclInitialized, ref int protocol);
        bool TerminateMeasurement();
        bool SetUncomfortableLevels(int[] uncomfortableLevels);
        bool StartSweep(int level);
        bool SetSweepParameters(int startFrequency, int stopFrequency, int frequencyResolution, int stimulusAccuracy,
            int warbleConrol, int inputFilter, int noiseSensitivity, int simulusAdjust,
            int enabledThd, int reserved);

        /// <summary>
        /// rawData and smoothData are arrays the caller allocates and the driver fills, and the ref
        /// index, count and status arguments come back with them.
        /// </summary>
        bool GetSweepData(int type, int filterLength, ref int rawDataIndex, ref int rawDataCount, int[] rawData,
            ref int smoothDataIndex, ref int smoothDataCount, int[] smoothData, ref int status);

        bool SetTubeCalibration(int probeNumber, int[] tubeCalibrationData);
        bool SetFftParameters(int stimulusType, int stimulusFrequency, int noiseDelay, int inputDelay, int inputRmsPrecision, 
            int noiseSensitivity, int averageTime, int lowerRmsFrequency, int highRmsFrequency, int reserved);
        bool SetStimulusModSequence(int index, int turnOnTime, int onTime, int turnOffTime, int offTime, int offLevel);
        bool StartFft(int level);
        bool GetFftData(int curveType, int filterLength, int hiRes, ref int recordsDone,  int[] rawData, int[] smoothData);
        bool GetFftRecordsDone(ref int recordsDone);
        bool SaveTubeCalibration();
        bool SetProbe(int probe);
        bool SelectOutput(int output);
    }
}
