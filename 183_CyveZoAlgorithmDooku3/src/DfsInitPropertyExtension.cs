/*
 * Extension methods give typed access to a shared blackboard: a dictionary of named
 * BlackboardProperty values, and dictionaries of named commands (BlackboardCommand, plus one
 * HearingInstrumentCommand lookup). Each property accessor ties one C# method to one fixed key
 * string and forwards to GetValue<T> or SetValue, so code that reads a value and code that writes
 * it share state only by using the same key text. Each command wrapper looks up a command by name,
 * invokes it with any channel and hearing-instrument arguments, and rethrows the inner exception
 * of a TargetInvocationException. A few getters reshape what they read: calibration objects pass
 * through ShallowCopy, DfsType is parsed from a stored string, and cosine-window limits are picked
 * by DfsType and by the current audio bandwidth. No call order is enforced here; any sequencing of
 * start, progress, abort and save belongs to the commands behind the keys.
 */
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Algorithm.Core.Filter;
using CyveZo.Ratatosk.Product;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// The class holds no state of its own, and every member is a one-line forwarder. Key prefixes
    /// are not uniform: some use "DfsInitialization." with a dot, some "DfsInitialization" with no
    /// dot, and others "DfsInit", "Actual…", "Desired…", "InternalDfsInitialization." or no prefix.
    /// A new accessor must copy the exact key string the producer uses, because the method name is
    /// never part of the lookup.
    /// </summary>
    public static class DfsInitPropertyExtension
    {
        /// <summary>
        /// The wrapper passes no arguments and discards any return value. The catch removes the
        /// reflection wrapper around an exception thrown inside the invoked command, so callers see
        /// that inner exception. When InnerException is null, the original
        /// TargetInvocationException is rethrown instead. Only TargetInvocationException is caught,
        /// so any failure from the indexer lookup itself propagates unchanged.
        /// </summary>
        public static void CreateDfsInitLayoutItem(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand) { try { blackboardCommand["DfsInitData.CreateDfsInitLayoutItem"].Invoke(); } catch (System.Reflection.TargetInvocationException e) { throw (e.InnerException ?? e); } }
        /// <summary>
        /// The order of the arguments matters: Invoke receives channel first and hi second, and the
        /// command registered under this key must expect that order.
        /// </summary>
        public static void SaveDfsData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, HearingInstrument hi) { try { blackboardCommand["DfsInitData.SaveDfsData"].Invoke(channel, hi); } catch (System.Reflection.TargetInvocationException e) { throw (e.InnerException ?? e); } }
        /// <summary>
        /// This command takes no channel or instrument and returns nothing. It is paired with
        /// SaveTeleCoilData below only by name; nothing here makes one depend on the other.
        /// </summary>
        public static void WriteTeleCoilData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand) { try { blackboardCommand["DfsInitData.WriteTeleCoilData"].Invoke(); } catch (System.Reflection.TargetInvocationException e) { throw (e.InnerException ?? e); } }
        /// <summary>
        /// The key text is "DfsInitData.SaveTcDfsData", which differs from this method's name.
        /// Anyone searching for the command by key must use that string.
        /// </summary>
        public static void SaveTeleCoilData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, HearingInstrument hi) { try { blackboardCommand["DfsInitData.SaveTcDfsData"].Invoke(channel, hi); } catch (System.Reflection.TargetInvocationException e) { throw (e.InnerException ?? e); } }
        /// <summary>
        /// This wrapper uses the "DfsInitialization." command prefix rather than "DfsInitData.", so
        /// it targets a different group of commands from the save wrappers above it.
        /// </summary>
        public static void UpdateTelecoilDfsData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, HearingInstrument hi) { try { blackboardCommand["DfsInitialization.UpdateTelecoilDfsData"].Invoke(channel, hi); } catch (System.Reflection.TargetInvocationException e) { throw (e.InnerException ?? e); } }
        /// <summary>
        /// Only the channel is passed, with no hearing instrument. The exception handling is the
        /// same as in the other command wrappers.
        /// </summary>
        public static void InitializationSetupEvent(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel) { try { blackboardCommand["DfsInitialization.InitializationSetupEvent"].Invoke(channel); } catch (System.Reflection.TargetInvocationException e) { throw (e.InnerException ?? e); } }
        /// <summary>
        /// This returns the result of calling ShallowCopy on the stored DfsCalibration, not the
        /// stored reference itself. SetDfsInitData below passes its value straight to SetValue, so
        /// the get and set paths treat the object differently.
        /// </summary>
        public static DfsCalibration GetDfsInitData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<DfsCalibration>("DfsInitData").ShallowCopy(); }
        /// <summary>
        /// This handles the telecoil calibration under the "TelecoilInitData" key in the same way
        /// as GetDfsInitData: what comes back is the result of ShallowCopy.
        /// </summary>
        public static TelecoilCalibration GetTelecoilInitData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<TelecoilCalibration>("TelecoilInitData").ShallowCopy(); }
        /// <summary>
        /// The given instance goes to SetValue as passed, with no ShallowCopy call, unlike the
        /// getter above.
        /// </summary>
        public static void SetDfsInitData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsCalibration value) { blackboardProperties.SetValue("DfsInitData", value); }
        public static void SetTelecoilInitData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, TelecoilCalibration value) { blackboardProperties.SetValue("TelecoilInitData", value); }
        /// <summary>
        /// The (string) cast accepts a null result, which is returned as null. A result of any
        /// other non-string type raises InvalidCastException, which is outside the catch and so
        /// reaches the caller.
        /// </summary>
        public static string Dump(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand) { try { return (string)blackboardCommand["DfsInitData.Dump"].Invoke(); } catch (System.Reflection.TargetInvocationException e) { throw (e.InnerException ?? e); } }
        /// <summary>
        /// Despite its name, this invokes the "DfsInitialization.GetInitializationData" command. It
        /// casts the result to string just as Dump does.
        /// </summary>
        public static string DumpInitData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand) { try { return (string)blackboardCommand["DfsInitialization.GetInitializationData"].Invoke(); } catch (System.Reflection.TargetInvocationException e) { throw (e.InnerException ?? e); } }
        /// <summary>
        /// The argument order is channel then hi, as in the other two-argument command wrappers.
        /// </summary>
        public static void ResetInitData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, HearingInstrument hi) { try { blackboardCommand["DfsInitialization.ResetInitData"].Invoke(channel, hi); } catch (System.Reflection.TargetInvocationException e) { throw (e.InnerException ?? e); } }
        /// <summary>
        /// This overload works on a HearingInstrumentCommand dictionary and calls Execute, with no
        /// try/catch. The (int) cast unboxes the result: a boxed 42 gives 42, a boxed 42L (long)
        /// throws InvalidCastException, and null throws NullReferenceException. The overload at 47
        /// reads the same key from a BlackboardCommand dictionary; the compiler chooses between the
        /// two by the type of dictionary the caller holds.
        /// </summary>
        public static int InitializationProgress(this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel, HearingInstrument hi) { return (int)blackboardCommand["DfsInitialization.InitializationProgress"].Execute(channel, hi); }


        /// <summary>
        /// Each of these modeller settings is an int under its own "DfsInitialization…" key with no
        /// dot. The Ch2 variant below uses a separate key, so setting one count does not change the
        /// other.
        /// </summary>
        public static int GetNumberOfZerosInModeller(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationNumberOfZerosInModeller"); }
        public static void SetNumberOfZerosInModeller(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DfsInitializationNumberOfZerosInModeller", value); }
        /// <summary>
        /// This is the same pattern as the zero count above, but under the "Ch2" key.
        /// </summary>
        public static int GetNumberOfCh2ZerosInModeller(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationNumberOfCh2ZerosInModeller"); }
        public static void SetNumberOfCh2ZerosInModeller(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DfsInitializationNumberOfCh2ZerosInModeller", value); }
        /// <summary>
        /// The pole count sits under its own key. Nothing here ties it to the zero counts.
        /// </summary>
        public static int GetNumberOfPolesInModeller(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationNumberOfPolesInModeller"); }
        public static void SetNumberOfPolesInModeller(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DfsInitializationNumberOfPolesInModeller", value); }
        /// <summary>
        /// AScale, CScale and OutScale are three separate int keys with matching getter/setter
        /// pairs. No range is checked here, so any int is stored.
        /// </summary>
        public static int GetAScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationAScale"); }
        public static void SetAScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DfsInitializationAScale", value); }
        public static int GetCScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationCScale"); }
        public static void SetCScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DfsInitializationCScale", value); }
        public static int GetOutScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationOutScale"); }
        public static void SetOutScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DfsInitializationOutScale", value); }

        /// <summary>
        /// Only the channel is passed. Like StartInitialization and AbortInitialization below, this
        /// forwards to a "DfsInitialization." command; whatever order these must run in is up to
        /// those commands.
        /// </summary>
        public static void ReadAccumulatedResponse(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel) { try { blackboardCommand["DfsInitialization.ReadAccumulatedResponse"].Invoke(channel); } catch (System.Reflection.TargetInvocationException e) { throw (e.InnerException ?? e); } }
        /// <summary>
        /// This is a channel-only command wrapper that returns nothing. It has the same unwrapping
        /// as the wrappers above.
        /// </summary>
        public static void AbortInitialization(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel) { try { blackboardCommand["DfsInitialization.AbortInitialization"].Invoke(channel); } catch (System.Reflection.TargetInvocationException e) { throw (e.InnerException ?? e); } }
        /// <summary>
        /// This is a channel-only command wrapper that returns nothing. Progress is read separately
        /// through InitializationProgress.
        /// </summary>
        public static void StartInitialization(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel) { try { blackboardCommand["DfsInitialization.StartInitialization"].Invoke(channel); } catch (System.Reflection.TargetInvocationException e) { throw (e.InnerException ?? e); } }
        /// <summary>
        /// Unlike the overload at 28, the (int) cast here sits inside the try. Even so, a cast
        /// failure is an InvalidCastException or NullReferenceException, not a
        /// TargetInvocationException, so it still passes through uncaught.
        /// </summary>
        public static int InitializationProgress(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, HearingInstrument hi) { try { return (int)blackboardCommand["DfsInitialization.InitializationProgress"].Invoke(channel, hi); } catch (System.Reflection.TargetInvocationException e) { throw (e.InnerException ?? e); } }

        /// <summary>
        /// This is an int getter/setter pair under a key with no dot, in the same style as
        /// DSPCalibration below.
        /// </summary>
        public static int GetDBSPLCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationDBSPLCalibration"); }
        public static void SetDBSPLCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DfsInitializationDBSPLCalibration", value); }

        /// <summary>
        /// This key has no "DfsInitialization" prefix at all.
        /// </summary>
        public static bool GetDisableDfsModelerDirCal(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("DisableDfsModelerDirCal"); }
        public static void SetDisableDfsModelerDirCal(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value) { blackboardProperties.SetValue("DisableDfsModelerDirCal", value); }

        public static int GetDSPCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationDSPCalibration"); }
        public static void SetDSPCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DfsInitializationDSPCalibration", value); }

        /// <summary>
        /// This key contains a dot ("DfsInitialization.MaxAllowableCalibrationCurve"), while the
        /// measure-point key just below has none. The two must not be confused when adding related
        /// keys.
        /// </summary>
        public static Curve GetMaxAllowableCalibrationCurve(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Curve>("DfsInitialization.MaxAllowableCalibrationCurve"); }
        public static void SetMaxAllowableCalibrationCurve(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Curve value) { blackboardProperties.SetValue("DfsInitialization.MaxAllowableCalibrationCurve", value); }
        /// <summary>
        /// This is a double under a key with no dot, next to the Curve-valued key above.
        /// </summary>
        public static double GetMaxAllowableCalibrationMeasurePoint(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("DfsInitializationMaxAllowableCalibrationMeasurePoint"); }
        public static void SetMaxAllowableCalibrationMeasurePoint(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value) { blackboardProperties.SetValue("DfsInitializationMaxAllowableCalibrationMeasurePoint", value); }

        /// <summary>
        /// The "Actual…" and "Desired…" prefixes make two independent keys for the same
        /// AutoLevelEnabled flag. Writing the desired value does not change the actual one in this
        /// code.
        /// </summary>
        public static bool GetActualAutoTerminationEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("ActualDfsInitialization.AutoLevelEnabled"); }
        public static void SetActualAutoTerminationEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value) { blackboardProperties.SetValue("ActualDfsInitialization.AutoLevelEnabled", value); }
        /// <summary>
        /// This reads and writes the desired counterpart of the flag above, under its own key.
        /// </summary>
        public static bool GetDesiredAutoTerminationEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("DesiredDfsInitialization.AutoLevelEnabled"); }
        public static void SetDesiredAutoTerminationEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value) { blackboardProperties.SetValue("DesiredDfsInitialization.AutoLevelEnabled", value); }

        /// <summary>
        /// This is an int under a key with a dot. A separate key with no dot,
        /// "DfsInitializationActualNoiseDuration", is handled further down.
        /// </summary>
        public static int GetNoiseDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitialization.NoiseDuration"); }
        public static void SetNoiseDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DfsInitialization.NoiseDuration", value); }

        /// <summary>
        /// The flag lives under "DfsInitialization.VolumeRamp".
        /// </summary>
        public static bool GetVolumeRamp(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("DfsInitialization.VolumeRamp"); }
        public static void SetVolumeRamp(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value) { blackboardProperties.SetValue("DfsInitialization.VolumeRamp", value); }
        public static void SetVolumeRampDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value) { blackboardProperties.SetValue("DfsInitialization.VolumeRamp", value); }

        /// <summary>
        /// This is a setter only; no getter for this key appears here. The value is stored as
        /// passed, with no ShallowCopy call.
        /// </summary>
        public static void SetDfsInitDataWhenError(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsCalibration value) { blackboardProperties.SetValue("DfsInitializationDfsInitDataWhenError", value); }

        /// <summary>
        /// The status is stored and read as a DfsInitErrorCode value directly, not as a string.
        /// This differs from DfsType, which goes through Enum.Parse.
        /// </summary>
        public static DfsInitErrorCode GetStatusCodeEnum(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<DfsInitErrorCode>("DfsInitializationStatusCodeEnum"); }
        public static void SetStatusCodeEnum(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsInitErrorCode value) { blackboardProperties.SetValue("DfsInitializationStatusCodeEnum", value); }

        /// <summary>
        /// This is read-only through this class: there is a getter but no setter for this key.
        /// </summary>
        public static int GetMaxAllowableDelay(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationMaxAllowableDelay"); }

        /// <summary>
        /// This is read-only here as well.
        /// </summary>
        public static bool GetFrmEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("DfsInitializationFrmEnabled"); }

        /// <summary>
        /// The array is read from "ShapingFilterCoefficients", while the enable flag below uses its
        /// own prefixed key. The coefficients and the flag are two separate properties.
        /// </summary>
        public static ShapingCoefficients[] GetShapingFilter(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<ShapingCoefficients[]>("ShapingFilterCoefficients"); }
        public static bool GetShapingFilterEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("DfsInitializationShapingFilterEnable"); }
        public static void SetShapingFilterEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value) { blackboardProperties.SetValue("DfsInitializationShapingFilterEnable", value); }

        /// <summary>
        /// This pairs "Actual" and "Desired" keys for noise amplitude in the same way as the
        /// AutoLevelEnabled flags.
        /// </summary>
        public static int GetActualNoiseAmplitude(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("ActualDfsInitialization.NoiseAmplitude"); }
        public static void SetActualNoiseAmplitude(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("ActualDfsInitialization.NoiseAmplitude", value); }
        public static int GetDesiredNoiseAmplitude(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DesiredDfsInitialization.NoiseAmplitude"); }
        public static void SetDesiredNoiseAmplitude(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DesiredDfsInitialization.NoiseAmplitude", value); }

        /// <summary>
        /// DfsType is stored as text and turned back into an enum with Enum.Parse. A stored
        /// "TypeTeleCoil" becomes DfsType.TypeTeleCoil. A name that is not a member raises
        /// ArgumentException, and a null string raises ArgumentNullException. This overload is
        /// case-sensitive, and a numeric string such as "3" parses to (DfsType)3 even when no
        /// member has that value.
        /// </summary>
        public static DfsType GetDfsType(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return (DfsType)System.Enum.Parse(typeof(DfsType), blackboardProperties.GetValue<string>("DfsInitialization.DfsType")); }
        /// <summary>
        /// ToString on an enum writes the member name, for example "TypeTeleCoil", which is the
        /// form GetDfsType above parses back. A value with no named member is written as its
        /// number.
        /// </summary>
        public static void SetDfsType(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsType value) { blackboardProperties.SetValue("DfsInitialization.DfsType", value.ToString()); }

        /// <summary>
        /// These four doubles are read-only here, each under its own key with no dot. Margin and
        /// RampUp are separate keys for both the peak and the noise ratios.
        /// </summary>
        public static double GetPeakHeadToPeakTailRatioMargin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("DfsInitializationPeakHeadToPeakTailRatioMargin"); }
        public static double GetNoiseHeadToNoiseTailRatioMargin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("DfsInitializationNoiseHeadToNoiseTailRatioMargin"); }
        public static double GetPeakHeadToPeakTailRatioRampUp(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("DfsInitializationPeakHeadToPeakTailRatioRampUp"); }
        public static double GetNoiseHeadToNoiseTailRatioRampUp(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("DfsInitializationNoiseHeadToNoiseTailRatioRampUp"); }

        /// <summary>
        /// These are read-only doubles for the MieSetup variant. Their keys have no prefix and are
        /// separate from the plain ratios below.
        /// </summary>
        public static double GetMeanHeadToTailRatioForBteMicsInMieSetup(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("MeanHeadToTailRatioForBteMicsInMieSetup"); }
        public static double GetPeakHeadToTailRatioForBteMicsInMieSetup(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("PeakHeadToTailRatioForBteMicsInMieSetup"); }

        /// <summary>
        /// These read the plain mean and peak head-to-tail ratios, with no setter in this class.
        /// </summary>
        public static double GetMeanHeadToTailRatio(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("MeanHeadToTailRatio"); }
        public static double GetPeakHeadToTailRatio(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("PeakHeadToTailRatio"); }

        /// <summary>
        /// This is a bool getter/setter pair under a key with no dot.
        /// </summary>
        public static bool GetUpdatedTelecoilDfsData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("DfsInitializationUpdatedTelecoilDfsData"); }
        public static void SetUpdatedTelecoilDfsData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value) { blackboardProperties.SetValue("DfsInitializationUpdatedTelecoilDfsData", value); }

        /// <summary>
        /// The start time is stored as a DateTime value under a key with no dot.
        /// </summary>
        public static DateTime GetStartTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<DateTime>("DfsInitializationStartTime"); }
        public static void SetStartTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DateTime value) { blackboardProperties.SetValue("DfsInitializationStartTime", value); }

        /// <summary>
        /// This key ("DfsInitializationActualNoiseDuration") is separate from
        /// "DfsInitialization.NoiseDuration" above.
        /// </summary>
        public static int GetActualNoiseDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationActualNoiseDuration"); }
        public static void SetActualNoiseDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DfsInitializationActualNoiseDuration", value); }

        /// <summary>
        /// ProgressState is stored as the enum or type value directly, with no string conversion.
        /// </summary>
        public static ProgressState GetProgressState(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<ProgressState>("DfsInitializationProgressState"); }
        public static void SetProgressState(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, ProgressState value) { blackboardProperties.SetValue("DfsInitializationProgressState", value); }

        /// <summary>
        /// The MLS count, the minimum autolevel time and the minimum noise amplitude are separate
        /// int keys, each with its own getter/setter pair.
        /// </summary>
        public static int GetNumberOfMls(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationNumberOfMls"); }
        public static void SetNumberOfMls(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DfsInitializationNumberOfMls", value); }
        public static int GetMinimumTimeForAutolevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationMinimumTimeForAutolevel"); }
        public static void SetMinimumTimeForAutolevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DfsInitializationMinimumTimeForAutolevel", value); }
        public static int GetMinimumNoiseAmplitude(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationMinimumNoiseAmplitude"); }
        public static void SetMinimumNoiseAmplitude(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DfsInitializationMinimumNoiseAmplitude", value); }

        /// <summary>
        /// This is read-only here; the array comes from GetValue&lt;int[]&gt;.
        /// </summary>
        public static int[] GetMaxAllowableCalibrationFrequency(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int[]>("DfsInitializationMaxAllowableCalibrationFrequency"); }

        /// <summary>
        /// The three logging settings use the "InternalDfsInitialization." prefix. SetLogString
        /// below writes "DfsInitialization.LogString", which does not have that prefix.
        /// </summary>
        public static bool GetLoggingEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("InternalDfsInitialization.LoggingEnabled"); }
        public static void SetLoggingEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value) { blackboardProperties.SetValue("InternalDfsInitialization.LoggingEnabled", value); }
        public static string GetLogFileName(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<string>("InternalDfsInitialization.LogFileName"); }
        public static void SetLogFileName(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value) { blackboardProperties.SetValue("InternalDfsInitialization.LogFileName", value); }
        /// <summary>
        /// This is a setter only; no getter for LogString is defined in this class.
        /// </summary>
        public static void SetLogString(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value) { blackboardProperties.SetValue("DfsInitialization.LogString", value); }
        public static string GetLogFullFileName(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<string>("InternalDfsInitialization.LogFullFileName"); }
        public static void SetLogFullFileName(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value) { blackboardProperties.SetValue("InternalDfsInitialization.LogFullFileName", value); }

        /// <summary>
        /// These are Vector getter/setter pairs for the front, rear and Mie responses under
        /// "DfsInitInitResp…" keys. Further down, "DfsInitialization…" keys hold a separate set of
        /// Vector properties with similar names.
        /// </summary>
        public static Vector GetInitRespFront(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Vector>("DfsInitInitRespFront"); }
        public static void SetInitRespFront(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value) { blackboardProperties.SetValue("DfsInitInitRespFront", value); }
        public static Vector GetInitRespRear(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Vector>("DfsInitInitRespRear"); }
        public static void SetInitRespRear(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value) { blackboardProperties.SetValue("DfsInitInitRespRear", value); }
        public static Vector GetInitRespMie(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Vector>("DfsInitInitRespMie"); }
        public static void SetInitRespMie(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value) { blackboardProperties.SetValue("DfsInitInitRespMie", value); }

        /// <summary>
        /// The filter object is stored and returned through SetValue/GetValue with no copy call in
        /// this class.
        /// </summary>
        public static FixedFeedbackCorrectionFilter GetFixedFbcFilter(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<FixedFeedbackCorrectionFilter>("DfsInitFixedFbcFilter"); }
        public static void SetFixedFbcFilter(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, FixedFeedbackCorrectionFilter value) { blackboardProperties.SetValue("DfsInitFixedFbcFilter", value); }

        /// <summary>
        /// This reads the measured maximum stable gain and the maximum stable gain curve; both are
        /// read-only here. Two further curves, Omni and Dual, have their own keys lower down.
        /// </summary>
        public static Curve GetMaximumStableGainMeasured(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Curve>("MaximumStableGainMeasured"); }
        public static Curve GetMaximumStableGainCurve(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Curve>("MaximumStableGainCurve"); }
        /// <summary>
        /// This is a read-only bool under "DfsInitializationCallano".
        /// </summary>
        public static bool GetCallano(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("DfsInitializationCallano"); }

        /// <summary>
        /// The sequence length is passed to SetValue and read with GetValue&lt;short&gt;, so both
        /// sides use short.
        /// </summary>
        public static void SetMlsSequenceLength(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value) { blackboardProperties.SetValue("DfsInitializationMlsSequenceLength", value); }
        public static short GetMlsSequenceLength(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<short>("DfsInitializationMlsSequenceLength"); }

        /// <summary>
        /// These Vector pairs use "DfsInitialization" keys with no dot, separate from the
        /// "DfsInitInitResp…" keys above.
        /// </summary>
        public static void SetDfsInitializationRear(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value) { blackboardProperties.SetValue("DfsInitializationRear", value); }
        public static Vector GetDfsInitializationRear(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Vector>("DfsInitializationRear"); }
        public static void SetDfsInitializationFront(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value) { blackboardProperties.SetValue("DfsInitializationFront", value); }
        public static Vector GetDfsInitializationFront(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Vector>("DfsInitializationFront"); }
        public static void SetDfsInitializationMie(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value) { blackboardProperties.SetValue("DfsInitializationMie", value); }
        public static Vector GetDfsInitializationMie(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Vector>("DfsInitializationMie"); }
        /// <summary>
        /// The Mie length is an int stored under its own key. Nothing here keeps it in step with
        /// the length of the Mie vector.
        /// </summary>
        public static int GetDfsInitializationMieLength(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationMieLength"); }
        public static void SetDfsInitializationMieLength(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DfsInitializationMieLength", value); }
        /// <summary>
        /// This holds one ProgressModuleState per string key in a single Dictionary stored under
        /// one blackboard key.
        /// </summary>
        public static void SetInitializationProgressModuleState(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Dictionary<string, ProgressModuleState> value) { blackboardProperties.SetValue("DfsInitializationProgressModuleState", value); }
        public static Dictionary<string, ProgressModuleState> GetInitializationProgressModuleState(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Dictionary<string, ProgressModuleState>>("DfsInitializationProgressModuleState"); }
        /// <summary>
        /// The Omni and Dual maximum-stable-gain curves are two keys, each with its own
        /// getter/setter pair.
        /// </summary>
        public static Curve GetInitializationMaximumStableGainOmni(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Curve>("DfsInitializationMaximumStableGainOmni"); }
        public static void SetInitializationMaximumStableGainOmni(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Curve value) { blackboardProperties.SetValue("DfsInitializationMaximumStableGainOmni", value); }
        public static Curve GetInitializationMaximumStableGainDual(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Curve>("DfsInitializationMaximumStableGainDual"); }
        public static void SetInitializationMaximumStableGainDual(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Curve value) { blackboardProperties.SetValue("DfsInitializationMaximumStableGainDual", value); }

        /// <summary>
        /// This is an int under a "DfsInit" key.
        /// </summary>
        public static int GetPeakShift(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitPeakShift"); }
        public static void SetPeakShift(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("DfsInitPeakShift", value); }

        /// <summary>
        /// This key uses an "Afxdfs" prefix, unlike the other keys in this class.
        /// </summary>
        public static int GetClampSumScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("AfxdfsClampSumScale"); }
        public static void SetClampSumScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue("AfxdfsClampSumScale", value); }


        /// <summary>
        /// These four setters take strings and have no DfsType parameter, so they write only the
        /// non-telecoil key names.
        /// </summary>
        public static void SetLowFreqCosineWindowFreqMin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value) { blackboardProperties.SetValue("LFCosineWindowFMin", value); }
        public static void SetLowFreqCosineWindowFreqMax(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value) { blackboardProperties.SetValue("LFCosineWindowFMax", value); }
        public static void SetHighFreqCosineWindowFreqMin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value) { blackboardProperties.SetValue("HFCosineWindowFMin", value); }
        public static void SetHighFreqCosineWindowFreqMax(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value) { blackboardProperties.SetValue("HFCosineWindowFMax", value); }
        /// <summary>
        /// This is an int[] getter/setter pair for "MaxIterToFinalize". MaxFailToFinalize below has
        /// only a getter.
        /// </summary>
        public static int[] GetMaxIterToFinalize(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int[]>("MaxIterToFinalize"); }
        public static void SetMaxIterToFinalize(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] value) { blackboardProperties.SetValue("MaxIterToFinalize", value); }
        /// <summary>
        /// This is read-only here; the int[] under "MaxFailToFinalize" is returned as GetValue
        /// yields it.
        /// </summary>
        public static int[] GetMaxFailToFinalize(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int[]>("MaxFailToFinalize"); }
        /// <summary>
        /// "MaxAbsFxpPole" is read-only and a different key from "MaxAbsPole", which has both a
        /// getter and a setter.
        /// </summary>
        public static double GetMaxAbsFxpPole(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("MaxAbsFxpPole"); }
        public static double GetMaxAbsPole(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("MaxAbsPole"); }
        public static void SetMaxAbsPole(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value) { blackboardProperties.SetValue("MaxAbsPole", value); }
        public static bool GetApplyAntiAliasing(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("ApplyAntiAliasing"); }
        public static void SetApplyAntiAliasing(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value) { blackboardProperties.SetValue("ApplyAntiAliasing", value); }
        /// <summary>
        /// This setter writes "ApplyBoostGain", the same key that GetApplyBoostGain further down
        /// reads.
        /// </summary>
        public static void SetApplyBoostGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value) { blackboardProperties.SetValue("ApplyBoostGain", value); }
        /// <summary>
        /// The maximum and minimum search-range bounds are two independent int keys. Neither this
        /// method nor the next compares them.
        /// </summary>
        public static int GetBulkDelayMaxSearchRange(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("BulkDelayMaxSearchRange"); }
        public static int GetBulkDelayMinSearchRange(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("BulkDelayMinSearchRange"); }
        public static double GetTolToFinalize(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("TolToFinalize"); }
        public static bool GetUseResponseMagnitudeWeighting(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("UseResponseMagnitudeWeighting"); }
        public static bool GetFinalizeSolution(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("FinalizeSolution"); }
        public static bool GetGnFinalizeSolution(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("GnFinalizeSolution"); }
        public static bool GetRetryBestUnstable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("RetryBestUnstable"); }
        public static int GetRetryAdjacentBulkDelays(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("RetryAdjacentBulkDelays"); }
        /// <summary>
        /// This returns the raw string stored under "ApplyCosineWindows"; it is not parsed here.
        /// </summary>
        public static string GetApplyCosineWindows(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<string>("ApplyCosineWindows"); }
        public static bool GetDcZeroExcludedInResponse(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("DcZeroExcludedInResponse"); }
        public static int GetWindowRespReduction(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("WindowRespReduction"); }
        public static bool GetApplyInsertionGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("ApplyInsertionGain"); }
        public static double GetOpenEarGainCompensation(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("OpenEarGainCompensation"); }
        public static Curve GetOpenEarGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Curve>("OpenEarGain"); }
        /// <summary>
        /// These are read-only getters for NBins and the boost settings. Each reads its own key
        /// with no prefix.
        /// </summary>
        public static int GetNBins(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("NBins"); }
        /// <summary>
        /// This reads the same "ApplyBoostGain" key that SetApplyBoostGain, defined further up,
        /// writes.
        /// </summary>
        public static bool GetApplyBoostGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("ApplyBoostGain"); }
        public static double GetBoostLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("BoostLevel"); }
        public static double GetBoostMax(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("BoostMax"); }
        public static double GetBoostNorm(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("BoostNorm"); }
        /// <summary>
        /// Only DfsType.TypeTeleCoil selects the "...TeleCoil" key; every other DfsType reads the plain
        /// key. Single requires exactly one entry whose Bandwidth equals the current audio
        /// bandwidth, and throws InvalidOperationException when there are none or several. For
        /// example, with entries for two bandwidths, only the one matching GetAudioBandwidth is
        /// returned. GetAudioBandwidth is called inside the predicate, so it runs once per entry
        /// scanned.
        /// </summary>
        public static double GetLowFreqCosineWindowFreqMin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsType dfsType) { return blackboardProperties.GetValue<BandwidthSettings[]>(dfsType == DfsType.TypeTeleCoil ? "LFCosineWindowFMinTeleCoil" : "LFCosineWindowFMin").Single(s => s.Bandwidth.Equals(blackboardProperties.GetAudioBandwidth())).Settings; }
        /// <summary>
        /// This selects the low-frequency maximum, choosing between "LFCosineWindowFMaxTeleCoil"
        /// and "LFCosineWindowFMax" by DfsType. It then applies the same Single-by-bandwidth rule
        /// as the method above and returns the Settings of the matching entry.
        /// </summary>
        public static double GetLowFreqCosineWindowFreqMax(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsType dfsType) { return blackboardProperties.GetValue<BandwidthSettings[]>(dfsType == DfsType.TypeTeleCoil ? "LFCosineWindowFMaxTeleCoil" : "LFCosineWindowFMax").Single(s => s.Bandwidth.Equals(blackboardProperties.GetAudioBandwidth())).Settings; }
        /// <summary>
        /// This uses the high-frequency minimum keys with the same DfsType and bandwidth selection.
        /// It shares the same throwing conditions when there is no match or more than one.
        /// </summary>
        public static double GetHighFreqCosineWindowFreqMin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsType dfsType) { return blackboardProperties.GetValue<BandwidthSettings[]>(dfsType == DfsType.TypeTeleCoil ? "HFCosineWindowFMinTeleCoil" : "HFCosineWindowFMin").Single(s => s.Bandwidth.Equals(blackboardProperties.GetAudioBandwidth())).Settings; }
        /// <summary>
        /// This uses the high-frequency maximum keys with the same selection. Only
        /// DfsType.TypeTeleCoil picks the "TeleCoil" key.
        /// </summary>
        public static double GetHighFreqCosineWindowFreqMax(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsType dfsType) { return blackboardProperties.GetValue<BandwidthSettings[]>(dfsType == DfsType.TypeTeleCoil ? "HFCosineWindowFMaxTeleCoil" : "HFCosineWindowFMax").Single(s => s.Bandwidth.Equals(blackboardProperties.GetAudioBandwidth())).Settings; }
    }
}
