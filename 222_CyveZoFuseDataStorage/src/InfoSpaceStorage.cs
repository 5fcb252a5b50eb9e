/*
 * Serializable bundle of fitting settings: fitting-rule parameters, client and audiogram options,
 * RECD and REUG measurement records, an audiogram, fixed-size arrays and various short counters
 * and strings. The internal constants supply starting values, and DataVersion is set to
 * CurrentVersion on every instance created with new. Field initializers run only in that case,
 * because the data contract serializer does not run them. After deserialization, each member holds
 * what the data carried, or its type default where the member was absent.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Fuse.DataStorage
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CyveZo.Fuse.Domain")]
    public class InfoSpaceStorage
    {
        /// <summary>
        /// Copied into DataVersion when an instance is created with new; a deserialized instance
        /// keeps the version found in its data.
        /// </summary>
        internal const short CurrentVersion = 3;
        internal const short DefaultValue = 0;
        internal const short DefaultAgeInMonth = -1;
        internal const short DefaultChannels = 4;
        internal const short DefaultLimits = 1;
        internal const short DefaultMicDirection = 1;
        internal const short DefaultAidQuantities = 1;
        /// <summary>
        /// Unlike most defaults here, PowerBands and RuleParamAgeInMonth start at -1 rather than 0.
        /// </summary>
        internal const short DefaultPowerBands = -1;     
        internal const short DefaultNL2LanguageOption = 0;
        internal const short DefaultClientFittingMode = 0;
        internal const short DefaultAudiogramMeasurementMethod = 0;
        internal const short DefaultAudiogramMeasuredIn = 0;
        internal const short DefaultAudiogramTransducer = 4;
        internal const short DefaultTagetPercentageValue = 1;

        [DataMember]
        public short DataVersion = CurrentVersion;
        [DataMember]
        public short FittingRule;
        /// <summary>
        /// RuleParamFitting takes its start value from DefaultAidQuantities, not from a constant
        /// carrying its own name.
        /// </summary>
        [DataMember]
        public short RuleParamFitting = DefaultAidQuantities;
        [DataMember]
        public short RuleParamDepth;
        [DataMember]
        public short RuleParamGender;
        [DataMember]
        public short RuleParamClientType;
        [DataMember]
        public short RuleParamOrientation;
        [DataMember]
        public short RuleParamLimits = DefaultLimits;
        [DataMember]
        public short RuleParamMicDirection = DefaultMicDirection;
        [DataMember]
        public short RuleParamChannel = DefaultChannels;
        [DataMember]
        public short RuleParamAgeInMonth = DefaultAgeInMonth;
        [DataMember]
        public short PowerBands = DefaultPowerBands;
       
        [DataMember]
        public short NL2LanguageOption = DefaultNL2LanguageOption;
        [DataMember]
        public short ClientFittingMode = DefaultClientFittingMode;
        /// <summary>
        /// DateTime.MinValue is the starting date for FirstFittingDate, matching
        /// RemDataStorage.CreationDate.
        /// </summary>
        [DataMember]
        public DateTime FirstFittingDate = DateTime.MinValue;
        [DataMember]
        public short AudiogramMeasurementMethod = DefaultAudiogramMeasurementMethod;
        [DataMember]
        public short AudiogramMeasuredIn = DefaultAudiogramMeasuredIn;
        /// <summary>
        /// Each new instance gets its own RemDataStorage and AudiogramStorage objects, so RECD,
        /// REUG and Audiogram are not null unless replaced or deserialized without them.
        /// </summary>
        [DataMember]
        public RemDataStorage RECD = new RemDataStorage();
        [DataMember]
        public RemDataStorage REUG = new RemDataStorage();
        [DataMember]
        public AudiogramStorage Audiogram = new AudiogramStorage();
        [DataMember]
        public short AudiogramTransducer = DefaultAudiogramTransducer;

        /// <summary>
        /// FittingRules and EnvironmentId hold 8 long values each, and the byte arrays below hold 8
        /// or 296 entries; all start zeroed.
        /// </summary>
        [DataMember]
        public long[] FittingRules = new long[8];

        [DataMember]
        public short SatisfyPerDay;

        [DataMember]
        public short SatisfyDurationPeriod;

        [DataMember]
        public byte[] IsAutorelated = new byte[8];
        [DataMember]
        public byte[] SatisfyEnabled = new byte[8];
        [DataMember]
        public long[] EnvironmentId = new long[8];
        [DataMember]
        public byte[] Targets = new byte[296];
        [DataMember]
        public byte[] CustomEnvironmentOffsets = new byte[296];
        [DataMember]
        public byte[] CustomTargets = new byte[296];
        [DataMember]
        public byte[] CompressionMode = new byte[8];
        [DataMember]
        public byte[] LFBassBoost = new byte[8];
        [DataMember]
        public byte[] IsBinauralEnvironment = new byte[8];
        [DataMember]
        public byte[] TsgProfile = new byte[8];

        [DataMember]
        public short TargetPercentage = DefaultTagetPercentageValue;

        [DataMember]
        public short ADLState = DefaultValue;
        [DataMember]
        public short PinCode = DefaultValue;
        [DataMember]
        public short PinCodePeriod = DefaultValue;
        [DataMember]
        public short BinarualCorrection = DefaultValue;
        [DataMember]
        public short UserExpLevel = DefaultValue;
        [DataMember]
        public short SpeechTestResult = DefaultValue;
        [DataMember]
        public short SNR = DefaultValue;
        [DataMember]
        public short WRS = DefaultValue;
        [DataMember]
        public short TubeSize = DefaultValue;
        [DataMember]
        public short DomeSize = DefaultValue;
        /// <summary>
        /// These three strings have no initializer and start as null.
        /// </summary>
        [DataMember]
        public string ClientName;
        [DataMember]
        public string ProgrammingSoftware;
        [DataMember]
        public string ProgrammingSoftwareVersion;
        /// <summary>
        /// ADLResetDate is a long, unlike the DateTime fields, and starts at 0.
        /// </summary>
        [DataMember]
        public long ADLResetDate = DefaultValue;
        [DataMember]
        public short CircuitType = DefaultValue;
        [DataMember]
        public short HIExpLevel = DefaultValue;
    }
}
