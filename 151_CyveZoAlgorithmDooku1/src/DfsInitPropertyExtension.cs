/*
 * Gives typed, named access to a shared blackboard for DFS initialization. Each extension method
 * on a dictionary of BlackboardCommand looks up one command by a fixed key and invokes it. Each
 * method on a dictionary of BlackboardProperty reads or writes one value by a fixed key through
 * GetValue<T> or SetValue<T>. The class keeps no state of its own, so a setter and a getter share
 * data only when their key strings match exactly, and keys mix dotted and undotted forms. A few
 * methods add logic on top of the lookup: two calibration getters pass the stored object through
 * ShallowCopy, the DFS type is stored as its enum name and parsed back, and four cosine-window
 * getters pick a key by DFS type and then the single entry for the current audio bandwidth.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using CyveZo.Algorithm.Dooku1.DfsModeller1;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// Every member is a static extension method, so callers write calls such as
    /// blackboardProperties.GetNoiseDuration(). The class declares no fields, so results depend
    /// only on the dictionaries passed in and on the order in which callers write to them.
    /// </summary>
    public static class DfsInitPropertyExtension
    {
        /// <summary>
        /// Invokes the command registered under "DfsInitData.CreateDfsInitLayoutItem" with no
        /// arguments. Any value the command returns is dropped, because this wrapper is void.
        /// </summary>
        public static void CreateDfsInitLayoutItem(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand)
        {
            blackboardCommand["DfsInitData.CreateDfsInitLayoutItem"].Invoke();
        }

        /// <summary>
        /// Passes channel first and hi second. The command under this key receives them in that
        /// order, so swapping the parameters here would hand each value to the wrong slot of the
        /// registered command.
        /// </summary>
        public static void SaveDfsData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, HearingInstrument hi)
        {
            blackboardCommand["DfsInitData.SaveDfsData"].Invoke(channel, hi);
        }

        /// <summary>
        /// Takes no channel or instrument. Whatever the command writes must already be reachable
        /// from the blackboard or from the command's own state.
        /// </summary>
        public static void WriteTeleCoilData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand)
        {
            blackboardCommand["DfsInitData.WriteTeleCoilData"].Invoke();
        }

        /// <summary>
        /// The key is "DfsInitData.SaveTcDfsData" and does not contain the method name, so
        /// searching the registrations for "SaveTeleCoilData" will not find the command this method
        /// calls.
        /// </summary>
        public static void SaveTeleCoilData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, HearingInstrument hi)
        {
            blackboardCommand["DfsInitData.SaveTcDfsData"].Invoke(channel, hi);
        }

        /// <summary>
        /// This command lives in the "DfsInitialization." key group, not in "DfsInitData." like the
        /// save and write commands above, even though it also deals with telecoil DFS data.
        /// </summary>
        public static void UpdateTelecoilDfsData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, HearingInstrument hi)
        {
            blackboardCommand["DfsInitialization.UpdateTelecoilDfsData"].Invoke(channel, hi);
        }

        /// <summary>
        /// Forwards only the channel. No hearing instrument is passed, unlike the save, commit and
        /// reset commands.
        /// </summary>
        public static void InitializationSetupEvent(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel)
        {
            blackboardCommand["DfsInitialization.InitializationSetupEvent"].Invoke(channel);
        }


        /// <summary>
        /// The stored DfsCalibration is passed through ShallowCopy before it is returned, so the
        /// caller gets ShallowCopy's result rather than the object that GetValue yields.
        /// SetDfsInitData stores its argument without that step.
        /// </summary>
        public static DfsCalibration GetDfsInitData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<DfsCalibration>("DfsInitData").ShallowCopy();
        }

        /// <summary>
        /// Reads the telecoil calibration under "TelecoilInitData" and returns ShallowCopy's result
        /// in the same way as GetDfsInitData. The telecoil and DFS calibrations are held under two
        /// separate keys.
        /// </summary>
        public static TelecoilCalibration GetTelecoilInitData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<TelecoilCalibration>("TelecoilInitData").ShallowCopy();
        }

        /// <summary>
        /// Stores the given object under "DfsInitData", the same key GetDfsInitData reads. No copy
        /// is made on this side, so the object passed in is what SetValue receives.
        /// </summary>
        public static void SetDfsInitData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsCalibration value)
        {
            blackboardProperties.SetValue<DfsCalibration>("DfsInitData", value);
        }

        /// <summary>
        /// Writes under "TelecoilInitData", matching GetTelecoilInitData. As with the DFS setter,
        /// no ShallowCopy is applied on write.
        /// </summary>
        public static void SetTelecoilInitData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, TelecoilCalibration value)
        {
            blackboardProperties.SetValue<TelecoilCalibration>("TelecoilInitData", value);
        }

        /// <summary>
        /// The command's result is cast to string. A null result stays null, and a result of any
        /// other runtime type throws InvalidCastException.
        /// </summary>
        public static string Dump(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand)
        {
            return (string)blackboardCommand["DfsInitData.Dump"].Invoke();
        }

        /// <summary>
        /// Despite the name, this calls "DfsInitialization.GetInitializationData", not the Dump
        /// command above. It returns the string that PumpInitData accepts, so the two methods pair
        /// the Get and Set commands of the same group.
        /// </summary>
        public static string DumpInitData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand)
        {
            return (string)blackboardCommand["DfsInitialization.GetInitializationData"].Invoke();
        }

        /// <summary>
        /// Hands the string unchanged to "DfsInitialization.SetInitializationData". Any parsing or
        /// validation of its contents happens inside that command, not here.
        /// </summary>
        public static void PumpInitData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, string dfsInitData)
        {
            blackboardCommand["DfsInitialization.SetInitializationData"].Invoke(dfsInitData);
        }

        /// <summary>
        /// The method is named CommitDfsData but the key is "DfsInitialization.CommitDfsInit". Keep
        /// this in mind when tracing the registration by name.
        /// </summary>
        public static void CommitDfsData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, HearingInstrument hi)
        {
            blackboardCommand["DfsInitialization.CommitDfsInit"].Invoke(channel, hi);
        }

        /// <summary>
        /// Passes channel then hi to the reset command. This matches the argument order of
        /// SaveDfsData and CommitDfsData.
        /// </summary>
        public static void ResetInitData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, HearingInstrument hi)
        {
            blackboardCommand["DfsInitialization.ResetInitData"].Invoke(channel, hi);
        }

        /// <summary>
        /// One of two overloads with this name. The dictionary type picks the overload: this one
        /// applies to HearingInstrumentCommand and calls Execute, while the other applies to
        /// BlackboardCommand and calls Invoke, with the same key. The (int) cast unboxes, so a null
        /// result throws NullReferenceException and a boxed long or short throws
        /// InvalidCastException.
        /// </summary>
        public static int InitializationProgress(this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel, HearingInstrument hi)
        {
            return (int)blackboardCommand["DfsInitialization.InitializationProgress"].Execute(channel, hi);
        }

        /// <summary>
        /// This pair and the two that follow store modeller order counts as plain ints under
        /// undotted "DfsInitialization..." keys. Nothing in these wrappers rejects zero or negative
        /// counts, so any range rule belongs to the code that consumes them.
        /// </summary>
        public static int GetNumberOfZerosInModeller(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitializationNumberOfZerosInModeller");
        }

        public static void SetNumberOfZerosInModeller(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DfsInitializationNumberOfZerosInModeller", value);
        }

        /// <summary>
        /// Uses its own key containing "Ch2", separate from GetNumberOfZerosInModeller. Setting one
        /// count leaves the other untouched.
        /// </summary>
        public static int GetNumberOfCh2ZerosInModeller(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitializationNumberOfCh2ZerosInModeller");
        }

        public static void SetNumberOfCh2ZerosInModeller(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DfsInitializationNumberOfCh2ZerosInModeller", value);
        }

        /// <summary>
        /// The pole count is held apart from both zero counts. Each of the three modeller counts
        /// must be written on its own.
        /// </summary>
        public static int GetNumberOfPolesInModeller(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitializationNumberOfPolesInModeller");
        }

        public static void SetNumberOfPolesInModeller(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DfsInitializationNumberOfPolesInModeller", value);
        }

        /// <summary>
        /// AScale, CScale and OutScale share one pattern: an int getter and setter built on the
        /// same literal key. Renaming a key therefore means editing both methods of the pair, or
        /// the getter will read a key that nothing writes.
        /// </summary>
        public static int GetAScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitializationAScale");
        }

        public static void SetAScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DfsInitializationAScale", value);
        }

        public static int GetCScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitializationCScale");
        }

        public static void SetCScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DfsInitializationCScale", value);
        }

        public static int GetOutScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitializationOutScale");
        }

        public static void SetOutScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DfsInitializationOutScale", value);
        }

        /// <summary>
        /// Takes only a channel and returns nothing. Any response it reads has to be stored by the
        /// command itself, since this wrapper hands nothing back to the caller.
        /// </summary>
        public static void ReadAccumulatedResponse(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel)
        {
            blackboardCommand["DfsInitialization.ReadAccumulatedResponse"].Invoke(channel);
        }

        /// <summary>
        /// Invokes the abort command for the given channel. No instrument is passed, and no status
        /// is returned here.
        /// </summary>
        public static void AbortInitialization(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel)
        {
            blackboardCommand["DfsInitialization.AbortInitialization"].Invoke(channel);
        }

        /// <summary>
        /// Starts initialization for a channel. Progress is then polled through
        /// InitializationProgress, which uses the same "DfsInitialization." key group.
        /// </summary>
        public static void StartInitialization(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel)
        {
            blackboardCommand["DfsInitialization.StartInitialization"].Invoke(channel);
        }

        /// <summary>
        /// BlackboardCommand overload of InitializationProgress. It uses Invoke instead of Execute
        /// with the same key, and the same unboxing rules apply to its (int) cast.
        /// </summary>
        public static int InitializationProgress(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, HearingInstrument hi)
        {
            return (int)blackboardCommand["DfsInitialization.InitializationProgress"].Invoke(channel, hi);
        }

        /// <summary>
        /// Calibration values in this pair and the DSP pair below are stored as ints, so fractional
        /// values cannot be kept under these keys.
        /// </summary>
        public static int GetDBSPLCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitializationDBSPLCalibration");
        }

        public static void SetDBSPLCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DfsInitializationDBSPLCalibration", value);
        }

        public static int GetDSPCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitializationDSPCalibration");
        }

        public static void SetDSPCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DfsInitializationDSPCalibration", value);
        }

        /// <summary>
        /// This key is dotted ("DfsInitialization.MaxAllowableCalibrationCurve") while the
        /// measure-point key below is not. The two keys must not be normalized to one style unless
        /// the registrations change with them.
        /// </summary>
        public static Curve GetMaxAllowableCalibrationCurve(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Curve>("DfsInitialization.MaxAllowableCalibrationCurve");
        }

        public static void SetMaxAllowableCalibrationCurve(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Curve value)
        {
            blackboardProperties.SetValue<Curve>("DfsInitialization.MaxAllowableCalibrationCurve", value);
        }

        /// <summary>
        /// Stores a double under an undotted key. It sits beside the curve above, but the two
        /// values are written and read independently.
        /// </summary>
        public static double GetMaxAllowableCalibrationMeasurePoint(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<double>("DfsInitializationMaxAllowableCalibrationMeasurePoint");
        }
        /// <summary>
        /// Writes a double under the same key the getter above reads.
        /// </summary>
        public static void SetMaxAllowableCalibrationMeasurePoint(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            blackboardProperties.SetValue<double>("DfsInitializationMaxAllowableCalibrationMeasurePoint", value);
        }

        /// <summary>
        /// The method says AutoTermination but the key says AutoLevelEnabled, under the
        /// "ActualDfsInitialization." prefix. The Actual and Desired values use different keys, so
        /// writing one never changes the other in this class.
        /// </summary>
        public static bool GetActualAutoTerminationEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<bool>("ActualDfsInitialization.AutoLevelEnabled");
        }

        public static void SetActualAutoTerminationEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            blackboardProperties.SetValue<bool>("ActualDfsInitialization.AutoLevelEnabled", value);
        }

        /// <summary>
        /// Desired counterpart of the flag above, under the "DesiredDfsInitialization." prefix.
        /// </summary>
        public static bool GetDesiredAutoTerminationEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<bool>("DesiredDfsInitialization.AutoLevelEnabled");
        }

        public static void SetDesiredAutoTerminationEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            blackboardProperties.SetValue<bool>("DesiredDfsInitialization.AutoLevelEnabled", value);
        }

        /// <summary>
        /// Uses the dotted key "DfsInitialization.NoiseDuration". This is not the undotted
        /// "DfsInitializationActualNoiseDuration" read by GetActualNoiseDuration, so the two
        /// durations are separate values.
        /// </summary>
        public static int GetNoiseDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitialization.NoiseDuration");
        }

        public static void SetNoiseDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DfsInitialization.NoiseDuration", value);
        }

        /// <summary>
        /// Bool flag under "DfsInitialization.VolumeRamp".
        /// </summary>
        public static bool GetVolumeRamp(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<bool>("DfsInitialization.VolumeRamp");
        }

        public static void SetVolumeRamp(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            blackboardProperties.SetValue<bool>("DfsInitialization.VolumeRamp", value);
        }

        public static void SetVolumeRampDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            blackboardProperties.SetValue<bool>("DfsInitialization.VolumeRamp", value);
        }

        /// <summary>
        /// Writes to a key separate from "DfsInitData", so error-time calibration data does not
        /// overwrite the value GetDfsInitData returns. This class has no matching getter.
        /// </summary>
        public static void SetDfsInitDataWhenError(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsCalibration value)
        {
            blackboardProperties.SetValue<DfsCalibration>("DfsInitializationDfsInitDataWhenError", value);
        }

        /// <summary>
        /// The error code is stored as the enum type itself, unlike the DFS type, which is stored
        /// as a string.
        /// </summary>
        public static DfsInitErrorCode GetStatusCodeEnum(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<DfsInitErrorCode>("DfsInitializationStatusCodeEnum");
        }

        public static void SetStatusCodeEnum(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsInitErrorCode value)
        {
            blackboardProperties.SetValue<DfsInitErrorCode>("DfsInitializationStatusCodeEnum", value);
        }

        /// <summary>
        /// Read-only here. No setter for this key exists in the class.
        /// </summary>
        public static int GetMaxAllowableDelay(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitializationMaxAllowableDelay");
        }

        /// <summary>
        /// This key carries no "DfsInitialization" prefix. The array is returned as GetValue yields
        /// it, with no ShallowCopy applied.
        /// </summary>
        public static ShapingCoefficients[] GetShapingFilter(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<ShapingCoefficients[]>("ShapingFilterCoefficients");
        }

        /// <summary>
        /// Bool flag for the shaping filter, stored separately from the coefficient array read
        /// above.
        /// </summary>
        public static bool GetShapingFilterEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<bool>("DfsInitializationShapingFilterEnable");
        }

        public static void SetShapingFilterEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            blackboardProperties.SetValue<bool>("DfsInitializationShapingFilterEnable", value);
        }

        /// <summary>
        /// Actual noise amplitude as an int. It is kept apart from the desired amplitude below
        /// under a different prefix.
        /// </summary>
        public static int GetActualNoiseAmplitude(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("ActualDfsInitialization.NoiseAmplitude");
        }

        public static void SetActualNoiseAmplitude(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("ActualDfsInitialization.NoiseAmplitude", value);
        }

        /// <summary>
        /// Desired noise amplitude under "DesiredDfsInitialization.NoiseAmplitude". It does not
        /// change the actual value stored above.
        /// </summary>
        public static int GetDesiredNoiseAmplitude(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DesiredDfsInitialization.NoiseAmplitude");
        }

        public static void SetDesiredNoiseAmplitude(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DesiredDfsInitialization.NoiseAmplitude", value);
        }

        /// <summary>
        /// The type is stored as text, and Enum.Parse turns it back into the enum. For example,
        /// after SetDfsType(TypeTeleCoil) the stored string is "TypeTeleCoil" and parsing returns
        /// TypeTeleCoil. Parse is case-sensitive here, throws ArgumentException for a name that is
        /// not a member and ArgumentNullException for null, and also accepts a numeric string.
        /// </summary>
        public static DfsInitProp.DfsType GetDfsType(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return (DfsInitProp.DfsType)Enum.Parse(typeof(DfsInitProp.DfsType), blackboardProperties.GetValue<string>("DfsInitialization.DfsType"));
        }
        /// <summary>
        /// value.ToString() writes the member name, which is the form GetDfsType parses back. A
        /// value with no named member is written as its number, which Parse also accepts.
        /// </summary>
        public static void SetDfsType(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsInitProp.DfsType value)
        {
            blackboardProperties.SetValue<string>("DfsInitialization.DfsType", value.ToString());
        }

        /// <summary>
        /// This getter and the three after it are read-only doubles under undotted keys, pairing
        /// peak and noise ratios in a Margin variant and a RampUp variant. No setters exist here,
        /// so these values come from wherever the blackboard is filled.
        /// </summary>
        public static double GetPeakHeadToPeakTailRatioMargin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<double>("DfsInitializationPeakHeadToPeakTailRatioMargin");
        }

        public static double GetNoiseHeadToNoiseTailRatioMargin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<double>("DfsInitializationNoiseHeadToNoiseTailRatioMargin");
        }

        public static double GetPeakHeadToPeakTailRatioRampUp(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<double>("DfsInitializationPeakHeadToPeakTailRatioRampUp");
        }

        public static double GetNoiseHeadToNoiseTailRatioRampUp(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<double>("DfsInitializationNoiseHeadToNoiseTailRatioRampUp");
        }

        /// <summary>
        /// Unlike the ratio getters above, this key and the next have no "DfsInitialization"
        /// prefix.
        /// </summary>
        public static double GetMeanHeadToTailRatio(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<double>("MeanHeadToTailRatio");
        }

        public static double GetPeakHeadToTailRatio(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<double>("PeakHeadToTailRatio");
        }

        /// <summary>
        /// Bool stored under its own key. Nothing in this class links it to the
        /// UpdateTelecoilDfsData command, so any caller that relies on the flag must set it
        /// explicitly.
        /// </summary>
        public static bool GetUpdatedTelecoilDfsData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<bool>("DfsInitializationUpdatedTelecoilDfsData");
        }

        public static void SetUpdatedTelecoilDfsData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            blackboardProperties.SetValue<bool>("DfsInitializationUpdatedTelecoilDfsData", value);
        }

        /// <summary>
        /// DateTime is a value type, so the caller receives its own copy of the stored time.
        /// </summary>
        public static DateTime GetStartTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<DateTime>("DfsInitializationStartTime");
        }

        public static void SetStartTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DateTime value)
        {
            blackboardProperties.SetValue<DateTime>("DfsInitializationStartTime", value);
        }

        /// <summary>
        /// Undotted key, separate from the dotted "DfsInitialization.NoiseDuration" read by
        /// GetNoiseDuration.
        /// </summary>
        public static int GetActualNoiseDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitializationActualNoiseDuration");
        }

        public static void SetActualNoiseDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DfsInitializationActualNoiseDuration", value);
        }

        /// <summary>
        /// The progress state is stored as a ProgressState value. The int from
        /// InitializationProgress is a different value, produced by a command rather than read from
        /// this property.
        /// </summary>
        public static ProgressState GetProgressState(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<ProgressState>("DfsInitializationProgressState");
        }

        public static void SetProgressState(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, ProgressState value)
        {
            blackboardProperties.SetValue<ProgressState>("DfsInitializationProgressState", value);
        }

        /// <summary>
        /// Int count under "DfsInitializationNumberOfMls".
        /// </summary>
        public static int GetNumberOfMls(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitializationNumberOfMls");
        }

        public static void SetNumberOfMls(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DfsInitializationNumberOfMls", value);
        }

        /// <summary>
        /// Int value under "DfsInitializationMinimumTimeForAutolevel".
        /// </summary>
        public static int GetMinimumTimeForAutolevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitializationMinimumTimeForAutolevel");
        }

        public static void SetMinimumTimeForAutolevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DfsInitializationMinimumTimeForAutolevel", value);
        }

        /// <summary>
        /// Int value under "DfsInitializationMinimumNoiseAmplitude", stored separately from the
        /// actual and desired amplitudes.
        /// </summary>
        public static int GetMinimumNoiseAmplitude(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitializationMinimumNoiseAmplitude");
        }

        public static void SetMinimumNoiseAmplitude(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DfsInitializationMinimumNoiseAmplitude", value);
        }

        /// <summary>
        /// Read-only int array under an undotted key, separate from the calibration curve and
        /// measure point above.
        /// </summary>
        public static int[] GetMaxAllowableCalibrationFrequency(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int[]>("DfsInitializationMaxAllowableCalibrationFrequency");
        }

        /// <summary>
        /// Logging keys use an "InternalDfsInitialization." prefix. SetLogString below uses
        /// "DfsInitialization." instead, so keys from the two groups are not interchangeable.
        /// </summary>
        public static bool GetLoggingEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<bool>("InternalDfsInitialization.LoggingEnabled");
        }

        public static void SetLoggingEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            blackboardProperties.SetValue<bool>("InternalDfsInitialization.LoggingEnabled", value);
        }

        /// <summary>
        /// Reads the file name under the internal prefix.
        /// </summary>
        public static string GetLogFileName(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<string>("InternalDfsInitialization.LogFileName");
        }

        public static void SetLogFileName(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            blackboardProperties.SetValue<string>("InternalDfsInitialization.LogFileName", value);
        }

        /// <summary>
        /// Write-only here. No getter for "DfsInitialization.LogString" exists in this class.
        /// </summary>
        public static void SetLogString(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            blackboardProperties.SetValue<string>("DfsInitialization.LogString", value);
        }

        /// <summary>
        /// Full file name and plain file name use two keys, so setting one does not update the
        /// other.
        /// </summary>
        public static string GetLogFullFileName(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<string>("InternalDfsInitialization.LogFullFileName");
        }

        public static void SetLogFullFileName(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            blackboardProperties.SetValue<string>("InternalDfsInitialization.LogFullFileName", value);
        }

        /// <summary>
        /// Keys here start with "DfsInitInitResp". They differ from the "DfsInitializationFront"
        /// and "DfsInitializationRear" keys further down, so these are separate vectors even though
        /// the names look alike.
        /// </summary>
        public static Vector GetInitRespFront(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Vector>("DfsInitInitRespFront");
        }

        public static void SetInitRespFront(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value)
        {
            blackboardProperties.SetValue<Vector>("DfsInitInitRespFront", value);
        }

        /// <summary>
        /// Rear counterpart of the front vector above, under "DfsInitInitRespRear".
        /// </summary>
        public static Vector GetInitRespRear(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Vector>("DfsInitInitRespRear");
        }

        public static void SetInitRespRear(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value)
        {
            blackboardProperties.SetValue<Vector>("DfsInitInitRespRear", value);
        }

        /// <summary>
        /// Read and written under one key, "DfsInitFixedFbcFilter".
        /// </summary>
        public static FixedFeedbackCorrectionFilter GetFixedFbcFilter(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<FixedFeedbackCorrectionFilter>("DfsInitFixedFbcFilter");
        }

        public static void SetFixedFbcFilter(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, FixedFeedbackCorrectionFilter value)
        {
            blackboardProperties.SetValue<FixedFeedbackCorrectionFilter>("DfsInitFixedFbcFilter", value);
        }

        /// <summary>
        /// Read-only and unprefixed. These two curves are separate keys from the Omni and Dual
        /// maximum-stable-gain curves further down.
        /// </summary>
        public static Curve GetMaximumStableGainMeasured(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Curve>("MaximumStableGainMeasured");
        }

        public static Curve GetMaximumStableGainCurve(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Curve>("MaximumStableGainCurve");
        }

        /// <summary>
        /// Read-only bool under "DfsInitializationCallano".
        /// </summary>
        public static bool GetCallano(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<bool>("DfsInitializationCallano");
        }

        /// <summary>
        /// Stored as a short, so callers holding an int must cast. Values run from -32768 to 32767;
        /// in an unchecked context a cast of 40000 wraps to -25536.
        /// </summary>
        public static void SetMlsSequenceLength(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
        {
            blackboardProperties.SetValue<short>("DfsInitializationMlsSequenceLength", value);
        }

        /// <summary>
        /// Must read with GetValue&lt;short&gt; to match the type written by the setter above.
        /// </summary>
        public static short GetMlsSequenceLength(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<short>("DfsInitializationMlsSequenceLength");
        }

        /// <summary>
        /// Rear, front and extra vectors each have a get/set pair on their own undotted key.
        /// </summary>
        public static void SetDfsInitializationRear(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value)
        {
            blackboardProperties.SetValue<Vector>("DfsInitializationRear", value);
        }
        public static Vector GetDfsInitializationRear(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Vector>("DfsInitializationRear");
        }
        public static void SetDfsInitializationFront(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value)
        {
            blackboardProperties.SetValue<Vector>("DfsInitializationFront", value);
        }
        public static Vector GetDfsInitializationFront(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Vector>("DfsInitializationFront");
        }
        public static void SetDfsInitializationExtra(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value)
        {
            blackboardProperties.SetValue<Vector>("DfsInitializationExtra", value);
        }
        public static Vector GetDfsInitializationExtra(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Vector>("DfsInitializationExtra");
        }
        /// <summary>
        /// The extra length is a separate int. Nothing here derives it from, or checks it against,
        /// the extra vector stored above, so callers must keep the two consistent.
        /// </summary>
        public static int GetDfsInitializationExtraLength(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitializationExtraLength");
        }
        public static void SetDfsInitializationExtraLength(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DfsInitializationExtraLength", value);
        }


        /// <summary>
        /// Stores a whole dictionary of module states under one key, so updating one module means
        /// reading the dictionary, changing it and writing it back.
        /// </summary>
        public static void SetInitializationProgressModuleState(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Dictionary<string, ProgressModuleState> value)
        {
            blackboardProperties.SetValue<Dictionary<string, ProgressModuleState>>("DfsInitializationProgressModuleState", value);
        }
        public static Dictionary<string, ProgressModuleState> GetInitializationProgressModuleState(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Dictionary<string, ProgressModuleState>>("DfsInitializationProgressModuleState");
        }

        /// <summary>
        /// Omni and Dual curves each have a get/set pair under their own prefixed key.
        /// </summary>
        public static Curve GetInitializationMaximumStableGainOmni(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Curve>("DfsInitializationMaximumStableGainOmni");
        }
        public static void SetInitializationMaximumStableGainOmni(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Curve value)
        {
            blackboardProperties.SetValue<Curve>("DfsInitializationMaximumStableGainOmni", value);
        }
        public static Curve GetInitializationMaximumStableGainDual(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Curve>("DfsInitializationMaximumStableGainDual");
        }
        public static void SetInitializationMaximumStableGainDual(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Curve value)
        {
            blackboardProperties.SetValue<Curve>("DfsInitializationMaximumStableGainDual", value);
        }

        /// <summary>
        /// Int under "DfsInitPeakShift".
        /// </summary>
        public static int GetPeakShift(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("DfsInitPeakShift");
        }

        public static void SetPeakShift(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("DfsInitPeakShift", value);
        }

        /// <summary>
        /// The key uses an "Afxdfs" prefix, unlike the other keys in this class.
        /// </summary>
        public static int GetClampSumScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("AfxdfsClampSumScale");
        }

        public static void SetClampSumScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            blackboardProperties.SetValue<int>("AfxdfsClampSumScale", value);
        }
 
        #region Low freq cosine window frequency min/max

        /// <summary>
        /// Setter for Low Frequency Window minimum
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <param name="value">String containing the comma separated list of bandwidths in increasing order</param>
        public static void SetLowFreqCosineWindowFreqMin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            // Writes only the non-telecoil key. The "TeleCoil"-suffixed keys read by the typed
            // getters at the end of the class have no setter here.
            blackboardProperties.SetValue<string>("LFCosineWindowFMin", value);
        }

        /// <summary>
        /// Setter for Low Frequency Window maximum
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <param name="value">String containing the comma separated list of bandwidths in increasing order</param>
        public static void SetLowFreqCosineWindowFreqMax(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            blackboardProperties.SetValue<string>("LFCosineWindowFMax", value);
        }

        /// <summary>
        /// Setter for High Frequency Window minimum
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <param name="value">String containing the comma separated list of bandwidths in increasing order</param>
        public static void SetHighFreqCosineWindowFreqMin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            blackboardProperties.SetValue<string>("HFCosineWindowFMin", value);
        }

        /// <summary>
        /// Setter for High Frequency Window maximum
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <param name="value">String containing the comma separated list of bandwidths in increasing order</param>
        public static void SetHighFreqCosineWindowFreqMax(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            blackboardProperties.SetValue<string>("HFCosineWindowFMax", value);
        }

        #endregion //Low freq cosine window frequency min/max

        /// <summary>
        /// Getter for the Maximum iterations allowed to finalize a solution
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <returns>Per iteration maximum iterations within 3 iterations that a single PA is allowed</returns>
        public static int[] GetMaxIterToFinalize(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int[]>("MaxIterToFinalize");
        }

        /// <summary>
        /// Setter for the Maximum iterations allowed to finalize a solution
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <param name="value">Per iteration maximum iterations within 3 iterations that a single PA is allowed</param>
        public static void SetMaxIterToFinalize(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] value)
        {
            blackboardProperties.SetValue<int[]>("MaxIterToFinalize", value);
        }

        /// <summary>
        /// Getter for Maximum allowed failures
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <returns>Maximum failures within 3 iterations when the algorithm is allowed to finalize a solution</returns>
        public static int[] GetMaxFailToFinalize(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // Read-only here. Unlike MaxIterToFinalize, no setter exists.
            return blackboardProperties.GetValue<int[]>("MaxFailToFinalize");
        }
        
        /// <summary>
        /// Getter for the maximum absolute fixed point pole
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <returns>Maximum absolute fixed point pole</returns>
        public static double GetMaxAbsFxpPole(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // Read-only. Only the non-fixed-point pole limit below has a setter.
            return blackboardProperties.GetValue<double>("MaxAbsFxpPole");
        }
        
        /// <summary>
        /// Getter for the maximum absolute pole
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <returns>Maximum absolute pole</returns>
        public static double GetMaxAbsPole(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<double>("MaxAbsPole");
        }

        /// <summary>
        /// Setter for the maximum absolute pole
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <param name="value">Maximum absolute pole parameter</param>
        public static void SetMaxAbsPole(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            blackboardProperties.SetValue<double>("MaxAbsPole", value);
        }

        /// <summary>
        /// Flag to apply anti alias cosine windows to CHX before initialization 
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <returns>blackboard property parameter</returns>
        public static bool GetApplyAntiAliasing(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // Reads the bool flag under "ApplyAntiAliasing".
            return blackboardProperties.GetValue<bool>("ApplyAntiAliasing");
        }

        /// <summary>
        /// Flag to apply anti alias cosine windows to CHX before initialization 
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <param name="value">blackboard property parameter</param>
        public static void SetApplyAntiAliasing(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            // Writes the same "ApplyAntiAliasing" key read above.
            blackboardProperties.SetValue<bool>("ApplyAntiAliasing", value);
        }

        /// <summary>
        /// Setter for the Apply Boost Gain flag
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard properties</param>
        /// <param name="value">Apply Boost Gain flag</param>
        public static void SetApplyBoostGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            // Writes the key read by GetApplyBoostGain further down.
            blackboardProperties.SetValue<bool>("ApplyBoostGain", value);
        }

        /// <summary>
        /// Getter for the Bulk delay Maximum measurement boundary value
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <returns>Bulk delay maximum measurement boundary value</returns>
        public static int GetBulkDelayMaxSearchRange(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // This range boundary and the minimum below are read-only ints. Nothing here enforces
            // that the minimum is not above the maximum.
            return blackboardProperties.GetValue<int>("BulkDelayMaxSearchRange");
        }

        /// <summary>
        /// Getter for the Bulk delay Minimum measurement boundary value
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <returns>Bulk delay minimum measurement boundary value</returns>
        public static int GetBulkDelayMinSearchRange(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("BulkDelayMinSearchRange");
        }

        /// <summary>
        /// Getter for the FBC estimation convergence error tolerance
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <returns>FBC estimation convergence error tolerance</returns>
        public static double GetTolToFinalize(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // Read-only double under "TolToFinalize".
            return blackboardProperties.GetValue<double>("TolToFinalize");
        }
 
        /// <summary>
        /// Getter for the Response Magnitude Weighting flag
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <returns>Response Magnitude Weighting Flag</returns>
        public static bool GetUseResponseMagnitudeWeighting(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<bool>("UseResponseMagnitudeWeighting");
        }

        /// <summary>
        /// Getter for the Finalization flag
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <returns>Apply Finalization Flag</returns>
        public static bool GetFinalizeSolution(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // FinalizeSolution and GnFinalizeSolution are two independent flags on different keys.
            return blackboardProperties.GetValue<bool>("FinalizeSolution");
        }

        /// <summary>
        /// Getter for the GN finalize solution flag
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <returns>Finalize Flag</returns>
        public static bool GetGnFinalizeSolution(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<bool>("GnFinalizeSolution");
        }

        /// <summary>
        /// Getter for the retry best unstable solution flag
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard</param>
        /// <returns>Retry best unstable solution flag</returns>
        public static bool GetRetryBestUnstable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<bool>("RetryBestUnstable");
        }

        /// <summary>
        /// Stored as an int, not a bool like the other retry flag above.
        /// </summary>
        public static int GetRetryAdjacentBulkDelays(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("RetryAdjacentBulkDelays");
        }

        /// <summary>
        /// Getter for the Apply Cosine Windows flag
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard properties</param>
        /// <returns>Apply Cosine Windows flag</returns>
        public static string GetApplyCosineWindows(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<string>("ApplyCosineWindows");
        }

        /// <summary>
        /// Determines if creating an impulse response from frequency response will result in zeroing out on the DC bin
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard properties</param>
        public static bool GetDcZeroExcludedInResponse(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // Read-only bool under "DcZeroExcludedInResponse".
            return blackboardProperties.GetValue<bool>("DcZeroExcludedInResponse");
        }
        /// <summary>
        /// Scalar value to apply for windowing the response during the reduction process
        /// </summary>
        /// <param name="blackboardProperties">Device blackboard properties</param>
        public static int GetWindowRespReduction(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // Read-only int under "WindowRespReduction".
            return blackboardProperties.GetValue<int>("WindowRespReduction");
        }

        /// <summary>
        /// Read-only flag under "ApplyInsertionGain".
        /// </summary>
        public static bool GetApplyInsertionGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<bool>("ApplyInsertionGain");
        }

        /// <summary>
        /// A double scalar, stored separately from the OpenEarGain curve read next.
        /// </summary>
        public static double GetOpenEarGainCompensation(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<double>("OpenEarGainCompensation");
        }

        /// <summary>
        /// Read-only curve under "OpenEarGain".
        /// </summary>
        public static Curve GetOpenEarGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Curve>("OpenEarGain");
        }

        /// <summary>
        /// Read-only int under "NBins".
        /// </summary>
        public static int GetNBins(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("NBins");
        }


        /// <summary>
        /// Reads the key written by SetApplyBoostGain.
        /// </summary>
        public static bool GetApplyBoostGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<bool>("ApplyBoostGain");
        }

        /// <summary>
        /// BoostLevel, BoostMax and BoostNorm are three read-only doubles, each under its own
        /// unprefixed key.
        /// </summary>
        public static double GetBoostLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {   
            return blackboardProperties.GetValue<double>("BoostLevel");
        }

        public static double GetBoostMax(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<double>("BoostMax");
        }

        public static double GetBoostNorm(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<double>("BoostNorm");
        }

        /// <summary>
        /// First picks the key: TypeTeleCoil reads "LFCosineWindowFMinTeleCoil", and any other type
        /// reads "LFCosineWindowFMin". It then takes the one array entry whose Bandwidth equals the
        /// current audio bandwidth and returns that entry's Settings.
        /// </summary>
        public static double GetLowFreqCosineWindowFreqMin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsInitProp.DfsType dfsType)
        {
            BandwidthSettings[] settingsArray = blackboardProperties.GetValue<BandwidthSettings[]>(dfsType == DfsInitProp.DfsType.TypeTeleCoil ? "LFCosineWindowFMinTeleCoil" : "LFCosineWindowFMin");
            // Single requires exactly one match. With entries for three bandwidths and one equal
            // to the current bandwidth, it returns that entry. Zero or two matches throw
            // InvalidOperationException, and a null array throws ArgumentNullException.
            // GetAudioBandwidth is called again for each element tested.
            BandwidthSettings settings = settingsArray.Single(s => s.Bandwidth.Equals(blackboardProperties.GetAudioBandwidth()));
            return settings.Settings;
        }

        /// <summary>
        /// Same key choice by DFS type and the same Single lookup, using the "LFCosineWindowFMax"
        /// keys.
        /// </summary>
        public static double GetLowFreqCosineWindowFreqMax(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsInitProp.DfsType dfsType)
        {
            BandwidthSettings[] settingsArray = blackboardProperties.GetValue<BandwidthSettings[]>(dfsType == DfsInitProp.DfsType.TypeTeleCoil ? "LFCosineWindowFMaxTeleCoil" : "LFCosineWindowFMax");
            BandwidthSettings settings = settingsArray.Single(s => s.Bandwidth.Equals(blackboardProperties.GetAudioBandwidth()));
            return settings.Settings;
        }

        /// <summary>
        /// High-frequency minimum, using "HFCosineWindowFMin" or its "TeleCoil" variant, with the
        /// same one-match rule.
        /// </summary>
        public static double GetHighFreqCosineWindowFreqMin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsInitProp.DfsType dfsType)
        {
            BandwidthSettings[] settingsArray = blackboardProperties.GetValue<BandwidthSettings[]>(dfsType == DfsInitProp.DfsType.TypeTeleCoil ? "HFCosineWindowFMinTeleCoil" : "HFCosineWindowFMin");
            BandwidthSettings settings = settingsArray.Single(s => s.Bandwidth.Equals(blackboardProperties.GetAudioBandwidth()));
            return settings.Settings;
        }

        /// <summary>
        /// High-frequency maximum, completing the four getters. Each one needs exactly one array
        /// entry per current bandwidth under its selected key.
        /// </summary>
        public static double GetHighFreqCosineWindowFreqMax(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsInitProp.DfsType dfsType)
        {
            BandwidthSettings[] settingsArray = blackboardProperties.GetValue<BandwidthSettings[]>(dfsType == DfsInitProp.DfsType.TypeTeleCoil ? "HFCosineWindowFMaxTeleCoil" : "HFCosineWindowFMax");
            BandwidthSettings settings = settingsArray.Single(s => s.Bandwidth.Equals(blackboardProperties.GetAudioBandwidth()));
            return settings.Settings;
        } 
    }
}
