/*
 * Lists the fields of the info space record as singleton keys. Each key has a name, a byte size, a
 * value type and a sequence number drawn from a shared counter in declaration order. ToList
 * collects the keys by reflection and sorts them, giving callers the field sequence. The declared
 * sizes of all 72 keys add up to 398 bytes, and the closing 39-byte UnusedData key is part of that
 * total.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DRANOZA.Fitting.DeviceStorage.Common;

namespace DRANOZA.Fitting.DeviceStorage.InfoSpace
{
    public class InfoSpaceKeys : DeviceStorageKeys
    {
        /// <summary>
        /// The constructor is private, so the static properties below are the only instances, each
        /// built once when the class initializes.
        /// </summary>
        private InfoSpaceKeys(string name, int size, Type type, int order) : base(name, size, type, order) { }

        public static List<InfoSpaceKeys> ToList()
        {
            var list = new List<InfoSpaceKeys>();
            // Only public static properties are read. The _Order counter is a private field, not a
            // property, so it never shows up in the list.
            var properties = typeof(InfoSpaceKeys).GetProperties(BindingFlags.Static | BindingFlags.Public);

            foreach (var item in properties)
            {
                // A public static property of another type would come through this as cast as
                // null, so every public static property here has to be a key.
                list.Add(item.GetValue(null, null) as InfoSpaceKeys);
            }

            // GetProperties has no guaranteed order, so sorting through the base type's comparison
            // is what gives a repeatable sequence.
            list.Sort();
            return list;
        }

        /// <summary>
        /// Declared above the keys, whose initializers run top to bottom: Version receives 0,
        /// FirstFitDate 1 and UnusedData 71. Moving or inserting a line renumbers every key after
        /// it.
        /// </summary>
        private static int _Order = 0;

        /// <summary>
        /// Each size matches the width of its value type: 1 for byte and sbyte, 2 for short and 4
        /// for uint. For byte[] keys, the size is the array's byte count.
        /// </summary>
        public static InfoSpaceKeys Version { get; } = new InfoSpaceKeys(nameof(Version), 1, typeof(byte), _Order++);
        /// <summary>
        /// FirstFitDate, ADLResetDate, AudiogramCreationDate, PinCodeTrialSavedDate, RecdEntryDate
        /// and ReugEntryDate are the six uint keys and the only 4-byte scalars.
        /// </summary>
        public static InfoSpaceKeys FirstFitDate { get; } = new InfoSpaceKeys(nameof(FirstFitDate), 4, typeof(uint), _Order++);
        /// <summary>
        /// The eleven FittingRule keys from here through FittingRuleAgeinMonths take 13 bytes in
        /// total: nine single bytes plus two 2-byte shorts.
        /// </summary>
        public static InfoSpaceKeys FittingRuleBase { get; } = new InfoSpaceKeys(nameof(FittingRuleBase), 1, typeof(byte), _Order++);
        /// <summary>
        /// Short keys are signed 2-byte values holding -32768 to 32767. They are FittingRuleCustom,
        /// FittingRuleAgeinMonths, SatisfyDuration, PinCode, SpeechTestReSult, SNR, WRS and
        /// SatisfyGainPercentage.
        /// </summary>
        public static InfoSpaceKeys FittingRuleCustom { get; } = new InfoSpaceKeys(nameof(FittingRuleCustom), 2, typeof(short), _Order++);
        public static InfoSpaceKeys FittingRuleDepth { get; } = new InfoSpaceKeys(nameof(FittingRuleDepth), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys FittingRuleGender { get; } = new InfoSpaceKeys(nameof(FittingRuleGender), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys FittingRuleClientType { get; } = new InfoSpaceKeys(nameof(FittingRuleClientType), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys FittingRuleTypeFitting { get; } = new InfoSpaceKeys(nameof(FittingRuleTypeFitting), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys FittingRuleTypeLimits { get; } = new InfoSpaceKeys(nameof(FittingRuleTypeLimits), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys FittingRuleTypeMicDirection { get; } = new InfoSpaceKeys(nameof(FittingRuleTypeMicDirection), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys FittingRuleTypeOrientation { get; } = new InfoSpaceKeys(nameof(FittingRuleTypeOrientation), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys FittingRuleTypeChannel { get; } = new InfoSpaceKeys(nameof(FittingRuleTypeChannel), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys FittingRuleAgeinMonths { get; } = new InfoSpaceKeys(nameof(FittingRuleAgeinMonths), 2, typeof(short), _Order++);
        /// <summary>
        /// PowerBands, AudiogramMeasurementMethod, AudiogramMeasuredIn, AudiogramTransducer,
        /// LockCount, CrosMode and FittingType are the seven sbyte keys. They hold -128 to 127,
        /// where the byte keys hold 0 to 255.
        /// </summary>
        public static InfoSpaceKeys PowerBands { get; } = new InfoSpaceKeys(nameof(PowerBands), 1, typeof(sbyte), _Order++);
        public static InfoSpaceKeys NL2LanguageOptions { get; } = new InfoSpaceKeys(nameof(NL2LanguageOptions), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys AudiogramMeasurementMethod { get; } = new InfoSpaceKeys(nameof(AudiogramMeasurementMethod), 1, typeof(sbyte), _Order++);
        public static InfoSpaceKeys AudiogramMeasuredIn { get; } = new InfoSpaceKeys(nameof(AudiogramMeasuredIn), 1, typeof(sbyte), _Order++);
        public static InfoSpaceKeys AudiogramTransducer { get; } = new InfoSpaceKeys(nameof(AudiogramTransducer), 1, typeof(sbyte), _Order++);
        public static InfoSpaceKeys SatisfyEnabled { get; } = new InfoSpaceKeys(nameof(SatisfyEnabled), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys SatisfyPerDay { get; } = new InfoSpaceKeys(nameof(SatisfyPerDay), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys SatisfyDuration { get; } = new InfoSpaceKeys(nameof(SatisfyDuration), 2, typeof(short), _Order++);
        public static InfoSpaceKeys ADLState { get; } = new InfoSpaceKeys(nameof(ADLState), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys ADLResetDate { get; } = new InfoSpaceKeys(nameof(ADLResetDate), 4, typeof(uint), _Order++);
        public static InfoSpaceKeys PinCode { get; } = new InfoSpaceKeys(nameof(PinCode), 2, typeof(short), _Order++);
        public static InfoSpaceKeys PinCodePeriod { get; } = new InfoSpaceKeys(nameof(PinCodePeriod), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys BinauralCorrection { get; } = new InfoSpaceKeys(nameof(BinauralCorrection), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys UserExpLevel { get; } = new InfoSpaceKeys(nameof(UserExpLevel), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys SpeechTestReSult { get; } = new InfoSpaceKeys(nameof(SpeechTestReSult), 2, typeof(short), _Order++);
        public static InfoSpaceKeys SNR { get; } = new InfoSpaceKeys(nameof(SNR), 2, typeof(short), _Order++);
        public static InfoSpaceKeys WRS { get; } = new InfoSpaceKeys(nameof(WRS), 2, typeof(short), _Order++);
        public static InfoSpaceKeys CircuitType { get; } = new InfoSpaceKeys(nameof(CircuitType), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys HiExperienceLevel { get; } = new InfoSpaceKeys(nameof(HiExperienceLevel), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys ClientFittingMode { get; } = new InfoSpaceKeys(nameof(ClientFittingMode), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys AudiogramCreationDate { get; } = new InfoSpaceKeys(nameof(AudiogramCreationDate), 4, typeof(uint), _Order++);
        /// <summary>
        /// 0x1e is 30, the same size written in decimal for the next five arrays. The six 30-byte
        /// arrays from here to InsituUncomfortableLevel take 180 bytes together.
        /// </summary>
        public static InfoSpaceKeys AirConduction { get; } = new InfoSpaceKeys(nameof(AirConduction), 0x1e, typeof(byte[]), _Order++);
        public static InfoSpaceKeys BoneConduction { get; } = new InfoSpaceKeys(nameof(BoneConduction), 0x1e, typeof(byte[]), _Order++);
        public static InfoSpaceKeys MostComfortableLevel { get; } = new InfoSpaceKeys(nameof(MostComfortableLevel), 30, typeof(byte[]), _Order++);
        public static InfoSpaceKeys UncomfortableLevel { get; } = new InfoSpaceKeys(nameof(UncomfortableLevel), 30, typeof(byte[]), _Order++);
        public static InfoSpaceKeys InsituAirConduction { get; } = new InfoSpaceKeys(nameof(InsituAirConduction), 30, typeof(byte[]), _Order++);
        public static InfoSpaceKeys InsituUncomfortableLevel { get; } = new InfoSpaceKeys(nameof(InsituUncomfortableLevel), 30, typeof(byte[]), _Order++);
        public static InfoSpaceKeys AudiogramIsUsingInsitu { get; } = new InfoSpaceKeys(nameof(AudiogramIsUsingInsitu), 1, typeof(byte), _Order++);
        /// <summary>
        /// RECD and REUG hold 10 bytes each; with the 30-byte CustomTargetOffsets after them, the
        /// three arrays take 50 bytes.
        /// </summary>
        public static InfoSpaceKeys RECD { get; } = new InfoSpaceKeys(nameof(RECD), 10, typeof(byte[]), _Order++);
        public static InfoSpaceKeys REUG { get; } = new InfoSpaceKeys(nameof(REUG), 10, typeof(byte[]), _Order++);
        public static InfoSpaceKeys CustomTargetOffsets { get; } = new InfoSpaceKeys(nameof(CustomTargetOffsets), 30, typeof(byte[]), _Order++);
        public static InfoSpaceKeys TargetPercentage { get; } = new InfoSpaceKeys(nameof(TargetPercentage), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys IsAutoRelated { get; } = new InfoSpaceKeys(nameof(IsAutoRelated), 1, typeof(byte), _Order++);
        /// <summary>
        /// CompressionMode, LFBassBoost and TsgProfile are 8-byte arrays, 24 bytes together.
        /// </summary>
        public static InfoSpaceKeys CompressionMode { get; } = new InfoSpaceKeys(nameof(CompressionMode), 8, typeof(byte[]), _Order++);
        public static InfoSpaceKeys LFBassBoost { get; } = new InfoSpaceKeys(nameof(LFBassBoost), 8, typeof(byte[]), _Order++);
        public static InfoSpaceKeys TsgProfile { get; } = new InfoSpaceKeys(nameof(TsgProfile), 8, typeof(byte[]), _Order++);
        public static InfoSpaceKeys IsBinauralEnvironment { get; } = new InfoSpaceKeys(nameof(IsBinauralEnvironment), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys CouplerConfig { get; } = new InfoSpaceKeys(nameof(CouplerConfig), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys VentConfig { get; } = new InfoSpaceKeys(nameof(VentConfig), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys EvftEnabled { get; } = new InfoSpaceKeys(nameof(EvftEnabled), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys SatisfyDirection { get; } = new InfoSpaceKeys(nameof(SatisfyDirection), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys SatisfyGainPercentage { get; } = new InfoSpaceKeys(nameof(SatisfyGainPercentage), 2, typeof(short), _Order++);
        /// <summary>
        /// 0x15 is 21, so this array holds 21 bytes.
        /// </summary>
        public static InfoSpaceKeys FirstFitGainOffsets { get; } = new InfoSpaceKeys(nameof(FirstFitGainOffsets), 0x15, typeof(byte[]), _Order++);
        public static InfoSpaceKeys CustomTargetRulesStorageOffset { get; } = new InfoSpaceKeys(nameof(CustomTargetRulesStorageOffset), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys PinCodeTrialSavedDate { get; } = new InfoSpaceKeys(nameof(PinCodeTrialSavedDate), 4, typeof(uint), _Order++);
        public static InfoSpaceKeys RecdTransducer { get; } = new InfoSpaceKeys(nameof(RecdTransducer), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys ReugTransducer { get; } = new InfoSpaceKeys(nameof(ReugTransducer), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys RecdEntryDate { get; } = new InfoSpaceKeys(nameof(RecdEntryDate), 4, typeof(uint), _Order++);
        public static InfoSpaceKeys ReugEntryDate { get; } = new InfoSpaceKeys(nameof(ReugEntryDate), 4, typeof(uint), _Order++);
        public static InfoSpaceKeys LockCount { get; } = new InfoSpaceKeys(nameof(LockCount), 1, typeof(sbyte), _Order++);
        public static InfoSpaceKeys UseGainClamping { get; } = new InfoSpaceKeys(nameof(UseGainClamping), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys StimulusType { get; } = new InfoSpaceKeys(nameof(StimulusType), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys CrosBiCrosEnabled { get; } = new InfoSpaceKeys(nameof(CrosBiCrosEnabled), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys CrosMode { get; } = new InfoSpaceKeys(nameof(CrosMode), 1, typeof(sbyte), _Order++);
        public static InfoSpaceKeys FittingType { get; } = new InfoSpaceKeys(nameof(FittingType), 1, typeof(sbyte), _Order++);
        public static InfoSpaceKeys SpeechInNoiseEnabled { get; } = new InfoSpaceKeys(nameof(SpeechInNoiseEnabled), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys UsingMeasuredRECDData { get; } = new InfoSpaceKeys(nameof(UsingMeasuredRECDData), 1, typeof(byte), _Order++);
        public static InfoSpaceKeys UsingMeasuredREUGData { get; } = new InfoSpaceKeys(nameof(UsingMeasuredREUGData), 1, typeof(byte), _Order++);
        /// <summary>
        /// Closes the record. The 71 keys above take 359 bytes, so these 39 bring the total to 398.
        /// Growing any key above without shrinking this one makes the record larger.
        /// </summary>
        public static InfoSpaceKeys UnusedData { get; } = new InfoSpaceKeys(nameof(UnusedData), 39, typeof(byte[]), _Order++);
    }
}
