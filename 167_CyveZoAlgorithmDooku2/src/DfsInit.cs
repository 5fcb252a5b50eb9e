/*
 * Measures the feedback path of one device channel and turns the measured responses into a fixed
 * feedback-correction filter and maximum-stable-gain curves. Static validators and property
 * transformations check or derive configuration values: even modeller orders, allowed sequence
 * lengths, a clamped noise amplitude, the sequence count and the autolevel flag. SetupDfsInit
 * writes a short-valued parameter list to the device, ProgressDfsInit polls the device counters
 * and AbortDfsInit writes an abort. ComputeParameters reads the status and the measured responses,
 * builds the modeller, fits the filter through PerformModeling and stores either a calibration or
 * error-case gain data. _roundTripDelay and _dfsModel are set inside ComputeParameters, so
 * PerformModeling and SetMaximumStableGain depend on that call having run first. Intermediate
 * values are written throughout to a shared script log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using MPatosk = CyveZo.Ratatosk.Product.PropertyAttribute;
using FeedbackPath = CyveZo.Algorithm.Dooku3.FeedbackPath;

namespace CyveZo.Algorithm.Dooku2
{
    // Declares the blackboard properties this component uses, with their bounds and defaults. The
    // out parameters of the static transformations below are named after the NumberOfMls,
    // DBSPLCalibration and MaxAllowableCalibrationCurve entries. The three modeller-order entries
    // are further limited to even values by the validators.
    [MPatosk("DfsInitializationMinimumTimeForAutolevel", typeof(int), FromConfiguration = true, MinValue = 1, MaxValue = 10, DefaultValue = 1)]
    [MPatosk("DfsInitializationMinimumNoiseAmplitude", typeof(int), FromConfiguration = true, MinValue = 0, MaxValue = 132, DefaultValue = 70)]
    [MPatosk("DfsInitializationPeakHeadToPeakTailRatioRampUp", typeof(double), FromConfiguration = true, MinValue = 0, MaxValue = 100, DefaultValue = 25)]
    [MPatosk("DfsInitializationNoiseHeadToNoiseTailRatioRampUp", typeof(double), FromConfiguration = true, MinValue = 0, MaxValue = 100, DefaultValue = 20)]
    [MPatosk("DfsInitializationPeakHeadToPeakTailRatioMargin", typeof(double), FromConfiguration = true, MinValue = 0, MaxValue = 100, DefaultValue = 2)]
    [MPatosk("DfsInitializationNoiseHeadToNoiseTailRatioMargin", typeof(double), FromConfiguration = true, MinValue = 0, MaxValue = 100, DefaultValue = 2)]
    [MPatosk("DfsInitializationNumberOfZerosInModeller", typeof(int), IsShared = true, FromConfiguration = true, MinValue = 4, MaxValue = 16, DefaultValue = 12)]
    [MPatosk("DfsInitializationNumberOfPolesInModeller", typeof(int), IsShared = true, FromConfiguration = true, MinValue = 4, MaxValue = 16, DefaultValue = 12)]
    [MPatosk("DfsInitializationNumberOfCh2ZerosInModeller", typeof(int), IsShared = true, FromConfiguration = true, MinValue = 4, MaxValue = 16, DefaultValue = 12)]
    [MPatosk("DfsInitializationMaximumDelayModeller", typeof(int), FromConfiguration = true, MinValue = 0, MaxValue = 32, DefaultValue = 16)]
    [MPatosk("DfsInitializationDSPCalibration", typeof(int), FromConfiguration = true, MinValue = 0, MaxValue = 256000000, DefaultValue = 524288)]
    [MPatosk("DfsInitializationMaxAllowableDelay", typeof(int), FromConfiguration = true, MinValue = 0, MaxValue = 32, DefaultValue = 32)]
    [MPatosk("DfsInitialization.MaxAllowableCalibrationCurve", typeof(Curve), IsVisibleOn = "*", CustomSerializerType = typeof(CurveSerializer), DefaultValue = null)]
    [MPatosk("DfsInitializationMaxAllowableCalibrationFrequency", typeof(int[]), DefaultValue = "{125,160,200,250,315,400,500,630,800,1000,1250,1600,2000,2500,3150,4000,5000,6300,8000}")]
    [MPatosk("DfsInitializationMaxAllowableCalibrationMeasurePoint", typeof(double), FromConfiguration = true, DefaultValue = 2000.0)]
    [MPatosk("DfsInitializationAScale", typeof(int), FromConfiguration = true, DefaultValue = 8)]
    [MPatosk("DfsInitializationCScale", typeof(int), FromConfiguration = true, DefaultValue = 2)]
    [MPatosk("DfsInitializationOutScale", typeof(int), FromConfiguration = true, DefaultValue = 8)]
    [MPatosk("DfsInitializationUpdatedTelecoilDfsData", typeof(bool), DefaultValue = true, IsShared = true)]
    [MPatosk("DfsInitializationShapingFilterEnable", typeof(bool), FromConfiguration = true, DefaultValue = false)]
    [MPatosk("DfsInitializationCallano", typeof(bool), FromConfiguration = true, DefaultValue = false)]
    [MPatosk("DfsInitializationMlsSequenceLength", typeof(short), FromConfiguration = true, DefaultValue = (short)511,
        Description = "The MLS sequence length")]
    [MPatosk("DisableDfsModelerDirCal", typeof(bool), FromConfiguration = true, DefaultValue = false)]
    [MPatosk("DfsInitializationNumberOfMls", typeof(int))]
    [MPatosk("DfsInitializationDBSPLCalibration", typeof(int))]
    [MPatosk("DfsInitializationStartTime", typeof(DateTime))]
    [MPatosk("DfsInitializationActualNoiseDuration", typeof(int))]
    [MPatosk("DfsInitializationFrmEnabled", typeof(bool), DefaultValue = false)]
    [HasManualStateMaintenance]
    public class DfsInit : BlackboardComponent
    {
        // Size of the frequency grid used when evaluating responses. The grid holds k*pi/128 for k
        // = 0..127 in radians per sample, which ComputeParameters later scales to Hz. At 16000 Hz
        // that gives a 62.5 Hz step, ending at 7937.5 Hz.
        private const short MsgVectorSize = 128;
        // Used both as the log structure name and as the key of this module's entry in the
        // initialization progress dictionary.
        private const string ModuleName = "DFSInit";
        // Set from the device's "init_roundtrip_delay" status in ComputeParameters. The front,
        // rear and mie responses are circularly shifted left by this many samples before
        // modelling, and it is logged as "offset".
        private short _roundTripDelay;
        // Shared log writer. It is fetched again in SetupDfsInit and ComputeParameters, so every
        // entry point writes through the current instance.
        private MatlabScriptWriter _log;
        // Created fresh by InitDfsModeler on every ComputeParameters run. It must be set before
        // PerformModeling (fitting) or SetMaximumStableGain (Nbins) dereference it.
        private DfsModeller2 _dfsModel;

        // Supplies the round-trip delay as an int for the circshift calls in ComputeParameters.
        private int DspDelay() { return _roundTripDelay; }

        public DfsInit()
        {
            // Writes a structure header named after the module; SetupDfsInit does the same again
            // when a run starts.
            _log = DfsModellerScriptWriter.GetInstance;
            _log.StructureHeader(ModuleName);
        }

        // Stores and logs the measured responses, then fits the two-channel model and, when the
        // setup has a mie channel, a separate mie model. It returns the first failure code it
        // meets. On success, the mie coefficients are merged into the main filter and that filter
        // is stored on the blackboard. Every out value is null unless the front fit succeeds.
        // bulkDelayMie and fixedFbcFilterMie stay null when no mie fit runs. Returns NoError,
        // ModellerNotNeeded, ModellerError, or whatever code the modeller puts in its exception
        // data.
        private DfsInitErrorCode PerformModeling(Vector respFront, Vector respRear, Vector respMie,
            out FixedFeedbackCorrectionFilter fixedFbcFilter,
            out FixedFeedbackCorrectionFilter fixedFbcFilterMie,
            out Vector bulkDelays,
            out Vector bulkDelayMie)
        {
            var ascale = Blackboard.Properties.GetAScale();
            var cscale = Blackboard.Properties.GetCScale();
            var outscale = Blackboard.Properties.GetOutScale();
            // Either of these two flags short-circuits fitting further down, after the responses
            // have been stored and logged.
            var deviceLoadDisableDirCal = Blackboard.Properties.GetDisableDfsModelerDirCal();
            var deviceLoadDisablePrevCoef = Blackboard.Properties.GetDisableDfsModelerAfxdfs();

            // The front response is always stored. Rear and mie are stored only when present.
            Blackboard.Properties.SetInitRespFront(respFront);
            _log.Write("init_resp_front", respFront);
            // ComputeParameters passes a zero-length rear vector when the setup has no rear
            // channel, so this test separates single- from two-channel setups.
            if(!Matlab.isempty(respRear))
            {
                Blackboard.Properties.SetInitRespRear(respRear);
                _log.Write("init_resp_rear", respRear);
                // The mie response is stored only inside the rear branch, so a setup with a mie
                // channel but an empty rear response never stores it.
                if (DfsInitProp.InitSetups[Blackboard.Properties.GetDfsType()].MieChannel != 0)
                {
                    Blackboard.Properties.SetInitRespMie(respMie);
                    _log.Write("init_resp_mie", respMie);
                }
            }

            // Timing starts after storage and logging, so the logged "modelingtime" covers both
            // the main and the mie fit.
            var startTime = DateTime.Now;
            // All out parameters are set to null here, so that every early return below leaves
            // them defined.
            int[] InitBulkDelays = null;
            fixedFbcFilter = null;
            bulkDelays = null;
            int[] InitBulkDelaysMie = null;
            fixedFbcFilterMie = null;
            bulkDelayMie = null;

            // ComputeParameters later maps ModellerNotNeeded to a NoError status. It still takes
            // its error branch, though, and computes gain curves from the measured responses
            // instead of from a model.
            if (deviceLoadDisableDirCal || deviceLoadDisablePrevCoef)
            {
                return DfsInitErrorCode.ModellerNotNeeded;
            }

            try
            {
                // The scale arguments go to the modeller in the order ascale, outscale, cscale,
                // which differs from the order they are read above. The channel-two zero count
                // comes before the front zero and pole counts.
                _dfsModel.fit_afx_2chff(respFront, respRear,
                    Blackboard.Properties.GetNumberOfCh2ZerosInModeller(),
                    Blackboard.Properties.GetNumberOfZerosInModeller(),
                    Blackboard.Properties.GetNumberOfPolesInModeller(),
                    ascale, outscale, cscale, out fixedFbcFilter, out InitBulkDelays);
            }
            catch (DfsModellerException e)
            {
                // The modeller reports its failure reason as a "StatusCode" entry in the exception
                // data, cast straight to DfsInitErrorCode. When there is no such entry, the failure
                // is reported as ModellerError.
                foreach (var messageCode in e.Data.Cast<DictionaryEntry>().Where(de => (string)de.Key == "StatusCode"))
                {
                    // The first "StatusCode" entry wins. Its value must be boxed as
                    // DfsInitErrorCode or its underlying integer type for this unboxing cast to
                    // succeed.
                    return (DfsInitErrorCode)messageCode.Value;
                }
                return DfsInitErrorCode.ModellerError;
            }
            catch (Exception e)
            {
                // Any other exception is logged with its message and stack trace, and then
                // reported as a generic modeller error.
                _log.Write("Error", e.Message);
                _log.Write("ErrorStackTrace", e.StackTrace);
                return DfsInitErrorCode.ModellerError;
            }

            // The mie fit reuses the zero and pole counts of the front fit but takes no
            // channel-two zero count and no C scale.
            if(DfsInitProp.InitSetups[Blackboard.Properties.GetDfsType()].MieChannel != 0)
            {
                try
                {
                    _dfsModel.fit_afx_2chff_mie(respMie,
                    Blackboard.Properties.GetNumberOfZerosInModeller(),
                    Blackboard.Properties.GetNumberOfPolesInModeller(),
                    ascale, outscale, out fixedFbcFilterMie,out InitBulkDelaysMie);
                }
                catch (DfsModellerException e)
                {
                    // Same status mapping as the front fit. Here a DfsModellerException is not
                    // logged at all.
                    foreach (var messageCode in e.Data.Cast<DictionaryEntry>().Where(de => (string)de.Key == "StatusCode"))
                    {
                        return (DfsInitErrorCode)messageCode.Value;
                    }
                    return DfsInitErrorCode.ModellerError;
                }
                catch (Exception e)
                {
                    // The "Mie" suffix keeps these log keys apart from those of a front-fit
                    // failure.
                    _log.Write("ErrorMie", e.Message);
                    _log.Write("ErrorStackTraceMie", e.StackTrace);
                    return DfsInitErrorCode.ModellerError;
                }
            }

            Double duration = DateTime.Now.Subtract(startTime).TotalMilliseconds;

            // The modeller returns delays as int[]; they are converted to a Vector for the
            // blackboard and for the bulk-delay limit check in ComputeParameters.
            bulkDelays = InitBulkDelays.ToVector();
            _log.Write("offset", _roundTripDelay);
            _log.Write("modelingtime", Math.Round(duration));
            _log.Write("bulkdelays", bulkDelays);
            _log.Write("fixed_fbc_filter.a", fixedFbcFilter.A);
            _log.Write("fixed_fbc_filter.a_scale", fixedFbcFilter.AScale);
            _log.Write("fixed_fbc_filter.b", fixedFbcFilter.B);
            _log.Write("fixed_fbc_filter.b_scale", fixedFbcFilter.BScale);
            // The C coefficients and their scale are logged only when a rear response was given.
            if (!Matlab.isempty(respRear))
            {
                _log.Write("fixed_fbc_filter.c", fixedFbcFilter.C);
                _log.Write("fixed_fbc_filter.c_scale", fixedFbcFilter.CScale);
            }
            _log.Write("fixed_fbc_filter.out_scale", fixedFbcFilter.OutScale);

            // The mie A/B coefficients and scales are copied onto the main filter object, so the
            // single filter stored below carries both sets. The separate mie filter is still
            // returned to the caller.
            if (fixedFbcFilterMie != null)
            {
                fixedFbcFilter.BMie = fixedFbcFilterMie.B;
                fixedFbcFilter.BScaleMie = fixedFbcFilterMie.BScale;
                fixedFbcFilter.AMie = fixedFbcFilterMie.A;
                fixedFbcFilter.AScaleMie = fixedFbcFilterMie.AScale;
                bulkDelayMie = InitBulkDelaysMie.ToVector();
                _log.Write("bulkdelays_mie", bulkDelayMie);
                _log.Write("fixed_fbc_filter.a_scale_mie", fixedFbcFilter.AScaleMie);
                _log.Write("fixed_fbc_filter.a_mie", fixedFbcFilter.AMie);
                _log.Write("fixed_fbc_filter.b_scale_mie", fixedFbcFilter.BScaleMie);
                _log.Write("fixed_fbc_filter.b_mie", fixedFbcFilter.BMie);
            }

            // The filter is stored only on the NoError path. Every earlier return leaves the
            // previous blackboard value in place.
            Blackboard.Properties.SetFixedFbcFilter(fixedFbcFilter);
           
            return DfsInitErrorCode.NoError;
        }

        // Rejects odd counts: 12 passes, 13 throws. Because the C# remainder keeps the sign of the
        // dividend, -3 % 2 is -1 and would pass, but the declared minimum of 4 keeps negative
        // values out.
        [CyveZo.Ratatosk.Product.PropertyValidator("DfsInitializationNumberOfZerosInModeller")]
        public static void ValidateNumberOfZerosInModeler(int dfsInitializationNumberOfZerosInModeller)
        {
            if(dfsInitializationNumberOfZerosInModeller%2 > 0)
            {
                throw new PropertyValidationException("The number shall be even.");
            }
        }

        // Same even-only rule for the channel-two zero count passed to fit_afx_2chff.
        [CyveZo.Ratatosk.Product.PropertyValidator("DfsInitializationNumberOfCh2ZerosInModeller")]
        public static void ValidateNumberOfCh2ZerosInModeler(int dfsInitializationNumberOfCh2ZerosInModeller)
        {
            if (dfsInitializationNumberOfCh2ZerosInModeller % 2 > 0)
            {
                throw new PropertyValidationException("The number shall be even.");
            }
        }

        // Same even-only rule for the pole count shared by the front and mie fits.
        [CyveZo.Ratatosk.Product.PropertyValidator("DfsInitializationNumberOfPolesInModeller")]
        public static void ValidateNumberOfPolesInModeler(int dfsInitializationNumberOfPolesInModeller)
        {
            if (dfsInitializationNumberOfPolesInModeller % 2 > 0)
            {
                throw new PropertyValidationException("The number shall be even.");
            }
        }

        [CyveZo.Ratatosk.Product.PropertyValidator("DfsInitializationMlsSequenceLength")]
        public static void ValidateMlsSequenceLength(short dfsInitializationMlsSequenceLength)
        {
            // Accepts only values found in Mls.PossibleMlsSequence.
            if (Mls.PossibleMlsSequence.Any(s => s == dfsInitializationMlsSequenceLength)) { return; }
            // Builds the comma-separated list for the error message. Aggregate has no seed here,
            // so an empty PossibleMlsSequence would throw InvalidOperationException instead of the
            // validation message.
            var all = Mls.PossibleMlsSequence
                .Select(c => c.ToString(CultureInfo.InvariantCulture))
                .Aggregate((workingSentence, next) => workingSentence + "," + next);
                
            throw new PropertyValidationException(string.Format("The MlsSequenceLength is not possible, " +
                "the possible length is only [{0}]", all));
        }

        [PropertyTransformation]
        public static void TransformDbSplCalibration(string deviceCalibrationSetup, Calibration calibrations,
            out int dfsInitializationDBSPLCalibration)
        {
            // The dB SPL reference comes straight from the calibration; the setup string parameter
            // is not read.
            dfsInitializationDBSPLCalibration = calibrations.DbSplCalibration();
        }

        [PropertyTransformation]
        public static void TransformMaxAllowableCalibrationCurve(string deviceCalibrationSetup, Calibration calibrations,
            int[] dfsInitializationMaxAllowableCalibrationFrequency,
            out Curve dfsInitialization_MaxAllowableCalibrationCurve)
        {

            // Pairs the configured frequency list with the calibration's maximum allowable values
            // through CurveHelper.CreateCurve.
            var cal = calibrations.MaxAllowableCalibration();

            dfsInitialization_MaxAllowableCalibrationCurve = 
                CurveHelper.CreateCurve(dfsInitializationMaxAllowableCalibrationFrequency, cal);    
        }

        [PropertyTransformation]
        public static void AutoLevelEnableTransformation(
            bool desiredDfsInitialization_AutoLevelEnabled, 
            string dfsInitialization_DfsType, 
            bool dfsInitializationCallano,
            out bool actualDfsInitialization_AutoLevelEnabled)
        {
            // Autolevel is disabled when we calibrate in tele coil mode
            // and for the Callano Implant module.

            if (dfsInitialization_DfsType == DfsInitProp.DfsType.TypeTeleCoil.ToString()
                || dfsInitializationCallano)
            {
                actualDfsInitialization_AutoLevelEnabled = false;
            }
            else
            {
                actualDfsInitialization_AutoLevelEnabled = desiredDfsInitialization_AutoLevelEnabled;
            }
        }

        // Clamps the requested noise amplitude, in dB SPL, between the level of one DSP count and
        // the lower of the DSP full-scale level and the calibration curve's value at the measure
        // point. Because Max is applied after Min, the lower bound wins if the limits cross. For
        // example, with a lower bound of 20, a full-scale level of 110 and a curve value of 85, a
        // request of 90 gives 85 and a request of 10 gives 20.
        [PropertyTransformation]
        public static void TruncateNoiseAmplitude(
            int desiredDfsInitialization_NoiseAmplitude,
            Curve dfsInitialization_MaxAllowableCalibrationCurve, 
            int dfsInitializationDBSPLCalibration,
            int dfsInitializationDSPCalibration,
            double dfsInitializationMaxAllowableCalibrationMeasurePoint,
            out int actualDfsInitialization_NoiseAmplitude)
        {
            // dfsinit_truncate_noise_amplitude
            var d = new LevelConverter(dfsInitializationDBSPLCalibration, dfsInitializationDSPCalibration);

            // The lowest allowed level is one DSP count converted to dB SPL, truncated to int.
            var truncatedMin = (int)d.todBSPL(1); 

            // amplitude of 1-bit in the full scale of the DSP - 3 bytes
            var truncatedMax = (int)d.todBSPL(8388607);

            // Starts from the full-scale limit, so a missing or empty curve leaves only the DSP
            // range as the upper bound.
            var truncatedMaxDfSInitModelerMaxAllowableCalibration = truncatedMax;
            if (dfsInitialization_MaxAllowableCalibrationCurve != null 
                && dfsInitialization_MaxAllowableCalibrationCurve.Frequencies.Count > 0)
            {
                // The curve value at the measure point (2000.0 by default) is truncated to int
                // before it is compared.
                truncatedMaxDfSInitModelerMaxAllowableCalibration =
                    Math.Min(truncatedMax, 
                        (int)dfsInitialization_MaxAllowableCalibrationCurve[dfsInitializationMaxAllowableCalibrationMeasurePoint]);
            }
            
            actualDfsInitialization_NoiseAmplitude =
                Math.Max(truncatedMin, Math.Min(desiredDfsInitialization_NoiseAmplitude, truncatedMaxDfSInitModelerMaxAllowableCalibration));
        }
        
        // Derives how many whole sequences fit into the noise duration. Duration is in seconds, as
        // SetupDfsInit also uses it for TimeSecond.
        [PropertyTransformation]
        public static void NumberOfMlsSequences(
            int sampleRate,
            int dfsInitialization_NoiseDuration,
            short dfsInitializationMlsSequenceLength,
            out int dfsInitializationNumberOfMls)
        {
            //dfsinit_evaluate_number_mls
            var numberOfSamples = sampleRate*dfsInitialization_NoiseDuration;
            // Integer division drops any partial sequence. For example, 16000 Hz * 5 s = 80000
            // samples, and 80000 / 511 = 156, leaving 284 samples unused.
            dfsInitializationNumberOfMls = numberOfSamples / dfsInitializationMlsSequenceLength;
        }

        // Runs after the setup event. It writes the measurement parameters to the device and seeds
        // this module's progress entry. ProgressDfsInit relies on that entry existing.
        [RunAfter("DfsInitialization.InitializationSetupEvent")]
        [Hidden]
        public void SetupDfsInit(Channel channel)
        {
            // The DfsType selects the setup entry, which gives the init flag, the autolevel
            // channel and the rear and mie channel indices used throughout this class.
            var setup = DfsInitProp.InitSetups[Blackboard.Properties.GetDfsType()];
            // Setups that are not an init type skip the whole method, so no list is written and no
            // progress entry is created.
            if(!setup.IsDfsInit) { return; }

            // Fetches the log again and writes a new header, so each run's entries start under a
            // fresh module structure.
            _log = DfsModellerScriptWriter.GetInstance;
            _log.StructureHeader(ModuleName);

            // The list is written by position, so adding, removing or reordering Add calls changes
            // what every later entry lands on.
            var inputList = new List<short>();
            // inputs_setup_dfs_init_list
            var l = new LevelConverter(Blackboard.Properties.GetDBSPLCalibration(), Blackboard.Properties.GetDSPCalibration());

            // push actual noise amplitude ([8..31] of the linear equivalence amplitude)
            inputList.Add((short)(Convert.ToInt32(l.toLinear(Blackboard.Properties.GetActualNoiseAmplitude())) >> 8));

            // Hardware level checker. In case the attenuator has been changed, the level measured hardware dependent must
            // be compared with this specific level.
            var truncatedNoiseAmplitude = Math.Min(
                Blackboard.Properties.GetMinimumNoiseAmplitude(),
                Blackboard.Properties.GetActualNoiseAmplitude());

            // Uses the lower of the configured minimum and the actual amplitude, converted to
            // linear and shifted right by 8 like the entry before. For example, a linear value of
            // 65536 becomes 256.
            inputList.Add((short)(Convert.ToInt32(Convert.ToInt32(l.toLinear(truncatedNoiseAmplitude))) >> 8));
            
            
            // The sequence count from NumberOfMlsSequences is narrowed to short.
            inputList.Add((short) Blackboard.Properties.GetNumberOfMls());
            var mlsSequenceLength = Blackboard.Properties.GetMlsSequenceLength();
            _log.Write("MlsSequenceLength", mlsSequenceLength);
            // For the callano setup the minimum autolevel count is every sequence; otherwise it
            // is the number of sequences in MinimumTimeForAutolevel seconds, for example
            // 16000/511*1, about 31.
            var minimumAutoLevelCount = Blackboard.Properties.GetCallano() ?
                (short) Blackboard.Properties.GetNumberOfMls() :
                (short)(((double)Blackboard.Properties.GetSampleRate() / mlsSequenceLength)
                                       * Blackboard.Properties.GetMinimumTimeForAutolevel());
            // The double result is truncated by the short cast. For example, 31.31 becomes 31.
            inputList.Add(minimumAutoLevelCount);
            // The autolevel channel index is sent only when auto-termination is enabled; otherwise
            // 0 is sent.
            inputList.Add(Blackboard.Properties.GetActualAutoTerminationEnable() ? setup.AutoLevelChannel : (short)0);
            // Boolean flags enter the list through ToBool, whose result has to fit the short list.
            inputList.Add(Blackboard.Properties.GetFrmEnabled().ToBool());
            
            var shapingFilterEnable = Blackboard.Properties.GetShapingFilterEnable();
            inputList.Add(shapingFilterEnable.ToBool());
            _log.Write("ShapingFilter.Enabled", shapingFilterEnable);
            // Shaping filter details are looked up only for the log. Single throws unless exactly
            // one filter matches the audio bandwidth, whereas InitDfsModeler takes the first
            // match.
            if (shapingFilterEnable && _log.Enabled)
            {
                var audioBandwidth = Blackboard.Properties.GetAudioBandwidth();
                var selectedShapingFilter = Blackboard.Properties.GetShapingFilter().Single(s => s.Bandwidth == audioBandwidth);
                _log.Write("ShapingFilter.Name", selectedShapingFilter.Bandwidth);
                _log.Write("ShapingFilter.Coefficients.a", selectedShapingFilter.A.Coefficients);
                _log.Write("ShapingFilter.Coefficients.b", selectedShapingFilter.B.Coefficients);
            }
            inputList.Add(Blackboard.Properties.GetVolumeRamp().ToBool());
            // A final zero entry completes the list.
            inputList.Add((short)0);
            
            // Sends the assembled list to the device under "setup_dfs_init_list".
            Blackboard.Commands.InvokeWriteToDevice(channel, "setup_dfs_init_list", inputList);

            // The dictionary may not exist yet on the first run, so one is created. Other modules'
            // entries in an existing dictionary are kept.
            var progress = Blackboard.Properties.GetInitializationProgressModuleState();
            progress = progress ?? new Dictionary<string, ProgressModuleState>();
            // Progress starts at 100, and ProgressDfsInit lowers it while the device counter runs.
            // The expected time is 1 second with the volume ramp and the noise duration otherwise.
            var stateProgress = new ProgressModuleState { Progress = 100, 
                TimeSecond = Blackboard.Properties.GetVolumeRamp() ? 1 : Blackboard.Properties.GetNoiseDuration() };
                       
            // A repeated setup replaces this module's entry instead of failing on a duplicate key.
            if(!progress.ContainsKey(ModuleName))
            {
                progress.Add(ModuleName,
                    stateProgress);
            }
            else
            {
                progress[ModuleName] = stateProgress;
            }
            Blackboard.Properties.SetInitializationProgressModuleState(progress);

            // matlab log
            if(_log.Enabled && Blackboard.Properties.GetFilterResponseTotalGain() != null)
            {
                // The total filter gain is logged in decibels only when the log is enabled and the
                // gain exists.
                _log.Write("FilterResponseTotalGain",
                    Blackboard.Properties.GetFilterResponseTotalGain().Decibels.ToVector());
            }
        }

        // Only init-type setups are aborted. The status is set to AbortedByUser before the abort
        // value 0 is written to the device.
        [RunAfter("DfsInitialization.AbortInitialization")]
        [Hidden]
        public void AbortDfsInit(Channel channel)
        {
            if (!DfsInitProp.InitSetups[Blackboard.Properties.GetDfsType()].IsDfsInit) return;
            Blackboard.Properties.SetStatusCodeEnum(DfsInitErrorCode.AbortedByUser);
            Blackboard.Commands.InvokeWriteToDevice(channel, "progress_abort_list", (short)0);
            
        }

        // Runs before the shared progress step and updates only while the state is Started or
        // AlmostFinish.
        [RunBefore("DfsInitialization.InitializationProgress")]
        [Hidden]
        public void ProgressDfsInit(Channel channel)
        {
            if (Blackboard.Properties.GetProgressState() != ProgressState.Started &&
                Blackboard.Properties.GetProgressState() != ProgressState.AlmostFinish) return;
            
            if (!DfsInitProp.InitSetups[Blackboard.Properties.GetDfsType()].IsDfsInit) return;

            // Grab the progress
            var initProgress = 100;
            // Reads the device counters "init_scnt" and "init_scnt_end".
            var progress = Blackboard.Commands.InvokeReadFromDevice(channel, "progress_list");
            var scntEnd = (short)progress["init_scnt_end"];

            // A zero end count leaves progress at 100 and the actual noise duration unchanged,
            // which also avoids dividing by zero.
            if(scntEnd != 0)
            {
                var scnt = (short)progress["init_scnt"];
                // For example, scnt 30 with scntEnd 120 gives 100 - floor(25) = 75. The clamp
                // keeps counters outside 0..scntEnd within 0..100.
                initProgress = 100 - (int)Math.Floor(((double)scnt / scntEnd) * 100);
                initProgress = Math.Max(0, Math.Min(100, initProgress));
                // calculate the actual noise duration applied during the generation
                // by counting the number of scnt ticks
                var mlsSequenceLength = Blackboard.Properties.GetMlsSequenceLength();
                var sampleRate = (int) Blackboard.Properties.GetSampleRate();

                // calculate in seconds
                double actualNoiseDuration = ((double) mlsSequenceLength) / sampleRate;
                
                // make it to ms
                actualNoiseDuration = actualNoiseDuration * scnt * 1000;

                // set blackboard
                Blackboard.Properties.SetActualNoiseDuration((int)actualNoiseDuration);
            }
                
            var moduleStateProgress = Blackboard.Properties.GetInitializationProgressModuleState();
            // The indexer needs the entry SetupDfsInit created. Without it this throws
            // KeyNotFoundException, and a null dictionary throws NullReferenceException.
            moduleStateProgress[ModuleName].Progress = initProgress;
            Blackboard.Properties.SetInitializationProgressModuleState(moduleStateProgress);
           
        }
        
        // Runs after the accumulated response has been read. In order, it reads the device status,
        // builds the modeller, extracts and delay-aligns the measured responses and fits the fixed
        // filter. It then either stores error-case gain data or simulates the modelled feedback
        // path and derives maximum-stable-gain curves for the front, dual and mie paths. It ends
        // by storing a telecoil or a regular calibration.
        [RunAfter("DfsInitialization.ReadAccumulatedResponse")]
        [Hidden]
        public void ComputeParameters(Channel channel)
        {
            var dfsType = Blackboard.Properties.GetDfsType();
            var setup = DfsInitProp.InitSetups[dfsType];

            if (!setup.IsDfsInit) { return; }
            
            var result = Blackboard.Commands.InvokeReadFromDevice(channel, "status_list");
            // Must be read before the circshift calls below, which use it through DspDelay.
            _roundTripDelay = (short)result["init_roundtrip_delay"];

            // The modeller must exist before PerformModeling and SetMaximumStableGain are called
            // further down.
            InitDfsModeler(dfsType);
            
            // The device's end count is used as the number of accumulated sequences when responses
            // are extracted.
            var numberOfMls = (short)result["init_scnt_end"];
            _log = DfsModellerScriptWriter.GetInstance;
            if (_log.Enabled)
            {
                _log.Write("DFSType", dfsType.ToString());
                _log.Write("AutoLevel", Blackboard.Properties.GetActualAutoTerminationEnable() ? 1 : 0);
                _log.Write("Samplerate", Blackboard.Properties.GetSampleRate());
                _log.Write("Bandwidth", Blackboard.Properties.GetBandwidth());
                _log.Write("BlockSize", Blackboard.Properties.GetBlockSize());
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
                // Written as expression text instead of numbers; it describes the same k*fs/256
                // grid that f holds after conversion to Hz below.
                _log.Write("f", string.Format(CultureInfo.InvariantCulture, "linspace(0,{0}-1,{1})/{0}*{2}/2",
                    MsgVectorSize, MsgVectorSize, Blackboard.Properties.GetSampleRate()), true);                        
                _log.Write("ClampSumScale", Blackboard.Properties.GetClampSumScale());
            }

            // extract result from the DSP
            var initScale = (int)result["init_scale"];

            // A zero scale stops the run with ComputationError before any extraction. The stored
            // filter, calibration and error data are left as they were.
            if (initScale == 0)
            {
                Blackboard.Properties.SetStatusCodeEnum(DfsInitErrorCode.ComputationError);
                _log.Write(DfsInitErrorCode.ComputationError.ToString(), 0);
                return;
            }

            if (_log.Enabled)
            {
                var l = new LevelConverter(Blackboard.Properties.GetDBSPLCalibration(), Blackboard.Properties.GetDSPCalibration());
                // The device's scale, converted back to dB SPL, is logged as the amplitude
                // actually used.
                _log.Write("ActualNoiseAmplitude", l.todBSPL(initScale));
                _log.Write("PPR_threshold_model", Blackboard.Properties.GetPeakHeadToTailRatio());
                _log.Write("NNR_threshold_model", Blackboard.Properties.GetMeanHeadToTailRatio());

                if (Blackboard.Properties.GetActualAutoTerminationEnable())
                {
                    // The measurement thresholds are the model ratios plus the configured margins,
                    // as built in CreateInitQualityThreshold.
                    var initQualityThreshold = CreateInitQualityThreshold();

                    _log.Write("PPR_threshold_dsp", initQualityThreshold.PeakHeadToPeakTailRatioMeasurement);
                    _log.Write("NNR_threshold_dsp", initQualityThreshold.NoiseHeadToNoiseTailRatioMeasurement);
                    _log.Write("PPR_threshold_rampup", initQualityThreshold.PeakHeadToPeakTailRatioRampup);
                    _log.Write("NNR_threshold_rampup", initQualityThreshold.NoiseHeadToNoiseTailRatioRampup);

                    // The achieved quality comes from a separate "status_log_list" read and is
                    // used only for logging.
                    var initQualityMessage = Blackboard.Commands.InvokeReadFromDevice(channel, "status_log_list")["init_quality_achieved"];
                    var initQuality = new InitQualityAchieved((short[])initQualityMessage);
                    _log.Write("ActualPPR", initQuality.PeakHeadToPeakTail);
                    _log.Write("ActualNNR", initQuality.NoiseHeadToNoiseTail);
                    
                    
                }
            }

            // Normalises the 24-bit scale: 4194304 / 8388608 = 0.5.
            var modelerAmplitudeAsFraction = ((double)initScale) / 8388608; // this is 2^23
            
            _log.Write("modelerAmplitude", modelerAmplitudeAsFraction);
            // Frequency grid k*pi/128 in radians per sample. It is passed by ref to every
            // evaluation, so whatever those calls leave in f is what gets scaled to Hz later.
            var f = Matlab.linspace(0, MsgVectorSize - 1, MsgVectorSize);
            f *= (2 * Math.PI / 2.0 / MsgVectorSize);

            // calculate front message         --------------------------------------------
            
            // extract data
            var frequencyResponseDataFront = Blackboard.Properties.GetDfsInitializationFront();

            // One extractor, built with the configured sequence length, serves all three channels.
            var fbPath = new FeedbackPath((int)Blackboard.Properties.GetMlsSequenceLength());
            var initRespFront = fbPath.ExtractResponse(frequencyResponseDataFront, numberOfMls,
                modelerAmplitudeAsFraction);

            // The device impulse response is read only for the log, and only without the callano
            // setup and with auto-termination enabled.
            if (_log.Enabled && !Blackboard.Properties.GetCallano() && Blackboard.Properties.GetActualAutoTerminationEnable())
            {
                var imp = (long[])Blackboard.Commands.InvokeReadFromDevice(channel, "impulse_response_list")["init_impulse_response"];
                var impResponse = imp.FromFix48();
                _log.Write("ImpulseResponse", impResponse);
            }
            Vector initRespRear;
            // A setup without a rear channel gets a zero-length vector. PerformModeling's isempty
            // checks and the circshift below both depend on this.
            if (setup.RearChannel != 0)
            {
                // calculate rear message    --------------------------------------------
                
                // extract data
                var frequencyResponseDataRear = Blackboard.Properties.GetDfsInitializationRear();

                initRespRear = fbPath.ExtractResponse(frequencyResponseDataRear, numberOfMls,
                    modelerAmplitudeAsFraction);
            }
            else
            {
                initRespRear = new Vector(0);
            }

            Vector initRespMie;
            // Same rule for the mie channel: zero length when the setup has none.
            if (setup.MieChannel != 0)
            {
                // calculate mie message    --------------------------------------------
                

                // extract data
                var frequencyResponseDataMie = Blackboard.Properties.GetDfsInitializationMie();

                initRespMie = fbPath.ExtractResponse(frequencyResponseDataMie, numberOfMls,
                    modelerAmplitudeAsFraction);
            }
            else
            {
                initRespMie = new Vector(0);
            }

            // Circularly shifts each response left by the round-trip delay. With a delay of 5,
            // sample 5 moves to index 0 and the first five samples wrap to the end.
            initRespFront = Matlab.circshift(initRespFront, -DspDelay());
            initRespRear = Matlab.circshift(initRespRear, -DspDelay());
            initRespMie = Matlab.circshift(initRespMie, -DspDelay());

            // Perform the modeling of the dfs filter.
            Vector bulkDelays, bulkDelayMie;
            // Fits the filter from the delay-aligned responses. The out vectors are null whenever
            // the returned code is not NoError.
            var statusCode = PerformModeling(initRespFront, initRespRear, initRespMie,
                    out var fixedFbcFilter, out var fixedFbcFilterMie,
                    out bulkDelays, out bulkDelayMie);

            // Immediately overwritten by the mapped code below, so only the second write remains
            // as the stored status.
            Blackboard.Properties.SetStatusCodeEnum(statusCode);

            // DfsInitErrorCode.ModellerNotNeeded does not mean error ..it is used
            // when the modeller of the DSP is turned off, basically,
            var statusCodeNoModellerError = 
                statusCode == DfsInitErrorCode.ModellerNotNeeded
                    ? DfsInitErrorCode.NoError
                    : statusCode;
            Blackboard.Properties.SetStatusCodeEnum(statusCodeNoModellerError);
            
            // Tests the raw code, so ModellerNotNeeded also lands here. In that case gain curves
            // are built from the measured responses while the stored status reads NoError.
            if (statusCode != DfsInitErrorCode.NoError)
            {
                _log.Write("ErrorCode", Blackboard.Properties.GetStatusCodeEnum().ToString());
                // The error-case gain data starts from the existing DfsInitData and replaces the
                // curve of each non-empty response.
                var data = SetMaximumStableGain(initRespFront, initRespRear, initRespMie);
                Blackboard.Properties.SetDfsInitDataWhenError(data);
                return;
            }
            // A successful model clears any error-case data left over from an earlier run.
            Blackboard.Properties.SetDfsInitDataWhenError(null);
            
            // Any delay above the limit (32 by default) ends the run. The filter PerformModeling
            // already stored stays on the blackboard, but no calibration is stored.
            if (bulkDelays.Any(v => v > Blackboard.Properties.GetMaxAllowableDelay()))
            {
                statusCode = DfsInitErrorCode.ExceedMaximumAllowableDelay;
                _log.Write("ErrorCode", statusCode.ToString());
                Blackboard.Properties.SetStatusCodeEnum(statusCode);
                return;
            }

            //   ------------------- calculate the actual msg  ------------------------------------
            var d = fixedFbcFilter.AScale * fixedFbcFilter.A;
            var denominatorSe = Matlab.valcat(1.0, d);

            var n = (double)fixedFbcFilter.OutScale * fixedFbcFilter.BScale * fixedFbcFilter.B;
            var numeratorSe = n;

            // A unit impulse with the same length as the front response, so the simulated path
            // lines up sample by sample with the measured one.
            var impDual = new Vector(initRespFront.Length) { [0] = 1.0 };
            var impulseResponseSe = Matlab.filter(numeratorSe, denominatorSe, impDual);

            // A filter of zeros ending in one 1 shifts a signal by bulkDelays[0] samples; a delay
            // of 3 gives [0,0,0,1].
            Vector padding = new Vector((int)bulkDelays[0] + 1);
            padding[Matlab.length(padding) - 1] = 1;

            impulseResponseSe = Matlab.filter(padding, 1.0, impulseResponseSe);

            // Written Msgs in the log
            // --------------------------------------
            // front
            // --------------------------------------

            Vector msgs = null;


            // For non-telecoil types the front filter includes the production input offset, as
            // built in ReadFrontFilter.
            var filter = ReadFrontFilter(dfsType);
            // The measured and the simulated responses pass through the same front filter before
            // they are compared.
            var impDualFrontPrc = Matlab.filter(filter.B, filter.A, initRespFront);
            var impFbcFrontPrc = Matlab.filter(filter.B, filter.A, impulseResponseSe);

            var front = _dfsModel.EvaluateImpulseResponses(
                impDualFrontPrc,
                impFbcFrontPrc,
                ref f, ref msgs);
            
            // The gain left once the added stable gain is taken off, logged as "msg_dfs_off" and
            // later limited into the omni curve.
            var frontMsgs = front.MaximumStableGainVector - front.AddedStableGainVector;
            _log.Write("front.msg_dfs_off", frontMsgs);

            // Also write the system calibration:
            var calibration = Blackboard.Properties["Calibrations"].Value as Calibration;
            _log.Write("system_calibrations", calibration.SystemCalibration());

            ChannelEvaluation zoomFrontRearDual = null;
            ChannelEvaluation zoomRearRearDual = null;

            // The rear and dual evaluations run only for setups with a rear channel. bulkDelays
            // needs at least two entries here.
            if (setup.RearChannel != 0)
            {
                // Calculate the estimated <DUAL> similarly to dfsinit_eval_resp_rear
                var afgcRear = Matlab.filter(fixedFbcFilter.CScale * fixedFbcFilter.C, 1.0, impulseResponseSe);

                // Zeros of length bulkDelays[1] followed by 1 delay the rear path by that many
                // samples, in the same way as the padding above.
                afgcRear = Matlab.filter(Matlab.valcat(new Vector((int) bulkDelays[1]), 1.0), 1.0, afgcRear);

                var zoomRearFilter = Blackboard.Properties.GetZoomRearFilterCoefficients();
                // The denominator keeps only the first A coefficient, giving [1, A[0]].
                // ReadFrontFilter and SetMaximumStableGain build their filters the same way.
                var zoomRearFilterCoefficients = new FilterCoefficients(zoomRearFilter.B,
                    new Vector(new[] { 1.0, zoomRearFilter.A.First() }));

                var directionalityImpulses = Blackboard.Properties.GetDirectionalityPinnaRestorationTwoMicsImpulses();

                _log.Write("FmmA", zoomRearFilterCoefficients.A);
                _log.Write("FmmB", zoomRearFilterCoefficients.B);

                _log.Write("FrontPinnaTwoMicsResponse", directionalityImpulses.BassBoostLevelMild.Front);
                _log.Write("RearPinnaTwoMicsResponse", directionalityImpulses.BassBoostLevelMild.Rear);

                // The first result combines the measured front and rear responses and the second
                // combines the simulated ones, both through the mild bass-boost chain impulses.
                var (afgcFrontForModeler, afgcRearForModeler) = ExtractDualResponses(
                    initRespFront, impulseResponseSe,
                    initRespRear, afgcRear,
                    ReadFrontFilter(DfsInitProp.DfsType.TypeOmniAndDual),
                    zoomRearFilterCoefficients,
                    directionalityImpulses.BassBoostLevelMild);
                
                // Rear-only comparison; its curve is logged further down but not stored in the
                // calibration.
                zoomRearRearDual = _dfsModel.EvaluateImpulseResponses(
                    initRespRear,
                    afgcRear,
                    ref f, ref msgs);

                // The combined two-microphone comparison provides the dual gain curve.
                zoomFrontRearDual = _dfsModel.EvaluateImpulseResponses(
                    afgcFrontForModeler,
                    afgcRearForModeler,
                    ref f, ref msgs);
            }           

            ChannelEvaluation mie = null;

            if (setup.MieChannel != 0)
            {
                // -------------------------------------------------------------------------
                // msgmie
                // -------------------------------------------------------------------------
                d = fixedFbcFilter.AScaleMie * fixedFbcFilter.AMie;
                denominatorSe = Matlab.valcat(1.0, d);

                var numeratorMie = (double)fixedFbcFilter.OutScale * fixedFbcFilter.BScaleMie * fixedFbcFilter.BMie;
                // A unit impulse matching the mie response length, delayed below by
                // bulkDelayMie[0] samples.
                var impSeMie = new Vector(initRespMie.Length);
                impSeMie[0] = 1.0;

                var impDualMie = Matlab.filter(numeratorMie, denominatorSe, impSeMie);

                padding = new Vector((int)bulkDelayMie[0] + 1);
                padding[Matlab.length(padding) - 1] = 1;

                impDualMie = Matlab.filter(padding, 1.0, impDualMie);
                Vector msgsteleMie = null;

                var sComp = Blackboard.Properties.GetSCompFilterCoefficients();
                // The SComp numerator is applied to both the measured and the simulated mie
                // response before evaluation.
                initRespMie = Matlab.filter(sComp.B, 1, initRespMie);
                impDualMie = Matlab.filter(sComp.B, 1, impDualMie);

                mie = _dfsModel.EvaluateImpulseResponses(
                    initRespMie,
                    impDualMie,
                    ref f, ref msgsteleMie);
                
                
                _log.Write("sCompMie", sComp);
            };

            // Logs the final status, which is NoError here, or NoError after mapping.
            _log.Write("ErrorCode", Blackboard.Properties.GetStatusCodeEnum().ToString());
            // Converts the grid from radians per sample to Hz: bin k becomes k*fs/256 for the
            // 128-bin grid.
            f *= Blackboard.Properties.GetSampleRate() / 2.0 / Math.PI;

            
            // Telecoil types store only the omni data and return. Rear or mie evaluations computed
            // above are not stored on this path.
            var isTelecoilMode = dfsType == DfsInitProp.DfsType.TypeTeleCoil;


            if (isTelecoilMode)
            {
                #region TeleCoilCalibration

                var calibrationTele = new TelecoilCalibration
                {
                    Mode = Blackboard.Properties.GetDfsType(),
                    SampleRate = Blackboard.Properties.GetSampleRate(),
                    Bandwidth = Blackboard.Properties.GetBandwidth(),
                    CoefficientsA = fixedFbcFilter.A,
                    CoefficientsB = fixedFbcFilter.B,
                    BulkDelays = bulkDelays,
                    ScaleA = fixedFbcFilter.AScale,
                    ScaleB = fixedFbcFilter.BScale,
                    ScaleOut = fixedFbcFilter.OutScale,
                    MaximumStableGainOmni = MaximumStableGainLimiting(f, frontMsgs)
                };

                // Stored under the telecoil property, so DfsInitData is left unchanged for
                // telecoil runs.
                Blackboard.Properties.SetTelecoilInitData(calibrationTele);

                #endregion
                return;
            }

            #region Calibration
            // The regular calibration takes the front filter, scales and delays, plus the omni
            // curve. The dual and mie parts are added below only when those paths ran.
            var calibration_data = new DfsCalibration
            {
                Mode = Blackboard.Properties.GetDfsType(),
                SampleRate = Blackboard.Properties.GetSampleRate(),
                Bandwidth = Blackboard.Properties.GetBandwidth(),
                CoefficientsA = fixedFbcFilter.A,
                CoefficientsB = fixedFbcFilter.B,
                CoefficientsC = fixedFbcFilter.C,
                BulkDelays = bulkDelays,
                ScaleA = fixedFbcFilter.AScale,
                ScaleB = fixedFbcFilter.BScale,
                ScaleC = fixedFbcFilter.CScale,
                ScaleOut = fixedFbcFilter.OutScale,
                MaximumStableGainOmni = MaximumStableGainLimiting(f, frontMsgs)
            };

            // Non-null only when the rear branch above ran. The rear-only curve is logged but not
            // stored.
            if (zoomFrontRearDual != null)
            {
                var rearMsgs = zoomRearRearDual.MaximumStableGainVector - zoomRearRearDual.AddedStableGainVector;
                var dualMsgs = zoomFrontRearDual.MaximumStableGainVector - zoomFrontRearDual.AddedStableGainVector;

                _log.Write("dual.msg_dfs_off", dualMsgs);
                _log.Write("rear.msg_dfs_off", rearMsgs);

                calibration_data.MaximumStableGainDual = MaximumStableGainLimiting(f, dualMsgs);
            }

            
            // The mie coefficients come from the separate mie filter; they match the copies merged
            // into fixedFbcFilter.
            if (mie != null)
            {
                calibration_data.CoefficientsAMie = fixedFbcFilterMie.A;
                calibration_data.CoefficientsBMie = fixedFbcFilterMie.B;

                calibration_data.BulkDelaysMie = bulkDelayMie;
                calibration_data.ScaleAMie = fixedFbcFilterMie.AScale;
                calibration_data.ScaleBMie = fixedFbcFilterMie.BScale;
                var mieMsgs = mie.MaximumStableGainVector - mie.AddedStableGainVector;
                _log.Write("mie.msg_dfs_off", mieMsgs);
                calibration_data.MaximumStableGainMie = MaximumStableGainLimiting(f, mieMsgs);

            }

            // The calibration is stored only on the fully successful non-telecoil path.
            Blackboard.Properties.SetDfsInitData(calibration_data);

            #endregion
        }

        // Turns a gain vector into a curve and passes it twice through DfsCalibration
        // serialization. The returned curve therefore matches what would be read back after
        // storing, rather than the raw doubles.
        private static Curve MaximumStableGainLimiting(Vector frequency, Vector msg)
        {
            var calibrationData = new DfsCalibration
            {
                MaximumStableGainOmni = CurveHelper.CreateCurve(frequency, msg)
            };

            var serialized = calibrationData.Serialization();
            var actual = calibrationData.DeSerialization(serialized);
            calibrationData.MaximumStableGainOmni = actual.MaximumStableGainOmni;

            // We do serialize and deserialize again, to propagate doubles
            // through the issue
            serialized = calibrationData.Serialization();
            // The second cycle starts from the already round-tripped curve, so the result reflects
            // two passes.
            actual = calibrationData.DeSerialization(serialized);

            return actual.MaximumStableGainOmni;
        }

        // Returns the filter applied to front responses before evaluation. Telecoil uses its own
        // filter unchanged. Every other type uses the FRM filter with its numerator scaled by the
        // production input offset in dB.
        public FilterCoefficients ReadFrontFilter(DfsInitProp.DfsType dfsType)
        {
            // read and apply the prc filter
            FilterCoefficients prcFilter;
            // Telecoil takes no production offset.
            if (dfsType == DfsInitProp.DfsType.TypeTeleCoil)
            {
                var telecoilFmmFilterCoefficients = Blackboard.Properties.GetTelecoilFmmFilterCoefficients();
                prcFilter = new FilterCoefficients(telecoilFmmFilterCoefficients.B,
                    new Vector(new[] { 1.0, telecoilFmmFilterCoefficients.A.First() }));

                _log.Write("TeleCoilFmm.A", prcFilter.A);
                _log.Write("TeleCoilFmm.B", prcFilter.B);

                return prcFilter;
            }
            
            var frmFilterCoefficients = Blackboard.Properties.GetFrmFilterCoefficients();
            prcFilter = new FilterCoefficients(
                frmFilterCoefficients.B,
                new Vector(new[] { 1.0, frmFilterCoefficients.A.First() }));

            _log.Write("FrmA", prcFilter.A);
            _log.Write("FrmB", prcFilter.B);

            var inputCalibrationProductionOffset =
                Blackboard.Properties.GetInputCalibrationProductionOffset();
            _log.Write("InputCalibrationProductionOffset", 
                inputCalibrationProductionOffset);
            // Converts dB to a linear gain: 6 dB gives about 1.995 and -6 dB about 0.501.
            var inputCalibrationProductionOffsetScaled = Math.Pow(10.0, inputCalibrationProductionOffset/ 20.0);

            // Only B is scaled, which scales the whole filter response by the same factor.
            return new FilterCoefficients(prcFilter.B * inputCalibrationProductionOffsetScaled, prcFilter.A);
        }

        // Filters the measured and the modelled response of each microphone with that microphone's
        // filter, weights the front ones with the chain's Front impulse and the rear ones with its
        // Rear impulse, and sums them. The first result comes from the two measured responses and
        // the second from the two modelled ones; the local names do not follow that split.
        public static (Vector, Vector)  ExtractDualResponses(
            Vector initializationResponseFront,
            Vector modeledRespFront,
            Vector initializationResponseRear,
            Vector modeledRespRear,
            FilterCoefficients frontFilter, 
            FilterCoefficients rearFilter, 
            ChainResponses afgcDirChainResponse)
        {
            var afgcDirRearDual = 
                afgcDirChainResponse.Front;
            var afgcRearRearDual = 
                afgcDirChainResponse.Rear;
            
            var prcDirRearDual = Matlab.filter(frontFilter.B, frontFilter.A, modeledRespFront);
            var prcDirEstimatedFrontForModeller = Matlab.filter(frontFilter.B, frontFilter.A, initializationResponseFront);
            var prcDirEstimatedRearForModeller = Matlab.filter(rearFilter.B, rearFilter.A, initializationResponseRear);
            var prcDirRearRearDual = Matlab.filter(rearFilter.B, rearFilter.A, modeledRespRear);

            // Chain Front impulse applied to the filtered measured front response.
            var rearZero = Matlab.filter(afgcDirRearDual, 1.0, prcDirEstimatedFrontForModeller);
            var frontOne = Matlab.filter(afgcDirRearDual, 1.0, prcDirRearDual);

            // Chain Rear impulse applied to the filtered measured rear response.
            var rearOne = Matlab.filter(afgcRearRearDual, 1.0, prcDirEstimatedRearForModeller);
            var frontZero = Matlab.filter(afgcRearRearDual, 1.0, prcDirRearRearDual);

            // Measured sum and modelled sum, returned in that order.
            Vector afgcFrontForModeler = rearZero + rearOne;
            Vector afgcRearForModeler = frontOne + frontZero;

            return (afgcFrontForModeler, afgcRearForModeler);
        }
        
        // Builds error-case gain curves straight from the responses as -20*log10|H|, so a response
        // magnitude of 0.01 gives 40 dB. It changes and returns the existing DfsInitData object,
        // so any curve whose response is empty keeps its previous value. A null DfsInitData or an
        // unset modeller would throw.
        public DfsCalibration SetMaximumStableGain(Vector front, Vector rear, Vector mie)
        {
            // calculate the maximum stable gain which is supposed to be written to the dfs and retro mem
            var nbins = _dfsModel.Nbins;
            // Grid of Nbins points k*pi/Nbins; freq below holds the same points in Hz.
            var x = Matlab.linspace(0, nbins - 1, nbins);
            x *= Math.PI / nbins;

            var freq = x * (Blackboard.Properties.GetSampleRate() / 2.0 / Math.PI);

            var data = Blackboard.Properties.GetDfsInitData();

            if(front.Length > 0)
            {
                // Uses the omni-and-dual front filter whatever the current type, so the production
                // offset is always applied here.
                var fFront = ReadFrontFilter(DfsInitProp.DfsType.TypeOmniAndDual);
                var ff = Matlab.filter(fFront.B, fFront.A, front);
                var f = Matlab.freqz(ff, 1.0, x);
                var maximumStableGain = -20 * Matlab.log10(Matlab.abs(f));
                data.MaximumStableGainOmni = CurveHelper.CreateCurve(freq, maximumStableGain);
            }

            if(rear.Length > 0)
            {
                var zoomRearFilter = Blackboard.Properties.GetZoomRearFilterCoefficients();
                var zoomRearFilterCoefficients = new FilterCoefficients(zoomRearFilter.B,
                    new Vector(new[] { 1.0, zoomRearFilter.A.First() }));

                var directionalityImpulses = Blackboard.Properties.GetDirectionalityPinnaRestorationTwoMicsImpulses();

                // The measured responses are passed as both measured and modelled, so both results
                // are equal and the second is discarded.
                var (afgcAddedFront, _) = ExtractDualResponses(
                    front, 
                    front,

                    rear, 
                    rear,

                    ReadFrontFilter(DfsInitProp.DfsType.TypeOmniAndDual),
                    zoomRearFilterCoefficients, 

                    directionalityImpulses.BassBoostLevelMild);

                var f = Matlab.freqz(afgcAddedFront, 1.0, x);
                var maximumStableGain = -20 * Matlab.log10(Matlab.abs(f));
                data.MaximumStableGainDual = CurveHelper.CreateCurve(freq, maximumStableGain);
            }                        

            if (mie.Length > 0)
            {
                // The mie curve uses only the SComp numerator, with no front filter.
                var f = Matlab.freqz(
                    Matlab.filter(Blackboard.Properties.GetSCompFilterCoefficients().B, 1, mie),
                    1.0, x);
                var maximumStableGain = -20 * Matlab.log10(Matlab.abs(f));
                data.MaximumStableGainMie = CurveHelper.CreateCurve(freq, maximumStableGain);
            }

            // Mode, sample rate and bandwidth are refreshed even when no response was given.
            data.Mode = Blackboard.Properties.GetDfsType();
            data.SampleRate = Blackboard.Properties.GetSampleRate();
            data.Bandwidth = Blackboard.Properties.GetBandwidth();

            return data;
        }

        // The ramp-up thresholds come straight from configuration. The measurement thresholds add
        // the configured margins to the model ratios, for example 25 + 2 = 27.
        private InitQualityThreshold CreateInitQualityThreshold()
        {
            return new InitQualityThreshold
            {
                PeakHeadToPeakTailRatioRampup = Blackboard.Properties.GetPeakHeadToPeakTailRatioRampUp(),
                PeakHeadToPeakTailRatioMeasurement = 
                Blackboard.Properties.GetPeakHeadToTailRatio() + Blackboard.Properties.GetPeakHeadToPeakTailRatioMargin(),
                NoiseHeadToNoiseTailRatioRampup = Blackboard.Properties.GetNoiseHeadToNoiseTailRatioRampUp(),
                NoiseHeadToNoiseTailRatioMeasurement = Blackboard.Properties.GetMeanHeadToTailRatio() +
                                                        Blackboard.Properties.GetNoiseHeadToNoiseTailRatioMargin()
            };
        }


        // Creates a new modeller and copies its settings from the blackboard. Each assignment is
        // also the value logged, so the log shows exactly what the modeller received. The
        // cosine-window limits depend on the DfsType.
        private void InitDfsModeler(DfsInitProp.DfsType dfsType)
        {
            _dfsModel = new DfsModeller2();

            _log.Write("MaxAbsFxpPole",
                _dfsModel.MaxAbsFxpPole = Blackboard.Properties.GetMaxAbsFxpPole());
            
            _log.Write("MaxAbsPole",
                _dfsModel.MaxAbsPole = Blackboard.Properties.GetMaxAbsPole());
            
            _log.Write("MeanHeadToTailRatio",
                _dfsModel.MeanHeadToTailRatio = Blackboard.Properties.GetMeanHeadToTailRatio());
            
            _log.Write("PeakHeadToTailRatio",
                _dfsModel.PeakHeadToTailRatio = Blackboard.Properties.GetPeakHeadToTailRatio());
            
            _log.Write("MaxFailToFinalize",
                _dfsModel.MaxFailToFinalize = Blackboard.Properties.GetMaxFailToFinalize());
            
            _log.Write("MaxIterToFinalize",
                _dfsModel.MaxIterToFinalize = Blackboard.Properties.GetMaxIterToFinalize());
            
            _log.Write("BulkDelayMaxSearchRange",
                _dfsModel.BulkDelayMaxSearchRange = Blackboard.Properties.GetBulkDelayMaxSearchRange());
            
            _log.Write("BulkDelayMinSearchRange",
                _dfsModel.BulkDelayMinSearchRange = Blackboard.Properties.GetBulkDelayMinSearchRange());
            
            _log.Write("TolToFinalize",
                _dfsModel.TolToFinalize = Blackboard.Properties.GetTolToFinalize());
            
            _log.Write("UseResponseMagnitudeWeighting",
                _dfsModel.UseResponseMagnitudeWeighting = Blackboard.Properties.GetUseResponseMagnitudeWeighting());
            
            _log.Write("FinalizeSolution",
                _dfsModel.FinalizeSolution = Blackboard.Properties.GetFinalizeSolution());
            
            _log.Write("GnFinalizeSolution",
                _dfsModel.GnFinalizeSolution = Blackboard.Properties.GetGnFinalizeSolution());
            
            _log.Write("RetryBestUnstable",
                _dfsModel.RetryBestUnstable = Blackboard.Properties.GetRetryBestUnstable());
            
            _log.Write("RetryAdjacentBulkdelays",
                _dfsModel.RetryAdjacentBulkdelays = Blackboard.Properties.GetRetryAdjacentBulkDelays());
            
            _log.Write("ApplyCosineWindows",
                _dfsModel.ApplyCosineWindows = Blackboard.Properties.GetApplyCosineWindows());
            
            _log.Write("WindowRespReduction",
               _dfsModel.WindowRespReduction = Blackboard.Properties.GetWindowRespReduction());
            
            _log.Write("DcZeroExcludedInResponse",
                _dfsModel.DcZeroExcludedInResponse = Blackboard.Properties.GetDcZeroExcludedInResponse());
            
            _log.Write("LFCosineWindowFMax",
                _dfsModel.LFCosineWindowFMax = Blackboard.Properties.GetLowFreqCosineWindowFreqMax(dfsType));
            
            _log.Write("LFCosineWindowFMin",
                _dfsModel.LFCosineWindowFMin = Blackboard.Properties.GetLowFreqCosineWindowFreqMin(dfsType));
            
            _log.Write("HFCosineWindowFMax",
                _dfsModel.HFCosineWindowFMax = Blackboard.Properties.GetHighFreqCosineWindowFreqMax(dfsType));
            
            _log.Write("HFCosineWindowFMin",
                _dfsModel.HFCosineWindowFMin = Blackboard.Properties.GetHighFreqCosineWindowFreqMin(dfsType));
            
            // Sample rate is set without logging here; ComputeParameters logs it.
            _dfsModel.SampleRate = Blackboard.Properties.GetSampleRate();

            // The ApplyAntiAliasing property drives the modeller's ApplyShapingFilter switch.
            _log.Write("ApplyAntiAliasing", 
                _dfsModel.ApplyShapingFilter = Blackboard.Properties.GetApplyAntiAliasing());
            
            var audioBandwidth = Blackboard.Properties.GetAudioBandwidth();
            // Takes the first shaping filter matching the audio bandwidth and throws
            // InvalidOperationException if none matches.
            _dfsModel.ShapingFilterCoefficients = Blackboard
                .Properties
                .GetShapingFilter()
                .First(s => s.Bandwidth == audioBandwidth);

            _log.Write("AntiAliasingCoefficients.a", _dfsModel.ShapingFilterCoefficients.A.Coefficients);
            _log.Write("AntiAliasingCoefficients.b", _dfsModel.ShapingFilterCoefficients.B.Coefficients);
            _log.Write("AntiAliasingOutScale", _dfsModel.ShapingFilterCoefficients.ScalingOut);
            
            _log.Write("ApplyInsertionGain",
                _dfsModel.ApplyInsertionGain = Blackboard.Properties.GetApplyInsertionGain());
            _log.Write("OpenEarGainCompensation",
                _dfsModel.OpenEarGainCompensation = Blackboard.Properties.GetOpenEarGainCompensation());
            _log.Write("OpenEarGain",
                _dfsModel.OpenEarGain = Blackboard.Properties.GetOpenEarGain().Pairs);
            // Nbins also sets the grid size SetMaximumStableGain uses for error-case curves.
            _log.Write("NBins",
                _dfsModel.Nbins = Blackboard.Properties.GetNBins());
            _log.Write("ApplyBoostGain",
                _dfsModel.ApplyBoostGain = Blackboard.Properties.GetApplyBoostGain());
            _log.Write("BoostLevel",
                _dfsModel.BoostLevel = Blackboard.Properties.GetBoostLevel());
            _log.Write("BoostMax",
                _dfsModel.BoostMax = Blackboard.Properties.GetBoostMax());
            _log.Write("BoostNorm",
                _dfsModel.BoostNorm = Blackboard.Properties.GetBoostNorm());
        }
    }
}
