/*
 * Exposes the measurement entry points of the native acrh200.dll library as bool-returning methods
 * behind IRemDriverWrapper. Each public method forwards its arguments unchanged to one P/Invoke
 * declaration in NativeMethods and turns the native int result into a bool, mostly through
 * IntegerBool. Every call sits inside a catch-all, so a library that cannot be loaded, a missing
 * entry point or any other exception comes back as false rather than propagating. A false result
 * therefore does not show whether the native call failed or never ran. The class holds no state of
 * its own.
 */
using CyveZo.Fuse.Common;
using System.Runtime.InteropServices;

namespace CyveZo.Fuse.Library.RealEarMeasurement.AuricalPlusImpl
{
    internal class RemDriverWrapper : IRemDriverWrapper
    {
        /// <summary>
        /// The nested static class keeps the extern declarations private to the wrapper, and each
        /// one names its native export explicitly through EntryPoint.
        /// </summary>
        static class NativeMethods
        {
            /// <summary>
            /// The four ref parameters let the native side write values back into the caller's
            /// variables.
            /// </summary>
            [DllImport("acrh200.dll", EntryPoint = "RemInit")]
            internal static extern int RemInit(ref int ioInitialized, ref int tcInitialized, ref int uclInitialized, ref int protocol);

            [DllImport("acrh200.dll", EntryPoint = "RemStartSweep")]
            internal static extern int RemStartSweep(int level);

            [DllImport("acrh200.dll", EntryPoint = "RemSetSweepParam")]
            internal static extern int RemSetSweepParam(
                int startFrequency, 
                int stopFrequency, 
                int frequencyResolution, 
                int stimulusAccuracy, 
                int warbleConrol, 
                int inputFilter, 
                int noiseSensitivity,
                int simulusAdjust, 
                int enabledThd, 
                int reserved);

            [DllImport("acrh200.dll", EntryPoint = "RemTerminateMeas")]
            internal static extern int RemTerminateMeas();

            /// <summary>
            /// The int[] arguments are passed as pointers, so the caller must supply arrays the
            /// native code can write into, while the ref index, count and status variables receive
            /// values written back by the call.
            /// </summary>
            [DllImport("acrh200.dll", EntryPoint = "RemGetSweepData")]
            internal static extern int RemGetSweepData(int type, int filterLength, ref int rawDataIndex, ref int rawDataCount, int[] rawData, ref int smoothDataIndex, ref int smoothDataCount, int[] SmoothData, ref int status);

            [DllImport("acrh200.dll", EntryPoint = "RemSetTubeCal")]
            internal static extern int RemSetTubeCal(int RemProbe, int[] tubeCalibrationData);

            [DllImport("acrh200.dll", EntryPoint = "RemSetFFTParam")]
            internal static extern int RemSetFFTParam(
                int stimulusType, 
                int stimulusFrequency, 
                int noiseDelay,
                int inputDelay, 
                int inputRmsPrecision, 
                int noiseSensitivity, 
                int averageTime, 
                int lowerRmsFrequency,
                int highRmsFrequency, 
                int reserved);

            [DllImport("acrh200.dll", EntryPoint = "RemSetStimModSeq")]
            internal static extern int RemSetStimModSeq(int index, int turnOnTime, int onTime, int turnOffTime, int offTime, int offLevel);

            [DllImport("acrh200.dll", EntryPoint = "RemStartFFT")]
            internal static extern int RemStartFFT(int level);

            [DllImport("acrh200.dll", EntryPoint = "RemGetFFTdata")]
            internal static extern int RemGetFFTdata(int curveType, int filterLength, int hiRes, ref int recordsDone, int[] rawData, int[] smoothData);

            [DllImport("acrh200.dll", EntryPoint = "RemGetFFTRecordsDone")]
            internal static extern int RemGetFFTRecordsDone(ref int recordsDone);

            /// <summary>
            /// Takes the uncomfortable levels as one array rather than a single value.
            /// </summary>
            [DllImport("acrh200.dll", EntryPoint = "RemSetUclLevel")]
            internal static extern int RemSetUclLevel(int[] uclValues);

            [DllImport("acrh200.dll", EntryPoint = "RemSaveAsTubeCal")]
            internal static extern int RemSaveAsTubeCal();

            [DllImport("acrh200.dll", EntryPoint = "RemSelectProbe")]
            internal static extern int RemSelectProbe(int probe);

            [DllImport("acrh200.dll", EntryPoint = "RemSelectOutput")]
            internal static extern int RemSelectOutput(int output);
        }

        /// <summary>
        /// Only a native return of exactly 1 counts as success, so a return of 0 or 2 both give
        /// false, whereas the other methods convert their results through IntegerBool.
        /// </summary>
        public bool Init(ref int ioInitialized, ref int tcInitialized, ref int uclInitialized, ref int protocol)
        {
            try
            {
                var result = NativeMethods.RemInit(ref ioInitialized, ref tcInitialized, ref uclInitialized, ref protocol);
                return (result == 1);
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// False covers both a native failure and an exception thrown by the call.
        /// </summary>
        public bool TerminateMeasurement()
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RemTerminateMeas());

                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The array goes to the native code as it is; its length is not checked here.
        /// </summary>
        public bool SetUncomfortableLevels(int[] uncomfortableLevels)
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RemSetUclLevel(uncomfortableLevels));
                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        public bool StartSweep(int level)
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RemStartSweep(level));
                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// All ten values pass through in declaration order, so callers must match the
        /// RemSetSweepParam order exactly, including the trailing reserved value.
        /// </summary>
        public bool SetSweepParameters(int startFrequency, int stopFrequency, int frequencyResolution, int stimulusAccuracy, int warbleConrol, int inputFilter, int noiseSensitivity, int simulusAdjust, int enabledThd, int reserved)
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RemSetSweepParam(
                    startFrequency, 
                    stopFrequency, 
                    frequencyResolution, 
                    stimulusAccuracy, 
                    warbleConrol, 
                    inputFilter, 
                    noiseSensitivity, 
                    simulusAdjust, 
                    enabledThd,
                    reserved));
                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// rawData and smoothData must be allocated by the caller; the index, count and status
        /// variables come back holding what the native call wrote.
        /// </summary>
        public bool GetSweepData(int type, int filterLength, ref int rawDataIndex, ref int rawDataCount, int[] rawData, ref int smoothDataIndex, ref int smoothDataCount, int[] smoothData, ref int status)
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RemGetSweepData(type, filterLength, ref rawDataIndex, ref rawDataCount, rawData, ref smoothDataIndex, ref smoothDataCount, smoothData, ref status));
                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// probeNumber is forwarded as the native RemProbe argument.
        /// </summary>
        public bool SetTubeCalibration(int probeNumber, int[] tubeCalibrationData)
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RemSetTubeCal(probeNumber, tubeCalibrationData));
                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// As with SetSweepParameters, the ten arguments must follow the RemSetFFTParam order, with
        /// reserved last.
        /// </summary>
        public bool SetFftParameters(int stimulusType, int stimulusFrequency, int noiseDelay, int inputDelay, int inputRmsPrecision, int noiseSensitivity, int averageTime, int lowerRmsFrequency, int highRmsFrequency, int reserved)
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RemSetFFTParam(
                    stimulusType, 
                    stimulusFrequency, 
                    noiseDelay, 
                    inputDelay, 
                    inputRmsPrecision, 
                    noiseSensitivity, 
                    averageTime, 
                    lowerRmsFrequency, 
                    highRmsFrequency,
                reserved));

                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// All six values are forwarded in order to RemSetStimModSeq.
        /// </summary>
        public bool SetStimulusModSequence(int index, int turnOnTime, int onTime, int turnOffTime, int offTime, int offLevel)
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RemSetStimModSeq(index, turnOnTime, onTime, turnOffTime, offTime, offLevel));

                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        public bool StartFft(int level)
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RemStartFFT(level));

                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// recordsDone is written back by the native call, together with the contents of the two
        /// caller-supplied arrays.
        /// </summary>
        public bool GetFftData(int curveType, int filterLength, int hiRes, ref int recordsDone, int[] rawData, int[] smoothData)
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RemGetFFTdata(curveType, filterLength, hiRes, ref recordsDone, rawData, smoothData));

                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The count arrives through recordsDone; the bool only tells whether the call succeeded.
        /// </summary>
        public bool GetFftRecordsDone(ref int recordsDone)
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RemGetFFTRecordsDone(ref recordsDone));

                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Takes no arguments, so it acts on whatever tube calibration state the native library
        /// already holds.
        /// </summary>
        public bool SaveTubeCalibration()
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RemSaveAsTubeCal());

                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// probe is forwarded unchanged to RemSelectProbe.
        /// </summary>
        public bool SetProbe(int probe)
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RemSelectProbe(probe));

                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This one catches System.Exception by name, but like the other methods it turns any
        /// exception into false.
        /// </summary>
        public bool SelectOutput(int output)
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RemSelectOutput(output));

                return result.Value;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
