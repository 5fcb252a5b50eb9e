/*
 * Static extension methods that read and write named entries on a device blackboard. The entries
 * live in ReadOnlyDictionary instances of BlackboardProperty, HearingInstrumentProperty,
 * BlackboardCommand, HearingInstrumentCommand and LayoutItem, keyed by fixed property or command
 * names. Most accessors delegate to the shared SetValue, GetValue, GetDefaultValue and
 * GetPossibleValues helpers at the end of the class, which look up the name and then assign or
 * cast its Value. A smaller set of composite helpers reads a current gain, knee-point or
 * calibration value, edits it and writes it back. Command wrappers call Invoke or Execute, and
 * many of them unwrap TargetInvocationException so callers see the inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MathNet.Numerics.LinearAlgebra;

using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.ADL;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.HardwareExtensions;

using Accessory = CyveZo.XPlatform.ADL.Accessory;
using PrivateAppCalibration = CyveZo.Algorithm.Dooku2.PrivateAppCalibration;

namespace CyveZo.Algorithm.Dooku3
{
	/// <summary>
	/// Holds no instance state. Its only field is the read-only MelodyPlayerConvert table, so each
	/// method works on the dictionaries passed in and on the property or command objects inside
	/// them. Property and command names are plain string literals, so a renamed blackboard entry
	/// has to be changed here by hand.
	/// </summary>
	public static class BlackboardPropertyExtension
	{
		/// <summary>
		/// Only the member names matter. SetAgciTimeConstantsMode writes
		/// agciTimeConstantsMode.ToString(), so the stored text is, for example, "Syllabic".
		/// Renaming a member changes the text sent to the blackboard, while reordering the members
		/// does not.
		/// </summary>
		public enum AgciTimeConstantsMode
		{
			Slow,
			Syllabic,
			Fast,
			Moderate
		}
		
		/// <summary>
		/// As with the Agci enum, SetAgcoTimeConstantsMode stores the member name, so
		/// HardPeakClipping is written as the text "HardPeakClipping". The member names must
		/// therefore match what the AgcoTimeConstantsMode property accepts.
		/// </summary>
		public enum AgcoTimeConstantsMode
		{
			SoftPeakClipping,
			CompressionLimiting,
			Legacy,
			HardPeakClipping
		}

		/// <summary>
		/// Maps the MelodyId names of related melodies onto the shared stem used in their level
		/// property name. SetMelodyPlayerLevel consults it before building
		/// "MelodyPlayer.&lt;stem&gt;Level". The four DelayedActivation ids (5, 10, 20 and 30) all
		/// resolve to "DelayedActivation", WirelessPairingSucceeded resolves to "WirelessPairing"
		/// and BTBStreamingEnabled to "BTBStreaming". Keys are built with ToString, so they match
		/// the text that the MelodyId overload produces. Names not listed pass through unchanged.
		/// </summary>
		private static readonly Dictionary<string, string> MelodyPlayerConvert = new()
		{
			{ MelodyId.DelayedActivation5.ToString(), "DelayedActivation" },
			{ MelodyId.DelayedActivation10.ToString(), "DelayedActivation" },
			{ MelodyId.DelayedActivation20.ToString(), "DelayedActivation" },
			{ MelodyId.DelayedActivation30.ToString(), "DelayedActivation" },
			{ MelodyId.WirelessPairingSucceeded.ToString(), "WirelessPairing" },
			{ MelodyId.BTBStreamingEnabled.ToString(), "BTBStreaming" }
		};

		/// <summary>
		/// Reads GnPlatformVariant through GetValue&lt;string&gt;. Like most getters here it casts
		/// the stored object, so a value of another type fails with InvalidCastException rather
		/// than being converted.
		/// </summary>
		public static string GetGnPlatformVariant(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<string>(blackboardProperties, "GnPlatformVariant");
		}
        
		/// <summary>
		/// Returns the "name = value" text that SetValue builds, for example "GnPlatformVariant =
		/// X" for the value X. The string-returning setters in this class pass this text back
		/// unchanged.
		/// </summary>
		public static string SetGnPlatformVariant(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			return SetValue(blackboardProperties, "GnPlatformVariant", value);
		}
        
		/// <summary>
		/// Runs the BleDirectReadHandler.ReadFromDevice command with a freshly constructed handler
		/// of type T and casts the command's result back to T. The new() constraint is what lets
		/// the method create that handler, so T needs a public parameterless constructor. The cast
		/// fails if the command returns an object of another type.
		/// </summary>
		public static T InvokeReadFromDevice<T>(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel) where T : IDirectReadHandler, new()
		{
			try
			{
				return (T)blackboardCommand["BleDirectReadHandler.ReadFromDevice"].Invoke(channel, new T());
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				// Invoke reports a failure inside the called command as TargetInvocationException.
				// Rethrowing InnerException lets callers catch the command's own exception type,
				// and when there is no inner exception the wrapper itself is rethrown. The same
				// pattern recurs in the other wrapped command calls below.
				throw e.InnerException ?? e;
			}
		}
        
		/// <summary>
		/// Uses the same command as the generic overload, but the caller supplies the response-list
		/// object to fill instead of the method constructing one. The return value is cast to
		/// IResponseList.
		/// </summary>
		public static IResponseList InvokeReadFromDevice(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, IResponseList classObject)
		{
			try
			{
				return (IResponseList)blackboardCommand["BleDirectReadHandler.ReadFromDevice"].Invoke(channel, classObject);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
		}

		/// <summary>
		/// Convenience overload for a single value. It wraps variableValue in a one-element list
		/// and forwards to the IEnumerable overload, so both go through the same command and the
		/// same exception handling.
		/// </summary>
		public static void InvokeWriteToDevice(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, string symbolList, short variableValue)
		{
			InvokeWriteToDevice(blackboardCommand, channel, symbolList, new List<short> { variableValue });
		}
        
		/// <summary>
		/// Passes the channel, the symbolList text and the values to
		/// BleDirectWriteHandler.InvocationHandler, in that order. The values are handed over as
		/// given, with no copying or checking here.
		/// </summary>
		public static void InvokeWriteToDevice(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, string symbolList,  IEnumerable<short> variableValues)
		{
			try
			{
				blackboardCommand["BleDirectWriteHandler.InvocationHandler"].Invoke(channel, symbolList, variableValues);
			}	
			catch (System.Reflection.TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
		}
        
		/// <summary>
		/// Discards the text that SetValue returns, unlike the string-returning setters. The value
		/// is written as a string to InitializationSetup.
		/// </summary>
		public static void SetInitializationSetup(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			SetValue(blackboardProperties, "InitializationSetup", value);
		}
        
		public static int GetSampleRate(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "SampleRate");
		}
        
		/// <summary>
		/// BlockSize is read with an exact short cast. Because GetValue unboxes the stored object,
		/// the property must hold a boxed Int16; a boxed Int32 would throw InvalidCastException
		/// even when the number fits.
		/// </summary>
		public static short GetBlockSize(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<short>(blackboardProperties, "BlockSize");
		}
        
		/// <summary>
		/// Bandwidth (an int) and AudioBandwidth (a string) are separate properties. The
		/// AudioBandwidth helpers that follow read its current value, its default and its list of
		/// accepted strings.
		/// </summary>
		public static int GetBandwidth(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>( blackboardProperties, "Bandwidth" );
		}
        
		public static string GetAudioBandwidth(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<string>( blackboardProperties, "AudioBandwidth" );
		}
        
		public static string GetDefaultAudioBandwidth(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetDefaultValue<string>( blackboardProperties, "AudioBandwidth" );
		}

		/// <summary>
		/// Returns a new array built from the property's PossibleValues, so changing the returned
		/// array does not change the property's list.
		/// </summary>
		public static string[] GetAudioBandwidthPossibleValues( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetPossibleValues( blackboardProperties, "AudioBandwidth" );
		}
        
		/// <summary>
		/// Writes the string as given. No check against GetAudioBandwidthPossibleValues is made in
		/// this method.
		/// </summary>
		public static string SetAudioBandwidth(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			return SetValue(blackboardProperties, "AudioBandwidth", value);
		}
        
		/// <summary>
		/// Stores the enum member's name and returns matching text. For example,
		/// AgciTimeConstantsMode.Fast is stored as "Fast" and the method returns
		/// "AgciTimeConstantsMode = Fast".
		/// </summary>
		public static string SetAgciTimeConstantsMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, AgciTimeConstantsMode agciTimeConstantsMode)
		{
			return SetValue(blackboardProperties, "AgciTimeConstantsMode", agciTimeConstantsMode.ToString()  );
		}
        
		/// <summary>
		/// Same pattern as the Agci setter: the AgcoTimeConstantsMode member name is stored, and
		/// the returned text ends with that name.
		/// </summary>
		public static string SetAgcoTimeConstantsMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, AgcoTimeConstantsMode agcoTimeConstantsMode)
		{
			return SetValue(blackboardProperties, "AgcoTimeConstantsMode", agcoTimeConstantsMode.ToString()  );
		}
        
		/// <summary>
		/// The Vector is not stored itself. SetValue assigns the result of ToInt16, and that
		/// result's ToString is what appears in the returned text.
		/// </summary>
		public static string SetAdaptiveAGCOReductionLimit(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value)
		{
			return SetValue(blackboardProperties, "AdaptiveAGCOReductionLimit", value.ToInt16() );
		}
        
		/// <summary>
		/// Works on the HearingInstrumentProperty dictionary, so overload resolution picks the
		/// non-extension SetValue for that type. The bool is stored as a bool under
		/// Os.IsAutoPhonePresetEnabled.
		/// </summary>
		public static string SetOsAutoPhonePresetEnabled(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, bool value)
		{
			return SetValue( blackboardProperties, "Os.IsAutoPhonePresetEnabled", value );
		}

		/// <summary>
		/// Stores the bool itself, whereas SetClassifierEnabled further down stores the text form
		/// of a bool. The two properties therefore receive differently typed values.
		/// </summary>
		public static void SetBilcompEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			SetValue( blackboardProperties, "BilcompEnable", value );
		}
        
		public static bool GetBilcompEnable( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<bool>( blackboardProperties, "BilcompEnable" );
		}

		/// <summary>
		/// Reads the environment probabilities from the classifier monitor as a double[]. Nothing
		/// here fixes the array's length or the order of its entries.
		/// </summary>
		public static double[] GetClassifierProbabilities(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperty)
		{
			return GetValue<double[]>(blackboardProperty, "Classifier.Monitor.EnvironmentProbabilities");
		}
        
		public static double GetNoiseDetectorProbability(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperty)
		{
			return GetValue<double>(blackboardProperty, "Classifier.Monitor.NoiseProbability");
		}
        
		/// <summary>
		/// Calls the command with Invoke but without the TargetInvocationException handling used
		/// elsewhere, so any exception from Invoke reaches the caller unchanged. The command's
		/// result is discarded.
		/// </summary>
		public static void ReadEnvironmentNoise(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel)
		{
			blackboardCommand["EnvironmentalClassifier.ReadEnvironmentNoise"].Invoke(channel);
		}
        
		/// <summary>
		/// Read as int by unboxing, so the stored value must be a boxed Int32.
		/// </summary>
		public static int GetSmoothBroadBandPower(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperty)
		{
			return GetValue<int>(blackboardProperty, "Classifier.Monitor.SmoothedBroadBandPower");
		}

		/// <summary>
		/// RemoteControlMute.Master takes a bool. The text returned by SetValue is dropped.
		/// </summary>
		public static void SetRemoteControlMuteMaster(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			SetValue( blackboardProperties, "RemoteControlMute.Master", value );
		}

		/// <summary>
		/// Pairs with GetMicTelBalance, which reads the same MicTelDaiTsgBalance property despite
		/// its shorter method name.
		/// </summary>
		public static void SetMicTelDaiTsgBalance(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			SetValue( blackboardProperties, "MicTelDaiTsgBalance", value );
		}
        
		public static int GetMicTelBalance( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<int>( blackboardProperties, "MicTelDaiTsgBalance" );
		}

		/// <summary>
		/// SetTelBalance and GetTelBalance both use TelDaiTsgBalance. This is a separate property
		/// from the MicTelDaiTsgBalance pair above.
		/// </summary>
		public static void SetTelBalance( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value )
		{
			SetValue( blackboardProperties, "TelDaiTsgBalance", value );
		}
        
		public static int GetTelBalance( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<int>( blackboardProperties, "TelDaiTsgBalance" );
		}
        
		/// <summary>
		/// The microphone/streaming balance is an int property with a matching getter. Its setter
		/// discards the returned text.
		/// </summary>
		public static void SetMicStreamingBalance( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value )
		{
			SetValue( blackboardProperties, "MicStreamingBalance", value );
		}
        
		public static int GetMicStreamingBalance( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<int>( blackboardProperties, "MicStreamingBalance" );
		}
        
		/// <summary>
		/// Writes MicCrosBalance and returns the text, whereas the other balance setters discard
		/// it. GetCrosBalance reads the same name.
		/// </summary>
		public static string SetCrosBalance( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value )
		{
			return SetValue( blackboardProperties, "MicCrosBalance", value );
		}

		public static int GetCrosBalance( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<int>( blackboardProperties, "MicCrosBalance" );
		}

		/// <summary>
		/// The LE Audio pair mirrors the classic streaming balances. MicStreamingLeAudioBalance and
		/// StreamingLeAudioBalance are distinct properties, each with its own setter and getter.
		/// </summary>
		public static void SetMicStreamingLeAudioBalance(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			SetValue(blackboardProperties, "MicStreamingLeAudioBalance", value);
		}

		public static int GetMicStreamingLeAudioBalance(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "MicStreamingLeAudioBalance");
		}

		public static void SetStreamingLeAudioBalance(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			SetValue(blackboardProperties, "StreamingLeAudioBalance", value);
		}

		public static int GetStreamingLeAudioBalance(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "StreamingLeAudioBalance");
		}

		/// <summary>
		/// Two InputMode families exist. These BlackboardProperty overloads move raw strings, while
		/// the HearingInstrumentProperty overloads further down also convert to and from
		/// InputModeType.
		/// </summary>
		public static string GetInputMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<string>(blackboardProperties, "InputMode");
		}
        
		public static void SetInputMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			SetValue(blackboardProperties, "InputMode", value);
		}
        
		/// <summary>
		/// Writes value.ToString(), which is the enum member's name, so the property must accept
		/// exactly those names.
		/// </summary>
		public static string SetInputMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, InputModeType value)
		{
			return SetValue( blackboardProperties, "InputMode", value.ToString() );
		}
        
		/// <summary>
		/// Same conversion for the hearing-instrument dictionary. Its SetValue overload is chosen
		/// by the dictionary's value type, not by the method name.
		/// </summary>
		public static string SetInputMode( this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, InputModeType value )
		{
			return SetValue( blackboardProperties, "InputMode", value.ToString() );
		}

		public static void SetInputMode(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, string value)
		{
			SetValue(blackboardProperties, "InputMode", value);
		}

		/// <summary>
		/// Hearing-instrument properties expose their choices as AllowedValues, which
		/// GetPossibleValues copies into a new array. The BlackboardProperty overloads use
		/// PossibleValues instead.
		/// </summary>
		public static string[] GetInputModeAllowedValues( this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties )
		{
			return GetPossibleValues( blackboardProperties, "InputMode" );
		}

		/// <summary>
		/// Reads InputMode as a string and turns it into an InputModeType through
		/// InputModeTypeConverter. The BlackboardProperty GetInputMode above returns the raw string
		/// instead.
		/// </summary>
		public static InputModeType GetInputMode( this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties )
		{
			return InputModeTypeConverter.ConvertToInputMode(GetValue<string>(blackboardProperties, "InputMode"));
		}

		/// <summary>
		/// BassVersion is also stored as text. InputModeTypeConverter converts it, here into a
		/// BassVersionType.
		/// </summary>
		public static BassVersionType GetBassVersion(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return InputModeTypeConverter.ConvertToBassVersion(GetValue<string>(blackboardProperties, "BassVersion"));
		}
		
		/// <summary>
		/// The enable value for iad_ss_enable is passed as a string, not a bool.
		/// </summary>
		public static string SetIadSoftSwitchEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			return SetValue( blackboardProperties, "iad_ss_enable", value );
		}

		/// <summary>
		/// Stores value.ToString(), so true becomes "True" and false becomes "False" in
		/// environmental_classifier_enable.
		/// </summary>
		public static string SetClassifierEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			return SetValue(blackboardProperties, "environmental_classifier_enable", value.ToString());
		}
        
		/// <summary>
		/// Writes the TestModeType member name to DesiredFixedDirectionalityTestMode and returns
		/// the "name = value" text.
		/// </summary>
		public static string SetFixedDirectionalityTestMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, TestModeType value)
		{
			return SetValue( blackboardProperties, "DesiredFixedDirectionalityTestMode", value.ToString() );
		}
        
		public static void SetInternalGainLimitationEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			SetValue(blackboardProperties, "InternalGainLimitationEnabled", value );
		}

		/// <summary>
		/// Flattens the initial compressor gain. Every point of every curve read from
		/// ReadInitialCompressorGain is set to value, and the curves are then written to
		/// InitialCompressorGain. For example, with two curves of four points and a value of 10,
		/// all eight decibel entries become 10. Reading and writing use different property names.
		/// </summary>
		public static void SetInitialCompressorGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			Curve[] curves = blackboardProperties.GetReadInitialCompressorGain();
			// The array returned by the getter is edited directly. No Clone is taken here, unlike
			// in AddLinearGain and SetLinearGain(high, middle, low).
			foreach (var curve in curves)
			{
				for (int i = 0; i < curve.Decibels.Count; i++)
				{
					curve.Decibels[i] = value;
				}
			}
			// This calls the Curve[] overload of SetInitialCompressorGain, not this method again;
			// the argument type selects the overload.
			blackboardProperties.SetInitialCompressorGain( curves );
		}
        
		/// <summary>
		/// The Read prefix is part of the property name: initial gains are read from
		/// ReadInitialCompressorGain but written to InitialCompressorGain.
		/// </summary>
		public static Curve[] GetReadInitialCompressorGain( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<Curve[]>(blackboardProperties, "ReadInitialCompressorGain");
		}
        
		public static void SetInitialCompressorGain( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Curve[] value )
		{
			SetValue( blackboardProperties, "InitialCompressorGain", value );
		}
        
		/// <summary>
		/// Builds the curves with CurveHelper.CreateCurve from the gain-handle frequencies and the
		/// value text. How that text is parsed is up to CurveHelper.
		/// </summary>
		public static void SetInitialCompressorGain( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] gainFrequencyHandles, string value )
		{
			SetValue( blackboardProperties, "InitialCompressorGain", CurveHelper.CreateCurve( gainFrequencyHandles, value ) );
		}

		/// <summary>
		/// Same construction as the initial-gain overload, but the curves are written to
		/// CompressorGain.
		/// </summary>
		public static void SetCompressorGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] gainFrequencyHandles, string value)
		{
			SetValue(blackboardProperties, "CompressorGain", CurveHelper.CreateCurve(gainFrequencyHandles, value));
		}
        
		public static void SetCompressorGain( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Curve[] value )
		{
			SetValue( blackboardProperties, "CompressorGain", value );
		}

		/// <summary>
		/// Unlike the CompressorGain setters, the current gain goes through the
		/// GainCoordination.SetCurrentCompressorGain command rather than through a property.
		/// </summary>
		public static void SetCurrentCompressorGain( this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Curve[] value )
		{
			try
			{
				// The array is placed inside a one-element object array so that the Curve array
				// reaches the command as one argument, instead of its elements being taken as the
				// argument list.
				blackboardCommand[ "GainCoordination.SetCurrentCompressorGain" ].Invoke( new object[] { value } );
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
		}

		/// <summary>
		/// Band centre, band cross and gain-handle frequencies are separate int arrays. The gain
		/// helpers below index curves only through GainHandleFrequencies.
		/// </summary>
		public static int[] GetBandCenterFrequencies(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int[]>(blackboardProperties, "BandCenterFrequencies");
		}
        
		public static int[] GetBandCrossFrequencies(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int[]>( blackboardProperties, "BandCrossFrequencies" );
		}
        
		/// <summary>
		/// The gain editors use this array to turn a point index j into a frequency, and they read
		/// handle j for every point of a curve. It must therefore have at least as many entries as
		/// each curve has decibel points.
		/// </summary>
		public static int[] GetGainHandleFrequencies(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int[]>( blackboardProperties, "GainHandleFrequencies" );
		}

		/// <summary>
		/// Power bands and compressor bands are counted by separate properties. Nothing here ties
		/// the two counts together.
		/// </summary>
		public static int GetNumberOfPowerBands(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "NumberOfPowerBands");
		}
        
		public static Curve GetFilterResponseTotalGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<Curve>(blackboardProperties, "FilterResponseTotalGain");
		}
        
		public static int GetNumberOfCompressorBands(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "NumberOfCompressorBands");
		}
        
		/// <summary>
		/// Production offsets are doubles kept on separate properties for input calibration, output
		/// calibration, RIE output and MIE input. Each has its own getter and setter below.
		/// </summary>
		public static string SetInputCalibrationProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue(blackboardProperties, "InputCalibrationProductionOffset", value);
		}
        
		/// <summary>
		/// InputCalibration itself is an int[], distinct from the double
		/// InputCalibrationProductionOffset.
		/// </summary>
		public static int[] GetInputCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int[]>( blackboardProperties, "InputCalibration" );
		}
        
		public static string SetInputCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] value)
		{
			return SetValue( blackboardProperties, "InputCalibration", value );
		}
        
		public static double GetInputCalibrationProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double>(blackboardProperties, "InputCalibrationProductionOffset");
		}
        
		public static double GetOutputCalibrationProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double>(blackboardProperties, "OutputCalibrationProductionOffset");
		}

		/// <summary>
		/// Unlike its input counterpart, this setter drops the returned text.
		/// </summary>
		public static void SetOutputCalibrationProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			SetValue(blackboardProperties, "OutputCalibrationProductionOffset", value);
		}

		public static double GetRieOutputProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double>(blackboardProperties, "RieOutputProductionOffset");
		}

		public static string SetRieOutputProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue(blackboardProperties, "RieOutputProductionOffset", value);
		}

		public static double GetMieInputProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double>(blackboardProperties, "MieInputProductionOffset");
		}

		public static string SetMieInputProductionOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue(blackboardProperties, "MieInputProductionOffset", value);
		}

		public static string SetMaximumStableGainLowFrequency( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value )
		{
			return SetValue( blackboardProperties, "MaximumStableGainLowFrequency", value );
		}

		/// <summary>
		/// MpoLevelOffset and MPOLevel (set by SetMpoLevel below) are different properties; both
		/// take a short.
		/// </summary>
		public static string SetMpoLevelOffset( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value )
		{
			return SetValue( blackboardProperties, "MpoLevelOffset", value );
		}
        
		/// <summary>
		/// GainCurveConfigurationConvert turns the enum into text before it is stored. Reading it
		/// back uses the separate GainCurveConfigurationEnum property, which holds the enum itself.
		/// </summary>
		public static void SetGainCurveConfiguration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, GainCurveConfigurationType gainCurveConfigurationType)
		{
			SetValue(blackboardProperties, "GainCurveConfiguration", GainCurveConfigurationConvert.ToGainCurveConfigurationString( gainCurveConfigurationType ) );
		}
        
		/// <summary>
		/// Returns the maximum-gain curves. SetFullOnGain copies them into CompressorGain.
		/// </summary>
		public static Curve[] GetMaximumGain( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<Curve[]>( blackboardProperties, "MaximumGain" );
		}

		/// <summary>
		/// ReadCompressorGain is the read side of the compressor gain used by AddLinearGain and
		/// SetLinearGain, which write back to CompressorGain.
		/// </summary>
		public static Curve[] GetReadCompressorGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<Curve[]>(blackboardProperties, "ReadCompressorGain");
		}
        
		/// <summary>
		/// The current gain is read from a property but written through a command
		/// (SetCurrentCompressorGain above).
		/// </summary>
		public static Curve[] GetReadCurrentCompressorGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<Curve[]>(blackboardProperties, "ReadCurrentCompressorGain");
		}

		/// <summary>
		/// The property holds a double[], and the explicit Vector conversion turns it into a
		/// Vector. The target setter below takes a double[], so the values round-trip in array
		/// form.
		/// </summary>
		public static Vector GetTargetCompressionKneePoints(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return (Vector)GetValue<double[]>(blackboardProperties, "TargetCompressionKneePoints");
		}

		public static string SetTargetCompressionKneePoints(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double[] value)
		{
			return SetValue(blackboardProperties, "TargetCompressionKneePoints", value);
		}

		/// <summary>
		/// Initial knee points use the same double[]-to-Vector conversion as the target knee
		/// points.
		/// </summary>
		public static Vector GetInitialCompressionKneePoints(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return (Vector)GetValue<double[]>(blackboardProperties, "InitialCompressionKneePoints");
		}
        
		/// <summary>
		/// Default knee points are already stored as a Vector, so this cast is direct. Reading them
		/// as a double[] instead would fail at the cast.
		/// </summary>
		public static Vector GetDefaultCompressionKneePoints( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<Vector>(blackboardProperties, "DefaultCompressionKneePoints");
		}
        
		public static void SetDefaultCompressionKneePoints( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value )
		{
			SetValue( blackboardProperties, "DefaultCompressionKneePoints", value );
		}

		public static int[] GetPowerBandLevels(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int[]>(blackboardProperties, "PowerBandLevels");
		}
        
		/// <summary>
		/// Speech-based fitting has an enable flag and a rule offset. The offset accessors are
		/// named FittingRuleOffset but use the SpeechBasedFittingRuleOffset property.
		/// </summary>
		public static void SetSpeechBasedFittingEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			SetValue( blackboardProperties, "SpeechBasedFittingEnable", value );
		}
        
		public static string SetFittingRuleOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] value)
		{
			return SetValue( blackboardProperties, "SpeechBasedFittingRuleOffset", value );
		}
        
		public static int[] GetFittingRuleOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int[]>( blackboardProperties, "SpeechBasedFittingRuleOffset" );
		}
        
		public static string SetMpoLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			return SetValue( blackboardProperties, "MPOLevel", value );
		}
        
		/// <summary>
		/// Copies the array returned by GetMaximumGain with Clone and writes it to CompressorGain,
		/// so the compressor gain takes the maximum-gain curves. The returned text is fixed and
		/// lists no values.
		/// </summary>
		public static string SetFullOnGain( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			Curve[] fullOnGains = (Curve[])blackboardProperties.GetMaximumGain( ).Clone( );
			blackboardProperties.SetCompressorGain( fullOnGains );
			return "CompressorGain = FullOnGain";
		}

		public static string SetExpansion(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			return SetValue(blackboardProperties, "Expansion", value);
		}
        
		/// <summary>
		/// Uses the current array only for its length; the result is value repeated that many
		/// times. For example, a four-entry array and a value of -60 give [-60, -60, -60, -60]. An
		/// empty current array yields an empty array.
		/// </summary>
		public static string SetExpansionNoiseFloorMicrophone( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value )
		{
			int[] array = blackboardProperties.GetExpansionNoiseFloorMicrophone( );
			int[] expansionNoiseFloorMicrophone = Enumerable.Repeat( value, array.Length ).ToArray();
			return blackboardProperties.SetExpansionNoiseFloorMicrophone( expansionNoiseFloorMicrophone );
		}
        
		/// <summary>
		/// Changes one entry. The current array is cloned, position index is replaced and the whole
		/// array is written back. An index outside the array throws IndexOutOfRangeException before
		/// anything is written.
		/// </summary>
		public static string SetExpansionNoiseFloorMicrophone( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int index , int value )
		{
			int[] expansionNoiseFloorMicrophone = (int[])blackboardProperties.GetExpansionNoiseFloorMicrophone( ).Clone( );
			expansionNoiseFloorMicrophone[index] = value;
			return blackboardProperties.SetExpansionNoiseFloorMicrophone( expansionNoiseFloorMicrophone );
		}
        
		/// <summary>
		/// All three overloads end here, writing the int[] to ExpansionNoiseFloorMicrophone.
		/// </summary>
		public static string SetExpansionNoiseFloorMicrophone( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] value )
		{
			return SetValue( blackboardProperties, "ExpansionNoiseFloorMicrophone", value );
		}
        
		public static int[] GetExpansionNoiseFloorMicrophone( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<int[]>( blackboardProperties, "ExpansionNoiseFloorMicrophone" );
		}

		/// <summary>
		/// Satisfy has enable and synchronisation flags, a duration, a remaining duration that is
		/// only read here, and a progress value. Each maps to its own Satisfy.* property.
		/// </summary>
		public static void SetSatisfyEnable( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value )
		{
			SetValue( blackboardProperties, "Satisfy.Enabled", value );
		}

		public static bool GetSatisfyEnable( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<bool>( blackboardProperties, "Satisfy.Enabled" );
		}

		public static void SetSatisfySynchronizationEnable( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value )
		{
			SetValue(blackboardProperties, "Satisfy.SyncEnabled", value);
		}

		public static bool GetSatisfySynchronizationEnable( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<bool>( blackboardProperties, "Satisfy.SyncEnabled" );
		}

		public static void SetSatisfyDuration( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value )
		{
			SetValue( blackboardProperties, "Satisfy.Duration", value );
		}

		public static int GetSatisfyDuration( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<int>( blackboardProperties, "Satisfy.Duration" );
		}

		public static int GetSatisfyRemainingDuration( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<int>( blackboardProperties, "Satisfy.RemainingDuration" );
		}

		public static void SetSatisfyProgress( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value )
		{
			SetValue( blackboardProperties, "Satisfy.Progress", value );
		}

		public static int GetSatisfyProgress( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<int>( blackboardProperties, "Satisfy.Progress" );
		}

		/// <summary>
		/// Commits progress through a HearingInstrumentCommand with Execute. No
		/// TargetInvocationException unwrapping is done here.
		/// </summary>
		public static void SatisfyCommitSatisfyProgress( this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel )
		{
			blackboardCommand[ "Satisfy.CommitSatisfyProgress" ].Execute( channel );
		}
        
		/// <summary>
		/// The frequency-lowering kneepoint and level are passed as strings, and the level goes to
		/// the Desired-prefixed property.
		/// </summary>
		public static string SetFreqLowKneepoint( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value )
		{
			return SetValue( blackboardProperties, "FreqLow.Kneepoint", value );
		}
        
		public static string SetFreqLowLevel( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value )
		{
			return SetValue( blackboardProperties, "DesiredFreqLow.Level", value );
		}
        
		public static GainCurveConfigurationType GetGainCurveConfigurationEnum( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<GainCurveConfigurationType>( blackboardProperties, "GainCurveConfigurationEnum" );
		}

		/// <summary>
		/// The maximum soft and loud gains are separate double arrays, and CorrectedBands is a
		/// single int; all three are only read here.
		/// </summary>
		public static double[] GetFrequencyLoweringMaximumSoftGain( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<double[]>( blackboardProperties, "FrequencyLoweringMaximumSoftGain" );
		}
        
		public static double[] GetFrequencyLoweringMaximumLoudGain( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<double[]>( blackboardProperties, "FrequencyLoweringMaximumLoudGain" );
		}
        
		public static int GetFrequencyLoweringCorrectedBands( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<int>( blackboardProperties, "FrequencyLoweringCorrectedBands" );
		}
        
		/// <summary>
		/// Adds a per-handle offset to every compressor-gain curve: for curve i and point j, all[j]
		/// is added at frequency gainFrequencyHandle[j]. For example, with handles [500, 2000], all
		/// = [2, 3] and three curves, each curve gains 2 dB at 500 and 3 dB at 2000. Both arrays
		/// need at least as many entries as each curve has points. The edited curves are written to
		/// CompressorGain.
		/// </summary>
		public static string AddLinearGain( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double[] all )
		{
			int[] gainFrequencyHandle = blackboardProperties.GetGainHandleFrequencies();
			// The array is cloned before editing. Values are read from ReadCompressorGain, while
			// the result is written to CompressorGain.
			Curve[] compressorGain = (Curve[])blackboardProperties.GetReadCompressorGain().Clone();
			for (int i = 0; i < compressorGain.GetLength(0); i++)
			{
				for ( int j = 0; j < compressorGain[i].Decibels.Count; j++ )
				{
					// The Curve indexer is addressed by frequency, not by position, so the handle
					// array converts point j into the frequency to change.
					compressorGain[i][gainFrequencyHandle[j]] += all[j];
				}
			}
			blackboardProperties.SetCompressorGain(compressorGain);
			// The same Vector text is repeated in all three positions of the message, whatever the
			// number of curves.
			return string.Format("CompressorGain += ({0},{0},{0})", new Vector( all ).ToMatlabString() );
		}

		/// <summary>
		/// Expands the scalar to one entry per gain handle and forwards to the array overload. For
		/// example, 4 handles and all = 1.5 give [1.5, 1.5, 1.5, 1.5].
		/// </summary>
		public static string AddLinearGain( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double all)
		{
			int[] gainFrequencyHandle = blackboardProperties.GetGainHandleFrequencies();
			
			return blackboardProperties.AddLinearGain( Enumerable.Repeat( all, gainFrequencyHandle.Length ).ToArray( ) );
		}

		/// <summary>
		/// Sets whole curves to flat values: curve 0 gets high, curve 1 middle and curve 2 low, at
		/// every handle frequency. With more than three curves, all[i] would be indexed past its
		/// three entries. The message lists three values when there are exactly three curves;
		/// otherwise it lists only high and middle, even for a single curve.
		/// </summary>
		public static string SetLinearGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double high, double middle, double low)
		{
			var all = new double[]{ high, middle, low };
			int[] gainFrequencyHandle = blackboardProperties.GetGainHandleFrequencies();
			Curve[] compressorGain = (Curve[])blackboardProperties.GetReadCompressorGain().Clone();
			for (int i = 0; i < compressorGain.GetLength(0); i++)
			{
				for ( int j = 0; j < compressorGain[i].Decibels.Count; j++ )
				{
					// This is an assignment, not an addition, and the value depends on the curve
					// index i, not on the point j.
					compressorGain[i][gainFrequencyHandle[j]] = all[i];
				}
			}
			blackboardProperties.SetCompressorGain(compressorGain);
			return compressorGain.GetLength( 0 ) == 3
				       ? string.Format( "CompressorGain = ({0},{1},{2})", high, middle, low )
				       : string.Format( "CompressorGain = ({0},{1})", high, middle );
		}
        
		/// <summary>
		/// Same flat per-curve assignment as SetLinearGain(high, middle, low), but applied to the
		/// initial compressor gain. The message always lists all three values.
		/// </summary>
		public static string SetInitLinearGain( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double high, double middle, double low )
		{
			var allt = new double[]{ high, middle, low };
			int[] gainFrequencyHandle = blackboardProperties.GetGainHandleFrequencies();
			Curve[] initialCompressorGain = (Curve[])blackboardProperties.GetReadInitialCompressorGain().Clone();
			for (int i = 0; i < initialCompressorGain.GetLength( 0 ); i++)
			{
				for ( int j = 0; j < initialCompressorGain[i].Decibels.Count; j++ )
				{
					initialCompressorGain[i][gainFrequencyHandle[j]] = allt[i];
				}
			}
			blackboardProperties.SetInitialCompressorGain(initialCompressorGain);
			return string.Format("InitialCompressorGain = ({0},{1},{2})", high, middle, low);
		}

        /// <summary>
        /// Scalar form: forwards the same value as high, middle and low.
        /// </summary>
        public static string SetCurrentLinearGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, double all)
        {
            return blackboardProperties.SetCurrentLinearGain(blackboardCommand, all, all, all);
        }
        
        /// <summary>
        /// Edits the current compressor gain read from ReadCurrentCompressorGain with the same
        /// per-curve rule as SetLinearGain. It then sends the curves through the GainCoordination
        /// command instead of a property. No Clone is taken before editing here.
        /// </summary>
        public static string SetCurrentLinearGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, double high, double middle, double low)
        {
	        var all = new double[]{ high, middle, low };
	        int[] gainFrequencyHandle = blackboardProperties.GetGainHandleFrequencies();
	        Curve[] currentCompressorGain = blackboardProperties.GetReadCurrentCompressorGain();
	        for (int i = 0; i < currentCompressorGain.GetLength(0); i++)
	        {
		        for ( int j = 0; j < currentCompressorGain[i].Decibels.Count; j++ )
		        {
			        currentCompressorGain[i][gainFrequencyHandle[j]] = all[i];
		        }
	        }
	        // The command wrapper unwraps TargetInvocationException, so a failure here surfaces as
	        // the command's own exception.
	        blackboardCommand.SetCurrentCompressorGain( currentCompressorGain );
	        return currentCompressorGain.GetLength( 0 ) == 3 
		               ? string.Format( "CurrentCompressorGain = ({0},{1},{2})", high, middle, low )
		               : string.Format( "CurrentCompressorGain = ({0},{1})", high, middle );
        }
        
		/// <summary>
		/// Scalar form of SetLinearGain: the same value is used for high, middle and low.
		/// </summary>
		public static string SetLinearGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double all)
		{
			return blackboardProperties.SetLinearGain(all, all, all);
		}
        
        /// <summary>
        /// Selects how SetLinearGain(Vector) indexes its input. GainHandle picks one value per
        /// curve; Bands picks one value per point within each curve.
        /// </summary>
        public enum LinearGain
        {
	        GainHandle,
	        Bands
        }
		/// <summary>
		/// Vector form of the flat-gain setter. GainHandle mode uses all[i] for curve i, and Bands
		/// mode uses all[j] for point j; missing entries fall back to the vector's last element.
		/// For example, all = [5] in GainHandle mode with three curves sets every point of every
		/// curve to 5. In Bands mode, all = [1, 2] with four points gives 1, 2, 2, 2 on each curve.
		/// </summary>
		public static string SetLinearGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector all, LinearGain linearGain = LinearGain.GainHandle)
		{
			int[] gainFrequencyHandle = blackboardProperties.GetGainHandleFrequencies();
			// No Clone is taken before editing here, unlike in SetLinearGain(high, middle, low).
			Curve[] compressorGain = blackboardProperties.GetReadCompressorGain();
			for (int i = 0; i < compressorGain.GetLength(0); i++)
			{
				for ( int j = 0; j < compressorGain[i].Decibels.Count; j++ )
				{
					if (linearGain == LinearGain.Bands)
					{
						compressorGain[i][gainFrequencyHandle[j]] = j < all.Length
							                                            ? all[j]
							                                            : all.Last();
					}
					else
					{
						compressorGain[i][gainFrequencyHandle[j]] = i < all.Length
							                                            ? all[i]
							                                            : all.Last();
					}
				}
			}
			blackboardProperties.SetCompressorGain(compressorGain);
			// The message shows only the input vector, not the per-curve values it was expanded
			// into.
			return "CompressorGain = " + all.ToMatlabString();
		}

		/// <summary>
		/// Pnr.Mode possible values come from PossibleValues on blackboard properties and from
		/// AllowedValues on hearing-instrument properties; the two overloads differ only in that.
		/// </summary>
		public static string[] GetPnrPossibleValues( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetPossibleValues( blackboardProperties, "Pnr.Mode" );
		}

		public static string[] GetPnrPossibleValues( this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties )
		{
			return GetPossibleValues( blackboardProperties, "Pnr.Mode" );
		}

		/// <summary>
		/// Writes Pnr.Mode as given and returns the SetValue text.
		/// </summary>
		public static string SetPnr( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value )
		{
			var pnrPossibleValues = blackboardProperties.GetPnrPossibleValues();
			return SetValue( blackboardProperties, "Pnr.Mode", value );
		}
		public static string SetPnr( this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, string value )
		{
			var pnrPossibleValues = blackboardProperties.GetPnrPossibleValues();
			return SetValue( blackboardProperties, "Pnr.Mode", value );
		}

		/// <summary>
		/// Only the hearing-instrument dictionary has a Pnr.Mode getter here, and it returns the
		/// mode as a string.
		/// </summary>
		public static string GetPnr( this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties )
		{
			return GetValue<string>(blackboardProperties, "Pnr.Mode");
		}

		/// <summary>
		/// Invoked without exception unwrapping; the command's result is not used.
		/// </summary>
		public static void UpdateInputPowerAndPnrGain( this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel )
		{
			blackboardCommand[ "Pnr.UpdateInputPowerAndPnrGain" ].Invoke( channel );
		}

		/// <summary>
		/// The current PNR gain is a single Curve, unlike the compressor gains, which are Curve
		/// arrays.
		/// </summary>
		public static Curve GetCurrentPnrGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<Curve>(blackboardProperties, "Pnr.CurrentPnrGain");
		}

		/// <summary>
		/// Impulse noise reduction uses the Desired-prefixed property both for its possible values
		/// and for setting.
		/// </summary>
		public static string[] GetInrPossibleValues(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetPossibleValues(blackboardProperties, "DesiredImpulseNoiseReductionMode");
		}
		
		public static string[] GetInrPossibleValues(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetPossibleValues(blackboardProperties, "DesiredImpulseNoiseReductionMode");
		}

		public static string SetInr(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			var inrPossibleValues = blackboardProperties.GetInrPossibleValues();
			return SetValue(blackboardProperties, "DesiredImpulseNoiseReductionMode", value);
		}
		
		public static string SetInr(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, string value)
		{
			var inrPossibleValues = blackboardProperties.GetInrPossibleValues();
			return SetValue(blackboardProperties, "DesiredImpulseNoiseReductionMode", value);
		}

		/// <summary>
		/// Afxdfs.Mode is reached only through the hearing-instrument dictionary, and GetAfxdfsMode
		/// returns its value as a string.
		/// </summary>
		public static string GetAfxdfsMode(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<string>(blackboardProperties, "Afxdfs.Mode");
		}

		/// <summary>
		/// Returns the HearingInstrumentProperty object itself rather than its value, so callers
		/// can read its other members, such as AllowedValues.
		/// </summary>
		public static HearingInstrumentProperty AfxdfsMode(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return blackboardProperties["Afxdfs.Mode"];
		}

		public static void SetAfxdfsMode( this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, string value )
		{
			SetValue( blackboardProperties, "Afxdfs.Mode", value );
		}

		/// <summary>
		/// The init-free flag goes to the Desired-prefixed property, while the modeller-disable
		/// flag is read and written under a single name.
		/// </summary>
		public static void SetAfxdfsInitFree(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			SetValue(blackboardProperties, "DesiredAfxdfsInitFree", value);
		}

		public static bool GetDisableDfsModelerAfxdfs(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<bool>(blackboardProperties, "DisableDfsModelerAfxdfs");
		}

		public static void SetDfsDisableDfsModelerAfxdfs(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			SetValue(blackboardProperties, "DisableDfsModelerAfxdfs", value);
		}

		/// <summary>
		/// Hands DFS initialisation text to DfsInitialization.SetInitializationData without a
		/// channel. CommitDfsData takes the channel and hearing instrument for
		/// DfsInitialization.CommitDfsInit. Nothing here enforces an order between the two calls.
		/// </summary>
		public static void PumpInitData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, string dfsInitData)
		{
			try
			{
				blackboardCommand["DfsInitialization.SetInitializationData"].Invoke(dfsInitData);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
		}

		public static void CommitDfsData(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, HearingInstrument hi)
		{
			try
			{
				blackboardCommand["DfsInitialization.CommitDfsInit"].Invoke(channel, hi);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
		}

		/// <summary>
		/// Converts the MelodyId to its member name and forwards to the string overload, which
		/// invokes MelodyPlayer.Demo.
		/// </summary>
		public static string PlayMelodyDemo(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, MelodyId melody)
		{
			return blackboardCommand.PlayMelodyDemo(channel, melody.ToString());
		}
		

		/// <summary>
		/// Same conversion for the HearingInstrumentCommand dictionary.
		/// </summary>
		public static string PlayMelodyDemo(this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel, MelodyId melody)
		{
			return blackboardCommand.PlayMelodyDemo(channel, melody.ToString());
		}

		/// <summary>
		/// Invokes MelodyPlayer.Demo and, on success, returns text naming the melody. A failure is
		/// rethrown before that text is built.
		/// </summary>
		public static string PlayMelodyDemo(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, string melody)
		{
			try
			{
				blackboardCommand["MelodyPlayer.Demo"].Invoke(channel, melody);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
			return "Played demo melody " + melody;
		}
		

		/// <summary>
		/// The HearingInstrumentCommand variant calls Execute and has no TargetInvocationException
		/// handling.
		/// </summary>
		public static string PlayMelodyDemo(this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel, string melody)
		{
			blackboardCommand["MelodyPlayer.Demo"].Execute(channel, melody);
			return "Played demo melody " + melody;
		}

		/// <summary>
		/// Returns fixed text once the abort command finishes without throwing.
		/// </summary>
		public static string PlayMelodyAbort(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel)
		{
			try
			{
				blackboardCommand["MelodyPlayer.Abort"].Invoke(channel);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
			return "Played demo melody is aborted";
		}
		

		public static string PlayMelodyAbort( this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel )
		{
			blackboardCommand[ "MelodyPlayer.Abort" ].Execute( channel );
			return "Played demo melody is aborted";
		}


		/// <summary>
		/// Casts the command result to bool by unboxing, so a null or non-bool result throws rather
		/// than counting as false.
		/// </summary>
		public static bool PlayMelodyIsDone(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel)
		{
			try
			{
				return (bool)blackboardCommand["MelodyPlayer.IsDone"].Invoke(channel);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
		}
        
		public static bool PlayMelodyIsDone( this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel )
		{
			return (bool)blackboardCommand[ "MelodyPlayer.IsDone" ].Execute( channel );
		}
        
		/// <summary>
		/// Low-battery level steering is a MelodyPlayer property that takes a bool.
		/// </summary>
		public static string SetLowBatLevelSteeringEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			return SetValue(blackboardProperties, "MelodyPlayer.LowBatLevelSteeringEnable", value);
		}
        
		/// <summary>
		/// Stores the MelodyTheme member name in MelodyPlayer.Theme.
		/// </summary>
		public static string SetMelodyPlayerTheme(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, MelodyTheme theme)
		{
			return SetValue(blackboardProperties, "MelodyPlayer.Theme", theme.ToString());
		}

		/// <summary>
		/// Converts the MelodyId to its name so that the string overload can map it through
		/// MelodyPlayerConvert.
		/// </summary>
		public static string SetMelodyPlayerLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, MelodyId melody, int value)
		{
			return blackboardProperties.SetMelodyPlayerLevel(melody.ToString(), value);
		}

		/// <summary>
		/// Builds the level property name from the melody name, replacing names found in
		/// MelodyPlayerConvert with their shared stem. For example, DelayedActivation10 writes
		/// MelodyPlayer.DelayedActivationLevel, while a name not in the table, say X, writes
		/// MelodyPlayer.XLevel. The melody parameter is reassigned only locally.
		/// </summary>
		public static string SetMelodyPlayerLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string melody, int value)
		{
			if (MelodyPlayerConvert.ContainsKey(melody))
				melody = MelodyPlayerConvert[melody];
			return SetValue(blackboardProperties, "MelodyPlayer." + melody + "Level", value);
		}

		/// <summary>
		/// Writes the enable flag, then maps the length to a code: 5, 10, 20 and 30 become 1, 2, 3
		/// and 4. For example, length 20 stores 3 in MelodyPlayer.DelayedActivationLength. Any
		/// other length makes the dictionary lookup throw KeyNotFoundException, after the enable
		/// flag has already been written.
		/// </summary>
		public static string SetDelayedActivation(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value, int length = 5)
		{
			SetValue(blackboardProperties, "MelodyPlayer.DelayedActivationEnable", value);
			// The codes are short values, so DelayedActivationLength receives an Int16.
			Dictionary<int, short> keyValuePairs = new() { { 5, 1 }, { 10, 2 }, { 20, 3 }, { 30, 4 } };
			SetValue(blackboardProperties, "MelodyPlayer.DelayedActivationLength", keyValuePairs[length]);
			return $"DelayedActivation {(value ? "enabled" : "disabled")} and length is {length}";
		}

		/// <summary>
		/// Builds a flat knee-point curve: the current curve supplies the frequencies, and value is
		/// repeated once per frequency. For example, a curve at 6 frequencies and a value of 50
		/// yields six points of 50. The result is written through the Curve overload to
		/// DesiredOutputGainKneePoints.
		/// </summary>
		public static string SetOutputGainKneePoints( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			Curve currentOutputGainKneePoints = blackboardProperties.GetOutputGainKneePoints( );
			Curve kneePointCurve = CurveHelper.CreateCurve( currentOutputGainKneePoints.Frequencies, Enumerable.Repeat( value, currentOutputGainKneePoints.Frequencies.Count ).ToArray() );
			return blackboardProperties.SetOutputGainKneePoints( kneePointCurve );
		}

		/// <summary>
		/// Pairs the current frequencies with the given vector. CurveHelper.CreateCurve decides how
		/// a length mismatch is handled.
		/// </summary>
		public static string SetOutputGainKneePoints( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value)
		{
			Curve kneePointCurve = CurveHelper.CreateCurve( blackboardProperties.GetOutputGainKneePoints( ).Frequencies, value ); 
			return blackboardProperties.SetOutputGainKneePoints( kneePointCurve );
		}

		/// <summary>
		/// Adds value to each knee point at the gain-handle frequencies. The current curve is read
		/// from ActualOutputGainKneePoints and written to DesiredOutputGainKneePoints. The handle
		/// array must have at least as many entries as the curve has decibel points.
		/// </summary>
		public static string AddOutputGainKneePoints(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			Curve currentOutputGainKneePoints = blackboardProperties.GetOutputGainKneePoints();
			int[] gainFrequencyHandle = blackboardProperties.GetGainHandleFrequencies();
			for ( int j = 0; j < currentOutputGainKneePoints.Decibels.Count; j++ )
			{
				currentOutputGainKneePoints[gainFrequencyHandle[j]] += value;
			}
			return blackboardProperties.SetOutputGainKneePoints(currentOutputGainKneePoints);
		}

		/// <summary>
		/// Reads the Actual-prefixed property, while the setters write the Desired-prefixed one.
		/// </summary>
		public static Curve GetOutputGainKneePoints( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<Curve>( blackboardProperties, "ActualOutputGainKneePoints" );
		}
		
		public static string SetOutputGainKneePoints(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Curve value)
		{
			return SetValue(blackboardProperties, "DesiredOutputGainKneePoints", value);
		}

		/// <summary>
		/// Fetches the DeviceSpecificApplicationCalibration layout item, reads it from the device
		/// over channel and returns it cast to the Dooku2 PrivateAppCalibration type. The cast
		/// fails if that layout item is of another type.
		/// </summary>
		public static PrivateAppCalibration GetPrivateAppCalibration(this ReadOnlyDictionary<string, LayoutItem> blackboardLayoutItem, Channel channel)
		{
			var privateAppCalibration = blackboardLayoutItem["DeviceSpecificApplicationCalibration"];
			privateAppCalibration.Read(channel);
			return (PrivateAppCalibration)privateAppCalibration;
		}
        
		/// <summary>
		/// Writes the passed object to the device through its own Write method; the layout
		/// dictionary argument is not consulted.
		/// </summary>
		public static void SetPrivateAppCalibration(this ReadOnlyDictionary<string, LayoutItem> blackboardLayoutItem, Channel channel, PrivateAppCalibration value)
		{
			value.Write(channel);
		}
        
		/// <summary>
		/// The setup type is stored as the enum name and converted back by
		/// DeviceCalibrationSetupConvert when read.
		/// </summary>
		public static void SetDeviceCalibrationSetup(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DeviceCalibrationSetupType value)
		{
			SetValue( blackboardProperties, "DeviceCalibrationSetup", value.ToString() );
		}
        
		public static DeviceCalibrationSetupType GetDeviceCalibrationSetup(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			string valueAsString = GetValue<string>( blackboardProperties, "DeviceCalibrationSetup" );
			return DeviceCalibrationSetupConvert.ToDeviceCalibrationSetupType( valueAsString );
		}
        
		/// <summary>
		/// The CodecType member name is written to Codec.Select.
		/// </summary>
		public static string SetCodecSelect(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, CodecType value)
		{
			return SetValue( blackboardProperties, "Codec.Select", value.ToString() );
		}

		/// <summary>
		/// Private helper that returns the stored DirectionalityCalibrationData text. The methods
		/// below treat this text as compressed: they pass it through Compress.DecompressString
		/// before editing and through Compress.CompressString before storing.
		/// </summary>
		private static string GetRawDirectionalityCalibrationData( this IDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<string>( blackboardProperties, "DirectionalityCalibrationData" );
		}
        
		/// <summary>
		/// Wraps the raw stored text in a DirectionalityCalibrationImport, passing true as the
		/// second argument.
		/// </summary>
		public static DirectionalityCalibrationImport GetDirectionalityCalibrationData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return new DirectionalityCalibrationImport( GetRawDirectionalityCalibrationData( blackboardProperties ), true );
		}
        
		/// <summary>
		/// Replaces one assignment line in the calibration script. The stored text is decompressed
		/// and split into lines, and the first line starting with property is rewritten as
		/// "property = &lt;vector&gt;;". The text is then rejoined, compressed and stored. Because
		/// the match is by prefix, a name that is the start of a longer name matches whichever of
		/// those lines comes first.
		/// </summary>
		public static void SetDirectionalityCalibrationData( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string property, Vector value )
		{
			// Splitting on both Environment.NewLine and a bare newline handles either line-ending
			// style. When Environment.NewLine is CRLF it is listed first, so a CRLF pair counts as
			// a single break.
			var data = Compress.DecompressString( GetRawDirectionalityCalibrationData( blackboardProperties ) ).Split( new[] {Environment.NewLine, "\n"}, StringSplitOptions.None );
			// First throws InvalidOperationException when no line starts with property, so a
			// missing name stops the update before anything is written.
			int lineNumber = Array.IndexOf( data, data.First( x => x.StartsWith( property ) ) );
			// The vector is written in its MATLAB text form, followed by a semicolon.
			data[lineNumber] = $"{property} = {value.ToMatlabString()};";
			// Lines are always rejoined with Environment.NewLine, so text that arrived with bare
			// newlines is stored with the platform's line ending.
			var updatedData = string.Join( Environment.NewLine, data );
			SetValue(blackboardProperties, "DirectionalityCalibrationData", Compress.CompressString(updatedData));
		}
        
		/// <summary>
		/// Writes each chain response into the calibration script under a name built from property,
		/// the bass-boost level and the response key in lower case. For example, property P, level
		/// L and key K give Dir.fd.dirChain.impulses.P.bblL.k; for pinnaRestorationTwoMics the bbl
		/// segment is left out. Each entry is a full decompress-edit-compress round through
		/// SetDirectionalityCalibrationData, so later entries build on the text stored by earlier
		/// ones.
		/// </summary>
		public static void SetDirectionalityCalibrationDataImpulse( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string property, ChainResponseBassBoostLevel level, ChainResponses value )
		{
			foreach ( var chainResponse in value )
			{
				string chainResponseFilter = $"Dir.fd.dirChain.impulses.{property}.bbl{level.ToString()}.{chainResponse.Key.ToString().ToLower()}";
				if (property == "pinnaRestorationTwoMics")
				{
					chainResponseFilter = $"Dir.fd.dirChain.impulses.{property}.{chainResponse.Key.ToString().ToLower()}";
				}
				blackboardProperties.SetDirectionalityCalibrationData( chainResponseFilter,  chainResponse.Value );
			}
		}
        
		/// <summary>
		/// Stores a complete plain-text script by compressing it first.
		/// </summary>
		public static void SetDirectionalityCalibrationData( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value )
		{
			string compressedValue = Compress.CompressString( value );
			SetValue( blackboardProperties, "DirectionalityCalibrationData", compressedValue );
		}
        
		/// <summary>
		/// Front filter coefficients are read from FrmFilterCoefficients, the same property that
		/// GetFrmFilterCoefficients reads further down.
		/// </summary>
		public static FilterCoefficients GetFrontFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<FilterCoefficients>( blackboardProperties, "FrmFilterCoefficients" );
		}
        
		public static FilterCoefficients GetRearFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<FilterCoefficients>( blackboardProperties, "RearFilterCoefficients" );
		}
        
		/// <summary>
		/// Derived from the calibration import rather than read from a property, while
		/// SetSCompFilterCoefficients writes the SCompFilterCoefficients property directly.
		/// </summary>
		public static FilterCoefficients GetSCompFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return blackboardProperties.GetDirectionalityCalibrationData().SCompFilterCoefficients();
		}
        
		public static void SetSCompFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, FilterCoefficients value)
		{
			SetValue( blackboardProperties, "SCompFilterCoefficients", value );
		}
        
		/// <summary>
		/// The pinna-restoration parallel delay is an int stored under a
		/// FixedDirectionality-prefixed name.
		/// </summary>
		public static int GetPinnaRestorationParallelDelay(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>( blackboardProperties, "FixedDirectionalityPinnaRestorationParallelDelay" );
		}
        
		public static void SetPinnaRestorationParallelDelay(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			SetValue( blackboardProperties, "FixedDirectionalityPinnaRestorationParallelDelay", value );
		}

		public static void SetDeepNeuralNetworkAvailable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			SetValue(blackboardProperties, "DeepNeuralNetworkAvailable", value);
		}
        
		/// <summary>
		/// Returns false when the blackboard has no DeepNeuralNetworkAvailable entry. The
		/// &amp;&amp; stops before GetValue in that case, so the lookup never fails.
		/// </summary>
		public static bool GetDeepNeuralNetworkAvailable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return blackboardProperties.ContainsKey( "DeepNeuralNetworkAvailable" ) && GetValue<bool>( blackboardProperties, "DeepNeuralNetworkAvailable" );
		}
        
		/// <summary>
		/// The Bmns settings below are individual properties of various types (bool, double and
		/// int). Each setter returns the SetValue text.
		/// </summary>
		public static string SetDirectionalityBmnsEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			return SetValue( blackboardProperties, "Directionality.BmnsEnabled", value );
		}

		public static bool GetDirectionalityBmnsEnabled( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<bool>( blackboardProperties, "Directionality.BmnsEnabled" );
		}
        
		public static double GetDirectionalityBmnsSteeringFactorAttCntInitTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double>( blackboardProperties, "DirectionalityBmnsSteeringFactorAttCntInitTime" );
		}
        
		public static string SetDirectionalityBmnsSteeringFactorAttCntInitTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue( blackboardProperties, "DirectionalityBmnsSteeringFactorAttCntInitTime", value );
		}
        
		public static string SetDirectionalityBmnsSteeringFactorMinTcAttStnTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue( blackboardProperties, "DirectionalityBmnsSteeringFactorMinTcAttStnTime", value );
		}
        
		public static string SetDirectionalityBmnsSteeringFactorMinTcRelInTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue( blackboardProperties, "DirectionalityBmnsSteeringFactorMinTcRelInTime", value );
		}
        
		public static string SetDirectionalityBmnsStnGoToDirThldBmnpMargin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			return SetValue( blackboardProperties, "DirectionalityBmnsStnGoToDirThldBmnpMargin", value );
		}
        
		public static int GetDirectionalityBmnsStnGoToDirThldBmnpMargin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>( blackboardProperties, "DirectionalityBmnsStnGoToDirThldBmnpMargin" );
		}
        
		/// <summary>
		/// The non-stationary go-to-dir margin is read and written under a Desired-prefixed name,
		/// unlike the stationary margin above.
		/// </summary>
		public static string SetDesiredDirectionalityBmnsNonstnGoToDirThldBmnpMargin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			return SetValue( blackboardProperties, "DesiredDirectionalityBmnsNonstnGoToDirThldBmnpMargin", value );
		}
        
		public static int GetDesiredDirectionalityBmnsNonstnGoToDirThldBmnpMargin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>( blackboardProperties, "DesiredDirectionalityBmnsNonstnGoToDirThldBmnpMargin" );
		}
        
		public static string SetDirectionalityBmnsNonStnDoNotGoToDirCntInitTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue( blackboardProperties, "DirectionalityBmnsNonStnDoNotGoToDirCntInitTime", value );
		}
        
		public static string SetDirectionalityBmnsSteeringFactorMinTcAttNonStnTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue( blackboardProperties, "DirectionalityBmnsSteeringFactorMinTcAttNonStnTime", value );
		}
        
		public static string SetFixedDirectionalityBmnsMicrophoneNoiseLevelBoostEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			return SetValue( blackboardProperties, "FixedDirectionalityBmnsMicrophoneNoiseLevelBoostEnable", value );
		}
        
		public static string SetFixedDirectionalityBmnsMicrophoneNoiseLevelBoost(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue( blackboardProperties, "FixedDirectionalityBmnsMicrophoneNoiseLevelBoost", value );
		}
        
		public static double GetFixedDirectionalityBmnsMicrophoneNoiseLevelBoost(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double>( blackboardProperties, "FixedDirectionalityBmnsMicrophoneNoiseLevelBoost" );
		}

		public static string SetDirectionalityAudioRxTxEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			return SetValue( blackboardProperties, "DirectionalityAudioRxTxEnabled", value );
		}
        
		public static string SetDirectionalityMicrophoneNoisePower(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue( blackboardProperties, "DirectionalityMicrophoneNoisePower", value );
		}

		/// <summary>
		/// Parses value into a Dictionary&lt;string, int&gt; with DictionarySerializer and stores
		/// that object, not the text, so the expected text format is the serializer's. The returned
		/// message shows the parsed object's ToString, not the input text.
		/// </summary>
		public static string SetFixedDirectionalityAdvancedMixingUpdateTaps(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			var fixedDirectionalityAdvancedMixingUpdateTaps = new DictionarySerializer<string, int>().FromString( value );
			return SetValue( blackboardProperties, "FixedDirectionalityAdvancedMixingUpdateTaps", fixedDirectionalityAdvancedMixingUpdateTaps );
		}

		/// <summary>
		/// The bandsplit and beamwidth levels are strings. The low-frequency bandsplit helpers use
		/// FixedDirectionality.BandsplitLevel, a different property from
		/// Directionality.BandsplitLevel.
		/// </summary>
		public static string SetDirectionalityBandsplitLevel( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value )
		{
			return SetValue( blackboardProperties, "Directionality.BandsplitLevel", value );
		}

		public static string GetDirectionalityBandsplitLevel( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<string>( blackboardProperties, "Directionality.BandsplitLevel" );
		}
        
		public static string SetFixedDirectionalityHighFrequencyBandsplitMode( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value )
		{
			return SetValue( blackboardProperties, "FixedDirectionality.HighFrequencyBandsplitMode", value );
		}

		public static string SetFixedDirectionalityLowFrequencyBandsplitLevel( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value )
		{
			return SetValue( blackboardProperties, "FixedDirectionality.BandsplitLevel", value );
		}

		public static string GetFixedDirectionalityLowFrequencyBandsplitLevel( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<string>( blackboardProperties, "FixedDirectionality.BandsplitLevel" );
		}

		public static string SetDirectionalityBeamwidthLevel( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value )
		{
			return SetValue( blackboardProperties, "Directionality.BeamwidthLevel", value );
		}

		public static string GetDirectionalityBeamwidthLevel( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<string>( blackboardProperties, "Directionality.BeamwidthLevel" );
		}
        
		public static string SetDirectionalityBassboostLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			return SetValue(blackboardProperties, "DirectionalityBassboostLevel", value);
		}

		/// <summary>
		/// Auto-steering flags; synchronisation and MarieEnable are both stored as bools.
		/// </summary>
		public static string SetAutoSteeringSynchronized( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value )
		{
			return SetValue( blackboardProperties, "AutoSteering.Synchronized", value );
		}

		public static bool GetAutoSteeringSynchronized( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<bool>( blackboardProperties, "AutoSteering.Synchronized" );
		}

		public static string SetAutoSteeringMarieEnabled( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value )
		{
			return SetValue( blackboardProperties, "AutoSteering.MarieEnable", value );
		}

		/// <summary>
		/// The MIE blending factor is stored as a Vector and read back with a direct Vector cast.
		/// </summary>
		public static Vector GetMieBlendingFactor( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<Vector>( blackboardProperties, "MieBlendingFactor" );
		}

		public static void SetMieBlendingFactor( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value )
		{
			SetValue( blackboardProperties, "MieBlendingFactor", value );
		}

		public static bool GetMieBlendingEnable( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<bool>( blackboardProperties, "MieBlendingEnable" );
		}

		public static void SetMieBlendingEnable( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value )
		{
			SetValue( blackboardProperties, "MieBlendingEnable", value );
		}
        
		/// <summary>
		/// The observer transition durations are stored as a Matrix. The property name uses
		/// StateTransitionsDurations, with an extra s.
		/// </summary>
		public static void SetAutoSteeringObserverStateTransitionDurations( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Matrix value )
		{
			SetValue( blackboardProperties, "AutoSteeringObserverStateTransitionsDurations", value );
		}
        
		/// <summary>
		/// Fade-in and fade-out times for BilDir and MIE are four separate double properties.
		/// </summary>
		public static void SetAutoSteeringFadeInTimeBilDir( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value )
		{
			SetValue( blackboardProperties, "AutoSteeringFadeInTimeBilDir", value );
		}
        
		public static void SetAutoSteeringFadeOutTimeBilDir( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value )
		{
			SetValue( blackboardProperties, "AutoSteeringFadeOutTimeBilDir", value );
		}
        
		public static void SetAutoSteeringFadeInTimeMIE( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value )
		{
			SetValue( blackboardProperties, "AutoSteeringFadeInTimeMIE", value );
		}
        
		public static void SetAutoSteeringFadeOutTimeMIE( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value )
		{
			SetValue( blackboardProperties, "AutoSteeringFadeOutTimeMIE", value );
		}
        
		/// <summary>
		/// Pacer release durations are a Vector, while allowed repetitions are an int[].
		/// </summary>
		public static void SetAutoSteeringPacerReleaseCounterDuration( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value )
		{
			SetValue( blackboardProperties, "AutoSteeringPacerReleaseCounterDuration", value );
		}
        
		public static void SetAutoSteeringPacerAllowedStateRepetitions( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] value )
		{
			SetValue( blackboardProperties, "AutoSteeringPacerAllowedStateRepetitions", value );
		}

		/// <summary>
		/// CROS settings: the mode as text, delay compensation as a short, and the selected mode
		/// read back as text.
		/// </summary>
		public static string SetCrosBiCrosMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			return SetValue(blackboardProperties, "CrosBiCrosMode", value);
		}

		public static string SetCrosDelayCompensation(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			return SetValue( blackboardProperties, "CrosDelayCompensation", value );
		}
        
		public static string GetCrosBiCrosSelected(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<string>( blackboardProperties, "CrosBiCrosSelected" );
		}

		/// <summary>
		/// The Frm, zoom-rear and telecoil Fmm filter coefficients each have a getter and a setter
		/// on their own property.
		/// </summary>
		public static FilterCoefficients GetFrmFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<FilterCoefficients>( blackboardProperties, "FrmFilterCoefficients" );
		}

		public static void SetFrmFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, FilterCoefficients value)
		{
			SetValue( blackboardProperties, "FrmFilterCoefficients", value );
		}

		public static FilterCoefficients GetZoomRearFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<FilterCoefficients>( blackboardProperties, "ZoomRearFilterCoefficients" );
		}
        
		public static void SetZoomRearFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, FilterCoefficients value)
		{
			SetValue( blackboardProperties, "ZoomRearFilterCoefficients", value );
		}
        
		public static FilterCoefficients GetTelecoilFmmFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<FilterCoefficients>( blackboardProperties, "TelecoilFmmFilterCoefficients" );
		}

		public static string SetTelecoilFmmFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, FilterCoefficients value)
		{
			return SetValue( blackboardProperties, "TelecoilFmmFilterCoefficients", value );
		}

		/// <summary>
		/// ForceDirectFrmFilter can be set through either dictionary type, but only the
		/// hearing-instrument overload returns the SetValue text.
		/// </summary>
		public static void SetForceDirectFrmFilter(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			SetValue(blackboardProperties, "ForceDirectFrmFilter", value);
		}
        
		public static string SetForceDirectFrmFilter( this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, bool value )
		{
			return SetValue( blackboardProperties, "ForceDirectFrmFilter", value );
		}
        
		public static bool GetForceDirectFrmFilter( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<bool>( blackboardProperties, "ForceDirectFrmFilter" );
		}

		/// <summary>
		/// The filter design weights and tolerances are only read, each as a Vector.
		/// </summary>
		public static Vector GetFmmFilterDesignFilterWeights(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<Vector>( blackboardProperties, "FmmFilterDesignFilterWeights" );
		}
        
		public static Vector GetFmmFilterDesignTolerances( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<Vector>( blackboardProperties, "FmmFilterDesignTolerances" );
		}
		
		/// <summary>
		/// FineTuner mode and synchronisation go through blackboard properties, while volumes and
		/// gain depths go through hearing-instrument properties.
		/// </summary>
		public static string SetFineTunerMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			return SetValue( blackboardProperties, "FineTuner.Mode", value );
		}
        
		public static string SetFineTunerVolumes(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, int[] value)
		{
			return SetValue( blackboardProperties, "FineTuner.Volumes", value );
		}
        
		public static string SetFineTunerSynchronized(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			return SetValue( blackboardProperties, "FineTuner.Synchronized", value );
		}
        
		public static string SetFineTunerGainDepths(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, int[] value)
		{
			return SetValue( blackboardProperties, "FineTuner.GainDepths", value );
		}
        
		public static string SetFineTunerReserveGainLimitationOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			return SetValue( blackboardProperties, "FineTunerReserveGainLimitationOffset", value );
		}
        
		/// <summary>
		/// The gain depth zero uses a dotless name, FineTunerGainDepthZero.
		/// </summary>
		public static int GetFineTunerGainDepthZero(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>( blackboardProperties, "FineTunerGainDepthZero" );
		}

		/// <summary>
		/// InSitu tone settings: duration as an int, frequency and mode as strings, microphone
		/// enable as a bool and gain as a double. The amplitude is written to the Desired-prefixed
		/// name.
		/// </summary>
		public static string SetInSituToneDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			return SetValue(blackboardProperties, "InSitu.ToneDuration", value);
		}

		public static string SetInSituToneFrequency(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			return SetValue(blackboardProperties, "InSitu.ToneFrequency", value);
		}

		public static string SetInSituToneMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			return SetValue(blackboardProperties, "InSitu.ToneMode", value);
		}

		public static string SetInSituMicrophoneEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			return SetValue(blackboardProperties, "InSitu.MicrophoneEnable", value);
		}

		public static string SetInSituMicrophoneGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue(blackboardProperties, "InSitu.MicrophoneGain", value);
		}

		public static string SetInSituToneAmplitude(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			return SetValue(blackboardProperties, "DesiredInSitu.ToneAmplitude", value);
		}

		/// <summary>
		/// Runs InSitu.ToneDone with Execute inside the unwrapping try block and casts the result
		/// to bool. A null or non-bool result throws at the cast.
		/// </summary>
		public static bool InSituToneDone(this ReadOnlyDictionary<string, HearingInstrumentCommand> hearingInstrumentCommand, Channel channel)
		{
			try
			{
				return (bool)hearingInstrumentCommand["InSitu.ToneDone"].Execute(channel);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
		}
        
		/// <summary>
		/// The pre-amp and the MPO-related InSitu values are shorts, and the MPO values use dotless
		/// names.
		/// </summary>
		public static string SetInSituMicrophonePreAmp( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value )
		{
			return SetValue( blackboardProperties, "InSitu.MicrophonePreAmp", value );
		}
        
		public static string SetInSituMicMpoLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			return SetValue(blackboardProperties, "InSituMicMpoLevel", value);
		}
        
		public static short GetInSituMicMpoLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<short>( blackboardProperties, "InSituMicMpoLevel" );
		}
        
		public static string SetInSituMpoLevelMarginForTones(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			return SetValue( blackboardProperties, "InSituMpoLevelMarginForTones", value );
		}
        
		public static short GetInSituMpoLevelMarginForTones(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<short>( blackboardProperties, "InSituMpoLevelMarginForTones" );
		}
        
		/// <summary>
		/// The sound-pressure-to-hearing-loss table is an int[] with a getter and a setter.
		/// </summary>
		public static string SetInSituSoundPressureToHearingLossLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] value)
		{
			return SetValue( blackboardProperties, "InSituSoundPressureToHearingLossLevel", value );
		}

		public static int[] GetInSituSoundPressureToHearingLossLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int[]>( blackboardProperties, "InSituSoundPressureToHearingLossLevel" );
		}

		/// <summary>
		/// The tone frequency index and modulation width are ints; only the index can be set here.
		/// </summary>
		public static string SetInSituToneFrequencyIndex(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			return SetValue(blackboardProperties, "InSituToneFrequencyIndex", value);
		}

		public static int GetInSituToneFrequencyIndex(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "InSituToneFrequencyIndex");
		}

		public static int GetInSituToneModulationWidth(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "InSituToneModulationWidth");
		}

		/// <summary>
		/// DataLogging as a whole is an ADLPropertiesBase object that can be set and read through
		/// both dictionary types. The DataLogging.* accessors that follow reach individual logged
		/// values.
		/// </summary>
		public static void SetDataLogging(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, ADLPropertiesBase value)
		{
			SetValue(blackboardProperties, "DataLogging", value);
		}
        
		public static void SetDataLogging(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, ADLPropertiesBase value)
		{
			SetValue(blackboardProperties, "DataLogging", value);
		}

		public static ADLPropertiesBase GetDataLogging(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<ADLPropertiesBase>(blackboardProperties, "DataLogging");
		}
        
		public static ADLPropertiesBase GetDataLogging(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<ADLPropertiesBase>(blackboardProperties, "DataLogging");
		}

		/// <summary>
		/// Most logged values have a BlackboardProperty getter and setter, and many also have a
		/// HearingInstrumentProperty getter. The names must match exactly, including whether a dot
		/// follows DataLogging.
		/// </summary>
		public static int GetDataLoggingVersion(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "DataLogging.Version");
		}
        
		public static int GetDataLoggingVersion(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "DataLogging.Version");
		}

		public static void SetDataLoggingVersion(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			SetValue(blackboardProperties, "DataLogging.Version", value);
		}

		/// <summary>
		/// The platform is stored as an AlgoPackage value.
		/// </summary>
		public static void SetDataLoggingPlatform(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, AlgoPackage value)
		{
			SetValue(blackboardProperties, "DataLogging.Platform", value);
		}

		public static double GetDataLoggingTotalUseTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double>(blackboardProperties, "DataLogging.TotalUseTime");
		}
        
		public static double GetDataLoggingTotalUseTime(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<double>(blackboardProperties, "DataLogging.TotalUseTime");
		}

		public static void SetDataLoggingTotalUseTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			SetValue(blackboardProperties, "DataLogging.TotalUseTime", value);
		}

		public static double[] GetDataLoggingUseTimePerPreset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double[]>(blackboardProperties, "DataLogging.UseTimePerPreset");
		}
        
		public static double[] GetDataLoggingUseTimePerPreset(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<double[]>(blackboardProperties, "DataLogging.UseTimePerPreset");
		}

		public static void SetDataLoggingUseTimePerPreset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double[] value)
		{
			SetValue(blackboardProperties, "DataLogging.UseTimePerPreset", value);
		}

		public static int[] GetDataLoggingHistogramOnTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int[]>(blackboardProperties, "DataLogging.HistogramOnTime");
		}

		public static void SetDataLoggingHistogramOnTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] value)
		{
			SetValue(blackboardProperties, "DataLogging.HistogramOnTime", value);
		}

		public static int GetDataLoggingNumberOfDeviceBoots(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "DataLogging.NumberOfDeviceBoots");
		}

		public static int GetDataLoggingNumberOfDeviceBoots(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "DataLogging.NumberOfDeviceBoots");
		}
        
		public static void SetDataLoggingNumberOfDeviceBoots(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			SetValue(blackboardProperties, "DataLogging.NumberOfDeviceBoots", value);
		}
        
		public static int GetDataLoggingNumberOfPresetSwitches(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "DataLogging.NumberOfPresetSwitches");
		}

		public static int GetDataLoggingNumberOfPresetSwitches(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "DataLogging.NumberOfPresetSwitches");
		}

		public static void SetDataLoggingNumberOfPresetSwitches(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			SetValue(blackboardProperties, "DataLogging.NumberOfPresetSwitches", value);
		}
        
		public static double[] GetDataLoggingHistogramOnInputPowerPreset1(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double[]>(blackboardProperties, "DataLogging.HistogramOnInputPowerPreset1");
		}
        
		public static double[] GetDataLoggingHistogramOnInputPowerPreset1(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<double[]>(blackboardProperties, "DataLogging.HistogramOnInputPowerPreset1");
		}

		public static void SetDataLoggingHistogramOnInputPowerPreset1(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double[] value)
		{
			SetValue(blackboardProperties, "DataLogging.HistogramOnInputPowerPreset1", value);
		}
        
		public static double[] GetDataLoggingSatisfyProgressPercentage(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double[]>(blackboardProperties, "DataLogging.SatisfyProgressPercentage");
		}
        
		/// <summary>
		/// The classified-environment histogram is a two-dimensional array, so the cast requires
		/// exactly double[,].
		/// </summary>
		public static double[,] GetDataLoggingHistogramOnClassifiedEnvironmentPerPreset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double[,]>(blackboardProperties, "DataLogging.HistogramOnClassifiedEnvironmentPerPreset");
		}
        
		public static double[,] GetDataLoggingHistogramOnClassifiedEnvironmentPerPreset(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<double[,]>(blackboardProperties, "DataLogging.HistogramOnClassifiedEnvironmentPerPreset");
		}
        
		public static void SetDataLoggingHistogramOnClassifiedEnvironmentPerPreset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double[,] value)
		{
			SetValue(blackboardProperties, "DataLogging.HistogramOnClassifiedEnvironmentPerPreset", value);
		}

		public static double[] GetDataLoggingHistogramOnMeanVolumeControlLevelPreset1(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double[]>(blackboardProperties, "DataLogging.HistogramOnMeanVolumeControlLevelPreset1");
		}
        
		public static double[] GetDataLoggingHistogramOnMeanVolumeControlLevelPreset1(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<double[]>(blackboardProperties, "DataLogging.HistogramOnMeanVolumeControlLevelPreset1");
		}
        
		public static void SetDataLoggingHistogramOnMeanVolumeControlLevelPreset1(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double[] value)
		{
			SetValue(blackboardProperties, "DataLogging.HistogramOnMeanVolumeControlLevelPreset1", value);
		}
        
		public static double[] GetDataLoggingMeanVolumeControlLevelPerPreset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double[]>(blackboardProperties, "DataLogging.MeanVolumeControlLevelPerPreset");
		}

		public static double[] GetDataLoggingMeanVolumeControlLevelPerPreset(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<double[]>(blackboardProperties, "DataLogging.MeanVolumeControlLevelPerPreset");
		}

		public static void SetDataLoggingMeanVolumeControlLevelPerPreset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double[] value)
		{
			SetValue(blackboardProperties, "DataLogging.MeanVolumeControlLevelPerPreset", value);
		}
        
		public static double[] GetDataLoggingMeanVolumeControlLevelPerEnvironmentPreset1(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double[]>(blackboardProperties, "DataLogging.MeanVolumeControlLevelPerEnvironmentPreset1");
		}
        
		public static double[] GetDataLoggingMeanVolumeControlLevelPerEnvironmentPreset1(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<double[]>(blackboardProperties, "DataLogging.MeanVolumeControlLevelPerEnvironmentPreset1");
		}
        
		public static void SetDataLoggingMeanVolumeControlLevelPerEnvironmentPreset1(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double[] value)
		{
			SetValue(blackboardProperties, "DataLogging.MeanVolumeControlLevelPerEnvironmentPreset1", value);
		}
        
		/// <summary>
		/// This property name has no dot after DataLogging, unlike
		/// DataLogging.SatisfyProgressPercentage above; the two are distinct properties.
		/// </summary>
		public static double[] GetDataLoggingUpdateSatisfyProgressPercentage(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double[]>(blackboardProperties, "DataLoggingUpdateSatisfyProgressPercentage");
		}
        
		public static int[] GetDataLoggingHistogramOnUseTimeFromFullChargeToLowBat(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int[]>(blackboardProperties, "DataLogging.HistogramOnUseTimeFromFullChargeToLowBat");
		}

		public static void SetDataLoggingHistogramOnUseTimeFromFullChargeToLowBat(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] value)
		{
			SetValue(blackboardProperties, "DataLogging.HistogramOnUseTimeFromFullChargeToLowBat", value);
		}

		public static void SetDataLoggingTotalUseTimeInCharger(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			SetValue(blackboardProperties, "DataLogging.TotalUseTimeInCharger", value);
		}

		public static int[] GetDataLoggingHistogramOnChargeWhenEnteringCharger(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int[]>(blackboardProperties, "DataLogging.HistogramOnChargeWhenEnteringCharger");
		}

		public static void SetDataLoggingHistogramOnChargeWhenEnteringCharger(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] value)
		{
			SetValue(blackboardProperties, "DataLogging.HistogramOnChargeWhenEnteringCharger", value);
		}
        
		public static int[] GetDataLoggingHistogramOnChargeWhenExitingCharger(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int[]>(blackboardProperties, "DataLogging.HistogramOnChargeWhenExitingCharger");
		}

		public static void SetDataLoggingHistogramOnChargeWhenExitingCharger(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] value)
		{
			SetValue(blackboardProperties, "DataLogging.HistogramOnChargeWhenExitingCharger", value);
		}
        
		public static int GetDataLoggingNumberOfPowerDowns(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "DataLogging.NumberOfPowerDowns");
		}

		public static void SetDataLoggingNumberOfPowerDowns(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			SetValue(blackboardProperties, "DataLogging.NumberOfPowerDowns", value);
		}

		public static int[] GetDataLoggingHistogramOnChargingTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int[]>(blackboardProperties, "DataLogging.HistogramOnChargingTime");
		}

		public static void SetDataLoggingHistogramOnChargingTime(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] value)
		{
			SetValue(blackboardProperties, "DataLogging.HistogramOnChargingTime", value);
		}
        
		public static int[] GetDataLoggingHistogramOnIdleTimeInCharger(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int[]>(blackboardProperties, "DataLogging.HistogramOnIdleTimeInCharger");
		}
        
		public static void SetDataLoggingHistogramOnIdleTimeInCharger(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int[] value)
		{
			SetValue(blackboardProperties, "DataLogging.HistogramOnIdleTimeInCharger", value);
		}
        
		public static double GetDataLoggingUseTimeMiLinkUp(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double>(blackboardProperties, "DataLogging.UseTimeMiLinkUp");
		}
        
		public static void SetDataLoggingUseTimeMiLinkUp(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			SetValue(blackboardProperties, "DataLogging.UseTimeMiLinkUp", value);
		}
        
		public static double GetDataLoggingUseTimeMiLinkDown(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double>(blackboardProperties, "DataLogging.UseTimeMiLinkDown");
		}
        
		public static void SetDataLoggingUseTimeMiLinkDown(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			SetValue(blackboardProperties, "DataLogging.UseTimeMiLinkDown", value);
		}
        
		public static void SetDataLoggingUpdateSatisfyProgressPercentage(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double[] value)
		{
			SetValue(blackboardProperties, "DataLoggingUpdateSatisfyProgressPercentage", value);
		}
        
		public static EpsonCharger GetDataLoggingEpsonCharger(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<EpsonCharger>(blackboardProperties, "DataLogging.EpsonCharger");
		}
        
		public static EpsonCharger GetDataLoggingEpsonCharger(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<EpsonCharger>(blackboardProperties, "DataLogging.EpsonCharger");
		}
        
		public static void SetDataLoggingEpsonCharger(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, EpsonCharger value)
		{
			SetValue(blackboardProperties, "DataLogging.EpsonCharger", value);
		}

		/// <summary>
		/// Bass states and the accessory records use dotless DataLogging names and typed objects.
		/// </summary>
		public static BassStates GetDataLoggingBassStates(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<BassStates>(blackboardProperties, "DataLoggingBassStates");
		}

		public static BassStates GetDataLoggingBassStates(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<BassStates>(blackboardProperties, "DataLoggingBassStates");
		}

		public static void SetDataLoggingBassStates(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, BassStates value)
		{
			SetValue(blackboardProperties, "DataLoggingBassStates", value);
		}

		public static void SetDataLoggingBassStates(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, BassStates value)
		{
			SetValue(blackboardProperties, "DataLoggingBassStates", value);
		}
		
		/// <summary>
		/// Names the logged property to reset by writing its name as text to
		/// DataLogging.PropertyToReset on the hearing-instrument dictionary.
		/// </summary>
		public static void SetDataLoggingPropertyToReset(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, string value)
		{
			SetValue(blackboardProperties, "DataLogging.PropertyToReset", value);
		}

		public static Accessory GetDataLoggingAccessory(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<Accessory>(blackboardProperties, "DataLoggingAccessory");
		}

		public static Accessory GetDataLoggingAccessory(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<Accessory>(blackboardProperties, "DataLoggingAccessory");
		}

		public static void SetDataLoggingAccessory(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Accessory value)
		{
			SetValue(blackboardProperties, "DataLoggingAccessory", value);
		}

		public static void SetDataLoggingAccessory(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, Accessory value)
		{
			SetValue(blackboardProperties, "DataLoggingAccessory", value);
		}

		/// <summary>
		/// Total streaming per accessory is read as an Accessory object, and total streaming per
		/// program as AccessoryPrograms.
		/// </summary>
		public static Accessory GetDataLoggingTotalStreamingPerAccessory(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<Accessory>(blackboardProperties, "DataLoggingTotalStreamingPerAccessory");
		}

		public static AccessoryPrograms GetDataLoggingTotalStreamingPerProgram(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<AccessoryPrograms>(blackboardProperties, "DataLoggingTotalStreamingPerProgram");
		}

		public static double[] GetDataLoggingBass3StateHistogram(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double[]>(blackboardProperties, "DataLogging.Bass3StateHistogram");
		}

		/// <summary>
		/// Validity is written as a ValidStatus on the blackboard and read back through the
		/// hearing-instrument dictionary.
		/// </summary>
		public static void SetDataLoggingValid(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, ValidStatus value)
		{
			SetValue(blackboardProperties, "DataLoggingValid", value);
		}
        
		public static ValidStatus GetDataLoggingValid(this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties)
		{
			return GetValue<ValidStatus>(blackboardProperties, "DataLoggingValid");
		}
        
		/// <summary>
		/// Invokes DataLogging.WriteDataToDevice without exception unwrapping.
		/// </summary>
		public static void WriteDataToDevice(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommands, Channel channel)
		{
			blackboardCommands[ "DataLogging.WriteDataToDevice" ].Invoke( channel );
		}

		/// <summary>
		/// The synchronisation time constants are shorts; only the latency time constant has a
		/// getter.
		/// </summary>
		public static void SetSynchronizationSyncAlphaTimeConstant(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			SetValue(blackboardProperties, "SynchronizationSyncAlphaTimeConstant", value);
		}
        
		public static void SetSynchronizationLatencySmoothTimeConstant(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			SetValue(blackboardProperties, "SynchronizationLatencySmoothTimeConstant", value);
		}
        
		public static short GetSynchronizationLatencySmoothTimeConstant(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<short>(blackboardProperties, "SynchronizationLatencySmoothTimeConstant");
		}

		public static void SetSynchronizationEnable( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			SetValue(blackboardProperties, "SynchronizationEnable", value);
		}

		/// <summary>
		/// Tinnitus sound generator settings live under Tsg.* names, apart from
		/// TsgMaximumOutputLevel and the noise level offset, which sits in the calibration set.
		/// </summary>
		public static string SetTinnitusEnable( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value )
		{
			return SetValue( blackboardProperties, "Tsg.Enabled", value );
		}

		public static string SetTinnitusSynchronized(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			return SetValue(blackboardProperties, "Tsg.Synchronized", value);
		}

		public static string SetTinnitusNoiseLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			return SetValue( blackboardProperties, "Tsg.NoiseLevel", value );
		}

		/// <summary>
		/// The noise level is unboxed as a short and widened to int on return, so the property must
		/// hold an Int16.
		/// </summary>
		public static int GetTinnitusNoiseLevel( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<short>( blackboardProperties, "Tsg.NoiseLevel" );
		}
        
		/// <summary>
		/// The offset lives in the active calibration set, not on a blackboard property. The value
		/// is boxed as an object and unboxed again as a short inside SetCalibrationValue.
		/// </summary>
		public static string SetTinnitusNoiseLevelOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			return SetCalibrationValue<short>(blackboardProperties, "TinnitusSoundGenerator.NoiseLevelOffset",  value);
		}
        
		/// <summary>
		/// Reads the same calibration entry and widens the short to int.
		/// </summary>
		public static int GetTinnitusNoiseLevelOffset(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetCalibrationValue<short>(blackboardProperties, "TinnitusSoundGenerator.NoiseLevelOffset");
		}

		/// <summary>
		/// Filter cutoffs, modulation speed and attenuation, and the natural-sound choice are all
		/// passed as text.
		/// </summary>
		public static string SetTinnitusLowPassFilter(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			return SetValue(blackboardProperties, "Tsg.LowpassCutoffFrequency", value);
		}
        
		public static string SetTinnitusHighPassFilter(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			return SetValue(blackboardProperties, "Tsg.HighpassCutoffFrequency", value);
		}

		public static string SetTinnitusAmplitudeModulationSpeed(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			return SetValue(blackboardProperties, "Tsg.AmplitudeModulationSpeed", value);
		}

		public static string SetTinnitusAmplitudeModulationAttenuation(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			return SetValue(blackboardProperties, "Tsg.AmplitudeModulationAttenuation", value);
		}

		public static string SetTinnitusEnvironmentalSteeringEnable( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value )
		{
			return SetValue( blackboardProperties, "Tsg.EnvironmentalSteeringEnabled", value );
		}
		
		public static string SetTinnitusNaturalSound(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			return SetValue(blackboardProperties, "Tsg.NaturalSound", value);
		}

		/// <summary>
		/// The natural-sound band gains are shorts stored under NS-prefixed names.
		/// </summary>
		public static string SetTinnitusNaturalSoundLowGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			return SetValue( blackboardProperties, "Tsg.NSLowGain", value );
		}

		public static string SetTinnitusNaturalSoundMiddleGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			return SetValue( blackboardProperties, "Tsg.NSMiddleGain", value );
		}

		public static string SetTinnitusNaturalSoundHighGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			return SetValue( blackboardProperties, "Tsg.NSHighGain", value );
		}

		public static string SetTinnitusMaximumOutputLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			return SetValue(blackboardProperties, "TsgMaximumOutputLevel", value);
		}
        
		public static int GetTinnitusMaximumOutputLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<short>(blackboardProperties, "TsgMaximumOutputLevel");
		}
        
		/// <summary>
		/// Telecoil high-pass filter settings: an enable flag, the coefficients and two short shift
		/// factors.
		/// </summary>
		public static string SetTeleCoilHighPassFilterEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			return SetValue(blackboardProperties, "TeleCoilHighPassFilterEnabled", value);
		}
        
		public static string SetTeleCoilHighPassFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, FilterCoefficients value)
		{
			return SetValue(blackboardProperties, "TeleCoilHighPassFilterCoefficients", value);
		}
        
		public static FilterCoefficients GetTeleCoilHighPassFilterCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<FilterCoefficients>(blackboardProperties, "TeleCoilHighPassFilterCoefficients");
		}
        
		public static string SetTeleCoilHighPassFilterShiftFactorACoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			return SetValue(blackboardProperties, "TeleCoilHighPassFilterShiftFactorACoefficients", value);
		}
        
		public static string SetTeleCoilHighPassFilterShiftFactorBCoefficients(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			return SetValue(blackboardProperties, "TeleCoilHighPassFilterShiftFactorBCoefficients", value);
		}
        
		public static string SetTeleCoilNoiseGateEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			return SetValue(blackboardProperties, "TeleCoilNoiseGateEnabled", value);
		}
        
		/// <summary>
		/// Executes TeleCoilNoiseGate.GetSmoothPower and unboxes the result as a double.
		/// </summary>
		public static double TeleCoilNoiseGateGetSmoothPower(this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel)
		{
			return (double)blackboardCommand[ "TeleCoilNoiseGate.GetSmoothPower" ].Execute( channel );
		}

		/// <summary>
		/// The noise gate minimum gain is an int, while the power thresholds are doubles with
		/// getters and setters.
		/// </summary>
		public static string SetTeleCoilNoiseGateMinGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			return SetValue( blackboardProperties, "TeleCoilNoiseGateMinGain", value );
		}

		public static double GetTeleCoilNoiseGateLowPowerThresh(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double>(blackboardProperties, "TeleCoilNoiseGateLowPowerThresh");
		}
        
		public static string SetTeleCoilNoiseGateLowPowerThresh(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue(blackboardProperties, "TeleCoilNoiseGateLowPowerThresh", value);
		}
        
		public static double GetTeleCoilNoiseGateHighPowerThresh(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double>(blackboardProperties, "TeleCoilNoiseGateHighPowerThresh");
		}
        
		public static string SetTeleCoilNoiseGateHighPowerThresh(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue(blackboardProperties, "TeleCoilNoiseGateHighPowerThresh", value);
		}
        
		/// <summary>
		/// The noise-reduction enable flag uses the Desired-prefixed name; the other telecoil
		/// noise-reduction settings do not.
		/// </summary>
		public static string SetTelecoilNoiseReductionEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			return SetValue(blackboardProperties, "DesiredTelecoilNoiseReduction.Enabled", value);
		}
        
		public static string SetTeleCoilNoiseReductionNumberBlocksEstimation(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			return SetValue(blackboardProperties, "TeleCoilNoiseReductionNumberBlocksEstimation", value);
		}
        
		public static string SetTeleCoilNoiseReductionPowerThreshold(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			return SetValue(blackboardProperties, "TeleCoilNoiseReductionPowerThreshold", value);
		}
        
		public static string SetTeleCoilNoiseReductionResetLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue(blackboardProperties, "TeleCoilNoiseReductionResetLevel", value);
		}
        
		/// <summary>
		/// The int is converted to text before being stored.
		/// </summary>
		public static string SetOwnVoicePickupMaximumPowerOutputGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			return SetValue(blackboardProperties, "OwnVoicePickupMaximumPowerOutputGain", value.ToString());
		}
        
		public static string SetOwnVoicePickupMpoLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue(blackboardProperties, "OwnVoicePickupMpoLevel", value);
		}

		public static string SetOwnVoicePickupMpoAttack(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			return SetValue(blackboardProperties, "OwnVoicePickupMpoAttack", value);
		}
        
		public static string SetOwnVoicePickupBassBoost(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue(blackboardProperties, "OwnVoicePickupBassBoost", value);
		}

		/// <summary>
		/// The advanced mixing factor init is a double with a setter and a getter; the adaptation
		/// threshold setter returns text.
		/// </summary>
		public static void SetFixedDirectionalityAdvancedMixingFactorInit(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			SetValue(blackboardProperties, "FixedDirectionalityAdvancedMixingFactorInit", value);
		}
        
		public static double GetFixedDirectionalityAdvancedMixingFactorInit(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double>(blackboardProperties, "FixedDirectionalityAdvancedMixingFactorInit");
		}
        
		public static string SetFixedDirectionalityAdvancedAdaptationThreshold(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
		{
			return SetValue(blackboardProperties, "FixedDirectionalityAdvancedAdaptationThreshold", value);
		}

		/// <summary>
		/// OS-level settings: the save interval is a short and the mirror service enable flag is a
		/// bool.
		/// </summary>
		public static void SetOsPdsSaveInterval(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			SetValue(blackboardProperties, "Os.PdsSaveInterval", value);
		}

		public static void SetMirrorServiceEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			SetValue(blackboardProperties, "Os.IsMirrorServiceEnabled", value);
		}

		/// <summary>
		/// Audio mute is set on the osAudioMuted property with a short, separately from the
		/// VolumeControl mute command below.
		/// </summary>
		public static string SetOsAudioMuted(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short value)
		{
			return SetValue(blackboardProperties, "osAudioMuted", value);
		}

		/// <summary>
		/// Executes VolumeControl.SetMuteEnable and reports "Mute" for true and "UnMute" for false.
		/// </summary>
		public static string SetMuteEnable(this ReadOnlyDictionary<string, HearingInstrumentCommand> hearingInstrumentCommand, Channel channel, bool value)
		{
			hearingInstrumentCommand["VolumeControl.SetMuteEnable"].Execute(channel, value);
			return "VolumeControl.SetMuteEnable = " + (value ? "Mute" : "UnMute");
		}

		public static string SetMirrorServicePresetBasedVCEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			return SetValue(blackboardProperties, "MirrorServicePresetBasedVC.Enable", value);
		}

		public static bool GetMirrorServicePresetBasedVCEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<bool>(blackboardProperties, "MirrorServicePresetBasedVC.Enable");
		}

		/// <summary>
		/// The maximum volume increase and decrease are ints, each with a getter and a setter.
		/// </summary>
		public static int GetMaximumVolumeIncrease(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "MaximumVolumeIncrease");
		}

		public static int GetMaximumVolumeDecrease(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<int>(blackboardProperties, "MaximumVolumeDecrease");
		}
        
		public static string SetMaximumVolumeDecrease(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			return SetValue(blackboardProperties, "MaximumVolumeDecrease", value);
		}
        
		public static string SetMaximumVolumeIncrease(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value)
		{
			return SetValue(blackboardProperties, "MaximumVolumeIncrease", value);
		}

		/// <summary>
		/// Triggering and persisting the MiCoil calibration are two separate commands executed on
		/// the channel.
		/// </summary>
		public static void InvokeTriggerMiCoilCalibration( this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel )
		{
			blackboardCommand[ "MiCoilCalibrationHandler.TriggerMiCoilCalibration" ].Execute( channel );
		}
        
		public static void InvokePersistMiCoilCalibration( this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel )
		{
			blackboardCommand[ "MiCoilCalibrationHandler.PersistMiCoilCalibration" ].Execute( channel );
		}

		/// <summary>
		/// The accepted receiver is written to AcceptedReceiverData, while the fitted receiver is
		/// read from the separate FittedReceiverData.
		/// </summary>
		public static string SetAcceptedReceiver( this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties, ReceiverData value )
		{
			return SetValue( blackboardProperties, "AcceptedReceiverData", value );
		}

		public static ReceiverData GetFittedReceiverData( this ReadOnlyDictionary<string, HearingInstrumentProperty> blackboardProperties )
		{
			return GetValue<ReceiverData>( blackboardProperties, "FittedReceiverData" );
		}

		/// <summary>
		/// Executes WirelessConfiguration.GetAccessoriesFromRam and casts the result to a sequence
		/// of accessories; a result of another type fails the cast.
		/// </summary>
		public static IEnumerable<Ratatosk.Product.Accessory> GetPairingTable( this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel )
		{
			return ( IEnumerable<Ratatosk.Product.Accessory> ) blackboardCommand["WirelessConfiguration.GetAccessoriesFromRam"].Execute( channel );
		}

		/// <summary>
		/// Writes the accessory list through WirelessConfiguration.PutAccessoriesIntoNvram, a
		/// different command from the one the getter uses.
		/// </summary>
		public static void SetPairingTable( this ReadOnlyDictionary<string, HearingInstrumentCommand> blackboardCommand, Channel channel, IEnumerable<Ratatosk.Product.Accessory> value )
		{
			blackboardCommand["WirelessConfiguration.PutAccessoriesIntoNvram"].Execute( channel, value );
		}


		/// <summary>
		/// The wind noise reduction mode uses the Desired-prefixed name both for its possible
		/// values and for setting.
		/// </summary>
		public static string[] GetWindNoiseReductionModePossibleValues(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetPossibleValues(blackboardProperties, "DesiredWindNoiseReduction.ReductionMode");
		}

		/// <summary>
		/// Writes the mode text as given and returns the SetValue text.
		/// </summary>
		public static string SetWindNoiseReductionMode( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string mode )
		{
			var possibleValues = blackboardProperties.GetWindNoiseReductionModePossibleValues();
			return SetValue(blackboardProperties, "DesiredWindNoiseReduction.ReductionMode", mode);
		}

		/// <summary>
		/// The method reads MiLinkWindNoiseReductionLimit as an int.
		/// </summary>
		public static int GetMiWindNoiseReductionLimit( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<int>( blackboardProperties, "MiLinkWindNoiseReductionLimit" );
		}

		/// <summary>
		/// Clogging detection settings: an enable flag, band-pass filter coefficients, min/max
		/// power as a short[], time constants as a double[] and a tolerance int. The min/max and
		/// tolerance properties use MicrophoneClogging names without Detection.
		/// </summary>
		public static string SetMicrophoneCloggingDetectionEnable( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value )
		{
			return SetValue( blackboardProperties, "MicrophoneCloggingDetectionEnable", value );
		}

		public static bool GetMicrophoneCloggingDetectionEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<bool>( blackboardProperties, "MicrophoneCloggingDetectionEnable" );
		}

		public static FilterCoefficients GetMicrophoneCloggingDetectionBandPassFilterCoefficients( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<FilterCoefficients>( blackboardProperties, "MicrophoneCloggingDetectionBandPassFilterCoefficients" );
		}
        
		public static void SetMicrophoneCloggingDetectionBandPassFilterCoefficients( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, FilterCoefficients value )
		{
			SetValue( blackboardProperties, "MicrophoneCloggingDetectionBandPassFilterCoefficients", value );
		}
        
		public static short[] GetMicrophoneCloggingDetectionMinMaxPower(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<short[]>(blackboardProperties, "MicrophoneCloggingMinMaxPower");
		}
        
		public static string SetMicrophoneCloggingDetectionMinMaxPower(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, short[] value)
		{
			return SetValue(blackboardProperties, "MicrophoneCloggingMinMaxPower", value);
		}
        
		public static double[] GetMicrophoneCloggingDetectionTimeConstants(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<double[]>(blackboardProperties, "MicrophoneCloggingDetectionTimeConstants");
		}

		public static string SetMicrophoneCloggingDetectionTimeConstants(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double[] value)
		{
			return SetValue(blackboardProperties, "MicrophoneCloggingDetectionTimeConstants", value);
		}

		public static int GetMicrophoneCloggingDetectionPoincareTolerance( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties )
		{
			return GetValue<int>( blackboardProperties, "MicrophoneCloggingPoincareTolerance" );
		}

		public static string SetMicrophoneCloggingDetectionPoincareTolerance( this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value )
		{
			return SetValue( blackboardProperties, "MicrophoneCloggingPoincareTolerance", value );
		}

		/// <summary>
		/// DNN noise reduction enable is a bool and its mode a string; the possible modes come from
		/// the hearing-instrument property's AllowedValues.
		/// </summary>
		public static string SetDeepNeuralNetworkNoiseReductionEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			return SetValue( blackboardProperties, "DeepNeuralNetworkNoiseReductionEnable", value );
		}
        
		public static string SetDeepNeuralNetworkNoiseReductionMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, string value)
		{
			return SetValue( blackboardProperties, "DeepNeuralNetworkNoiseReductionMode", value );
		}
        
		public static string GetDeepNeuralNetworkNoiseReductionMode(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return GetValue<string>(blackboardProperties, "DeepNeuralNetworkNoiseReductionMode");
		}
        
		public static string[] GetDnrModePossibleValues( this ReadOnlyDictionary<string, HearingInstrumentProperty> hearingInstrumentProperties )
		{
			return GetPossibleValues(hearingInstrumentProperties, "DeepNeuralNetworkNoiseReductionMode");
		}

		/// <summary>
		/// Invokes DnnVersion.ReadDnnVersion and casts the result to string; a null result passes
		/// through as null.
		/// </summary>
		public static string ReadDnnVersion(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel)
		{
			return (string)blackboardCommand["DnnVersion.ReadDnnVersion"].Invoke(channel);
		}
        
		public static string SetPowerLimitationEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, bool value)
		{
			return SetValue(blackboardProperties, "PowerLimitationEnable", value);
		}

		/// <summary>
		/// Core setter for blackboard properties. It looks up the name with the indexer, assigns
		/// value to the property's Value and returns "prop = value" text. The lookup throws for a
		/// name that is not on the blackboard, as IDictionary indexers do. Arrays and other types
		/// without their own ToString show their type name in the text, and a null value leaves the
		/// part after the equals sign empty.
		/// </summary>
		public static string SetValue<T>( this IDictionary<string, BlackboardProperty> blackboardProperties, string prop, T value )
		{
			blackboardProperties[prop].Value = value;
			return $"{prop} = {value}";
		}
		/// <summary>
		/// Same setter for hearing-instrument properties. It is not an extension method, so it is
		/// called as SetValue(dictionary, ...) and is chosen by overload resolution when the
		/// dictionary holds HearingInstrumentProperty values.
		/// </summary>
		public static string SetValue<T>( IDictionary<string, HearingInstrumentProperty> blackboardProperties, string prop, T value )
		{
			blackboardProperties[prop].Value = value;
			return $"{prop} = {value}";
		}
		/// <summary>
		/// Returns the property object for a name; the typed GetValue&lt;T&gt; builds on it.
		/// </summary>
		public static BlackboardProperty GetValue( IDictionary<string, BlackboardProperty> blackboardProperties, string prop )
		{
			return blackboardProperties[prop];
		}

		/// <summary>
		/// Casts the property's Value to T. For value types this is an unboxing, so T must match
		/// the stored type exactly: a boxed int read as short throws InvalidCastException. For
		/// reference types the cast fails if the object is not a T, and a null Value read as a
		/// value type throws.
		/// </summary>
		public static T GetValue<T>( this IDictionary<string, BlackboardProperty> blackboardProperties, string prop )
		{
			return (T)GetValue( blackboardProperties, prop ).Value;
		}
		
		/// <summary>
		/// Hearing-instrument variant with the same cast rules; it reads Value straight from the
		/// indexed property.
		/// </summary>
		public static T GetValue<T>( IDictionary<string, HearingInstrumentProperty> blackboardProperties, string prop )
		{
			return (T)blackboardProperties[prop].Value;
		}

		/// <summary>
		/// Returns the property's DefaultValue, cast to T under the same rules. Within this class
		/// it is used only for AudioBandwidth.
		/// </summary>
		public static T GetDefaultValue<T>( this IDictionary<string, BlackboardProperty> blackboardProperties, string prop )
		{
			return (T)blackboardProperties[prop].DefaultValue;
		}

		/// <summary>
		/// Copies PossibleValues into a new array.
		/// </summary>
		public static string[] GetPossibleValues( IDictionary<string, BlackboardProperty> blackboardProperties, string prop )
		{
			return blackboardProperties[prop].PossibleValues.ToArray();
		}

		/// <summary>
		/// Hearing-instrument properties name their list AllowedValues, which is likewise copied
		/// into a new array.
		/// </summary>
		public static string[] GetPossibleValues( IDictionary<string, HearingInstrumentProperty> blackboardProperties, string prop )
		{
			return blackboardProperties[prop].AllowedValues.ToArray();
		}

		/// <summary>
		/// Reads from the active calibration set. The Calibrations property is read as a
		/// Calibration, its ActiveSet is cast to a ReadOnlyDictionary of CalibrationProperty, and
		/// the named entry's Value is cast to T. The ActiveSet cast fails if the set is of another
		/// type.
		/// </summary>
		private static T GetCalibrationValue<T>( IDictionary<string, BlackboardProperty> blackboardProperties, string prop )
		{
			ReadOnlyDictionary<string, CalibrationProperty> curSet = (ReadOnlyDictionary<string, CalibrationProperty>)
				GetValue<Calibration>(blackboardProperties, "Calibrations").ActiveSet;
            return ( T ) curSet[prop].Value;
		}

		/// <summary>
		/// Writes into the active calibration set, found the same way. The value parameter is an
		/// object, so callers such as SetTinnitusNoiseLevelOffset box their value and the (T) cast
		/// unboxes it; the boxed type must be exactly T. The returned text uses the value as
		/// passed.
		/// </summary>
		private static string SetCalibrationValue<T>( IDictionary<string, BlackboardProperty> blackboardProperties,
		                                              string prop, object value )
		{
			ReadOnlyDictionary<string, CalibrationProperty> curSet = (ReadOnlyDictionary<string, CalibrationProperty>)
				GetValue<Calibration>( blackboardProperties, "Calibrations" ).ActiveSet;
			curSet[prop].Value = ( T ) value;
			return $"{prop} = {value}";
		}
	}
}
