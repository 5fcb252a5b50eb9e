/*
 * Runs one feedback-path initialization measurement on a hearing-device channel and turns it into
 * stored calibration data. SetupDfsInit sends a packed settings list to the device.
 * ProgressDfsInit polls the device's signal counters and updates the progress entry that
 * SetupDfsInit created. ComputeParameters reads the device status and the recorded microphone
 * signals, and extracts one impulse response per active channel. It then fits a fixed feedback
 * correction filter through a freshly configured DfsModeller2 and evaluates maximum stable gain
 * curves. The instance fields carry the round-trip delay, the modeller and the log writer between
 * these steps. The static validators and transformations check or derive the configured settings
 * that these steps read back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Algorithm.Core.Filter;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    // Declares the configuration properties this component reads from the blackboard, with their
    // ranges and defaults. Values outside the declared MinValue/MaxValue bounds fall outside what
    // the validators and transformations below expect; for example, the zero and pole counts are
    // bounded to 4–16 and are additionally required to be even.
    [Property("DfsInitializationMinimumTimeForAutolevel", typeof(Int32), MinValue = 1, MaxValue = 10, DefaultValue = 1, FromConfiguration = true)]
    [Property("DfsInitializationMinimumNoiseAmplitude", typeof(Int32), MinValue = 0, MaxValue = 132, DefaultValue = 70, FromConfiguration = true)]
    [Property("DfsInitializationPeakHeadToPeakTailRatioRampUp", typeof(double), MinValue = 0, MaxValue = 100, DefaultValue = 25, FromConfiguration = true)]
    [Property("DfsInitializationNoiseHeadToNoiseTailRatioRampUp", typeof(double), MinValue = 0, MaxValue = 100, DefaultValue = 20, FromConfiguration = true)]
    [Property("DfsInitializationPeakHeadToPeakTailRatioMargin", typeof(double), MinValue = 0, MaxValue = 100, DefaultValue = 2, FromConfiguration = true)]
    [Property("DfsInitializationNoiseHeadToNoiseTailRatioMargin", typeof(double), MinValue = 0, MaxValue = 100, DefaultValue = 2, FromConfiguration = true)]
    [Property("DfsInitializationNumberOfZerosInModeller", typeof(Int32), MinValue = 4, MaxValue = 16, DefaultValue = 12, FromConfiguration = true, IsShared = true)]
    [Property("DfsInitializationNumberOfPolesInModeller", typeof(Int32), MinValue = 4, MaxValue = 16, DefaultValue = 12, FromConfiguration = true, IsShared = true)]
    [Property("DfsInitializationNumberOfCh2ZerosInModeller", typeof(Int32), MinValue = 4, MaxValue = 16, DefaultValue = 12, FromConfiguration = true, IsShared = true)]
    [Property("DfsInitializationMaximumDelayModeller", typeof(Int32), MinValue = 0, MaxValue = 32, DefaultValue = 16, FromConfiguration = true)]
    [Property("DfsInitializationDSPCalibration", typeof(Int32), MinValue = 0, MaxValue = 256000000, DefaultValue = 524288, FromConfiguration = true)]
    [Property("DfsInitializationMaxAllowableDelay", typeof(Int32), MinValue = 0, MaxValue = 32, DefaultValue = 32, FromConfiguration = true)]
    [Property("DfsInitialization.MaxAllowableCalibrationCurve", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), IsVisibleOn = "*", DefaultValue = null)]
    [Property("DfsInitializationMaxAllowableCalibrationFrequency", typeof(Int32[]), DefaultValue = "{125,160,200,250,315,400,500,630,800,1000,1250,1600,2000,2500,3150,4000,5000,6300,8000}")]
    [Property("DfsInitializationMaxAllowableCalibrationMeasurePoint", typeof(double), DefaultValue = 2000.0, FromConfiguration = true)]
    [Property("DfsInitializationAScale", typeof (int), DefaultValue = 8, FromConfiguration = true)]
    [Property("DfsInitializationCScale", typeof(int), DefaultValue = 2, FromConfiguration = true)]
    [Property("DfsInitializationOutScale", typeof(int), DefaultValue = 8, FromConfiguration = true)]
    [Property("DfsInitializationUpdatedTelecoilDfsData", typeof (bool), DefaultValue = true, IsShared = true)]
    [Property("DfsInitializationShapingFilterEnable", typeof (bool), DefaultValue = false, FromConfiguration = true)]
    [Property("DfsInitializationCallano", typeof (bool), DefaultValue = false, FromConfiguration = true)]
    [Property("DfsInitializationMlsSequenceLength", typeof(short), DefaultValue = (short)511, FromConfiguration = true, Description = "The MLS sequence length")]
    [Property("DisableDfsModelerDirCal", typeof(bool), DefaultValue = false, FromConfiguration=true)]
    [Property("DfsInitializationNumberOfMls", typeof (int))]
    [Property("DfsInitializationDBSPLCalibration", typeof(int))]
    [Property("DfsInitializationStartTime", typeof (DateTime))]
    [Property("DfsInitializationActualNoiseDuration", typeof(int))]
    [Property("DfsInitializationFrmEnabled", typeof (bool), DefaultValue = false)]
    [HasManualStateMaintenance]
    public class DfsInit : BlackboardComponent
    {
        // Number of frequency points used for the maximum stable gain evaluation. It is also the
        // point count written into the logged "f" expression, so that the log's frequency axis
        // matches the sF vector built in ComputeParameters.
        private const short MsgVectorSize = 128;

        // A single static logger shared by every DfsInit instance; it is used for trace and debug
        // output only, separately from the modeller script log.
        private static readonly AlgoLogger Logger = new AlgoLogger();

        // Used both as the structure header written to the script log and as the key of this
        // module's entry in the initialization progress dictionary.
        private const string ModuleName = "DFSInit";

        // Round-trip delay in samples, read from the device status in ComputeParameters; it stays
        // zero until that read has happened.
        private short _roundTripDelay;

        // Script log writer obtained from DfsModellerScriptWriter.GetInstance; it is fetched again
        // in SetupDfsInit and ComputeParameters before use.
        private DfsModellerScriptWriter _log;

        // Null until InitDfsModeler runs. PerformModeling, the evaluation steps and
        // SetMaximumStableGain all dereference it, so they depend on ComputeParameters having
        // called InitDfsModeler first.
        private DfsModeller2 _dfsModel;

        // Returns the stored round-trip delay; ComputeParameters negates it to shift every
        // extracted response earlier by that many samples.
        private int DspDelay()
        {
            return _roundTripDelay;
        }

        public DfsInit()
        {
            // Writes the module header to the script log as soon as the component is created, so
            // that logging starts before any other method runs.
            _log = DfsModellerScriptWriter.GetInstance;
            _log.StructureHeader(ModuleName);
        }

        // Stores the input responses on the blackboard and fits the main filter, plus a second
        // filter for the Mie channel when the setup has one. It returns a status code instead of
        // throwing. Every out value is null unless DFSInitSuccess is returned, and on success the
        // Mie coefficients are merged into fixedFbcFilter before that filter is stored.
        private DfsInitErrorCode PerformModeling(Vector respFront, Vector respRear,  Vector respMie, out FixedFeedbackCorrectionFilter fixedFbcFilter, out FixedFeedbackCorrectionFilter fixedFbcFilterMie, out Vector bulkDelays, out Vector bulkDelayMie)
        {
            var a = Blackboard.Properties.GetAScale();
            var b = Blackboard.Properties.GetCScale();
            var c = Blackboard.Properties.GetOutScale();
            var disableDfsModelerDirCal = Blackboard.Properties.GetDisableDfsModelerDirCal();
            var disableDfsModelerAfxdfs = Blackboard.Properties.GetDisableDfsModelerAfxdfs();

            // The responses are stored and logged before the disable check, so they are kept even
            // when modelling is switched off.
            Blackboard.Properties.SetInitRespFront(respFront);
            _log.Write("init_resp_front", respFront);

            // An empty rear vector means the setup has no rear channel; in that case the Mie
            // response is neither stored nor logged, even if a Mie channel exists.
            if(!Matlab.isempty(respRear))
            {
                Blackboard.Properties.SetInitRespRear(respRear);
                _log.Write("init_resp_rear", respRear);

                // The Mie response is stored only when the active setup assigns a nonzero Mie
                // channel.
                if (DfsInitProp.InitSetups[Blackboard.Properties.GetDfsType()].MieChannel != 0)
                {
                    Blackboard.Properties.SetInitRespMie(respMie);
                    _log.Write("init_resp_mie", respMie);
                }
            }


            // The timer starts before the two fits, so the logged modelling time covers both the
            // main fit and the Mie fit.
            var startTime = DateTime.Now;
            // The out parameters are assigned null first, because C# requires every out parameter
            // to be set before any of the early returns below.
            int[] bd1 = null;
            fixedFbcFilter = null;
            bulkDelays = null;
            int[] bd2 = null;
            fixedFbcFilterMie = null;
            bulkDelayMie = null;

            // Either disable flag skips fitting entirely. The out values are left null and the
            // returned code makes ComputeParameters take its error branch.
            if (disableDfsModelerDirCal || disableDfsModelerAfxdfs)
                return DfsInitErrorCode.DFSInitModelingDisabled;

            try
            {
                // Fits the front response together with the rear response, using the configured
                // counts of channel-2 zeros, zeros and poles plus the three scale settings. The
                // call yields the fixed filter and the bulk delays in bd1.
                _dfsModel.fit_afx_2chff(respFront, respRear,
                    Blackboard.Properties.GetNumberOfCh2ZerosInModeller(),
                    Blackboard.Properties.GetNumberOfZerosInModeller(),
                    Blackboard.Properties.GetNumberOfPolesInModeller(),
                    a, c, b, out fixedFbcFilter, out bd1);
            }
            catch(DfsModellerException exception)
            {
                
                // A modeller error carries its status code in Data; the first StatusCode entry is
                // returned. Without such an entry DFSInitFailed is returned.
                foreach (DictionaryEntry entry in exception.Data.Cast<DictionaryEntry>().Where(de => (String) de.Key == "StatusCode"))
                {
                    return (DfsInitErrorCode)entry.Value;
                }
                return DfsInitErrorCode.DFSInitFailed;
            }
            catch (Exception exception)
            {
                _log.Write("Error", exception.Message);
                _log.Write("ErrorStackTrace", exception.StackTrace);
                return DfsInitErrorCode.DFSInitFailed;
            }
            
            // The Mie fit runs only when the setup has a Mie channel, and only after the main fit
            // has succeeded, because every failure above has already returned.
            if (DfsInitProp.InitSetups[Blackboard.Properties.GetDfsType()].MieChannel != 0)
            {
                try
                {
                    _dfsModel.fit_afx_2chff_mie(respMie,
                        Blackboard.Properties.GetNumberOfZerosInModeller(),
                        Blackboard.Properties.GetNumberOfPolesInModeller(),
                        a, c, out fixedFbcFilterMie, out bd2);
                }
                catch (DfsModellerException exception)
                {

                    // Same status-code extraction as for the main fit: the first StatusCode entry
                    // in Data wins, and DFSInitFailed is returned when there is none.
                    foreach (DictionaryEntry entry in exception.Data.Cast<DictionaryEntry>().Where(de => (String)de.Key == "StatusCode"))
                    {
                        return (DfsInitErrorCode)entry.Value;
                    }
                    return DfsInitErrorCode.DFSInitFailed;
                }
                catch (Exception exception)
                {
                    _log.Write("ErrorMie", exception.Message);
                    _log.Write("ErrorStackTraceMie", exception.StackTrace);
                    return DfsInitErrorCode.DFSInitFailed;
                }
            }

            // Elapsed wall-clock time, rounded to whole milliseconds when it is logged.
            var ellipsedTime = DateTime.Now.Subtract(startTime);

            // bd1 holds one delay per modelled channel; ComputeParameters reads index 0 for the
            // front delay and index 1 for the rear delay.
            bulkDelays = bd1.ToVector();
            _log.Write("offset", _roundTripDelay);
            _log.Write("modelingtime", Math.Round(ellipsedTime.TotalMilliseconds));
            _log.Write("bulkdelays", bulkDelays);
            _log.Write("fixed_fbc_filter.a", fixedFbcFilter.A);
            _log.Write("fixed_fbc_filter.a_scale", fixedFbcFilter.AScale);
            _log.Write("fixed_fbc_filter.b", fixedFbcFilter.B);
            _log.Write("fixed_fbc_filter.b_scale", fixedFbcFilter.BScale);

            // The C coefficients belong to the rear path, so they are logged only when a rear
            // response was supplied.
            if (!Matlab.isempty(respRear))
            {
                _log.Write("fixed_fbc_filter.c", fixedFbcFilter.C);
                _log.Write("fixed_fbc_filter.c_scale", fixedFbcFilter.CScale);
            }

            _log.Write("fixed_fbc_filter.out_scale", fixedFbcFilter.OutScale);

            // Copies the Mie numerator and denominator, together with their scales, into the main
            // filter object, so that the single stored FixedFbcFilter carries both channels.
            if (fixedFbcFilterMie != null)
            {
                fixedFbcFilter.BMie = fixedFbcFilterMie.B;
                fixedFbcFilter.BScaleMie = fixedFbcFilterMie.BScale;
                fixedFbcFilter.AMie = fixedFbcFilterMie.A;
                fixedFbcFilter.AScaleMie = fixedFbcFilterMie.AScale;
                bulkDelayMie = bd2.ToVector();
                _log.Write("bulkdelays_mie", bulkDelayMie);
                _log.Write("fixed_fbc_filter.a_scale_mie", fixedFbcFilter.AScaleMie);
                _log.Write("fixed_fbc_filter.a_mie", fixedFbcFilter.AMie);
                _log.Write("fixed_fbc_filter.b_scale_mie", fixedFbcFilter.BScaleMie);
                _log.Write("fixed_fbc_filter.b_mie", fixedFbcFilter.BMie);
            }

            // Stored only on success; every earlier return leaves the blackboard's fixed filter
            // untouched.
            Blackboard.Properties.SetFixedFbcFilter(fixedFbcFilter);
            return DfsInitErrorCode.DFSInitSuccess;
        }

        // Rejects odd zero counts. C#'s % keeps the sign of the dividend, so the test catches
        // positive odd values, which the declared range of 4–16 limits the input to. For example,
        // 12 gives 0 and passes, while 13 gives 1 and throws.
        [PropertyValidator("DfsInitializationNumberOfZerosInModeller")]
        public static void ValidateNumberOfZerosInModeler(int dfsInitializationNumberOfZerosInModeller)
        {
            if (dfsInitializationNumberOfZerosInModeller % 2 > 0)
            {
                throw new PropertyValidationException("The number shall be even.");
            }
        }

        // Same evenness rule as for the zero count, applied here to the channel-2 zero count.
        [PropertyValidator("DfsInitializationNumberOfCh2ZerosInModeller")]
        public static void ValidateNumberOfCh2ZerosInModeler(int dfsInitializationNumberOfCh2ZerosInModeller)
        {
            if (dfsInitializationNumberOfCh2ZerosInModeller % 2 > 0)
            {
                throw new PropertyValidationException("The number shall be even.");
            }
        }

        // Same evenness rule, applied here to the pole count.
        [PropertyValidator("DfsInitializationNumberOfPolesInModeller")]
        public static void ValidateNumberOfPolesInModeler(int dfsInitializationNumberOfPolesInModeller)
        {
            if (dfsInitializationNumberOfPolesInModeller % 2 > 0)
            {
                throw new PropertyValidationException("The number shall be even.");
            }
        }

        [PropertyValidator("DfsInitializationMlsSequenceLength")]
        public static void ValidateMlsSequenceLength(short dfsInitializationMlsSequenceLength)
        {
            // Only lengths listed in MaximumLengthSequence.PossibleMlsSequence are accepted; the error lists the
            // allowed ones.
            if (MaximumLengthSequence.PossibleMlsSequence.Any(s => s == dfsInitializationMlsSequenceLength))
                return;

            // Joins the allowed lengths with commas for the error text; three entries x, y and z
            // become "x,y,z". Aggregate is reached only after the Any check has failed.
            var possible = MaximumLengthSequence.PossibleMlsSequence.Select(c => c.ToString(CultureInfo.InvariantCulture)).Aggregate((workingSentence, next) => workingSentence + "," + next);
            throw new PropertyValidationException($"The MlsSequenceLength is not possible, the possible length is only [{possible}]");
        }



        // Derives the dB SPL calibration from the calibration set. The result feeds both the
        // noise-amplitude truncation and the level conversions in SetupDfsInit and
        // ComputeParameters.
        [PropertyTransformation]
        public static void TransformDbSplCalibration(string deviceCalibrationSetup,
            Calibration calibrations,
            out int dfsInitializationDBSPLCalibration)
        {
            dfsInitializationDBSPLCalibration = calibrations.DbSplCalibration();
        }

        // Builds the per-frequency maximum allowable calibration curve by pairing each configured
        // frequency, in order, with the values returned by MaxAllowableCalibration.
        [PropertyTransformation]
        public static void TransformMaxAllowableCalibrationCurve(string deviceCalibrationSetup, Calibration calibrations, int[] dfsInitializationMaxAllowableCalibrationFrequency,
            out Curve dfsInitialization_MaxAllowableCalibrationCurve)
        {
            var maxAllowableCalibration = calibrations.MaxAllowableCalibration();
            dfsInitialization_MaxAllowableCalibrationCurve = CurveHelper.CreateCurve(dfsInitializationMaxAllowableCalibrationFrequency, maxAllowableCalibration);
        }

        [PropertyTransformation]
        public static void AutoLevelEnableTransformation(bool desiredDfsInitialization_AutoLevelEnabled, string dfsInitialization_DfsType, bool dfsInitializationCallano, out bool actualDfsInitialization_AutoLevelEnabled)
        {
            // Autolevel is always forced off for the telecoil type and for callano setups, whatever
            // was requested.
            if (dfsInitialization_DfsType == DfsType.TypeTeleCoil.ToString() || dfsInitializationCallano)
                actualDfsInitialization_AutoLevelEnabled = false;
            else
                actualDfsInitialization_AutoLevelEnabled = desiredDfsInitialization_AutoLevelEnabled;
        }


        // Clamps the requested noise amplitude between the levels of the smallest and the largest
        // device value, and lowers the upper bound further when a calibration curve is present.
        [PropertyTransformation]
        public static void TruncateNoiseAmplitude(int desiredDfsInitialization_NoiseAmplitude,
            Curve dfsInitialization_MaxAllowableCalibrationCurve,
            int dfsInitializationDBSPLCalibration,
            int dfsInitializationDSPCalibration,
            double dfsInitializationMaxAllowableCalibrationMeasurePoint,
            out int actualDfsInitialization_NoiseAmplitude)
        {
            // Converts between device values and dB SPL using the two calibration numbers; both
            // bounds below come from this converter.
            var converter = new LevelConverter(dfsInitializationDBSPLCalibration, dfsInitializationDSPCalibration);
            var min = (int)converter.todBSPL(1);
            // The upper bound is the dB SPL of 8388607 (2^23 − 1), the same full-scale value
            // against which ComputeParameters divides the measured scale. The cast truncates the
            // bound toward zero.
            var max = (int)converter.todBSPL(8388607);
            int maxByMic = max;

            // A null curve, or one with no frequencies, leaves maxByMic at the converter maximum.
            if (dfsInitialization_MaxAllowableCalibrationCurve != null && dfsInitialization_MaxAllowableCalibrationCurve.Frequencies.Count > 0)
            {
                // Reads the curve at the configured measure point (default 2000.0) and keeps
                // whichever of that value and max is lower.
                maxByMic = Math.Min(max,(int) dfsInitialization_MaxAllowableCalibrationCurve[dfsInitializationMaxAllowableCalibrationMeasurePoint]);
            }

            // Min is applied first and Max last. With min 10, maxByMic 65 and a requested 70, the
            // result is 65. If maxByMic were below min, min would win.
            actualDfsInitialization_NoiseAmplitude = Math.Max(min, (Math.Min(desiredDfsInitialization_NoiseAmplitude, maxByMic)));
        }

        [PropertyTransformation]
        public static void NumberOfMlsSequences(int sampleRate, int dfsInitialization_NoiseDuration, short dfsInitializationMlsSequenceLength, out int dfsInitializationNumberOfMls)
        {
            // Integer arithmetic multiplies before dividing, so any fraction is dropped. For
            // example, a sample rate of 20000 and a duration of 10 give 200000 / 511 = 391
            // sequences.
            dfsInitializationNumberOfMls = sampleRate*dfsInitialization_NoiseDuration/dfsInitializationMlsSequenceLength;
        }

        [RunAfter("DfsInitialization.InitializationSetupEvent")]
        [Hidden]
        public void SetupDfsInit(Channel channel)
        {
            // Does nothing unless the chosen DFS type's setup is marked as an initialization
            // setup; the abort, progress and compute handlers use the same guard.
            var initSetup = DfsInitProp.InitSetups[Blackboard.Properties.GetDfsType()];
            if (!initSetup.IsDfsInit) return;
            _log = DfsModellerScriptWriter.GetInstance;
            _log.StructureHeader(ModuleName);
            // The list is sent as one block, so its nine entries must keep this order: amplitude,
            // minimum amplitude, MLS count, autolevel time, autolevel channel, FRM flag, shaping
            // flag, volume-ramp flag and a trailing zero.
            var setup = new List<short>();
            var converter = new LevelConverter(Blackboard.Properties.GetDBSPLCalibration(), Blackboard.Properties.GetDSPCalibration());

            // Converts the actual noise amplitude to a linear device value and shifts it right by
            // 8, which divides it by 256; for example, 65536 becomes 256.
            setup.Add((short)(Convert.ToInt32(converter.toLinear(Blackboard.Properties.GetActualNoiseAmplitude())) >> 8));
            // Despite the variable's name, this holds the smaller of the configured minimum and
            // the actual amplitude in the blackboard's level units; it is converted to a linear
            // value only on the next line.
            var minimumAmplitudeLinear = Math.Min(Blackboard.Properties.GetMinimumNoiseAmplitude(), Blackboard.Properties.GetActualNoiseAmplitude());

            setup.Add((short)(Convert.ToInt32(Convert.ToInt32(converter.toLinear(minimumAmplitudeLinear))) >> 8));
            // The MLS count comes from the NumberOfMlsSequences transformation and is narrowed to
            // short here.
            setup.Add((short)(Blackboard.Properties.GetNumberOfMls()));

            var mlsSequenceLength = Blackboard.Properties.GetMlsSequenceLength();
            _log.Write("MlsSequenceLength", mlsSequenceLength);
            short minTimeForAutolevel;

            // For callano setups the autolevel time equals the full MLS count. Otherwise it is the
            // number of sequences that fit into the configured minimum time: at 20000 Hz with
            // length 511 and a minimum of 1, that is 39.14, truncated to 39.
            if (Blackboard.Properties.GetCallano())
                minTimeForAutolevel = (short)Blackboard.Properties.GetNumberOfMls();
            else
                minTimeForAutolevel = (short) (( (double) Blackboard.Properties.GetSampleRate() / mlsSequenceLength) * Blackboard.Properties.GetMinimumTimeForAutolevel());

            setup.Add(minTimeForAutolevel);
            // The setup's autolevel channel is sent only when auto termination is active;
            // otherwise 0 is sent.
            setup.Add(Blackboard.Properties.GetActualAutoTerminationEnable() ? initSetup.AutoLevelChannel : (short)0);
            setup.Add(Blackboard.Properties.GetFrmEnabled().ToBool());

            var shapingFilterEnabled = Blackboard.Properties.GetShapingFilterEnable();
            setup.Add(shapingFilterEnabled.ToBool());

            _log.Write("ShapingFilter.Enabled", shapingFilterEnabled);
            // The shaping filter coefficients are looked up only for logging. Single requires
            // exactly one entry for the current audio bandwidth and throws otherwise.
            if (shapingFilterEnabled && _log.Enabled)
            {
                var audioBandwidth = Blackboard.Properties.GetAudioBandwidth();
                var shapingFilterData = Blackboard.Properties.GetShapingFilter().Single(s => s.Bandwidth == audioBandwidth);
                _log.Write("ShapingFilter.Name", shapingFilterData.Bandwidth);
                _log.Write("ShapingFilter.Coefficients.a", shapingFilterData.A.Coefficients);
                _log.Write("ShapingFilter.Coefficients.b", shapingFilterData.B.Coefficients);
            }


            setup.Add(Blackboard.Properties.GetVolumeRamp().ToBool());
            // Fixed trailing zero that fills the last slot of the list.
            setup.Add(0);

            // Sends the list to the device under the symbol name "setup_dfs_init_list".
            Blackboard.Commands.InvokeWriteToDevice(channel, "setup_dfs_init_list", setup);
            // Reuses the existing progress dictionary, or starts a new one, so that entries
            // written by other modules are kept.
            var p = Blackboard.Properties.GetInitializationProgressModuleState() ?? new Dictionary<string, ProgressModuleState>();
            // The entry starts at progress 100. Its time is 1 when volume ramp is on and the noise
            // duration otherwise; ProgressDfsInit later overwrites the progress value.
            var progressModuleState = new ProgressModuleState
            {
                Progress = 100,
                TimeSecond = Blackboard.Properties.GetVolumeRamp() ? 1 : Blackboard.Properties.GetNoiseDuration()
            };
            // Adds or replaces this module's entry. ProgressDfsInit indexes the entry directly, so
            // SetupDfsInit has to have stored it first.
            if (!p.ContainsKey(ModuleName))
                p.Add(ModuleName, progressModuleState);
            else p[ModuleName] = progressModuleState;
            Blackboard.Properties.SetInitializationProgressModuleState(p);

            // The total-gain curve is logged only when logging is on and the curve exists.
            if (_log.Enabled && Blackboard.Properties.GetFilterResponseTotalGain() != null)
                _log.Write("FilterResponseTotalGain", Blackboard.Properties.GetFilterResponseTotalGain().Decibels.ToVector());
        }

        [RunAfter("DfsInitialization.AbortInitialization")]
        [Hidden]
        public void AbortDfsInit(Channel channel)
        {
            // Sets the aborted status and then writes 0 to the device's progress_abort_list
            // symbol.
            if (!DfsInitProp.InitSetups[Blackboard.Properties.GetDfsType()].IsDfsInit) return;
            Blackboard.Properties.SetStatusCodeEnum(DfsInitErrorCode.DFSInitAborted);
            Blackboard.Commands.InvokeWriteToDevice(channel, "progress_abort_list", (short)0);
        }

        [RunBefore("DfsInitialization.InitializationProgress")]
        [Hidden]
        public void ProgressDfsInit(Channel channel)
        {
            // Polls only while the progress state is Started or AlmostFinish; in any other state
            // the stored progress is left as it is.
            if (Blackboard.Properties.GetProgressState() != ProgressState.Started &&
                Blackboard.Properties.GetProgressState() != ProgressState.AlmostFinish) return;
            if (!DfsInitProp.InitSetups[Blackboard.Properties.GetDfsType()].IsDfsInit) return;
            const int progress = 100;

            // InitSignalCountEnd is the total number of sequences and InitSignalCount the number
            // still to play.
            var status = Blackboard.Commands.InvokeReadFromDevice<ProgressSymbolList>(channel);
            short numberOfMls = status.InitSignalCountEnd;

            // A total of zero skips the division and reports progress 100.
            if (numberOfMls != 0)
            {
                short numberOfMlsLeft = status.InitSignalCount;
                // Progress is the completed share of sequences. With 391 in total and 100 left,
                // floor(100/391 × 100) = 25, giving 75. The result is then clamped to 0–100.
                int progress2 = 100 - (int)Math.Floor((double)numberOfMlsLeft / numberOfMls * 100);
                progress2 = Math.Max(0, Math.Min(100, progress2));


                var mlsSequenceLength = Blackboard.Properties.GetMlsSequenceLength();
                var sampleRate = Blackboard.Properties.GetSampleRate();

                // One sequence lasts length / sample rate seconds; 511 / 20000 is 0.02555 s.
                var time = (double)mlsSequenceLength / (double)sampleRate;

                // Scaled to milliseconds for the sequences still left; 100 left gives 2555 ms. The
                // value is truncated when stored as the actual noise duration.
                time = time * numberOfMlsLeft * 1000.0;
                Blackboard.Properties.SetActualNoiseDuration((int)time);
                go(progress2);
            }else{
                go(progress);
            }

            // Writes the computed progress into this module's entry. It throws if SetupDfsInit has
            // not created the dictionary and its entry.
            void go(int prog2)
            { 
                var progressModuleState = Blackboard.Properties.GetInitializationProgressModuleState();
                progressModuleState[ModuleName].Progress = prog2;
                Blackboard.Properties.SetInitializationProgressModuleState(progressModuleState);
            }
        }

        [RunAfter("DfsInitialization.ReadAccumulatedResponse")]
        [Hidden]
        public void ComputeParameters(Channel channel)
        {
            // Main post-measurement step: it reads the status, extracts and aligns the responses,
            // models them, checks the delays, evaluates the maximum stable gain per channel and
            // stores either the calibration or the error data.
            Logger.Trace($"Parameter {nameof (channel)} = {channel.Side}");

            var dfsType = Blackboard.Properties.GetDfsType();
            var initSetup = DfsInitProp.InitSetups[dfsType];
            if (!initSetup.IsDfsInit) return;

            var status = Blackboard.Commands.InvokeReadFromDevice<StatusSymbolList>(channel);

            // Must be stored before the responses are shifted, because DspDelay returns this
            // field.
            _roundTripDelay = status.InitRoundtripDelay;

            // A new modeller is built on every call, so settings from an earlier run do not carry
            // over.
            InitDfsModeler(dfsType);

            short numberOfMls = status.InitSignalCountEnd;
            _log = DfsModellerScriptWriter.GetInstance;

            if (_log.Enabled)
            {
                _log.Write("DFSType", dfsType.ToString());
                _log.Write("AutoLevel", Blackboard.Properties.GetActualAutoTerminationEnable() ? 1 : 0);
                _log.Write("Samplerate", Blackboard.Properties.GetSampleRate());
                _log.Write("Bandwidth", Blackboard.Properties.GetBandwidth());
                _log.Write("BlockSize", Blackboard.Properties.GetBlockSize());
                // This is whatever ProgressDfsInit last stored, meaning the remaining time of its
                // final poll.
                _log.Write("ActualNoiseDuration", Blackboard.Properties.GetActualNoiseDuration());
                _log.Write("version.DfsInitialization.Name", Assembly.GetExecutingAssembly().GetName().Name);
                _log.Write("version.DfsInitialization.Version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                _log.Write("version.app.name", Blackboard.Firmware.Name);
                _log.Write("HISide", channel.Side.ToString());
                _log.Write("LogTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                _log.Write("NoiseAmplitude", Blackboard.Properties.GetActualNoiseAmplitude());
                _log.Write("NoiseSeconds", Blackboard.Properties.GetNoiseDuration());
                _log.Write("VolumeRampSeconds", Blackboard.Properties.GetVolumeRamp());
                _log.Write("numberOfMLS", numberOfMls);
                _log.Write("NumberOfZeros", Blackboard.Properties.GetNumberOfZerosInModeller());
                _log.Write("NumberOfZerosCh2", Blackboard.Properties.GetNumberOfCh2ZerosInModeller());
                _log.Write("NumberOfPoles", Blackboard.Properties.GetNumberOfPolesInModeller());
                _log.Write("a_scale", Blackboard.Properties.GetAScale());
                _log.Write("c_scale", Blackboard.Properties.GetCScale());
                _log.Write("out_scale", Blackboard.Properties.GetOutScale());
                _log.Write("PeakShift", Blackboard.Properties.GetPeakShift());
                // Logs a frequency-axis expression that equals the Hz values that sF will hold
                // after the conversion below when the evaluations leave it unchanged: bin k maps
                // to k × fs / 256 Hz.
                _log.Write("f",
                           string.Format(CultureInfo.InvariantCulture, "linspace(0,{0}-1,{1})/{0}*{2}/2", MsgVectorSize, MsgVectorSize,
                                                                        Blackboard.Properties.GetSampleRate()), true);
                _log.Write("ClampSumScale", Blackboard.Properties.GetClampSumScale());
            }

            int scale = status.InitScale;
            // A zero scale means no noise was measured; the status is set and the method returns
            // before any response is extracted or modelled.
            if (scale == 0)
            {
                Blackboard.Properties.SetStatusCodeEnum(DfsInitErrorCode.DFSInitZeroNoise);
                _log.Write(DfsInitErrorCode.DFSInitZeroNoise.ToString(), 0);
                return;
            }

            // These levels and thresholds are computed only when some form of logging will record
            // them.
            if (_log.Enabled || Logger.IsDebugEnabled)
            {
                var converter = new LevelConverter(Blackboard.Properties.GetDBSPLCalibration(), Blackboard.Properties.GetDSPCalibration());
                _log.Write("ActualNoiseAmplitude", converter.todBSPL(scale));
                _log.Write("PPR_threshold_model", Blackboard.Properties.GetPeakHeadToTailRatio());
                _log.Write("NNR_threshold_model", Blackboard.Properties.GetMeanHeadToTailRatio());

                if (Blackboard.Properties.GetActualAutoTerminationEnable())
                {
                    // Thresholds as the device applies them: the model ratios plus their
                    // configured margins.
                    var initQualityThreshold = CreateInitQualityThreshold();
                    _log.Write("PPR_threshold_dsp", initQualityThreshold.PeakHeadToPeakTailRatioMeasurement);
                    _log.Write("NNR_threshold_dsp", initQualityThreshold.NoiseHeadToNoiseTailRatioMeasurement);
                    _log.Write("PPR_threshold_rampup", initQualityThreshold.PeakHeadToPeakTailRatioRampup);
                    _log.Write("NNR_threshold_rampup", initQualityThreshold.NoiseHeadToNoiseTailRatioRampup);
                    // Reads the quality the device achieved from a separate status log symbol
                    // list.
                    var initQualityAchieved = new InitQualityAchieved(Blackboard.Commands.InvokeReadFromDevice<StatusLogSymbolList>(channel).InitQualityAchieved);
                    _log.Write("ActualPPR", initQualityAchieved.PeakHeadToPeakTail);
                    _log.Write("ActualNNR", initQualityAchieved.NoiseHeadToNoiseTail);
                }
            }

            // Normalises the measured scale by 2^23; a scale of 4194304 gives 0.5. This amplitude
            // is passed to every response extraction.
            var modeleramp = scale / 8388608.0;
            _log.Write("modelerAmplitude", modeleramp);

            // 128 points from 0 to 127, multiplied by π/128, give radian frequencies from 0 up to
            // 127π/128.
            var sF = Matlab.linspace(0, MsgVectorSize - 1, MsgVectorSize);
            sF *= Math.PI / 128;

            var activeSetup = DfsInitProp.InitSetups[Blackboard.Properties.GetDfsType()];

            // The front response is always extracted, using the configured MLS length, the
            // sequence count read from the device and the normalised amplitude.
            var frontSignal = Blackboard.Properties.GetDfsInitializationFront();
            var feedbackPath = new FeedbackPath(Blackboard.Properties.GetMlsSequenceLength());
            var respFront = feedbackPath.ExtractResponse(frontSignal, numberOfMls, modeleramp);
            if (_log.Enabled)
            {
                if (!Blackboard.Properties.GetCallano())
                    if (Blackboard.Properties.GetActualAutoTerminationEnable())
                    {
                        // The device impulse response is read only for logging, and only in
                        // non-callano runs with auto termination active.
                        var r = Blackboard.Commands.InvokeReadFromDevice<ImpulseResponseList>(channel);
                        _log.Write("ImpulseResponse", r.InitImpulseResponse);
                    }
            }

            Vector rawRear;
            Vector respRear;
            // Without a rear channel an empty vector is used. PerformModeling and
            // SetMaximumStableGain treat an empty vector as "no rear".
            if (activeSetup.RearChannel != 0)
            {
                rawRear = Blackboard.Properties.GetDfsInitializationRear();
                respRear = feedbackPath.ExtractResponse(rawRear, numberOfMls, modeleramp);
            }
            else
            {
                respRear = new Vector(0);
            }

            Vector rawMie;
            Vector respMie;
            // Uses initSetup here, while the rear check uses activeSetup; both come from looking
            // up the current DFS type.
            if (initSetup.MieChannel != 0)
            {

                rawMie = Blackboard.Properties.GetDfsInitializationMie();
                respMie = feedbackPath.ExtractResponse(rawMie, numberOfMls, modeleramp);
            }
            else
            {
                respMie = new Vector(0);
            }

            // Circularly shifts every response earlier by the round-trip delay, so that the
            // modeller sees responses with the device delay removed. An empty vector is shifted as
            // well.
            respFront = Matlab.circshift(respFront, -DspDelay());
            respRear = Matlab.circshift(respRear, -DspDelay());
            respMie = Matlab.circshift(respMie, -DspDelay());

            var res = PerformModeling(respFront, respRear, respMie, out var fixedFbcFilter, out var fixedFbcFilterMie, out var bulkDelay, out var bulkDelayMie);
            Blackboard.Properties.SetStatusCodeEnum(res);
            // A disabled modeller is recorded as DFSInitSuccess, yet the branch below still takes the error
            // path because res itself is unchanged.
            var storedStatus = res == DfsInitErrorCode.DFSInitModelingDisabled ? DfsInitErrorCode.DFSInitSuccess: res;
            /* if in disable modeler then store DFSInitSuccess */
            Blackboard.Properties.SetStatusCodeEnum(storedStatus);
            // On any non-success code the maximum stable gain is estimated straight from the
            // measured, shifted responses and stored as the error data, and no calibration is
            // written.
            if (res != DfsInitErrorCode.DFSInitSuccess)
            {
                _log.Write("ErrorCode", Blackboard.Properties.GetStatusCodeEnum().ToString());
                var msg = SetMaximumStableGain(respFront, respRear, respMie);
                Blackboard.Properties.SetDfsInitDataWhenError(msg);
                return;
            }
            // Clears error data left from an earlier run once modelling has succeeded.
            Blackboard.Properties.SetDfsInitDataWhenError(null);
            // Rejects the result if any bulk delay exceeds the configured maximum (default 32).
            // The status is overwritten and no calibration is stored.
            if (Matlab.any(bulkDelay > Blackboard.Properties.GetMaxAllowableDelay()))
            {
                res = DfsInitErrorCode.DFSInitDelayTooLarge;
                _log.Write("ErrorCode", res.ToString());
                Blackboard.Properties.SetStatusCodeEnum(res);
                return;
            }

            // Denominator [1, AScale·A] and numerator OutScale·BScale·B rebuild the fitted filter
            // in floating point.
            Vector fbcA = Matlab.valcat(1, fixedFbcFilter.AScale * fixedFbcFilter.A);
            Vector fbcB = (fixedFbcFilter.OutScale * fixedFbcFilter.BScale) * fixedFbcFilter.B;
            // A unit impulse as long as the front response, so the filtered output y is the
            // model's impulse response over the same span.
            var e = new Vector(Matlab.length(respFront));
            e[0] = 1;
            Vector y = Matlab.filter(fbcB, fbcA, e);

            /* add bulk delays */

            var bulkCoeff = new Vector((int)bulkDelay[0] + 1);
            // A vector of bulkDelay[0] zeros followed by a single 1 is a pure delay; a delay of 5
            // gives [0,0,0,0,0,1], which shifts y by 5 samples.
            bulkCoeff[Matlab.length(bulkCoeff) - 1] = 1;
            y = Matlab.filter(bulkCoeff, 1, y);

            Vector evaluationOutput = null;

            // The measured response and the model response are passed through the same front
            // filter for the chosen type, so the evaluation compares like with like.
            var frontFilter = ReadFrontFilter(dfsType);
            var front = Matlab.filter(frontFilter.B, frontFilter.A, respFront);
            var modelFront = Matlab.filter(frontFilter.B, frontFilter.A, y);
            // sF is passed by reference to every evaluation, so later steps use whatever these
            // calls leave in it.
            ChannelEvaluation msgSetting = _dfsModel.EvaluateImpulseResponses(front, modelFront, ref sF, ref evaluationOutput);
            // Subtracting the added stable gain leaves the gain with the feedback system switched
            // off, as the log key names it.
            var originalMSG = msgSetting.MaximumStableGainVector - msgSetting.AddedStableGainVector;
            _log.Write("front.msg_dfs_off", originalMSG);

            _log.Write("system_calibrations", Blackboard.Properties.GetCalibration().SystemCalibration());

            ChannelEvaluation msgSettingDual = null;
            ChannelEvaluation msgSettingRear = null;

            // Rear and dual evaluation need both the C coefficients and a second bulk delay, so
            // bulkDelay must hold at least two entries when a rear channel exists.
            if (activeSetup.RearChannel != 0)
            {
                // The rear model is the front model filtered by CScale·C and then delayed by
                // bulkDelay[1] samples with the same zeros-then-one construction.
                var modelRear = Matlab.filter(fixedFbcFilter.CScale* fixedFbcFilter.C, 1, y);
                modelRear = Matlab.filter(Matlab.valcat(new Vector((int)bulkDelay[1]),1),1, modelRear);
                var fmm = Blackboard.Properties.GetZoomRearFilterCoefficients();
                // Only the first A coefficient is kept, and it is placed after a leading 1 to form
                // a first-order denominator, in the same way ReadFrontFilter builds its filters.
                var fmmCoeff = new FilterCoefficients(fmm.B, new Vector(new[] { 1.0, fmm.A.First() }));
                var dirChainResponses = Blackboard.Properties.GetDirectionalityCalibrationData().FixedDirectionalityPinnaRestorationTwoMicsImpulses();
                
                _log.Write("FmmA", fmmCoeff.A);
                _log.Write("FmmB", fmmCoeff.B);

                Logger.Debug("Keys " + string.Join(", ", dirChainResponses.Keys));
                Logger.Debug("Med Keys " + string.Join(", ", dirChainResponses[ChainResponseBassBoostLevel.Med].Keys));
                Logger.Debug($"Length {dirChainResponses[ChainResponseBassBoostLevel.Med][ChainResponseInputMode.Front].Length}");
                _log.Write("FrontPinnaTwoMicsResponse", dirChainResponses[ChainResponseBassBoostLevel.Med][ChainResponseInputMode.Front]);
                _log.Write("RearPinnaTwoMicsResponse", dirChainResponses[ChainResponseBassBoostLevel.Med][ChainResponseInputMode.Rear]);

                // The front path here uses the Recommended front filter whatever the actual DFS
                // type, together with the medium bass-boost chain responses.
                var dualResponses = ExtractDualResponses(
                    respFront,
                    y,
                    respRear,
                    modelRear,
                    ReadFrontFilter(DfsType.Recommended),
                    fmmCoeff,
                    dirChainResponses[ChainResponseBassBoostLevel.Med]);

                // The rear and dual evaluations both write into evaluationOutput; only the
                // returned ChannelEvaluation objects are used afterwards.
                msgSettingRear = _dfsModel.EvaluateImpulseResponses(respRear, modelRear, ref sF, ref evaluationOutput);
                msgSettingDual = _dfsModel.EvaluateImpulseResponses(dualResponses.dual, dualResponses.modelDual, ref sF, ref evaluationOutput);
            }
            
            ChannelEvaluation msgSettingMie = null;
            // Rebuilds the Mie model impulse response from the merged Mie coefficients and
            // bulkDelayMie[0], in the same way as the front path.
            if (activeSetup.MieChannel != 0)
            {
                var mieA2 = Matlab.valcat(1, fixedFbcFilter.AScaleMie * fixedFbcFilter.AMie);
                Vector mieB2 = (fixedFbcFilter.OutScale * fixedFbcFilter.BScaleMie) * fixedFbcFilter.BMie;

                var e3 = new Vector(Matlab.length(respMie));
                e3[0] = 1;
                Vector yMie3 = Matlab.filter(mieB2, mieA2, e3);

                /* add bulk delays */

                var bulkCoeffMie2 = new Vector((int)bulkDelayMie[0] + 1);
                bulkCoeffMie2[Matlab.length(bulkCoeffMie2) - 1] = 1;
                yMie3 = Matlab.filter(bulkCoeffMie2, 1, yMie3);
                Vector modelMieResponse;
                Vector mieEvaluationOutput = null;

                var sCompFir = Blackboard.Properties.GetSCompFilterCoefficients();
                // respMie is replaced by its filtered version, so the measured and the model Mie
                // responses pass through the same FIR before evaluation.
                respMie = Matlab.filter(sCompFir.B, 1, respMie);
                modelMieResponse = Matlab.filter(sCompFir.B, 1, yMie3);
                msgSettingMie = _dfsModel.EvaluateImpulseResponses(respMie, modelMieResponse, ref sF, ref mieEvaluationOutput);
                _log.Write("sCompMie", sCompFir);
            }

            _log.Write("ErrorCode", Blackboard.Properties.GetStatusCodeEnum().ToString());

            // Converts sF from radians per sample to Hz: multiplying by fs/(2π) turns bin k of
            // π/128 spacing into k × fs/256 Hz.
            sF *= Blackboard.Properties.GetSampleRate()/2.0/Math.PI;
         

            // Telecoil results carry only the front coefficients and the omni gain; the method
            // returns before the rear and Mie parts are considered.
            if (dfsType == DfsType.TypeTeleCoil)
            {
                var msg = new TelecoilCalibration
                {
                    Mode = Blackboard.Properties.GetDfsType(),
                    SampleRate = Blackboard.Properties.GetSampleRate(),
                    Bandwidth = Blackboard.Properties.GetBandwidth(),
                    CoefficientsA = fixedFbcFilter.A,
                    CoefficientsB = fixedFbcFilter.B,
                    BulkDelays = bulkDelay,
                    ScaleA = fixedFbcFilter.AScale,
                    ScaleB = fixedFbcFilter.BScale,
                    ScaleOut = fixedFbcFilter.OutScale,
                    MaximumStableGainOmni = MaximumStableGainLimiting(sF, originalMSG)
                };

                Blackboard.Properties.SetTelecoilInitData(msg);

                return;
            }

            // Every gain curve below passes through MaximumStableGainLimiting, so the stored
            // values match what a reloaded calibration holds.
            var dfsCalibration = new DfsCalibration
            {
                Mode = Blackboard.Properties.GetDfsType(),
                SampleRate = Blackboard.Properties.GetSampleRate(),
                Bandwidth = Blackboard.Properties.GetBandwidth(),
                CoefficientsA = fixedFbcFilter.A,
                CoefficientsB = fixedFbcFilter.B,
                CoefficientsC = fixedFbcFilter.C,
                BulkDelays = bulkDelay,
                ScaleA = fixedFbcFilter.AScale,
                ScaleB = fixedFbcFilter.BScale,
                ScaleC = fixedFbcFilter.CScale,
                ScaleOut = fixedFbcFilter.OutScale,
                MaximumStableGainOmni = MaximumStableGainLimiting(sF, originalMSG)
            };

            // The dual gain is filled in only when the rear branch ran; msgSettingRear is non-null
            // in exactly the same case.
            if (msgSettingDual != null)
            {
                var msgSettingRearMSG = msgSettingRear.MaximumStableGainVector - msgSettingRear.AddedStableGainVector;
                var msgSettingDualMSG = msgSettingDual.MaximumStableGainVector - msgSettingDual.AddedStableGainVector;
                _log.Write("dual.msg_dfs_off", msgSettingDualMSG);
                _log.Write("rear.msg_dfs_off", msgSettingRearMSG);
                dfsCalibration.MaximumStableGainDual = MaximumStableGainLimiting(sF, msgSettingDualMSG);
            }

            // The Mie coefficients are read from the separate Mie filter object rather than from
            // the merged fields.
            if (msgSettingMie != null)
            {
                dfsCalibration.CoefficientsAMie = fixedFbcFilterMie.A;
                dfsCalibration.CoefficientsBMie = fixedFbcFilterMie.B;
                dfsCalibration.BulkDelaysMie = bulkDelayMie;
                dfsCalibration.ScaleAMie = fixedFbcFilterMie.AScale;
                dfsCalibration.ScaleBMie = fixedFbcFilterMie.BScale;
                var msgSettingInMieMSG = msgSettingMie.MaximumStableGainVector - msgSettingMie.AddedStableGainVector;
                _log.Write("mie.msg_dfs_off", msgSettingInMieMSG);
                dfsCalibration.MaximumStableGainMie = MaximumStableGainLimiting(sF, msgSettingInMieMSG);
            }

            // The success path ends by storing the calibration; the telecoil path has already
            // returned with its own data.
            Blackboard.Properties.SetDfsInitData(dfsCalibration);
        }

        // Wraps the curve in a temporary DfsCalibration and passes it through Serialization and
        // DeSerialization twice. The curve that comes back is the one a stored and reloaded
        // calibration would hold.
        private static Curve MaximumStableGainLimiting(Vector frequency, Vector msg)
        {
            var dfsCalibration1 = new DfsCalibration()
            {
                MaximumStableGainOmni = CurveHelper.CreateCurve(frequency, msg)
            };
            var data = dfsCalibration1.Serialization();

            // The first round trip's result replaces the original curve, so the second trip starts
            // from already reloaded data.
            var dfsCalibration2 = dfsCalibration1.DeSerialization(data);
            dfsCalibration1.MaximumStableGainOmni = dfsCalibration2.MaximumStableGainOmni;
    
            data = dfsCalibration1.Serialization();
            dfsCalibration2 = dfsCalibration1.DeSerialization(data);

            return dfsCalibration2.MaximumStableGainOmni;
        }

        // Returns the front-path filter for a DFS type. Each filter is built from the stored B
        // coefficients and a denominator made of 1 followed by the first stored A coefficient.
        public FilterCoefficients ReadFrontFilter(DfsType dfsType)
        {
            FilterCoefficients fmmCoRaw, fmmCo;
            // Telecoil uses its own FMM coefficients, with no production gain applied.
            if (dfsType == DfsType.TypeTeleCoil)
            {
                fmmCoRaw = Blackboard.Properties.GetTelecoilFmmFilterCoefficients();
                fmmCo = new FilterCoefficients(fmmCoRaw.B, new Vector(new[] { 1.0, fmmCoRaw.A.First() }));
                _log.Write("TeleCoilFmm.A", fmmCo.A);
                _log.Write("TeleCoilFmm.B", fmmCo.B);
                return fmmCo;
            }

            var frmCoRaw = Blackboard.Properties.GetFrmFilterCoefficients();
            fmmCo = new FilterCoefficients(frmCoRaw.B, new Vector(new[] { 1.0, frmCoRaw.A.First() }));

            _log.Write("FrmA", fmmCo.A);
            _log.Write("FrmB", fmmCo.B);

            var inputCalibrationProductionOffset = Blackboard.Properties.GetInputCalibrationProductionOffset();
            _log.Write("InputCalibrationProductionOffset", inputCalibrationProductionOffset);

            // Turns the production offset in dB into a linear gain: 6 dB gives about 1.995 and −6
            // dB about 0.501.
            var frmGain = Math.Pow(10, inputCalibrationProductionOffset / 20.0);
            // Only the numerator is scaled, which scales the filter's whole response by frmGain.
            return new FilterCoefficients(fmmCo.B * frmGain, fmmCo.A);
        }



        // Builds the measured and the modelled dual-microphone responses. Each front response
        // passes through frontFilter and then the Front chain impulse; each rear response passes
        // through rearFilter and then the Rear chain impulse. The front and rear results are then
        // summed.
        public static (Vector dual, Vector modelDual) ExtractDualResponses(Vector initializationResponseFront, 
            Vector modeledRespFront,
            Vector initializationResponseRear, 
            Vector modeledRespRear, 
            FilterCoefficients frontFilter,
            FilterCoefficients rearFilter,
            ChainResponses afgcDirChainResponses)
        {
            // The chain response stored under Front is applied to the front-path signals and the
            // one under Rear to the rear-path signals.
            var afgc1StageTestRefFrontFb = afgcDirChainResponses[ChainResponseInputMode.Front];
            var afgc1StageTestRefFrontIn = afgcDirChainResponses[ChainResponseInputMode.Rear];

            // The first and fourth vectors here are the filtered model responses; the second and
            // third are the filtered measured responses.
            var initRespFrmFiltered = Matlab.filter(frontFilter.B, frontFilter.A, modeledRespFront);
            var msgInitRespFcFrmFiltered = Matlab.filter(frontFilter.B, frontFilter.A, initializationResponseFront);
            var msgInitRespCcFrmFiltered = Matlab.filter(rearFilter.B, rearFilter.A, initializationResponseRear);
            var initRespFcFrmFiltered = Matlab.filter(rearFilter.B, rearFilter.A, modeledRespRear);

            var msgRespDualForw1 = Matlab.filter(afgc1StageTestRefFrontFb, 1.0, msgInitRespFcFrmFiltered);
            var respDualForw1 = Matlab.filter(afgc1StageTestRefFrontFb, 1.0, initRespFrmFiltered);
            var msgRespDualRev1 = Matlab.filter(afgc1StageTestRefFrontIn, 1.0, msgInitRespCcFrmFiltered);
            var respDualRev1 = Matlab.filter(afgc1StageTestRefFrontIn, 1.0, initRespFcFrmFiltered);

            // Measured parts are summed into the first tuple element, and model parts into the
            // second.
            var msgRespDual = msgRespDualForw1 + msgRespDualRev1;
            var respDual = respDualForw1 + respDualRev1;

            return (msgRespDual, respDual);
        }

        // Error-path estimate of the maximum stable gain, computed directly from measured
        // responses without a fitted model. It updates the existing DfsInitData calibration and
        // returns it, with the mode, sample rate and bandwidth set to the current values.
        public DfsCalibration SetMaximumStableGain(Vector front, Vector rear, Vector mie)
        {
            int nbins = _dfsModel.Nbins;
            // Nbins points spaced π/Nbins apart; this needs the modeller created by
            // InitDfsModeler.
            var w = Matlab.linspace(0, nbins - 1, nbins);
            w *= Math.PI / nbins;
            // The same grid in Hz; bin k maps to k × fs / (2·Nbins).
            var f = w * (Blackboard.Properties.GetSampleRate() / 2.0 / Math.PI);
            var dfsCalibration = Blackboard.Properties.GetDfsInitData();

            // An empty front response leaves the existing omni curve unchanged, and the same holds
            // for the rear and Mie blocks below.
            if (front.Length > 0)
            {
                var res0 = ReadFrontFilter(DfsType.Recommended);
                var filtered = Matlab.filter(res0.B, res0.A, front);
                var s = Matlab.freqz(filtered, 1, w);
                // The maximum stable gain is the inverse of the response magnitude in dB: |H| =
                // 0.1 gives 20 dB and |H| = 1 gives 0 dB.
                var msg = (-20 * Matlab.log10(Matlab.abs(s)));
        
                dfsCalibration.MaximumStableGainOmni = CurveHelper.CreateCurve(f, msg);
            }

            if (rear.Length > 0)
            {
                var fmm = Blackboard.Properties.GetZoomRearFilterCoefficients();
                var zoomRearFilterResponses = new FilterCoefficients(fmm.B, new Vector(new[] { 1.0, fmm.A.First() }));
                var dirChainResponses = Blackboard.Properties.GetDirectionalityCalibrationData()
                    .FixedDirectionalityPinnaRestorationTwoMicsImpulses();
                // With no model available, the measured responses are passed in the model slots as
                // well, and only the measured dual result is used.
                var dual = ExtractDualResponses(
                    front,
                    front,
                    rear,
                    rear,
                    ReadFrontFilter(DfsType.Recommended),
                    zoomRearFilterResponses,
                    dirChainResponses[ChainResponseBassBoostLevel.Med]);

                // Unlike the front block, the dual response is not filtered again before freqz,
                // because ExtractDualResponses has already applied both filters.
                var s = Matlab.freqz(dual.dual, 1, w);
                var msg = (-20 * Matlab.log10(Matlab.abs(s)));
                dfsCalibration.MaximumStableGainDual = CurveHelper.CreateCurve(f, msg);
            }

            // The Mie channel uses the sComp FIR as its only filter before the frequency response
            // is taken.
            if (mie.Length > 0)
            {
                var sCompFir = Blackboard.Properties.GetSCompFilterCoefficients();
                var filtered = Matlab.filter(sCompFir.B, 1, mie);
                var s = Matlab.freqz(filtered, 1, w);
                var msg = (-20 * Matlab.log10(Matlab.abs(s)));
                dfsCalibration.MaximumStableGainMie = CurveHelper.CreateCurve(f, msg);
            }

            // Written last, so the returned calibration always reflects the current type, rate and
            // bandwidth even when no response was present.
            dfsCalibration.Mode = Blackboard.Properties.GetDfsType();
            dfsCalibration.SampleRate = Blackboard.Properties.GetSampleRate();
            dfsCalibration.Bandwidth = Blackboard.Properties.GetBandwidth();
            return dfsCalibration;
        }
        
        // Device-side quality thresholds. The measurement ratios are the model ratios plus their
        // margins; for example, a peak ratio of 20 with the default margin of 2 gives 22. The
        // ramp-up values are copied unchanged.
        private InitQualityThreshold CreateInitQualityThreshold()
        {
            var initQualityThreshold = new InitQualityThreshold
            {
                PeakHeadToPeakTailRatioRampup = Blackboard.Properties.GetPeakHeadToPeakTailRatioRampUp(),
                PeakHeadToPeakTailRatioMeasurement = Blackboard.Properties.GetPeakHeadToTailRatio() + Blackboard.Properties.GetPeakHeadToPeakTailRatioMargin(),
                NoiseHeadToNoiseTailRatioRampup = Blackboard.Properties.GetNoiseHeadToNoiseTailRatioRampUp(),
                NoiseHeadToNoiseTailRatioMeasurement = Blackboard.Properties.GetMeanHeadToTailRatio() + Blackboard.Properties.GetNoiseHeadToNoiseTailRatioMargin()
            };
            return initQualityThreshold;
        }

        private void InitDfsModeler(DfsType dfsType)
        {
            // Each assignment's value is also written to the log, so the logged settings are
            // exactly the ones the modeller receives.
            _dfsModel = new DfsModeller2();
            _log.Write("MaxAbsFxpPole", _dfsModel.MaxAbsFxpPole = Blackboard.Properties.GetMaxAbsFxpPole());
            _log.Write("MaxAbsPole", _dfsModel.MaxAbsPole = Blackboard.Properties.GetMaxAbsPole());
            _log.Write("MeanHeadToTailRatio", _dfsModel.MeanHeadToTailRatio = Blackboard.Properties.GetMeanHeadToTailRatio());
            _log.Write("PeakHeadToTailRatio", _dfsModel.PeakHeadToTailRatio = Blackboard.Properties.GetPeakHeadToTailRatio());
            _log.Write("MeanHeadToTailRatioForBteMicsInMieSetup", _dfsModel.MeanHeadToTailRatioForBteMicsInMieSetup = Blackboard.Properties.GetMeanHeadToTailRatioForBteMicsInMieSetup());
            _log.Write("PeakHeadToTailRatioForBteMicsInMieSetup", _dfsModel.PeakHeadToTailRatioForBteMicsInMieSetup = Blackboard.Properties.GetPeakHeadToTailRatioForBteMicsInMieSetup());
            _log.Write("MaxFailToFinalize", _dfsModel.MaxFailToFinalize = Blackboard.Properties.GetMaxFailToFinalize());
            _log.Write("MaxIterToFinalize", _dfsModel.MaxIterToFinalize = Blackboard.Properties.GetMaxIterToFinalize());
            _log.Write("BulkDelayMaxSearchRange", _dfsModel.BulkDelayMaxSearchRange = Blackboard.Properties.GetBulkDelayMaxSearchRange());
            _log.Write("BulkDelayMinSearchRange", _dfsModel.BulkDelayMinSearchRange = Blackboard.Properties.GetBulkDelayMinSearchRange());
            _log.Write("TolToFinalize", _dfsModel.TolToFinalize = Blackboard.Properties.GetTolToFinalize());
            _log.Write("UseResponseMagnitudeWeighting", _dfsModel.UseResponseMagnitudeWeighting = Blackboard.Properties.GetUseResponseMagnitudeWeighting());
            _log.Write("FinalizeSolution", _dfsModel.FinalizeSolution = Blackboard.Properties.GetFinalizeSolution());
            _log.Write("GnFinalizeSolution", _dfsModel.GnFinalizeSolution = Blackboard.Properties.GetGnFinalizeSolution());
            _log.Write("RetryBestUnstable", _dfsModel.RetryBestUnstable = Blackboard.Properties.GetRetryBestUnstable());
            _log.Write("RetryAdjacentBulkdelays", _dfsModel.RetryAdjacentBulkdelays = Blackboard.Properties.GetRetryAdjacentBulkDelays());
            _log.Write("ApplyCosineWindows", _dfsModel.ApplyCosineWindows = Blackboard.Properties.GetApplyCosineWindows());
            _log.Write("WindowRespReduction", _dfsModel.WindowRespReduction = Blackboard.Properties.GetWindowRespReduction());
            _log.Write("DcZeroExcludedInResponse", _dfsModel.DcZeroExcludedInResponse = Blackboard.Properties.GetDcZeroExcludedInResponse());
            // Only the cosine-window limits depend on the DFS type passed in.
            _log.Write("LFCosineWindowFMax", _dfsModel.LFCosineWindowFMax = Blackboard.Properties.GetLowFreqCosineWindowFreqMax(dfsType));
            _log.Write("LFCosineWindowFMin", _dfsModel.LFCosineWindowFMin = Blackboard.Properties.GetLowFreqCosineWindowFreqMin(dfsType));
            _log.Write("HFCosineWindowFMax", _dfsModel.HFCosineWindowFMax = Blackboard.Properties.GetHighFreqCosineWindowFreqMax(dfsType));
            _log.Write("HFCosineWindowFMin", _dfsModel.HFCosineWindowFMin = Blackboard.Properties.GetHighFreqCosineWindowFreqMin(dfsType));
            _dfsModel.SampleRate = Blackboard.Properties.GetSampleRate();
            // The shaping-filter flag is logged under the key "ApplyAntiAliasing".
            _log.Write("ApplyAntiAliasing", _dfsModel.ApplyShapingFilter = Blackboard.Properties.GetApplyAntiAliasing());
            var audioBandwidth = Blackboard.Properties.GetAudioBandwidth();
            // First takes the first shaping filter that matches the audio bandwidth and throws if
            // there is none.
            _dfsModel.ShapingFilterCoefficients = Blackboard.Properties.GetShapingFilter().First(s => s.Bandwidth == audioBandwidth);
            _log.Write("AntiAliasingCoefficients.a", _dfsModel.ShapingFilterCoefficients.A.Coefficients);
            _log.Write("AntiAliasingCoefficients.b", _dfsModel.ShapingFilterCoefficients.B.Coefficients);
            _log.Write("AntiAliasingOutScale", _dfsModel.ShapingFilterCoefficients.ScalingOut);
            _log.Write("ApplyInsertionGain", _dfsModel.ApplyInsertionGain = Blackboard.Properties.GetApplyInsertionGain());
            _log.Write("OpenEarGainCompensation", _dfsModel.OpenEarGainCompensation = Blackboard.Properties.GetOpenEarGainCompensation());
            _log.Write("OpenEarGain", _dfsModel.OpenEarGain = Blackboard.Properties.GetOpenEarGain().Pairs);
            // Nbins also sets the frequency grid that SetMaximumStableGain builds.
            _log.Write("NBins", _dfsModel.Nbins = Blackboard.Properties.GetNBins());
            _log.Write("ApplyBoostGain", _dfsModel.ApplyBoostGain = Blackboard.Properties.GetApplyBoostGain());
            _log.Write("BoostLevel", _dfsModel.BoostLevel = Blackboard.Properties.GetBoostLevel());
            _log.Write("BoostMax", _dfsModel.BoostMax = Blackboard.Properties.GetBoostMax());
            _log.Write("BoostNorm", _dfsModel.BoostNorm = Blackboard.Properties.GetBoostNorm());
            _dfsModel.DFSType = Blackboard.Properties.GetDfsType();
        }
    }
}
