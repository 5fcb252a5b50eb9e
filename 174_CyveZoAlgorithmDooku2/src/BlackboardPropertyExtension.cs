using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Provides intelisense support for blackboard
    /// property setters and getters.
    /// </summary>
    public static class BlackboardPropertyExtension
    {
        /// <summary>
        /// Fetches the GnPlatformVariant.
        /// </summary>
        /// <returns>The GnPlatformVariant</returns>
        public static string GetGnPlatformVariant(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // If the stored value is not a string, the cast throws InvalidCastException.
            return GetValue<string>(blackboardProperties, "GnPlatformVariant");
        }

        /// <summary>
        /// Sets the GnPlatformVariant.
        /// </summary>
        /// <param name="value">GnPlatformVariant.</param>
        /// <returns>Summary of result.</returns>
        public static string SetGnPlatformVariant(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            // This returns the "GnPlatformVariant = value" summary text.
            return SetValue<string>(blackboardProperties, "GnPlatformVariant", value);
        }

        /// <summary>
        /// Invoke ReadFromDevice.
        /// </summary>
        /// <param name="channel">Communication channel.</param>
        /// <param name="symbolList">Symbol to read.</param>
        public static Dictionary<string, object> InvokeReadFromDevice(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, string symbolList)
        {
            try
            {
                // A wrong return type from the handler throws InvalidCastException here. A null
                // result is passed back as null.
                return (Dictionary<string, object>)blackboardCommand["BleDirectReadHandler.ReadFromDevice"].Invoke(channel, symbolList);
            }
            catch (TargetInvocationException ex)
            {
                // Throw inner exception to get actual exception
                throw ex.InnerException ?? ex;
            }
        }

        /// <summary>
        /// Invokes write to device.
        /// </summary>
        /// <param name="channel">Communication channel.</param>
        /// <param name="symbolList">Symbol to write.</param>
        /// <param name="variableValue">The value to write.</param>
        public static void InvokeWriteToDevice(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, string symbolList, short variableValue)
        {
            // A single value is wrapped in a one-element list, so both overloads reach the handler
            // with the same argument shape.
            blackboardCommand.InvokeWriteToDevice(channel, symbolList, new List<short>() { variableValue });
        }

        /// <summary>
        /// Invokes write to device.
        /// </summary>
        /// <param name="channel">Communication channel.</param>
        /// <param name="symbolList">Symbol to write.</param>
        /// <param name="variableValues">The values to write.</param>
        public static void InvokeWriteToDevice(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, string symbolList, IEnumerable<short> variableValues)
        {
            try
            {
                // The values go to the handler as an IEnumerable and are not copied here first.
                blackboardCommand["BleDirectWriteHandler.InvocationHandler"].Invoke(channel, symbolList, variableValues);
            }
            catch (TargetInvocationException ex)
            {
                // Throw inner exception to get actual exception
                throw ex.InnerException ?? ex;
            }
        }

        /// <summary>
        /// This goes through the hearing instrument command set and not the blackboard properties.
        /// </summary>
        public static string SetMuteEnable(this ReadOnlyDictionary<string, HearingInstrumentCommand> hearingInstrumentCommand, Channel channel, bool value)
        {
            hearingInstrumentCommand["VolumeControl.SetMuteEnable"].Execute(channel, value);
            // The returned text only reports which way the flag was sent, "Mute" or "UnMute". It
            // does not read the state back.
            return "VolumeControl.SetMuteEnable = " + (value ? "Mute" : "UnMute");
        }

        /// <summary>
        /// Sets the remote control mute master.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Value.</param>
        public static void SetRemoteControlMuteMaster(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            // The key uses a dotted "RemoteControlMute.Master" form.
            SetValue<bool>(blackboardProperties, "RemoteControlMute.Master", value);
        }


        /// <summary>
        /// Set the BiNaural master balance.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties</param>
        /// <param name="value">The BiNaural balance value</param>
        public static void SetMicTelBalance(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            // Microphone and telecoil balance share the "MicTelDaiTsgBalance" key.
            SetValue<int>(blackboardProperties, "MicTelDaiTsgBalance", value);
        }

        /// <summary>
        /// Get the BiNaural master balance.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <returns>The BiNaural balance value.</returns>
        public static int GetMicTelBalance(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int>(blackboardProperties, "MicTelDaiTsgBalance");
        }

        /// <summary>
        /// Set the BiNaural master balance.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <param name="value">The BiNaural balance value.</param>
        public static void SetTelBalance(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            SetValue<int>(blackboardProperties, "TelDaiTsgBalance", value);
        }

        /// <summary>
        /// Get the BiNaural master balance.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <returns>The BiNaural balance value.</returns>
        public static int GetTelBalance(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int>(blackboardProperties, "TelDaiTsgBalance");
        }

        /// <summary>
        /// Set the BiNaural master balance.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <param name="value">The BiNaural balance value.</param>
        public static void SetMicStreamingBalance(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            SetValue<int>(blackboardProperties, "MicStreamingBalance", value);
        }

        /// <summary>
        /// Get the BiNaural master balance.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <returns>The BiNaural balance value.</returns>
        public static int GetMicStreamingBalance(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int>(blackboardProperties, "MicStreamingBalance");
        }

        /// <summary>
        /// Set the internal gain limitation enabled property that controls whether or not to use the original gain limits or the internal limits.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <param name="value">True or false.</param>
        public static void SetInternalGainLimitationEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            // This switches between the original gain limits and the internal ones.
            SetValue<bool>(blackboardProperties, "InternalGainLimitationEnabled", value);
        }

        /// <summary>
        /// Sets every value of the initial compressor gain curves to the given value.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <param name="value">Gain in dB.</param>
        public static void SetInitialCompressorGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            // This reads from "ReadInitialCompressorGain" but writes to "InitialCompressorGain".
            // The read comes first so the number of curves and the points per curve are kept, and
            // only the dB values are replaced.
            Curve[] gain = blackboardProperties.GetReadInitialCompressorGain();
            foreach (var curve in gain)
            {
                // Every point of every curve is overwritten. For example, two curves of three
                // points each with value 5 give six values, all equal to 5 dB. An empty array
                // leaves nothing to change, and that empty array is still written back.
                for (int idx = 0; idx < curve.Decibels.Count; idx++)
                {
                    curve.Decibels[idx] = value;
                }
            }

            // The argument is a Curve[], so this calls the array overload and not this method
            // again. The whole array is written back in one set.
            blackboardProperties.SetInitialCompressorGain(gain);
        }

        /// <summary>
        /// Gets the initial compressor gain curves.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <returns>The initial compressor gain curves.</returns>
        public static Curve[] GetReadInitialCompressorGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<Curve[]>(blackboardProperties, "ReadInitialCompressorGain");
        }

        /// <summary>
        /// Sets the initial compressor gain curves.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <param name="value">The initial compressor gain curves.</param>
        public static void SetInitialCompressorGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Curve[] value)
        {
            SetValue<Curve[]>(blackboardProperties, "InitialCompressorGain", value);
        }

        /// <summary>
        /// Taking the band center frequency of each band from the blackboard.
        /// </summary>
        /// <param name="blackboardProperties">Contains all blackboard properties.</param>
        /// <returns>The band center frequency of all bands.</returns>
        public static int[] GetBandCenterFrequencies(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int[]>(blackboardProperties, "BandCenterFrequencies");
        }

        /// <summary>
        /// Taking the band cross frequency of each band from the blackboard.
        /// </summary>
        /// <param name="blackboardProperties">Contains all blackboard properties.</param>
        /// <returns>The band center cross of all bands.</returns>
        public static int[] GetBandCrossFrequencies(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int[]>(blackboardProperties, "BandCrossFrequencies");
        }

        /// <summary>
        /// Taking the center frequency of each gain handler.
        /// </summary>
        /// <param name="blackboardProperties">Contains all blackboard properties.</param>
        /// <returns>The center  frequency of all gain handlers.</returns>
        public static int[] GetGainHandleFrequencies(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int[]>(blackboardProperties, "GainHandleFrequencies");
        }

        /// <summary>
        /// Gets the number of power bands from the blackboard.
        /// </summary>
        /// <param name="blackboardProperties">Contains all blackboard properties.</param>
        /// <returns>The number of power bands.</returns>
        public static int GetNumberOfPowerBands(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int>(blackboardProperties, "NumberOfPowerBands");
        }

        /// <summary>
        /// Gets the Filter response total gain from blackboard.
        /// </summary>
        /// <param name="blackboardProperties">Contains all blackboard properties.</param>
        /// <returns>Filter response total gain value.</returns>
        public static Curve GetFilterResponseTotalGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<Curve>(blackboardProperties, "FilterResponseTotalGain");
        }

        /// <summary>
        /// Fetches the InputMode.
        /// </summary>
        /// <returns>The InputMode</returns>
        public static string GetInputMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<string>(blackboardProperties, "InputMode");
        }

        /// <summary>
        /// Sets the InputMode.
        /// </summary>
        /// <param name="value">InputMode.</param>
        public static void SetInputMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            SetValue<string>(blackboardProperties, "InputMode", value);
        }

        /// <summary>
        /// Sets the input mode.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Value.</param>
        /// <returns>Description.</returns>
        public static string SetInputMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, InputModeType value)
        {
            // ToString stores the enum member's name. A value that is not a defined member is
            // stored as its number in text form.
            return SetValue<string>(blackboardProperties, "InputMode", value.ToString());
        }

        /// <summary>
        /// This overload targets hearing instrument properties and returns no summary text.
        /// </summary>
        public static void SetInputMode(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, InputModeType value)
        {
            // This stores the enum name as a string, the same form that GetInputMode parses back.
            SetValue<string>(blackboardProperties, "InputMode", value.ToString());
        }

        /// <summary>
        /// Sets the InputMode property.
        /// </summary>
        /// <param name="blackboardProperties">Hearing instrument properties.</param>
        /// <param name="value">Input mode.</param>
        public static void SetInputMode(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, string value)
        {
            // The string is written as given, with no check against GetInputModeAllowedValues.
            SetValue<string>(blackboardProperties, "InputMode", value);
        }

        /// <summary>
        /// Gets the InputMode allowed values. Due to InputMode being an enum and IHearingInstrumentProperty being a basic property type, the allowed values are child specific.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Description.</returns>
        public static string[] GetInputModeAllowedValues(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
        {
            // Allowed values come from the instrument property itself, because the input mode is
            // held there as a plain string and not as an enum.
            return GetPossibleValues(blackboardProperties, "InputMode");
        }

        /// <summary>
        /// Fetches the InputMode.
        /// </summary>
        /// <returns>The InputMode</returns>
        public static InputModeType GetInputMode(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
        {
            string value = GetValue<string>(blackboardProperties, "InputMode");
            // Enum.Parse is case-sensitive and accepts only names or numbers. A null value throws
            // ArgumentNullException, and an unknown name throws ArgumentException.
            var inputMode = (InputModeType)System.Enum.Parse(typeof(InputModeType), value);
            return inputMode;
        }

        /// <summary>
        /// Gets the number of compressor bands from the blackboard.
        /// </summary>
        /// <param name="blackboardProperties">Contains all blackboard properties.</param>
        /// <returns>The number of compressor bands.</returns>
        public static int GetNumberOfCompressorBands(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int>(blackboardProperties, "NumberOfCompressorBands");
        }

        /// <summary>
        ///  Gets the value of sample rate.
        /// </summary>
        /// <param name="blackboardProperties">Contains all blackboard properties.</param>
        /// <returns>The sample rate.</returns>
        public static int GetSampleRate(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int>(blackboardProperties, "SampleRate");
        }

        /// <summary>
        ///  Gets the value of the block size.
        /// </summary>
        /// <param name="blackboardProperties">Contains all blackboard properties.</param>
        /// <returns>The block size.</returns>
        public static short GetBlockSize(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // The stored value must be boxed as a short. A boxed int fails to unbox here.
            return GetValue<short>(blackboardProperties, "BlockSize");
        }

        /// <summary>
        /// Fetches the HardwareConfig Bandwidth.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard property.</param>
        /// <returns>HardwareConfig Bandwidth.</returns>
        public static int GetBandwidth(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int>(blackboardProperties, "Bandwidth");
        }

        /// <summary>
        /// Fetches the Audio Bandwidth.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Audio Bandwidth.</returns>
        public static string GetAudioBandwidth(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<string>(blackboardProperties, "AudioBandwidth");
        }

        /// <summary>
        /// Gets the default Audio Bandwidth.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Audio Bandwidth default value.</returns>
        public static string GetDefaultAudioBandwidth(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetDefaultValue<string>(blackboardProperties, "AudioBandwidth");
        }

        /// <summary>
        /// Gets the all Audio Bandwidth possible values.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>String array of possible values.</returns>
        public static string[] GetAudioBandwidthPossibleValues(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetPossibleValues(blackboardProperties, "AudioBandwidth");
        }

        /// <summary>
        /// Sets Audio Bandwidth property.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">30 or 40.</param>
        /// <returns>Summary.</returns>
        public static string SetAudioBandwidth(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            // The value is passed as a string. The doc gives 30 or 40, but the store's possible
            // values are what decide what is accepted.
            return SetValue<string>(blackboardProperties, "AudioBandwidth", value);
        }

        /// <summary>
        /// Sets the InputCalibration production offset.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Description.</param>
        /// <returns>Description.</returns>
        public static string SetInputCalibrationProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            // The value is boxed as a double, so later reads must use double.
            return SetValue<double>(blackboardProperties, "InputCalibrationProductionOffset", value);
        }

        /// <summary>
        /// Sets the InputCalibration.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Description.</param>
        /// <returns>Description.</returns>
        public static string SetInputCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] value)
        {
            // The array is handed over as is and not copied here.
            return SetValue<int[]>(blackboardProperties, "InputCalibration", value);
        }

        /// <summary>
        /// Gets the InputCalibration.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Integer array.</returns>
		public static int[] GetInputCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int[]>(blackboardProperties, "InputCalibration");
        }

        /// <summary>
        /// Gets the InputCalibration production offset.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Double precision floating point value.</returns>
		public static double GetInputCalibrationProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<double>(blackboardProperties, "InputCalibrationProductionOffset");
        }


        /// <summary>
        /// Gets the OutputCalibrationProductionOffset.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Description.</returns>
        public static double GetOutputCalibrationProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<double>(blackboardProperties, "OutputCalibrationProductionOffset");
        }

        /// <summary>
        /// Sets the OutputCalibrationProductionOffset.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        public static void SetOutputCalibrationProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            SetValue<double>(blackboardProperties, "OutputCalibrationProductionOffset", value);
        }

        /// <summary>
        /// Gets the RieOutputProductionOffset.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Description.</returns>
        public static double GetRieOutputProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<double>(blackboardProperties, "RieOutputProductionOffset");
        }

        /// <summary>
        /// Sets the RieOutputProductionOffset.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        public static string SetRieOutputProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            return SetValue<double>(blackboardProperties, "RieOutputProductionOffset", value);
        }

        /// <summary>
        /// Gets the MieInputProductionOffset.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Description.</returns>
        public static double GetMieInputProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<double>(blackboardProperties, "MieInputProductionOffset");
        }

        /// <summary>
        /// Sets the MieInputProductionOffset.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        public static string SetMieInputProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            return SetValue<double>(blackboardProperties, "MieInputProductionOffset", value);
        }

        /// <summary>
        /// Sets the MaximumStableGainLowFrequency.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Low frequency in Hz.</param>
        /// <returns>Description.</returns>
        public static string SetMaximumStableGainLowFrequency(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            return SetValue<int>(blackboardProperties, "MaximumStableGainLowFrequency", value);
        }

        /// <summary>
        /// Sets the MpoLevelOffset.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Mpo level offset dB SPL.</param>
        /// <returns>Description.</returns>
        public static string SetMpoLevelOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
        {
            // The value is passed as a short and the store keeps that type.
            return SetValue<short>(blackboardProperties, "MpoLevelOffset", value);
        }

        /// <summary>
        /// Sets Satisfy enable.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Bool value.</param>
        public static void SetSatisfyEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            SetValue<bool>(blackboardProperties, "Satisfy.Enabled", value);
        }

        /// <summary>
        /// Gets Satisfy enable.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>True or false.</returns>
        public static bool GetSatisfyEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<bool>(blackboardProperties, "Satisfy.Enabled");
        }

        /// <summary>
        /// Sets Satisfy Synchronization enable.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Bool value.</param>
        public static void SetSatisfySynchronizationEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            SetValue<bool>(blackboardProperties, "Satisfy.SyncEnabled", value);
        }

        /// <summary>
        /// Gets Satisfy Synchronization enable.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>True or false.</returns>
        public static bool GetSatisfySynchronizationEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<bool>(blackboardProperties, "Satisfy.SyncEnabled");
        }

        /// <summary>
        /// Sets satisfy duration.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Int value.</param>
        public static void SetSatisfyDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            SetValue<int>(blackboardProperties, "Satisfy.Duration", value);
        }

        /// <summary>
        /// Gets satisfy duration.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Int value.</returns>
        public static int GetSatisfyDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int>(blackboardProperties, "Satisfy.Duration");
        }

        /// <summary>
        /// Gets satisfy remaining duration.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Int value.</returns>
        public static int GetSatisfyRemainingDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int>(blackboardProperties, "Satisfy.RemainingDuration");
        }

        /// <summary>
        /// Sets satisfty progress.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Int value.</param>
        public static void SetSatisfyProgress(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            SetValue<int>(blackboardProperties, "Satisfy.Progress", value);
        }

        /// <summary>
        /// Gets satisfty progress.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Int value.</returns>
        public static int GetSatisfyProgress(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int>(blackboardProperties, "Satisfy.Progress");
        }

        /// <summary>
        /// Satisfies the commit progress.
        /// </summary>
        /// <param name="blackboardCommand">Black board command.</param>
        /// <param name="channel">Channel.</param>
        public static void SatisfyCommitSatisfyProgress(this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel)
        {
            // The command is executed without a value. Its result is discarded.
            blackboardCommand["Satisfy.CommitSatisfyProgress"].Execute(channel);
        }

        /// <summary>
        /// Data logging get value.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Double value.</returns>
        public static double[] GetDataLoggingSatisfyProgressPercentage(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // This returns the stored array itself. Whether it is a copy depends on the property
            // implementation.
            return GetValue<double[]>(blackboardProperties, "DataLogging.SatisfyProgressPercentage");
        }

        /// <summary>
        /// Gets the double total use time.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>double.</returns>
        public static double GetTotalUseTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<double>(blackboardProperties, "DataLogging.TotalUseTime");
        }

        /// <summary>
        /// Gets the number of device boots.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Int value.</returns>
        public static int GetNumberOfDeviceBoots(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int>(blackboardProperties, "DataLogging.NumberOfDeviceBoots");
        }

        /// <summary>
        /// Gets the number of preset switches.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Int value.</returns>
        public static int GetNumberOfPresetSwitches(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int>(blackboardProperties, "DataLogging.NumberOfPresetSwitches");
        }

        /// <summary>
        /// Gets the histogram on mean volume control level preset1.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Double value.</returns>
        public static double[] GetHistogramOnMeanVolumeControlLevelPreset1(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<double[]>(blackboardProperties, "DataLogging.HistogramOnMeanVolumeControlLevelPreset1");
        }

        /// <summary>
        /// Gets the histogram on classified environment per preset.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Double value.</returns>
        public static double[,] GetHistogramOnClassifiedEnvironmentPerPreset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // The result is a two-dimensional array, and the stored value must be exactly
            // double[,] for the cast to succeed.
            return GetValue<double[,]>(blackboardProperties, "DataLogging.HistogramOnClassifiedEnvironmentPerPreset");
        }

        /// <summary>
        /// Gets the mean volume control level per environment preset1.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Double value.</returns>
        public static double[] GetMeanVolumeControlLevelPerEnvironmentPreset1(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<double[]>(blackboardProperties, "DataLogging.MeanVolumeControlLevelPerEnvironmentPreset1");
        }

        /// <summary>
        /// Gets the histogramon input power preset1.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Double value.</returns>
        public static double[] GetHistogramOnInputPowerPreset1(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<double[]>(blackboardProperties, "DataLogging.HistogramOnInputPowerPreset1");
        }

        /// <summary>
        /// Gets the use time per preset.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Double value.</returns>
        public static double[] GetUseTimePerPreset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<double[]>(blackboardProperties, "DataLogging.UseTimePerPreset");
        }

        /// <summary>
        /// Gets the mean volume control level per preset.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Double value.</returns>
        public static double[] GetMeanVolumeControlLevelPerPreset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<double[]>(blackboardProperties, "DataLogging.MeanVolumeControlLevelPerPreset");
        }

        /// <summary>
        /// Sets the FREQ-Low Kneepoint.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Description.</param>
        /// <returns>Description.</returns>
        public static string SetFreqLowKneepoint(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            return SetValue<string>(blackboardProperties, "FreqLow.Kneepoint", value);
        }

        /// <summary>
        /// Sets the FREQ-Low Level.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">String value.</param>
        /// <returns>Summary of status.</returns>
        public static string SetFreqLowLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            // This key has a "Desired" prefix, unlike the "FreqLow.Kneepoint" key that
            // SetFreqLowKneepoint uses.
            return SetValue<string>(blackboardProperties, "DesiredFreqLow.Level", value);
        }

        /// <summary>
        /// Gets the possible values for the Pnr.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>string[].</returns>
        public static string[] GetPnrPossibleValues(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetPossibleValues(blackboardProperties, "Pnr.Mode");
        }

        /// <summary>
        /// Gets the possible values for the Pnr.
        /// </summary>
        /// <param name="blackboardProperties">Hearing instrument properties.</param>
        /// <returns>string[].</returns>
        public static string[] GetPnrPossibleValues(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
        {
            return GetPossibleValues(blackboardProperties, "Pnr.Mode");
        }

        /// <summary>
        /// Sets the Pnr.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">The string value to set to. Val1, Val2, Val3, Off.</param>
        /// <returns>Summary of status.</returns>
        public static string SetPnr(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            // The possible values for the same key are fetched first. A missing "Pnr.Mode" key
            // therefore throws here, before any write.
            blackboardProperties.GetPnrPossibleValues();

            return SetValue<string>(blackboardProperties, "Pnr.Mode", value);
        }

        /// <summary>
        /// Sets the Pnr.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">The string value to set to. Val1, Val2, Val3, Off.</param>
        /// <returns>Summary of status.</returns>
        public static string SetPnr(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, string value)
        {
            // A missing key throws here, before the set is attempted.
            blackboardProperties.GetPnrPossibleValues();

            return SetValue<string>(blackboardProperties, "Pnr.Mode", value);
        }

        /// <summary>
        /// Gets the Pnr.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>The Pnr mode.</returns>
        public static string GetPnr(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<string>(blackboardProperties, "Pnr.Mode");
        }

        /// <summary>
        /// Gets the possible values for Inr.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>String array with possible values.</returns>
        public static string[] GetInrPossibleValues(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetPossibleValues(blackboardProperties, "DesiredImpulseNoiseReductionMode");
        }

        /// <summary>
        /// Gets the possible values for Inr.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>String array with possible values.</returns>
        public static string[] GetInrPossibleValues(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
        {
            return GetPossibleValues(blackboardProperties, "DesiredImpulseNoiseReductionMode");
        }

        /// <summary>
        /// Sets the Inr.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">The string value to set to. Off, Strong, Moderate, Weak.</param>
        /// <returns>Summary of status.</returns>
        public static string SetInr(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            // A missing key throws here, before the set is attempted.
            blackboardProperties.GetInrPossibleValues();

            return SetValue<string>(blackboardProperties, "DesiredImpulseNoiseReductionMode", value);
        }

        /// <summary>
        /// Sets the Inr.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">The string value to set to. Off, Strong, Moderate, Weak.</param>
        /// <returns>Summary of status.</returns>
        public static string SetInr(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, string value)
        {
            // A missing key throws here, before the set is attempted.
            blackboardProperties.GetInrPossibleValues();

            return SetValue<string>(blackboardProperties, "DesiredImpulseNoiseReductionMode", value);
        }

        /// <summary>
        /// Gets the Afxdfs Mode.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>string afxdfs Mode</returns>
        public static string GetAfxdfsMode(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
        {
            return GetValue<string>(blackboardProperties, "Afxdfs.Mode");
        }

        /// <summary>
        /// Gets the Afxdfs Mode.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>HearingInstProperty afxdfs Mode</returns>
        public static HearingInstrumentProperty AfxdfsMode(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
        {
            // This returns the property object itself instead of its value, so callers can reach
            // its metadata, such as AllowedValues.
            return blackboardProperties["Afxdfs.Mode"];
        }

        /// <summary>
        /// Sets the Afxdfs mode.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Debug Filt_Adapt File.</param>
        public static void SetAfxdfsMode(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, string value)
        {
            SetValue<string>(blackboardProperties, "Afxdfs.Mode", value);
        }

        /// <summary>
        /// Gets the dfsDisableDfsModelerAfxdfs (should be used in test code only).
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>bool disableDfsModelerAfxdfs</returns>
        public static bool GetDisableDfsModelerAfxdfs(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<bool>(blackboardProperties, "DisableDfsModelerAfxdfs");
        }

        /// <summary>
        /// Set the disableDfsModelerAfxdfs.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">True or false.</param>
        public static void SetDfsDisableDfsModelerAfxdfs(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            SetValue<bool>(blackboardProperties, "DisableDfsModelerAfxdfs", value);
        }

        /// <summary>
        /// Play melody demo.
        /// </summary>
        /// <param name="blackboardCommand">Blackboard commands.</param>
        /// <param name="channel">Input channel.</param>
        /// <param name="melody">MelodyId.</param>
        /// <returns>Description.</returns>
        public static string PlayMelodyDemo(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, MelodyId melody)
        {
            // The enum's name is passed on as the melody string, so both overloads send the same
            // text to the device.
            return blackboardCommand.PlayMelodyDemo(channel, melody.ToString());
        }

        /// <summary>
        /// Play melody demo.
        /// </summary>
        /// <param name="blackboardCommand">Blackboard properties.</param>
        /// <param name="channel">Input channel.</param>
        /// <param name="melody">MelodyId.</param>
        /// <returns>Description.</returns>
        public static string PlayMelodyDemo(this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel, MelodyId melody)
        {
            // The enum's name is passed on as the melody string, so both overloads send the same
            // text to the device.
            return blackboardCommand.PlayMelodyDemo(channel, melody.ToString());
        }

        /// <summary>
        /// Play melody demo.
        /// </summary>
        /// <param name="blackboardCommand">Blackboard properties.</param>
        /// <param name="channel">Input channel.</param>
        /// <param name="melody">String MelodyId.</param>
        /// <returns>Description.</returns>
        public static string PlayMelodyDemo(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, string melody)
        {
            try
            {
                blackboardCommand["MelodyPlayer.Demo"].Invoke(channel, melody);
            }
            catch (TargetInvocationException ex)
            {
                // Throw inner exception to get actual exception
                throw ex.InnerException ?? ex;
            }

            // The text is built only after the invoke returns. A failed command throws and never
            // reaches this line.
            return string.Format("Played demo melody {0}", melody);
        }

        /// <summary>
        /// Play melody demo.
        /// </summary>
        /// <param name="blackboardCommand">Blackboard properties.</param>
        /// <param name="channel">Input channel.</param>
        /// <param name="melody">String MelodyId.</param>
        /// <returns>Description.</returns>
        public static string PlayMelodyDemo(this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel, string melody)
        {
            // The result of Execute is ignored, and the text reports only the melody name sent.
            blackboardCommand["MelodyPlayer.Demo"].Execute(channel, melody);
            return string.Format("Played demo melody {0}", melody);
        }

        /// <summary>
        /// Play melody abort.
        /// </summary>
        /// <param name="blackboardCommand">Blackboard properties.</param>
        /// <param name="channel">Input channel.</param>
        /// <returns>Description.</returns>
        public static string PlayMelodyAbort(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel)
        {
            try
            {
                blackboardCommand["MelodyPlayer.Abort"].Invoke(channel);
            }
            catch (TargetInvocationException ex)
            {
                // Throw inner exception to get actual exception
                throw ex.InnerException ?? ex;
            }

            // This message is returned only when the abort command did not throw.
            return "Played demo melody is aborted";
        }

        /// <summary>
        /// Play melody abort.
        /// </summary>
        /// <param name="blackboardCommand">Blackboard properties.</param>
        /// <param name="channel">Input channel.</param>
        /// <returns>Description.</returns>
        public static string PlayMelodyAbort(this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel)
        {
            // Any return value from the abort command is ignored.
            blackboardCommand["MelodyPlayer.Abort"].Execute(channel);
            return "Played demo melody is aborted";
        }

        /// <summary>
        /// Play melody is done.
        /// </summary>
        /// <param name="blackboardCommand">Blackboard commands.</param>
        /// <param name="channel">Input channel.</param>
        /// <returns>Description.</returns>
        public static bool PlayMelodyIsDone(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel)
        {
            try
            {
                // The result is unboxed to bool. A null or non-bool return throws here, and that
                // exception is not the unwrapped device exception.
                return (bool)blackboardCommand["MelodyPlayer.IsDone"].Invoke(channel);
            }
            catch (TargetInvocationException ex)
            {
                // Throw inner exception to get actual exception
                throw ex.InnerException ?? ex;
            }
        }

        /// <summary>
        /// Play melody is done.
        /// </summary>
        /// <param name="blackboardCommand">Blackboard properties.</param>
        /// <param name="channel">Input channel.</param>
        /// <returns>Description.</returns>
        public static bool PlayMelodyIsDone(this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel)
        {
            // This is unboxed the same way: a null or non-bool result throws InvalidCastException
            // or NullReferenceException.
            return (bool)blackboardCommand["MelodyPlayer.IsDone"].Execute(channel);
        }

        /// <summary>
        /// Sets the Low bat level steering enable.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">True or false.</param>
        /// <returns>Description.</returns>
        public static string SetLowBatLevelSteeringEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            return SetValue<bool>(blackboardProperties, "MelodyPlayer.LowBatLevelSteeringEnable", value);
        }

        /// <summary>
        /// Sets the MelodyPlayer Theme.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="theme">MelodyTheme.</param>
        /// <returns>Description.</returns>
        public static string SetMelodyPlayerTheme(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, MelodyTheme theme)
        {
            // The theme is stored by its enum name.
            return SetValue<string>(blackboardProperties, "MelodyPlayer.Theme", theme.ToString());
        }

        /// <summary>
        /// Get the Front Filter Coefficients.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>The Front Filter Coefficients..</returns>
        public static FilterCoefficients GetFrontFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // This reads the "FrmFilterCoefficients" key, the same key GetFrmFilterCoefficients
            // reads, so both getters return the same setting.
            return GetValue<FilterCoefficients>(blackboardProperties, "FrmFilterCoefficients");
        }

        /// <summary>
        /// Get the Rear Filter Coefficients.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>The Rear Filter Coefficients..</returns>
        public static FilterCoefficients GetRearFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<FilterCoefficients>(blackboardProperties, "RearFilterCoefficients");
        }

        /// <summary>
        /// Get the SComp Filter Coefficients.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>The SComp Filter Coefficients..</returns>
        public static FilterCoefficients GetSCompFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<FilterCoefficients>(blackboardProperties, "SCompFilterCoefficients");
        }

        /// <summary>
        /// Set the SComp Filter Coefficients.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">The IIR Coefficients.</param>
        public static void SetSCompFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, FilterCoefficients value)
        {
            SetValue<FilterCoefficients>(blackboardProperties, "SCompFilterCoefficients", value);
        }

        /// <summary>
        /// Get the Pinna Restoration Parallel Delay.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>The Pinna Restoration Parallel Delay..</returns>
        public static int GetPinnaRestorationParallelDelay(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // The getter and the setter use the same key, which carries the "FixedDirectionality"
            // prefix.
            return GetValue<int>(blackboardProperties, "FixedDirectionalityPinnaRestorationParallelDelay");
        }

        /// <summary>
        /// Set the Pinna Restoration Parallel Delay.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">The Pinna Restoration Parallel Delay.</param>
        public static void SetPinnaRestorationParallelDelay(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            SetValue<int>(blackboardProperties, "FixedDirectionalityPinnaRestorationParallelDelay", value);
        }

        /// <summary>
        /// Sets the Directionality Bmns Enabled.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Description.</param>
        /// <returns>Description.</returns>
        public static string SetDirectionalityBmnsEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            return SetValue<bool>(blackboardProperties, "Directionality.BmnsEnabled", value);
        }

        /// <summary>
        /// This reads the same key that SetDirectionalityBmnsEnabled writes.
        /// </summary>
        public static bool GetDirectionalityBmnsEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<bool>(blackboardProperties, "Directionality.BmnsEnabled");
        }

        /// <summary>
        /// The value must be stored as a double.
        /// </summary>
        public static double GetDirectionalityBmnsSteeringFactorAttCntInitTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<double>(blackboardProperties, "DirectionalityBmnsSteeringFactorAttCntInitTime");
        }

        public static string SetDirectionalityBmnsSteeringFactorAttCntInitTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            return SetValue<double>(blackboardProperties, "DirectionalityBmnsSteeringFactorAttCntInitTime", value);
        }

        public static string SetDirectionalityBmnsSteeringFactorMinTcAttStnTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            return SetValue<double>(blackboardProperties, "DirectionalityBmnsSteeringFactorMinTcAttStnTime", value);
        }

        public static string SetDirectionalityBmnsSteeringFactorMinTcRelInTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            return SetValue<double>(blackboardProperties, "DirectionalityBmnsSteeringFactorMinTcRelInTime", value);
        }

        public static string SetDirectionalityBmnsStnGoToDirThldBmnpMargin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            return SetValue<int>(blackboardProperties, "DirectionalityBmnsStnGoToDirThldBmnpMargin", value);
        }

        public static string SetDesiredDirectionalityBmnsNonstnGoToDirThldBmnpMargin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            // Unlike the neighbouring Bmns keys, this key has a "Desired" prefix.
            return SetValue<int>(blackboardProperties, "DesiredDirectionalityBmnsNonstnGoToDirThldBmnpMargin", value);
        }

        public static string SetDirectionalityBmnsNonStnDoNotGoToDirCntInitTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            return SetValue<double>(blackboardProperties, "DirectionalityBmnsNonStnDoNotGoToDirCntInitTime", value);
        }

        public static string SetDirectionalityBmnsSteeringFactorMinTcAttNonStnTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            return SetValue<double>(blackboardProperties, "DirectionalityBmnsSteeringFactorMinTcAttNonStnTime", value);
        }

        public static string SetFixedDirectionalityBmnsMicrophoneNoiseLevelBoost(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            return SetValue<double>(blackboardProperties, "FixedDirectionalityBmnsMicrophoneNoiseLevelBoost", value);
        }

        public static string SetDirectionalityAudioRxTxEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            return SetValue<bool>(blackboardProperties, "DirectionalityAudioRxTxEnabled", value);
        }

        public static string SetDirectionalityMicrophoneNoisePower(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            return SetValue<double>(blackboardProperties, "DirectionalityMicrophoneNoisePower", value);
        }

        /// <summary>
        /// Sets Auto Steering synchronized.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Bool value.</param>
        public static string SetAutoSteeringSynchronized(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            return SetValue<bool>(blackboardProperties, "AutoSteering.Synchronized", value);
        }

        /// <summary>
        /// Sets Auto Steering adaptive bilateral mixing enabled.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Bool value.</param>
        public static string SetAutoSteeringAdaptiveBilateralMixingEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            return SetValue<bool>(blackboardProperties, "AutoSteering.AdaptiveBilateralMixingEnabled", value);
        }

        /// <summary>
        /// Sets Auto Steering spatial hearing BroadBand power threshold.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Int value.</param>
        public static string SetAutoSteeringSpatialHearingBroadBandPowerThreshold(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            // Unlike the other AutoSteering keys above, this key has no dot.
            return SetValue<int>(blackboardProperties, "AutoSteeringSpatialHearingBroadBandPowerThreshold", value);
        }

        /// <summary>
        /// Get the FrmFilterCoefficients property.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>The FrmFilterCoefficients.</returns>
        public static FilterCoefficients GetFrmFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // This is the same key as GetFrontFilterCoefficients, so a value set here is what that
            // getter returns.
            return GetValue<FilterCoefficients>(blackboardProperties, "FrmFilterCoefficients");
        }

        /// <summary>
        /// Set the FrmFilterCoefficients property.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">The FrmFilterCoefficients.</param>
        public static void SetFrmFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, FilterCoefficients value)
        {
            SetValue<FilterCoefficients>(blackboardProperties, "FrmFilterCoefficients", value);
        }

        /// <summary>
        /// Get the ZoomRearFilterCoefficients property.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>The ZoomRearFilterCoefficients.</returns>
        public static FilterCoefficients GetZoomRearFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<FilterCoefficients>(blackboardProperties, "ZoomRearFilterCoefficients");
        }

        /// <summary>
        /// Set the ZoomRearFilterCoefficients property.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">The ZoomRearFilterCoefficients.</param>
        public static void SetZoomRearFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, FilterCoefficients value)
        {
            SetValue<FilterCoefficients>(blackboardProperties, "ZoomRearFilterCoefficients", value);
        }


        /// <summary>
        /// Gets the Telecoil Fmm Filter Coefficients.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Telecoil Fmm Filter Coefficients.</returns>
        public static FilterCoefficients GetTelecoilFmmFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<FilterCoefficients>(blackboardProperties, "TelecoilFmmFilterCoefficients");
        }

        /// <summary>
        /// Sets the Telecoil Fmm Filter Coefficients.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">Telecoil Fmm Filter Coefficients.</param>
        /// <returns>String.</returns>
        public static string SetTelecoilFmmFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, FilterCoefficients value)
        {
            return SetValue<FilterCoefficients>(blackboardProperties, "TelecoilFmmFilterCoefficients", value);
        }

        /// <summary>
        /// Set the ForceDirectFrmFilter property.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">The ForceDirectFrmFilter property.</param>
        public static void SetForceDirectFrmFilter(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
        {
            SetValue<bool>(blackboardProperties, "ForceDirectFrmFilter", value);
        }

        /// <summary>
        /// This overload returns the summary text, while the property overload above returns
        /// nothing.
        /// </summary>
        public static string SetForceDirectFrmFilter(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, bool value)
        {
            return SetValue<bool>(blackboardProperties, "ForceDirectFrmFilter", value);
        }

        /// <summary>
        /// Get the ForceDirectFrmFilter property.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>The ForceDirectFrmFilter</returns>
		public static bool GetForceDirectFrmFilter(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<bool>(blackboardProperties, "ForceDirectFrmFilter");
        }

        /// <summary>
        /// Set the FineTuner Mode.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">The FineTuner mode.</param>
        /// <returns>Status as a string.</returns>
        public static string SetFineTunerMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            // The mode is stored as plain text, with no check against possible values here.
            return SetValue<string>(blackboardProperties, "FineTuner.Mode", value);
        }

        /// <summary>
        /// Set the InSitu Tone duration.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">The ms duration.</param>
        public static void SetInSituToneDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
        {
            // Per the parameter doc, the duration is in milliseconds.
            SetValue<int>(blackboardProperties, "InSitu.ToneDuration", value);
        }

        /// <summary>
        /// Set the InSitu Tone frequency.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">The tone frequency.</param>
        public static void SetInSituToneFrequency(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
        {
            // The frequency is passed as a string and not as a number.
            SetValue<string>(blackboardProperties, "InSitu.ToneFrequency", value);
        }

        /// <summary>
        /// Is the InSitu tone done.
        /// </summary>
        /// <param name="hearingInstrumentCommand">Hearing instrument commands.</param>
        /// <param name="channel">Input channel.</param>
        /// <returns>Bool.</returns>
        public static bool InSituToneDone(this ReadOnlyDictionary<string, HearingInstrumentCommand> hearingInstrumentCommand, Channel channel)
        {
            try
            {
                // Execute is wrapped here as well, so a reflection wrapper from the device call
                // surfaces as its inner exception. The bool unboxing rules still apply to the
                // result.
                return (bool)hearingInstrumentCommand["InSitu.ToneDone"].Execute(channel);
            }
            catch (TargetInvocationException ex)
            {
                // Throw inner exception to get actual exception
                throw ex.InnerException ?? ex;
            }
        }

        /// <summary>
        /// Gets the data logging version.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <returns>Int.</returns>
        public static int GetDataLoggingVersion(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return GetValue<int>(blackboardProperties, "DataLogging.Version");
        }

        /// <summary>
        /// Gets the data logging version.
        /// </summary>
        /// <param name="blackboardProperties">HearingInstrument properties.</param>
        /// <returns>Int.</returns>
        public static int GetDataLoggingVersion(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
        {
            // A stored value that is not a boxed int throws on unboxing.
            return GetValue<int>(blackboardProperties, "DataLogging.Version");
        }

        /// <summary>
        /// Sets the data logging Valid configuration.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">valid</param>
        public static void SetDataLoggingValid(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, XPlatform.ADL.ValidStatus value)
        {
            // The enum is stored as XPlatform.ADL.ValidStatus itself, not as a string, so the
            // property must hold exactly that type for later reads.
            SetValue<XPlatform.ADL.ValidStatus>(blackboardProperties, "DataLoggingValid", value);
        }

        /// <summary>
        /// Sets OsPdsSaveInterval.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="value">PdsSaveInterval.</param>
        public static void SetOsPdsSaveInterval(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
        {
            // The value is passed as a short, so the stored box stays a short.
            SetValue<short>(blackboardProperties, "Os.PdsSaveInterval", value);
        }

        /// <summary>
        /// Sets the value of the blackboard propertie.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="prop">Blackboard property.</param>
        /// <param name="value">Value</param>
        /// <returns>Property and value string.</returns>
        public static string SetValue<T>(this IDictionary<string, BlackboardProperty> blackboardProperties, string prop, object value)
        {
            // The cast to T unboxes the boxed value, so the runtime type must be exactly T: a
            // boxed int passed to SetValue<double> throws InvalidCastException before anything is
            // written. A missing key throws KeyNotFoundException, also before any write.
            blackboardProperties[prop].Value = (T)value;

            // The summary text is "key = value", for example "InputMode = X" for value X. A null
            // value formats as an empty string.
            return string.Format("{0} = {1}", prop, value);
        }

        public static string SetValue<T>(IDictionary<string, HearingInstrumentProperty> blackboardProperties, string prop, object value)
        {
            // This keeps the same rules as the property overload: unboxing needs an exact match to
            // T, and an unknown key throws before the write.
            blackboardProperties[prop].Value = (T)value;

            return string.Format("{0} = {1}", prop, value);
        }

        /// <summary>
        /// Gets the value of the blackboard prop.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="prop">Blackboard property.</param>
        /// <returns>Value.</returns>
        public static T GetValue<T>(this IDictionary<string, BlackboardProperty> blackboardProperties, string prop)
        {
            // Casting a null Value to a value type T throws NullReferenceException, while a
            // reference type T just yields null. A boxed value must be exactly T; for example, a
            // boxed int read as short throws InvalidCastException.
            return (T)blackboardProperties[prop].Value;
        }

        public static T GetValue<T>(IDictionary<string, HearingInstrumentProperty> blackboardProperties, string prop)
        {
            // This keeps the same unboxing and null rules as the property overload.
            return (T)blackboardProperties[prop].Value;
        }

        /// <summary>
        /// Gets the default value of the blackboard prop.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="prop">Blackboard property.</param>
        /// <returns>Default value.</returns>
        public static T GetDefaultValue<T>(this IDictionary<string, BlackboardProperty> blackboardProperties, string prop)
        {
            // This reads the stored default and leaves the current Value untouched, so it can be
            // used to restore a setting without first reading what is stored now.
            return (T)blackboardProperties[prop].DefaultValue;
        }

        /// <summary>
        /// Gets the blackboard prop possible values.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="prop">Blackboard property.</param>
        /// <returns>Possible values.</returns>
        public static string[] GetPossibleValues(IDictionary<string, BlackboardProperty> blackboardProperties, string prop)
        {
            // ToArray returns a new array on every call, so callers may change the result without
            // touching the property's list. A null PossibleValues throws ArgumentNullException.
            return blackboardProperties[prop].PossibleValues.ToArray();
        }

        /// <summary>
        /// Gets the blackboard prop possible values.
        /// </summary>
        /// <param name="blackboardProperties">Blackboard properties.</param>
        /// <param name="prop">Blackboard property.</param>
        /// <returns>Possible values.</returns>
        public static string[] GetPossibleValues(IDictionary<string, HearingInstrumentProperty> blackboardProperties, string prop)
        {
            // Hearing instrument properties expose AllowedValues rather than PossibleValues. The
            // result is still a new array on each call.
            return blackboardProperties[prop].AllowedValues.ToArray();
        }
    }
}
