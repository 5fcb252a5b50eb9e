/*
 * Typed get and set wrappers over string-keyed property and command dictionaries. Each wrapper
 * passes a fixed key to one of the generic helpers at the end, which index the dictionary and cast
 * the stored object to the requested type, so an absent key or a mismatched type fails at run
 * time. Setters store the value, and many of them return a "key = value" text. Command wrappers
 * look up a command by its key and invoke or execute it on a channel.
 */
using System;
using System.Linq;

namespace CyveZo.Algorithm.Dooku1
{
    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.Numeric;
    using CyveZo.Ratatosk.Product;
    using System.Collections.Generic;

    /// <summary>
    ///     Defines extension methods relevant for blackboard properties.
    /// </summary>
    public static class BlackboardPropertyExtension
    {
        #region Methods - Public

        #region Invoke Methods

        #region BleDirectReadHandler.ReadFromDevice
        /// <summary>
        /// Looks up the read command by its fixed key, invokes it with the channel and symbol list,
        /// and casts the result. A result of another type throws InvalidCastException, while null
        /// passes through.
        /// </summary>
        public static Dictionary<string,object> InvokeReadFromDevice(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, CyveZo.Ratatosk.Channel channel, string symbolList)
        {
            return (Dictionary<string, object>)blackboardCommand["BleDirectReadHandler.ReadFromDevice"].Invoke(channel, symbolList);
        }
        #endregion

        #region BleDirectWriteHandler.InvocationHandler

        /// <summary>
        /// Wraps the single value in a one-element list, so both overloads reach the same write
        /// command.
        /// </summary>
        public static void InvokeWriteToDevice(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, CyveZo.Ratatosk.Channel channel, string symbolList, short variableValue)
        {
            InvokeWriteToDevice(blackboardCommand, channel, symbolList, new List<short> { variableValue });
        }

        public static void InvokeWriteToDevice(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, CyveZo.Ratatosk.Channel channel, string symbolList, IEnumerable<short> variableValues)
        {
            // The values reach the command as given, after the channel and symbol list, and the
            // command's own result is discarded.
            blackboardCommand["BleDirectWriteHandler.InvocationHandler"].Invoke(channel, symbolList, variableValues);
        }
        #endregion

        #endregion Invoke Methods


        /// <summary>
        ///     Sets the value for <see cref="InternalGainLimitationEnabled" />.
        /// </summary>
        public static void SetInternalGainLimitationEnabled(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            // The "key = value" text returned by SetValue is discarded here.
            BlackboardPropertyExtension.SetValue<bool>(blackboardProperties, "InternalGainLimitationEnabled", value);
        }

        
        /// <summary>
        ///     Sets the value for <see cref="InitialCompressorGain" />.
        /// </summary>
        public static void SetInitialCompressorGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            // Reads the current curves from the ReadInitialCompressorGain key, overwrites every
            // decibel point with the same value, and writes the whole array to the
            // InitialCompressorGain key. Example: two curves of three points each with value 10
            // give six points of 10.
            var curves = blackboardProperties.GetReadInitialCompressorGain();
            foreach (var curve in curves)
            {
                for(int i = 0; i < curve.Decibels.Count; i++)
                {
                    // This changes the curve objects returned by the getter before the setter
                    // writes them back.
                    curve.Decibels[i] = value;
                }
            }
            // The argument is a Curve[], so overload resolution picks the array setter below
            // rather than calling this method again.
            blackboardProperties.SetInitialCompressorGain(curves);
        }

        /// <summary>
        ///     Gets the value for <see cref="GetReadInitialCompressorGain" />.
        /// </summary>
        public static Curve[] GetReadInitialCompressorGain(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // This read key differs from the InitialCompressorGain key that the setters write.
            return BlackboardPropertyExtension.GetValue<Curve[]>(blackboardProperties, "ReadInitialCompressorGain");
        }


        /// <summary>
        ///     Sets the value for <see cref="InitialCompressorGain" />.
        /// </summary>
        public static void SetInitialCompressorGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Curve[] value)
        {
            BlackboardPropertyExtension.SetValue<Curve[]>(blackboardProperties, "InitialCompressorGain", value);
        }

        /// <summary>
        /// The stored object must itself be an int array; a double[] or long[] stored here makes
        /// the cast throw.
        /// </summary>
        public static int[] GetBandCenterFrequencies(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<int[]>(blackboardProperties, "BandCenterFrequencies");
        }

        public static int[] GetGainHandleFrequencies(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<int[]>(blackboardProperties, "GainHandleFrequencies");
        }

        /// <summary>
        /// Unboxing needs the exact type, so a boxed long or short stored under this key throws
        /// InvalidCastException rather than converting.
        /// </summary>
        public static int GetNumberOfPowerBands(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<int>(blackboardProperties, "NumberOfPowerBands");
        }

        public static Curve GetFilterResponseTotalGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<Curve>(blackboardProperties, "FilterResponseTotalGain");
        }

        /// <summary>
        ///     Gets the value for <see cref="FinalSystemCalibrationProductionOffset" />.
        /// </summary>
        public static double GetFinalSystemCalibrationProductionOffset(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return
                BlackboardPropertyExtension.GetValue<double>(blackboardProperties,
                    "FinalSystemCalibrationProductionOffset");
        }


        /// <summary>
        ///     Sets the value for <see cref="FinalSystemCalibrationProductionOffset" />.
        /// </summary>
        public static void SetFinalSystemCalibrationProductionOffset(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            BlackboardPropertyExtension.SetValue<double>(blackboardProperties,
                "FinalSystemCalibrationProductionOffset", value);
        }

        /// <summary>
        ///     Gets the value for <see cref="InputMode" />.
        /// </summary>
        public static string GetInputMode(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // The enum setters below store the member name as a string, so this cast to string
            // succeeds after either kind of set.
            return BlackboardPropertyExtension.GetValue<string>(blackboardProperties,
                "InputMode");
        }


        /// <summary>
        ///     Sets the value for <see cref="InputMode" />.
        /// </summary>
        public static void SetInputMode(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            // This void overload drops the returned text, while the InputModeType overload below
            // returns it.
            BlackboardPropertyExtension.SetValue<string>(blackboardProperties,
                "InputMode", value);
        }

        /// <summary>
        ///     Sets the value for <see cref="InputMode" />.
        /// </summary>
        public static string SetInputMode(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, InputModeType value)
        {
            // Stores the enum member's name, not its number, as the mode string.
            return BlackboardPropertyExtension.SetValue<string>(blackboardProperties,
                "InputMode", value.ToString());
        }

        /// <summary>
        /// Same as above for a HearingInstrumentProperty dictionary, calling the non-extension
        /// SetValue overload for that type explicitly.
        /// </summary>
        public static void SetInputMode(
            this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, InputModeType value)
        {
            BlackboardPropertyExtension.SetValue<string>(blackboardProperties,
                "InputMode", value.ToString());
        }

        /// <summary>
        ///     Sets the value for <see cref="Satisfy.Enabled" />.
        /// </summary>
        public static void SetSatisfyEnable(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            // Dotted names such as Satisfy.Enabled are single dictionary keys, not paths into
            // nested properties.
            BlackboardPropertyExtension.SetValue<bool>(blackboardProperties, "Satisfy.Enabled", value);
        }

        public static bool GetSatisfyEnable(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<bool>(blackboardProperties, "Satisfy.Enabled");
        }

        /// <summary>
        ///     Sets the value for <see cref="Satisfy.SyncEnabled" />.
        /// </summary>
        public static void SetSatisfySynchronizationEnable(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            BlackboardPropertyExtension.SetValue<bool>(blackboardProperties, "Satisfy.SyncEnabled", value);
        }

        public static bool GetSatisfySynchronizationEnable(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<bool>(blackboardProperties, "Satisfy.SyncEnabled");
        }

        /// <summary>
        ///     Sets the value for <see cref="Satisfy.Duration" />.
        /// </summary>
        public static void SetSatisfyDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            BlackboardPropertyExtension.SetValue<int>(blackboardProperties, "Satisfy.Duration", value);
        }

        public static int GetSatisfyDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<int>(blackboardProperties, "Satisfy.Duration");
        }

        /// <summary>
        ///     Gets the value for <see cref="Satisfy.RemainingDuration" />.
        /// </summary>
        public static int GetSatisfyRemainingDuration(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // Only a getter exists in this class for the remaining duration key.
            return BlackboardPropertyExtension.GetValue<int>(blackboardProperties, "Satisfy.RemainingDuration");
        }

        /// <summary>
        ///     Sets the value for <see cref="Satisfy.Progress" />.
        /// </summary>
        public static void SetSatisfyProgress(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            // Progress is stored as an int here, while the data-logging progress below is read as
            // a double[].
            BlackboardPropertyExtension.SetValue<int>(blackboardProperties, "Satisfy.Progress", value);
        }

        public static int GetSatisfyProgress(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<int>(blackboardProperties, "Satisfy.Progress");
        }


        /// <summary>
        /// Works on a HearingInstrumentCommand dictionary and calls Execute, which returns nothing,
        /// unlike the Invoke-based wrappers above.
        /// </summary>
        public static void SatisfyCommitSatisfyProgress(this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand,
            CyveZo.Ratatosk.Channel channel)
        {
            blackboardCommand["Satisfy.CommitSatisfyProgress"].Execute(channel);
        }

        /// <summary>
        /// The stored value must be a double[]; a single double or an int[] makes the cast throw.
        /// </summary>
        public static double[] GetDataLoggingSatisfyProgressPercentage(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return
                BlackboardPropertyExtension.GetValue<double[]>(blackboardProperties,
                    "DataLogging.SatisfyProgressPercentage");
        }


        /// <summary>
        ///     Gets the value for <see cref="NumberOfCompressorBands" />.
        /// </summary>
        public static int GetNumberOfCompressorBands(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<int>(blackboardProperties, "NumberOfCompressorBands");
        }

        /// <summary>
        ///     Gets the value for <see cref="SampleRate" />.
        /// </summary>
        public static int GetSampleRate(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<int>(blackboardProperties, "SampleRate");
        }

        /// <summary>
        /// BlockSize must be stored as a boxed short, because a boxed int there makes this unboxing
        /// throw.
        /// </summary>
        public static short GetBlockSize(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<short>(blackboardProperties, "BlockSize");
        }

        /// <summary>
        /// Bandwidth is read as an int, while AudioBandwidth, a separate key, is read as a string.
        /// </summary>
        public static int GetBandwidth(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<int>(blackboardProperties, "Bandwidth");
        }

        public static string GetAudioBandwidth(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<string>(blackboardProperties, "AudioBandwidth");
        }

        /// <summary>
        /// Reads the property's DefaultValue for the same key, not its current Value.
        /// </summary>
        public static string GetDefaultAudioBandwidth(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetDefaultValue<string>(blackboardProperties, "AudioBandwidth");
        }

        public static string[] GetAudioBandwidthPossibleValues(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // ToArray returns a new array, so changing it leaves the property's own list
            // untouched.
            return BlackboardPropertyExtension.GetPossibleValues(blackboardProperties, "AudioBandwidth");
        }

        /// <summary>
        /// Stores the string as given and returns the text "AudioBandwidth = " followed by the
        /// value.
        /// </summary>
        public static string SetAudioBandwidth(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            return BlackboardPropertyExtension.SetValue<string>(blackboardProperties, "AudioBandwidth", value);
        }

        public static string[] GetPnrPossibleValues(
          this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetPossibleValues(blackboardProperties, "Pnr.Mode");
        }

        /// <summary>
        /// This overload reads AllowedValues of a HearingInstrumentProperty instead of
        /// PossibleValues.
        /// </summary>
        public static string[] GetPnrPossibleValues(
          this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetPossibleValues(blackboardProperties, "Pnr.Mode");
        }

        /// <summary>
        /// Kneepoint and level are stored as strings, unparsed.
        /// </summary>
        public static string SetFreqLowKneepoint(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            return BlackboardPropertyExtension.SetValue<string>(blackboardProperties, "FreqLow.Kneepoint", value);
        }

        public static string SetFreqLowLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            return BlackboardPropertyExtension.SetValue<string>(blackboardProperties, "FreqLow.Level", value);
        }

        /// <summary>
        /// The enum's member name is stored as a string under FrequencyLoweringMode.
        /// </summary>
        public static string SetFrequencyLoweringMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, FrequencyLoweringMode value)
        {
            return BlackboardPropertyExtension.SetValue<string>(blackboardProperties, "FrequencyLoweringMode", value.ToString());
        }

        public static string SetPnr(
            this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            var pnrPossibleValues = BlackboardPropertyExtension.GetPnrPossibleValues(blackboardProperties);
            // Stores the mode string as given and returns the text "Pnr.Mode = " followed by the
            // value.
            return BlackboardPropertyExtension.SetValue<string>(blackboardProperties, "Pnr.Mode", value);
        }

        public static string SetPnr(
            this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, string value)
        {
            var pnrPossibleValues = BlackboardPropertyExtension.GetPnrPossibleValues(blackboardProperties);
            // Same key and returned text for the HearingInstrumentProperty dictionary, through the
            // non-extension SetValue overload.
            return BlackboardPropertyExtension.SetValue<string>(blackboardProperties, "Pnr.Mode", value);
        }

        public static string GetPnr(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<string>(blackboardProperties, "Pnr.Mode");
        }

        #endregion Methods - Public

        #region Methods - Private
        /// <summary>
        /// Casts value to T before storing, so a mismatched object throws InvalidCastException, and
        /// null throws NullReferenceException when T is a value type. A key missing from the
        /// dictionary throws KeyNotFoundException from the indexer.
        /// </summary>
        public static string SetValue<T>(this IDictionary<string, BlackboardProperty> blackboardProperties, string prop, object value)
        {
           blackboardProperties[prop].Value = (T)value;  

           // The value is formatted through its own ToString, giving for example "Satisfy.Duration
           // = 30".
           return String.Format("{0} = {1}", prop, value);
        }

        /// <summary>
        /// This is not an extension method, so callers must name BlackboardPropertyExtension, and
        /// overload resolution picks it by the HearingInstrumentProperty dictionary type.
        /// </summary>
        public static string SetValue<T>(IDictionary<string, HearingInstrumentProperty> blackboardProperties, string prop, object value)
        {
            blackboardProperties[prop].Value = (T) value;

            return String.Format("{0} = {1}", prop, value);
        }

        /// <summary>
        /// Casts the stored Value directly: value types must match exactly, and a null Value throws
        /// when T is a value type.
        /// </summary>
        public static T GetValue<T>(this IDictionary<string, BlackboardProperty> blackboardProperties, string prop)
        {
            return (T)blackboardProperties[prop].Value;
        }

        public static T GetValue<T>(IDictionary<string, HearingInstrumentProperty> blackboardProperties, string prop)
        {
            return (T)blackboardProperties[prop].Value;
        }

        /// <summary>
        /// Like GetValue, but it reads DefaultValue instead of the current Value.
        /// </summary>
        public static T GetDefaultValue<T>(this IDictionary<string, BlackboardProperty> blackboardProperties, string prop)
        {
            return (T)blackboardProperties[prop].DefaultValue;
        }

        /// <summary>
        /// Copies the BlackboardProperty's PossibleValues into a new array.
        /// </summary>
        public static string[] GetPossibleValues(IDictionary<string, BlackboardProperty> blackboardProperties, string prop)
        {
            return blackboardProperties[prop].PossibleValues.ToArray();  
        }

        /// <summary>
        /// HearingInstrumentProperty keeps the list in AllowedValues instead.
        /// </summary>
        public static string[] GetPossibleValues(IDictionary<string, HearingInstrumentProperty> blackboardProperties, string prop)
        {
            return blackboardProperties[prop].AllowedValues.ToArray();
        }

        #endregion Methods - Private
    }
}
