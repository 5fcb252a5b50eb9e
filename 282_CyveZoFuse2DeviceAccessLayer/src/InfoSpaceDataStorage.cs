/*
 * Keeps one ear's fitting record in an InfoSpaceData object and exposes each of its fields as a
 * typed property of IInfoSpaceDataStorage. Every property goes through GetInfoSpaceValue or
 * SetInfoSpaceValue. These switch on an InfoSpaceParameterTypes value and convert between the
 * property type and the field's storage type: dates become UInt32 values, curves become byte
 * arrays and flags become 1 or 0 bytes. Per-program settings use overloads that take a program
 * index, and eight InfoSpaceDataStorageProgramLevel objects are built around this instance with
 * indices 1 to 8. The constructor must have the record and the level list in place before
 * ResetToDefault writes defaults into them, and any exception in the get or set helpers is logged
 * and not rethrown.
 */
namespace CyveZo.Fuse2.DeviceAccessLayer;

using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;

/// <summary>
/// One instance serves one ear, given by Side. Its only per-instance state is the backing record,
/// the list of program levels and a cached audiogram object; every other property value lives in
/// the record's fields.
/// </summary>
public class InfoSpaceDataStorage : IInfoSpaceDataStorage
{
    #region Fields
    /// <summary>
    /// Byte length of the first-fit gain offsets array. ResetToDefault stores a new zero-filled
    /// array of this length, and the setter allocates one of this length when the stored array is
    /// null.
    /// </summary>
    private const int _FirstFitGainOffsetsLength = 21;
    /// <summary>
    /// This one constant has three roles in custom target storage: the byte length of each of the
    /// three curve slots, the bias added to every non-NaN point intensity before encoding, and the
    /// filler byte for slots that get no curve. With 10, the block is 3 × 10 = 30 bytes. Reading
    /// takes the slot length from this constant, but takes the bias it subtracts from the stored
    /// CustomTargetRulesStorageOffset field.
    /// </summary>
    private const byte _CustomTargetRulesStorageOffset = 10;
    /// <summary>
    /// The record that every property reads and writes. All conversions in this class target its
    /// fields, and the instance is created once in the constructor unless Data is assigned.
    /// </summary>
    private InfoSpaceData _Data;
    /// <summary>
    /// Holds the eight program-level wrappers, created in the constructor with indices 1 through 8
    /// and searched by GetProgramLevelStorage.
    /// </summary>
    private List<InfoSpaceDataStorageProgramLevel> _ProgramLevelData;
    /// <summary>
    /// Cached audiogram object. While Version is above zero, the Audiogram getter refills it from
    /// the record on every read. The setter replaces it with the caller's instance after casting
    /// that instance to Audiogram.
    /// </summary>
    private Audiogram _Audiogram;
    #endregion

    /// <summary>
    /// The ear this record belongs to. The Audiogram getter and ResetToDefault pass it to every
    /// Audiogram they create, so it must be set before ResetToDefault runs.
    /// </summary>
    internal EarSide Side { get; set; }

    /// <summary>
    /// Gives the assembly access to the raw record, for example to load or store it whole.
    /// Assigning a new record switches every property to the new fields at once. The cached
    /// _Audiogram only picks up the new data the next time Audiogram is read while Version is above
    /// zero.
    /// </summary>
    internal InfoSpaceData Data
    {
        get { return this._Data; }
        set { this._Data = value; }
    }

    #region Constructor
    /// <summary>
    /// The order of steps matters. The record must exist before any setter runs, Side must be set
    /// before ResetToDefault creates an Audiogram for it, and the program level list must be filled
    /// because ResetToDefault iterates it to reset per-program values.
    /// </summary>
    internal InfoSpaceDataStorage(EarSide side)
    {
        this._Data = new InfoSpaceData();
        this.Side = side;

        this._ProgramLevelData = new List<InfoSpaceDataStorageProgramLevel>();

        // Creates indices 1 to 8. GetProgramLevelStorage matches on these exact numbers, so a
        // lookup for 0 or 9 finds nothing and returns null.
        for (int i = 1; i < 9; i++)
        {
            // Each level gets a reference to this storage along with its index.
            this._ProgramLevelData.Add(new InfoSpaceDataStorageProgramLevel(this, i));
        }

        // Runs last so that every default passes through the same setters and conversions as a
        // normal write.
        this.ResetToDefault();
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Writes every default through its public property, so each value is converted exactly as an
    /// ordinary assignment would be. Version goes to 0 first, which leaves IsValid false until
    /// something stores a positive version. Calling this on a loaded record overwrites all of its
    /// fields, including the audiogram, the curves and the per-program values reset in the loop.
    /// </summary>
    public void ResetToDefault()
    {
        this.Version = 0;
        this.FittingRuleBase = 0;
        // Derives the custom rule from the base rule that was stored just above. Because the base
        // is 0, Convert.ToInt16 gives 0 here; moving this line above the base assignment would
        // make it read the previous base value instead.
        this.FittingRuleCustom = Convert.ToInt16(this.FittingRuleBase);
        this.FittingRuleDepth = 0;
        this.FittingRuleGender = 0;
        this.FittingRuleClientType = 0;
        this.FittingRuleTypeFitting = 0;
        this.FittingRuleTypeLimits = 0;
        this.FittingRuleTypeMicDirection = 0;
        this.FittingRuleTypeOrientation = 0;
        this.FittingRuleTypeChannel = 0;
        this.FittingRuleAgeinMonths = 0;

        // Stores -1 cast to the enum. SetInfoSpaceValue writes it with Convert.ToSByte, which
        // gives sbyte -1. Reading then applies Convert.ToInt32 to that sbyte, which is -1 again,
        // so the same enum value comes back.
        this.PowerBands = unchecked((PowerBands)(-1));
        this.NAL_LanguageOptions = NAL_Language.ADULT;
        // The three audiogram descriptors take the same -1 path as PowerBands: each is stored as
        // an sbyte and read back as -1.
        this.AudiogramMeasurementMethod = unchecked((MeasurementMethod)(-1));
        this.AudiogramMeasuredIn = unchecked((AudiometricMeasurement)(-1));
        this.AudiogramTransducer = unchecked((Transducer)(-1));
        this.SatisfyEnabled = false;
        this.SatisfyPerDay = 0;
        this.SatisfyDuration = 0;
        this.SatisfyDirection = 1;
        this.SatisfyGainPercentage = 100;
        this.CrosMode = 0;
        this.CrosBiCrosEnabled = false;  
        this.FittingType = 0;
        this.SpeechInNoiseEnabled = false;
        this.ADLState = 0;
        this.ADLResetDate = DateTimeOffset.MinValue;
        this.PinCode = 0;
        this.PinCodePeriod = 0;
        this.PinCodeTrialSavedDate = DateTimeOffset.MinValue;
        // LockCount is an sbyte field, so -1 is stored directly without wrapping.
        this.LockCount = -1;
        this.BinauralCorrection = 0;
        this.UserExpLevel = 0;
        this.SpeechTestReSult = 0;
        // NaN is stored as the Int16 value 0x7FFF by the SNR and WRS setters, and reads back as
        // NaN.
        this.SNR = double.NaN;
        this.WRS = double.NaN;
        this.CircuitType = 0;
        this.HiExperienceLevel = 0;
        this.ClientFittingMode = (ClientTypeFittingMode)0;
        // This assignment runs the Audiogram setter. The setter writes the new audiogram's curves
        // into the record and, because the creation date is DateTime.MinValue, stores
        // DateTimeOffset.MinValue as the audiogram date.
        this.Audiogram = new Audiogram(this.Side, DateTime.MinValue);
        // RECD and REUG start as curves with InputLevel.None, which are encoded with
        // GetBytesForStorage when set.
        this.RECD = new DomainCurve(CurveType.RECD, InputLevel.None);
        this.UsingMeasuredRECDData = false;
        this.REUG = new DomainCurve(CurveType.REUG, InputLevel.None);
        this.UsingMeasuredREUGData = false;
        // Passing null makes CustomTargetOffsetsToStorage return the 30-byte block with every byte
        // set to 10. The same setter case also writes 10 into the stored offset field.
        this.CustomTargetOffsets = null;
        this.TargetPercentage = TargetPercentage.P100;
        this.CouplerConfiguration = 0;
        this.VentConfiguration = 0;

        // Resets each program's values through its wrapper. The wrappers were created in the
        // constructor, so all eight are covered.
        foreach (InfoSpaceDataStorageProgramLevel level in this._ProgramLevelData)
        {
            level.IsAutoRelated = false;
            level.CompressionMode = 0;
            level.LFBassBoost = 0;
            level.TsgProfile = 0;
            level.IsBinauralEnvironment = false;
        }

        // A fresh array of 21 zero bytes. The setter keeps this array reference as the stored
        // value.
        this.FirstFitGainsOffsets = new byte[_FirstFitGainOffsetsLength];
        // The setter case for this key writes the constant _CustomTargetRulesStorageOffset into
        // the record.
        this.CustomTargetRulesStorageOffset = _CustomTargetRulesStorageOffset;

        this.RecdTransducer = 0;
        this.ReugTransducer = 0;
        this.RecdEntryDate = DateTimeOffset.MinValue;
        this.ReugEntryDate = DateTimeOffset.MinValue;
        this.UseGainClamping = 2;

        this.StimulusType = (StimulusTypes)1;
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Wraps the record's version byte. ResetToDefault sets it through here, while IsValid reads
    /// the field directly.
    /// </summary>
    private byte Version
    {
        get
        {
            return this._Data.Version;
        }
        set
        {
            this._Data.Version = value;
        }
    }
    #endregion

    #region IInfoSpaceDataStorage Members

    /// <summary>
    /// A version above zero counts as valid. After ResetToDefault the version is 0, so the
    /// Audiogram getter skips rebuilding and returns the cached object as it is.
    /// </summary>
    public bool IsValid
    {
        get
        {
            return this._Data.Version > 0;
        }
    }

    public DateTimeOffset FirstFitDate
    {
        get
        {
            // This is an unboxing cast from the value converted out of the UInt32 field. If the
            // lookup fails and yields null, this line throws NullReferenceException.
            return (DateTimeOffset)this.GetInfoSpaceValue(InfoSpaceParameterTypes.FirstFitDate);
        }
        set
        {
        }
    }

    public FittingRuleTypes FittingRuleBase
    {
        get
        {
            // Enum properties read through Convert.ToInt32 because the field comes back boxed as a
            // byte or sbyte, and an unboxing cast needs the exact stored type. A null from a
            // failed lookup becomes 0 here instead of throwing.
            return (FittingRuleTypes)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleBase));
        }
        set
        {
            // The setter converts the enum with Convert.ToByte. A value outside 0..255 throws
            // OverflowException, which SetInfoSpaceValue logs, and the field keeps its old value.
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleBase, value);
        }
    }

    public Int16 FittingRuleCustom
    {
        get
        {
            // Unlike the enum properties, this is a direct unboxing cast. It works only while the
            // field comes back boxed as Int16, and a null from a failed lookup throws
            // NullReferenceException.
            return (Int16)this.GetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleCustom);
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleCustom, value);
        }
    }

    public FittingDepth FittingRuleDepth
    {
        get
        {
            return (FittingDepth)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleDepth));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleDepth, value);
        }
    }

    public NAL_Gender FittingRuleGender
    {
        get
        {
            return (NAL_Gender)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleGender));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleGender, value);
        }
    }

    public byte FittingRuleClientType
    {
        get
        {
            // A direct unbox to byte, matching the byte that Convert.ToByte stored.
            return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleClientType);
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleClientType, value);
        }
    }

    public AidQuantities FittingRuleTypeFitting
    {
        get
        {
            return (AidQuantities)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleTypeFitting));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleTypeFitting, value);
        }
    }

    public Limits FittingRuleTypeLimits
    {
        get
        {
            return (Limits)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleTypeLimits));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleTypeLimits, value);
        }
    }

    public MicPositions FittingRuleTypeMicDirection
    {
        get
        {
            return (MicPositions)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleTypeMicDirection));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleTypeMicDirection, value);
        }
    }

    public Orientations FittingRuleTypeOrientation
    {
        get
        {
            return (Orientations)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleTypeOrientation));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleTypeOrientation, value);
        }
    }

    public byte FittingRuleTypeChannel
    {
        get
        {
            return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleTypeChannel);
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleTypeChannel, value);
        }
    }

    public Int16 FittingRuleAgeinMonths
    {
        get
        {
            // Convert.ToInt16 accepts any integer type the field holds, so this read does not
            // depend on the stored type being exactly Int16.
            return Convert.ToInt16(this.GetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleAgeinMonths));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.FittingRuleAgeinMonths, value);
        }
    }

    public PowerBands PowerBands
    {
        get
        {
            // PowerBands is stored as an sbyte, so only enum values from -128 to 127 can be
            // written.
            return (PowerBands)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.PowerBands));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.PowerBands, value);
        }
    }

    public NAL_Language NAL_LanguageOptions
    {
        get
        {
            // The parameter key is NL2LanguageOptions, although the property is named
            // NAL_LanguageOptions.
            return (NAL_Language)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.NL2LanguageOptions));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.NL2LanguageOptions, value);
        }
    }

    public MeasurementMethod AudiogramMeasurementMethod
    {
        get
        {
            return (MeasurementMethod)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.AudiogramMeasurementMethod));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.AudiogramMeasurementMethod, value);
        }
    }

    public AudiometricMeasurement AudiogramMeasuredIn
    {
        get
        {
            return (AudiometricMeasurement)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.AudiogramMeasuredIn));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.AudiogramMeasuredIn, value);
        }
    }

    public Transducer AudiogramTransducer
    {
        get
        {
            return (Transducer)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.AudiogramTransducer));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.AudiogramTransducer, value);
        }
    }

    /// <summary>
    /// Stored as byte 1 or 0. Any nonzero byte reads as true, so a record holding 2 reads true and
    /// is written back as 1 on the next set.
    /// </summary>
    public bool SatisfyEnabled
    {
        get
        {
            return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.SatisfyEnabled) > 0;
        }
        set
        {
            if (value)
            {
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.SatisfyEnabled, (byte)1);
            }
            else
            {
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.SatisfyEnabled, (byte)0);
            }
        }
    }

    public Int16 SatisfyPerDay
    {
        get
        {
            // SetInfoSpaceValue stores this Int16 with Convert.ToByte, so only 0 to 255 survive.
            // For example, 300 or -1 throws OverflowException, which is logged and leaves the old
            // value in place.
            return Convert.ToInt16(this.GetInfoSpaceValue(InfoSpaceParameterTypes.SatisfyPerDay));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.SatisfyPerDay, value);
        }
    }

    public Int16 SatisfyDuration
    {
        get
        {
            // Stored as a full Int16, unlike SatisfyPerDay.
            return Convert.ToInt16(this.GetInfoSpaceValue(InfoSpaceParameterTypes.SatisfyDuration));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.SatisfyDuration, value);
        }
    }

    public byte SatisfyDirection
    {
        get
        {
            return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.SatisfyDirection);
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.SatisfyDirection, value);
        }
    }

    public Int16 SatisfyGainPercentage
    {
        get
        {
            return Convert.ToInt16(this.GetInfoSpaceValue(InfoSpaceParameterTypes.SatisfyGainPercentage));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.SatisfyGainPercentage, value);
        }
    }

    /// <summary>
    /// Same 1/0 byte encoding as SatisfyEnabled; any nonzero stored byte reads true.
    /// </summary>
    public bool SpeechInNoiseEnabled
    {
        get
        {
            return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.SpeechInNoiseEnabled) > 0;
        }
        set
        {
            if (value)
            {
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.SpeechInNoiseEnabled, (byte)1);
            }
            else
            {
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.SpeechInNoiseEnabled, (byte)0);
            }
        }
    }

    /// <summary>
    /// Same 1/0 byte encoding as SatisfyEnabled.
    /// </summary>
    public bool CrosBiCrosEnabled
    {
        get
        {
            return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.CrosBiCrosEnabled) > 0;
        }
        set
        {
            if (value)
            {
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.CrosBiCrosEnabled, (byte)1);
            }
            else
            {
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.CrosBiCrosEnabled, (byte)0);
            }
        }
    }

    public CrosBiCrosModes CrosMode
    {
        get
        {
            // CrosMode is stored as an sbyte through Convert.ToSByte, so enum values must lie
            // between -128 and 127.
            return (CrosBiCrosModes)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.CrosMode));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.CrosMode, value);
        }
    }

    public FittingTypes FittingType
    {
        get
        {
            // FittingType is also stored as an sbyte.
            return (FittingTypes)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.FittingType));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.FittingType, value);
        }
    }

    public byte ADLState
    {
        get
        {
            return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.ADLState);
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.ADLState, value);
        }
    }

    public DateTimeOffset ADLResetDate
    {
        get
        {
            // Converted from the record's UInt32 date field through ToDateTimeOffset.
            return (DateTimeOffset)this.GetInfoSpaceValue(InfoSpaceParameterTypes.ADLResetDate);
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.ADLResetDate, value);
        }
    }

    public Int16 PinCode
    {
        get
        {
            // A direct unbox to Int16, matching the Convert.ToInt16 used when storing.
            return (Int16)this.GetInfoSpaceValue(InfoSpaceParameterTypes.PinCode);
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.PinCode, value);
        }
    }

    public byte PinCodePeriod
    {
        get
        {
            return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.PinCodePeriod);
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.PinCodePeriod, value);
        }
    }

    public DateTimeOffset PinCodeTrialSavedDate
    {
        get
        {
            return (DateTimeOffset)this.GetInfoSpaceValue(InfoSpaceParameterTypes.PinCodeTrialSavedDate);
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.PinCodeTrialSavedDate, value);
        }
    }

    public sbyte LockCount
    {
        get
        {
            // A direct unbox to sbyte. The -1 written by ResetToDefault reads back as -1.
            return (sbyte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.LockCount);
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.LockCount, value);
        }
    }

    public byte BinauralCorrection
    {
        get
        {
            return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.BinauralCorrection);
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.BinauralCorrection, value);
        }
    }

    public Int16 SpeechTestReSult
    {
        get
        {
            return (Int16)this.GetInfoSpaceValue(InfoSpaceParameterTypes.SpeechTestReSult);
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.SpeechTestReSult, value);
        }
    }

    /// <summary>
    /// The field holds a whole Int16 with 0x7FFF (32767) reserved for "no value". Reading 32767
    /// gives NaN, and any other value is widened to double.
    /// </summary>
    public double SNR
    {
        get
        {
            Int16 v = (Int16)this.GetInfoSpaceValue(InfoSpaceParameterTypes.SNR);

            // A measured value of exactly 32767 cannot be told apart from the sentinel, so it also
            // reads back as NaN.
            if (v == 0x7FFF)
            {
                return double.NaN;
            }
            else
            {
                return v;
            }
        }

        set
        {
            Int16 v = 0x7FFF;
            if (!double.IsNaN(value))
            {
                // The cast truncates toward zero. For example, 12.7 is stored as 12 and -3.9 as
                // -3, so fractions are lost on every write.
                v = (Int16)value;
            }

            this.SetInfoSpaceValue(InfoSpaceParameterTypes.SNR, v);
        }
    }

    /// <summary>
    /// Uses the same sentinel and truncation as SNR: 0x7FFF means NaN, and a value such as 45.6 is
    /// stored as 45.
    /// </summary>
    public double WRS
    {
        get
        {
            Int16 v = (Int16)this.GetInfoSpaceValue(InfoSpaceParameterTypes.WRS);

            if (v == 0x7FFF)
            {
                return double.NaN;
            }
            else
            {
                return v;
            }
        }

        set
        {
            Int16 v = 0x7FFF;

            if (!double.IsNaN(value))
            {
                v = (Int16)value;
            }

            this.SetInfoSpaceValue(InfoSpaceParameterTypes.WRS, v);
        }
    }

    public byte CircuitType
    {
        get
        {
            return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.CircuitType);
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.CircuitType, value);
        }
    }

    public ExperienceLevels HiExperienceLevel
    {
        get
        {
            // Read through Convert.ToInt32 like the other enum properties; the value is stored as
            // a byte.
            return (ExperienceLevels)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.HiExperienceLevel));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.HiExperienceLevel, value);
        }
    }

    public byte UserExpLevel
    {
        get
        {
            return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.UserExpLevel);
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.UserExpLevel, value);
        }
    }

    public ClientTypeFittingMode ClientFittingMode
    {
        get
        {
            return (ClientTypeFittingMode)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.ClientFittingMode));
        }
        set
        {
            this.SetInfoSpaceValue(InfoSpaceParameterTypes.ClientFittingMode, value);
        }
    }
    
    /// <summary>
    /// While IsValid holds, each read rebuilds the cached audiogram from the record and overwrites
    /// the curves, date and in-situ flag on the same object. A caller still holding an object
    /// returned earlier therefore sees those values replaced. When Version is 0, the record is not
    /// read at all.
    /// </summary>
    public IAudiogram Audiogram
    {
        get
        {
            if (this.IsValid == true)
            {
                // The object is created lazily for this ear and then reused across reads.
                if (this._Audiogram == null)
                {
                    this._Audiogram = new Audiogram(this.Side);
                }

                // The creation time and its offset are stored in two separate fields. The offset
                // byte is decoded with DecodeOffsetFromByte before the date is read.
                byte v = (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.AudiogramCreationDateOffset);
                TimeSpan offset = DateTimeOffsetExtension.DecodeOffsetFromByte(v);
                // The stored UTC date is shifted by the decoded offset, which gives the local
                // wall-clock time the audiogram was made.
                DateTime d = ((DateTimeOffset)this.GetInfoSpaceValue(InfoSpaceParameterTypes.AudiogramCreationDate)).DateTime.Add(offset);
                this._Audiogram.CreationDate = d;

                // Any nonzero byte means the audiogram uses in-situ curves.
                this._Audiogram.UsingInSituCurves = (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.AudiogramIsUsingInsitu) > 0;

                // Each lookup decodes a new AudiogramCurve from the stored bytes, tagged with its
                // curve type.
                AudiogramCurve ac = (AudiogramCurve)this.GetInfoSpaceValue(InfoSpaceParameterTypes.AirConduction);
                AudiogramCurve insitu_ac = (AudiogramCurve)this.GetInfoSpaceValue(InfoSpaceParameterTypes.InsituAirConduction);

                // The two air-conduction curves go in through setter methods. The bone, comfort
                // and uncomfortable-level curves are assigned as properties.
                this._Audiogram.SetConventionalACCurve(ac);
                this._Audiogram.SetInSituACCurve(insitu_ac);
                this._Audiogram.BoneConduction = (AudiogramCurve)this.GetInfoSpaceValue(InfoSpaceParameterTypes.BoneConduction);
                this._Audiogram.MostComfortable = (AudiogramCurve)this.GetInfoSpaceValue(InfoSpaceParameterTypes.MostComfortableLevel);                
                this._Audiogram.UnComfortableLevel = (AudiogramCurve)this.GetInfoSpaceValue(InfoSpaceParameterTypes.UncomfortableLevel);
                this._Audiogram.InsituUnComfortableLevel = (AudiogramCurve)this.GetInfoSpaceValue(InfoSpaceParameterTypes.InsituUncomfortableLevel);
            }

            return this._Audiogram;
        }
        set
        {
            // Only an Audiogram instance gets through the cast. Null, or any other IAudiogram
            // implementation, leaves _Audiogram null and writes nothing to the record.
            this._Audiogram = value as Audiogram;
            if (this._Audiogram != null)
            {
                // The audiogram holds its local creation time; the unset date stays unset.
                DateTimeOffset creationDate = this._Audiogram.CreationDate == DateTime.MinValue ? DateTimeOffset.MinValue : new DateTimeOffset(this._Audiogram.CreationDate);
                // The date is written before its offset; both come from the same creationDate
                // value. new DateTimeOffset(DateTime) takes offset zero for a UTC DateTime and the
                // local zone's offset otherwise. For example, a local time in a +02:00 zone stores
                // an offset of 02:00, and the MinValue case stores zero.
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.AudiogramCreationDate, creationDate);
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.AudiogramCreationDateOffset, creationDate.Offset);

                // Conventional and in-situ curves are each read through their own getter methods
                // and stored under separate keys.
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.AirConduction, this._Audiogram.GetConventionalACCurve());
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.BoneConduction, this._Audiogram.BoneConduction);
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.MostComfortableLevel, this._Audiogram.MostComfortable);
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.UncomfortableLevel, this._Audiogram.GetConventionalLDLCurve());
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.InsituAirConduction, this._Audiogram.GetInSituACCurve());
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.InsituUncomfortableLevel, this._Audiogram.GetInSituLDLCurve());

                // The in-situ flag is stored as 1 or 0, which the getter reads back as nonzero
                // versus zero.
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.AudiogramIsUsingInsitu, this._Audiogram.UsingInSituCurves ? (byte)1 : (byte)0);
            }
        }
    }

    public DomainCurve RECD
    {
        // Each read decodes a new DomainCurve from the stored bytes, so two reads return two
        // different objects.
        get { return (DomainCurve)this.GetInfoSpaceValue(InfoSpaceParameterTypes.RECD); }
        set { this.SetInfoSpaceValue(InfoSpaceParameterTypes.RECD, value); }
    }

    public bool UsingMeasuredRECDData
    {
        // Same 1/0 byte encoding as the other flags.
        get { return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.UsingMeasuredRECDData) > 0; }
        set {
            if (value)
            {
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.UsingMeasuredRECDData, (byte)1);
            }
            else
            {
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.UsingMeasuredRECDData, (byte)0);
            }
        }
    }

    public DomainCurve REUG
    {
        get { return (DomainCurve)this.GetInfoSpaceValue(InfoSpaceParameterTypes.REUG); }
        set { this.SetInfoSpaceValue(InfoSpaceParameterTypes.REUG, value); }
    }

    public bool UsingMeasuredREUGData
    {
        get { return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.UsingMeasuredREUGData) > 0; }
        set {
            if (value)
            {
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.UsingMeasuredREUGData, (byte)1);
            }
            else
            {
                this.SetInfoSpaceValue(InfoSpaceParameterTypes.UsingMeasuredREUGData, (byte)0);
            }
        }
    }

    public CurveCollection CustomTargetOffsets
    {
        // Reading decodes the 30-byte block into three curves, and writing encodes them back; see
        // CustomTargetOffsetsFromStorage and CustomTargetOffsetsToStorage.
        get { return (CurveCollection)this.GetInfoSpaceValue(InfoSpaceParameterTypes.CustomTargetOffsets); }
        set { this.SetInfoSpaceValue(InfoSpaceParameterTypes.CustomTargetOffsets, value); }
    }

    public TargetPercentage TargetPercentage
    {
        // Read through Convert.ToInt32 from the stored byte.
        get { return (TargetPercentage)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.TargetPercentage)); }
        set { this.SetInfoSpaceValue(InfoSpaceParameterTypes.TargetPercentage, value); }
    }

    public CouplerTypes CouplerConfiguration
    {
        // The parameter key is CouplerConfig, although the property is named CouplerConfiguration.
        get { return (CouplerTypes)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.CouplerConfig)); }
        set { this.SetInfoSpaceValue(InfoSpaceParameterTypes.CouplerConfig, value); }
    }

    public byte VentConfiguration
    {
        get { return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.VentConfig); }
        set { this.SetInfoSpaceValue(InfoSpaceParameterTypes.VentConfig, value); }
    }

    #region First fit

    public byte[] FirstFitGainsOffsets
    {
        // Returns the stored array itself. Changing its bytes changes the record directly, without
        // going through the setter.
        get { return (byte[])this.GetInfoSpaceValue(InfoSpaceParameterTypes.FirstFitGainOffsets); }
        set { this.SetInfoSpaceValue(InfoSpaceParameterTypes.FirstFitGainOffsets, value); }
    }

    public byte CustomTargetRulesStorageOffset
    {
        // The stored value is what CustomTargetOffsetsFromStorage subtracts from each decoded
        // intensity. A stored 0 turns that subtraction off.
        get { return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.CustomTargetRulesStorageOffset); }
        set { this.SetInfoSpaceValue(InfoSpaceParameterTypes.CustomTargetRulesStorageOffset, value); }
    }

    public byte RecdTransducer
    {
        get { return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.RecdTransducer); }
        set { this.SetInfoSpaceValue(InfoSpaceParameterTypes.RecdTransducer, value); }
    }

    public byte ReugTransducer
    {
        get { return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.ReugTransducer); }
        set { this.SetInfoSpaceValue(InfoSpaceParameterTypes.ReugTransducer, value); }
    }

    public DateTimeOffset RecdEntryDate
    {
        // Both entry dates are stored as UInt32 values and converted with ToDateTimeOffset on
        // read.
        get { return (DateTimeOffset)this.GetInfoSpaceValue(InfoSpaceParameterTypes.RecdEntryDate); }
        set { this.SetInfoSpaceValue(InfoSpaceParameterTypes.RecdEntryDate, value); }
    }

    public DateTimeOffset ReugEntryDate
    {
        get { return (DateTimeOffset)this.GetInfoSpaceValue(InfoSpaceParameterTypes.ReugEntryDate); }
        set { this.SetInfoSpaceValue(InfoSpaceParameterTypes.ReugEntryDate, value); }
    }

    public byte UseGainClamping
    {
        get { return (byte)this.GetInfoSpaceValue(InfoSpaceParameterTypes.UseGainClamping); }
        set { this.SetInfoSpaceValue(InfoSpaceParameterTypes.UseGainClamping, value); }
    }

    public StimulusTypes StimulusType
    {
        get { return (StimulusTypes)Convert.ToInt32(this.GetInfoSpaceValue(InfoSpaceParameterTypes.StimulusType)); }
        set { this.SetInfoSpaceValue(InfoSpaceParameterTypes.StimulusType, value); }
    }

    #endregion

    public IInfoSpaceDataStorageProgramLevel GetProgramLevelStorage(int index)
    {
        // Returns the first level whose Index matches. The constructor creates indices 1 to 8, so
        // any other index yields null.
        return this._ProgramLevelData.FirstOrDefault(d => d.Index == index);
    }

    #endregion
    #region Internal InfoSpace setters/getters
    /// <summary>
    /// Set the InfoSpace values. See ParameterList for the exact type to cast <paramref name="value"/> to.
    /// </summary>
    /// <param name="types"></param>
    /// <param name="value"></param>
    internal void SetInfoSpaceValue(InfoSpaceParameterTypes types, object value)
    {
        try
        {
            switch (types)
            {
                #region Version
                case InfoSpaceParameterTypes.Version:
                    this._Data.Version = Convert.ToByte(value);
                    break;
                #endregion
                #region FittingRule
                case InfoSpaceParameterTypes.FirstFitDate:
                    // value must be a boxed DateTimeOffset, because unboxing needs the exact type.
                    // A boxed DateTime throws InvalidCastException, which is logged.
                    this._Data.FirstFitDate = ((DateTimeOffset)value).ToUInt32();
                    break;
                case InfoSpaceParameterTypes.FittingRuleBase:
                    // Convert.ToByte goes through the enum's IConvertible implementation. For
                    // example, an enum value of 3 is stored as byte 3.
                    this._Data.FittingRuleBase = Convert.ToByte(value);
                    break;
                case InfoSpaceParameterTypes.FittingRuleCustom:
                    this._Data.FittingRuleCustom = Convert.ToInt16(value);
                    break;
                case InfoSpaceParameterTypes.FittingRuleDepth:
                    this._Data.FittingRuleDepth = Convert.ToByte(value);
                    break;
                case InfoSpaceParameterTypes.FittingRuleGender:
                    this._Data.FittingRuleGender = Convert.ToByte(value);
                    break;
                case InfoSpaceParameterTypes.FittingRuleClientType:
                    this._Data.FittingRuleClientType = Convert.ToByte(value);
                    break;
                case InfoSpaceParameterTypes.FittingRuleTypeFitting:
                    this._Data.FittingRuleTypeFitting = Convert.ToByte(value);
                    break;
                case InfoSpaceParameterTypes.FittingRuleTypeLimits:
                    this._Data.FittingRuleTypeLimits = Convert.ToByte(value);
                    break;
                case InfoSpaceParameterTypes.FittingRuleTypeMicDirection:
                    this._Data.FittingRuleTypeMicDirection = Convert.ToByte(value);
                    break;
                case InfoSpaceParameterTypes.FittingRuleTypeOrientation:
                    this._Data.FittingRuleTypeOrientation = Convert.ToByte(value);
                    break;
                case InfoSpaceParameterTypes.FittingRuleTypeChannel:
                    this._Data.FittingRuleTypeChannel = Convert.ToByte(value);
                    break;
                case InfoSpaceParameterTypes.FittingRuleAgeinMonths:
                    this._Data.FittingRuleAgeinMonths = Convert.ToInt16(value);
                    break;
                #endregion
                #region FittingOptions
                case InfoSpaceParameterTypes.PowerBands:
                    // Convert.ToSByte lets -1 through, which is the PowerBands default written by
                    // ResetToDefault.
                    this._Data.PowerBands = Convert.ToSByte(value);
                    break;
                case InfoSpaceParameterTypes.NL2LanguageOptions:
                    this._Data.NL2LanguageOptions = Convert.ToByte(value);
                    break;
                #endregion
                #region Audiogram
                case InfoSpaceParameterTypes.AudiogramMeasurementMethod:
                    this._Data.AudiogramMeasurementMethod = Convert.ToSByte(value);
                    break;
                case InfoSpaceParameterTypes.AudiogramMeasuredIn:
                    this._Data.AudiogramMeasuredIn = Convert.ToSByte(value);
                    break;
                case InfoSpaceParameterTypes.AudiogramTransducer:
                    this._Data.AudiogramTransducer = Convert.ToSByte(value);
                    break;
                #endregion
                #region Satisfy
                case InfoSpaceParameterTypes.SatisfyPerDay:
                    // The Int16 property is narrowed to a byte here.
                    this._Data.SatisfyPerDay = Convert.ToByte(value);
                    break;
                #endregion
                #region CrosBiCros
                case InfoSpaceParameterTypes.CrosBiCrosEnabled:
                    this._Data.CrosBiCrosEnabled = Convert.ToByte(value);
                    break;
                case InfoSpaceParameterTypes.CrosMode:
                    this._Data.CrosMode = Convert.ToSByte(value);
                    break;
                #endregion
                #region Satisfy
                case InfoSpaceParameterTypes.SatisfyDuration:
                    this._Data.SatisfyDuration = Convert.ToInt16(value);
                    break;
                case InfoSpaceParameterTypes.SatisfyDirection:
                    this._Data.SatisfyDirection = Convert.ToByte(value);
                    break;
                case InfoSpaceParameterTypes.SatisfyGainPercentage:
                    this._Data.SatisfyGainPercentage = Convert.ToInt16(value);
                    break;
                #endregion
                #region ADLState
                case InfoSpaceParameterTypes.ADLState:
                    this._Data.ADLState = Convert.ToByte(value);
                    break;
                #endregion
                #region PinCode
                case InfoSpaceParameterTypes.PinCode:
                    this._Data.PinCode = Convert.ToInt16(value);
                    break;
                case InfoSpaceParameterTypes.PinCodePeriod:
                    this._Data.PinCodePeriod = Convert.ToByte(value);
                    break;
                #endregion
                #region BinauralCorrection
                case InfoSpaceParameterTypes.BinauralCorrection:
                    this._Data.BinauralCorrection = Convert.ToByte(value);
                    break;
                #endregion
                #region UserExpLevel
                case InfoSpaceParameterTypes.UserExpLevel:
                    this._Data.UserExpLevel = Convert.ToByte(value);
                    break;
                #endregion
                #region SpeechtestResult
                case InfoSpaceParameterTypes.SpeechTestReSult:
                    this._Data.SpeechTestReSult = Convert.ToInt16(value);
                    break;
                #endregion
                #region SNR WRS
                case InfoSpaceParameterTypes.SNR:
                    this._Data.SNR = Convert.ToInt16(value);
                    break;
                case InfoSpaceParameterTypes.WRS:
                    this._Data.WRS = Convert.ToInt16(value);
                    break;
                #endregion
                #region ADLResetDate
                case InfoSpaceParameterTypes.ADLResetDate:
                    this._Data.ADLResetDate = ((DateTimeOffset)value).ToUInt32();
                    break;
                #endregion
                #region CircuitType
                case InfoSpaceParameterTypes.CircuitType:
                    this._Data.CircuitType = Convert.ToByte(value);
                    break;
                #endregion
                #region Experience
                case InfoSpaceParameterTypes.HiExperienceLevel:
                    this._Data.HiExperienceLevel = Convert.ToByte(value);
                    break;
                #endregion
                #region ClientFittingMode
                case InfoSpaceParameterTypes.ClientFittingMode:
                    this._Data.ClientFittingMode = Convert.ToByte(value);
                    break;
                #endregion
                #region AudiogramData
                case InfoSpaceParameterTypes.SatisfyEnabled:
                    this._Data.SatisfyEnabled = Convert.ToByte(value);
                    break;
                case InfoSpaceParameterTypes.AudiogramCreationDate:
                    this._Data.AudiogramCreationDate = ((DateTimeOffset)value).ToUInt32();
                    break;
                case InfoSpaceParameterTypes.AudiogramCreationDateOffset:
                    // The offset is packed into one byte by EncodeOffsetAsByte, which the
                    // Audiogram getter reverses with DecodeOffsetFromByte.
                    this._Data.AudiogramCreationDateOffset = ((TimeSpan)value).EncodeOffsetAsByte();
                    break;
                case InfoSpaceParameterTypes.AirConduction:
                    // A null curve throws NullReferenceException on this call. The exception is
                    // logged and the stored bytes stay unchanged.
                    this._Data.AirConduction = ((AudiogramCurve)value).GetBytesForStorage();
                    break;
                case InfoSpaceParameterTypes.BoneConduction:
                    this._Data.BoneConduction = ((AudiogramCurve)value).GetBytesForStorage();
                    break;
                case InfoSpaceParameterTypes.MostComfortableLevel:
                    this._Data.MostComfortableLevel = ((AudiogramCurve)value).GetBytesForStorage();
                    break;
                case InfoSpaceParameterTypes.UncomfortableLevel:
                    this._Data.UncomfortableLevel = ((AudiogramCurve)value).GetBytesForStorage();
                    break;
                case InfoSpaceParameterTypes.InsituAirConduction:
                    this._Data.InsituAirConduction = ((AudiogramCurve)value).GetBytesForStorage();
                    break;
                case InfoSpaceParameterTypes.InsituUncomfortableLevel:
                    this._Data.InsituUncomfortableLevel = ((AudiogramCurve)value).GetBytesForStorage();
                    break;
                case InfoSpaceParameterTypes.AudiogramIsUsingInsitu:
                    this._Data.AudiogramIsUsingInsitu = Convert.ToByte(value);
                    break;
                #endregion
                #region RECD
                case InfoSpaceParameterTypes.RECD:
                    this._Data.RECD = ((DomainCurve)value).GetBytesForStorage();
                    break;
                case InfoSpaceParameterTypes.UsingMeasuredRECDData:
                    this._Data.UsingMeasuredRECDData = Convert.ToByte(value);
                    break;
                #endregion
                #region REUG
                case InfoSpaceParameterTypes.REUG:
                    this._Data.REUG = ((DomainCurve)value).GetBytesForStorage();
                    break;
                case InfoSpaceParameterTypes.UsingMeasuredREUGData:
                    this._Data.UsingMeasuredREUGData = Convert.ToByte(value);
                    break;
                #endregion
                #region CustomTargetOffset
                case InfoSpaceParameterTypes.CustomTargetOffsets:
                    // The stored offset field is reset to the constant before encoding, so a later
                    // read subtracts the same bias that the encoder added.
                    this._Data.CustomTargetRulesStorageOffset = _CustomTargetRulesStorageOffset;
                    this._Data.CustomTargetOffsets = CustomTargetOffsetsToStorage((CurveCollection)value);
                    break;
                #endregion
                #region TargetPercentage
                case InfoSpaceParameterTypes.TargetPercentage:
                    this._Data.TargetPercentage = Convert.ToByte(value);
                    break;
                #endregion
                case InfoSpaceParameterTypes.CouplerConfig:
                    this._Data.CouplerConfig = Convert.ToByte(value);
                    break;
            case InfoSpaceParameterTypes.VentConfig:
                    this._Data.VentConfig = Convert.ToByte(value);
                    break;

            #region First Fit
            case InfoSpaceParameterTypes.FirstFitGainOffsets:
                    // Allocates 21 zero bytes when the record has no array yet. A non-null value
                    // then replaces the reference without copying, and a null value keeps the
                    // existing or newly allocated array. For example, setting null on a fresh
                    // record leaves 21 zeros.
                    if (this._Data.FirstFitGainOffsets == null) this._Data.FirstFitGainOffsets = new byte[_FirstFitGainOffsetsLength];

                if (value != null)
                {
                    this._Data.FirstFitGainOffsets = (byte[])value;
                }
                break;
            case InfoSpaceParameterTypes.CustomTargetRulesStorageOffset:
                this._Data.CustomTargetRulesStorageOffset = _CustomTargetRulesStorageOffset;
                break;
            case InfoSpaceParameterTypes.PinCodeTrialSavedDate:
                this._Data.PinCodeTrialSavedDate = ((DateTimeOffset)value).ToUInt32();
                break;
            case InfoSpaceParameterTypes.LockCount:
                // Stored as sbyte. For example, -1 is kept as is, while 200 throws
                // OverflowException and is logged.
                this._Data.LockCount = Convert.ToSByte(value);
                break;
            case InfoSpaceParameterTypes.RecdTransducer:
                this._Data.RecdTransducer = Convert.ToByte(value);
                break;
            case InfoSpaceParameterTypes.ReugTransducer:
                this._Data.ReugTransducer = Convert.ToByte(value);
                break;
            case InfoSpaceParameterTypes.RecdEntryDate:
                this._Data.RecdEntryDate = ((DateTimeOffset)value).ToUInt32();
                break;
            case InfoSpaceParameterTypes.ReugEntryDate:
                this._Data.ReugEntryDate = ((DateTimeOffset)value).ToUInt32();
                break;
            case InfoSpaceParameterTypes.UseGainClamping:
                this._Data.UseGainClamping = Convert.ToByte(value);
                break;
            case InfoSpaceParameterTypes.StimulusType:
                this._Data.StimulusType = Convert.ToByte(value); 
                break;
            case InfoSpaceParameterTypes.FittingType:
                    this._Data.FittingType = Convert.ToSByte(value);
                break;
                #endregion

                #region Hyperion
                case InfoSpaceParameterTypes.SpeechInNoiseEnabled:
                    this._Data.SpeechInNoiseEnabled = Convert.ToByte(value);
                    break;
            #endregion
            default:
                    // This exception is caught by the handler below, so an unknown key only
                    // produces a log entry.
                    throw new ArgumentException("Unknown parametertype in SetInfoSpaceEnumParameterValue: " + types.ToString());
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, so the caller gets no sign that the value was
            // not stored.
            CyveZoLogger.Instance.LogException(ex);
        }
    }

    /// <summary>
    /// Set the InfoSpace values. See ParameterList for the exact type to cast <paramref name="value"/> to.
    /// </summary>
    /// <param name="types"></param>
    /// <param name="programIndex"></param>
    /// <param name="value"></param>
    internal void SetInfoSpaceValue(InfoSpaceParameterTypes types, int programIndex, object value)
    {
        // programIndex is used as given: as a bit position in the flag fields and as a direct
        // index into the 8-byte arrays. No range check happens before that use.
        try
        {
            switch (types)
            {
                #region IsAutoRelated
                case InfoSpaceParameterTypes.IsAutoRelated:
                    // Updates the flag for programIndex inside one shared field through
                    // SetBitValue. value must be a boxed Boolean for the cast to succeed.
                    this._Data.IsAutoRelated = DeviceAccessLayerExtensions.SetBitValue(this._Data.IsAutoRelated, programIndex, (Boolean)value);
                    break;
                #endregion
                #region ProgramLevelData
                case InfoSpaceParameterTypes.CompressionMode:
                    // The array is allocated as 8 bytes the first time it is needed. Indices 0 to
                    // 7 are valid, and 8 throws IndexOutOfRangeException, which is logged with
                    // nothing stored.
                    if (this._Data.CompressionMode == null) this._Data.CompressionMode = new byte[8];
                    this._Data.CompressionMode[programIndex] = Convert.ToByte(value);
                    break;
                case InfoSpaceParameterTypes.LFBassBoost:
                    if (this._Data.LFBassBoost == null) this._Data.LFBassBoost = new byte[8];
                    this._Data.LFBassBoost[programIndex] = Convert.ToByte(value);
                    break;
                case InfoSpaceParameterTypes.TsgProfile:
                    if (this._Data.TsgProfile == null) this._Data.TsgProfile = new byte[8];
                    this._Data.TsgProfile[programIndex] = Convert.ToByte(value);
                    break;
                case InfoSpaceParameterTypes.EvftEnabled:
                    // Same shared-field flag handling as IsAutoRelated.
                    this._Data.EvftEnabled = DeviceAccessLayerExtensions.SetBitValue(this._Data.EvftEnabled, programIndex, (Boolean)value);
                    break;
                #endregion
                #region IsBinauralEnvironment
                case InfoSpaceParameterTypes.IsBinauralEnvironment:
                    this._Data.IsBinauralEnvironment = DeviceAccessLayerExtensions.SetBitValue(this._Data.IsBinauralEnvironment, programIndex, (Boolean)value);
                    break;
                #endregion

                default:
                    throw new ArgumentException("Unknown parametertype in SetInfoSpaceEnumParameterValue: " + types.ToString());

            }
        }
        catch (Exception ex)
        {
            CyveZoLogger.Instance.LogException(ex);
        }
    }

    /// <summary>
    /// Get the InfoSpace values.
    /// </summary>
    /// <param name="types"></param>
    /// <returns></returns>
    internal object GetInfoSpaceValue(InfoSpaceParameterTypes types)
    {
        object value = null;
        try
        {
            switch (types)
            {
                #region Version
                case InfoSpaceParameterTypes.Version:
                    value = this._Data.Version;
                    break;
                #endregion
                #region FittingRule
                case InfoSpaceParameterTypes.FirstFitDate:
                    // The UInt32 date is converted back with ToDateTimeOffset, the inverse of the
                    // ToUInt32 used when setting.
                    value = this._Data.FirstFitDate.ToDateTimeOffset();
                    break;
                case InfoSpaceParameterTypes.FittingRuleBase:
                    value = this._Data.FittingRuleBase;
                    break;
                case InfoSpaceParameterTypes.FittingRuleCustom:
                    value = this._Data.FittingRuleCustom;
                    break;
                case InfoSpaceParameterTypes.FittingRuleDepth:
                    value = this._Data.FittingRuleDepth;
                    break;
                case InfoSpaceParameterTypes.FittingRuleGender:
                    value = this._Data.FittingRuleGender;
                    break;
                case InfoSpaceParameterTypes.FittingRuleClientType:
                    value = this._Data.FittingRuleClientType;
                    break;
                case InfoSpaceParameterTypes.FittingRuleTypeFitting:
                    value = this._Data.FittingRuleTypeFitting;
                    break;
                case InfoSpaceParameterTypes.FittingRuleTypeLimits:
                    value = this._Data.FittingRuleTypeLimits;
                    break;
                case InfoSpaceParameterTypes.FittingRuleTypeMicDirection:
                    value = this._Data.FittingRuleTypeMicDirection;
                    break;
                case InfoSpaceParameterTypes.FittingRuleTypeOrientation:
                    value = this._Data.FittingRuleTypeOrientation;
                    break;
                case InfoSpaceParameterTypes.FittingRuleTypeChannel:
                    value = this._Data.FittingRuleTypeChannel;
                    break;
                case InfoSpaceParameterTypes.FittingRuleAgeinMonths:
                    value = this._Data.FittingRuleAgeinMonths;
                    break;
                #endregion
                #region FittingOptions
                case InfoSpaceParameterTypes.PowerBands:
                    // PowerBands comes back as a boxed sbyte, which is why the property reads it
                    // through Convert.ToInt32.
                    value = this._Data.PowerBands;
                    break;
                case InfoSpaceParameterTypes.NL2LanguageOptions:
                    value = this._Data.NL2LanguageOptions;
                    break;
                #endregion
                #region Audiogram
                case InfoSpaceParameterTypes.AudiogramMeasurementMethod:
                    value = this._Data.AudiogramMeasurementMethod;
                    break;
                case InfoSpaceParameterTypes.AudiogramMeasuredIn:
                    value = this._Data.AudiogramMeasuredIn;
                    break;
                case InfoSpaceParameterTypes.AudiogramTransducer:
                    value = this._Data.AudiogramTransducer;
                    break;
                #endregion
                #region Satisfy
                case InfoSpaceParameterTypes.SatisfyPerDay:
                    value = this._Data.SatisfyPerDay;
                    break;
                case InfoSpaceParameterTypes.SatisfyDuration:
                    value = this._Data.SatisfyDuration;
                    break;
                case InfoSpaceParameterTypes.SatisfyDirection:
                    value = this._Data.SatisfyDirection;
                    break;
                case InfoSpaceParameterTypes.SatisfyGainPercentage:
                    value = this._Data.SatisfyGainPercentage;
                    break;
                #endregion
                #region CrosBiCros
                case InfoSpaceParameterTypes.CrosMode:
                    value = this._Data.CrosMode;
                    break;
                case InfoSpaceParameterTypes.CrosBiCrosEnabled: 
                    value = this._Data.CrosBiCrosEnabled;
                    break;
                #endregion
                #region ExecutiveData
                case InfoSpaceParameterTypes.FittingType:
                    value = this._Data.FittingType;
                    break;
                case InfoSpaceParameterTypes.SpeechInNoiseEnabled:
                    value = this._Data.SpeechInNoiseEnabled;
                    break;
                #endregion

                #region ADLState
                case InfoSpaceParameterTypes.ADLState:
                    value = this._Data.ADLState;
                    break;
                #endregion
                #region PinCode
                case InfoSpaceParameterTypes.PinCode:
                    value = this._Data.PinCode;
                    break;
                case InfoSpaceParameterTypes.PinCodePeriod:
                    value = this._Data.PinCodePeriod;
                    break;
                #endregion
                #region BinauralCorrection
                case InfoSpaceParameterTypes.BinauralCorrection:
                    value = this._Data.BinauralCorrection;
                    break;
                #endregion
                #region UserExpLevel
                case InfoSpaceParameterTypes.UserExpLevel:
                    value = this._Data.UserExpLevel;
                    break;
                #endregion
                #region SpeechtestResult
                case InfoSpaceParameterTypes.SpeechTestReSult:
                    value = this._Data.SpeechTestReSult;
                    break;
                #endregion
                #region SNR WRS
                case InfoSpaceParameterTypes.SNR:
                    value = this._Data.SNR;
                    break;
                case InfoSpaceParameterTypes.WRS:
                    value = this._Data.WRS;
                    break;
                #endregion
                #region ADLResetDate
                case InfoSpaceParameterTypes.ADLResetDate:
                    value = this._Data.ADLResetDate.ToDateTimeOffset();
                    break;
                #endregion
                #region CircuitType
                case InfoSpaceParameterTypes.CircuitType:
                    value = this._Data.CircuitType;
                    break;
                #endregion
                #region HiExperienceLevel
                case InfoSpaceParameterTypes.HiExperienceLevel:
                    value = this._Data.HiExperienceLevel;
                    break;
                #endregion
                #region ClientFittingMode
                case InfoSpaceParameterTypes.ClientFittingMode:
                    value = this._Data.ClientFittingMode;
                    break;
                #endregion
                #region AudiogramData
                case InfoSpaceParameterTypes.SatisfyEnabled:
                    value = this._Data.SatisfyEnabled;
                    break;
                case InfoSpaceParameterTypes.AudiogramCreationDate:
                    value = this._Data.AudiogramCreationDate.ToDateTimeOffset();
                    break;
                case InfoSpaceParameterTypes.AudiogramCreationDateOffset:
                    // Returns the raw encoded byte, not a TimeSpan; the Audiogram getter decodes
                    // it itself.
                    value = this._Data.AudiogramCreationDateOffset;
                    break;
                case InfoSpaceParameterTypes.AirConduction:
                    // Each read constructs a new AudiogramCurve from the stored bytes with the
                    // matching curve type.
                    value = new AudiogramCurve(AudiogramCurveType.AirConduction, this._Data.AirConduction);
                    break;
                case InfoSpaceParameterTypes.BoneConduction:
                    value = new AudiogramCurve(AudiogramCurveType.BoneConduction, this._Data.BoneConduction);
                    break;
                case InfoSpaceParameterTypes.MostComfortableLevel:
                    value = new AudiogramCurve(AudiogramCurveType.MostComfortable, this._Data.MostComfortableLevel);
                    break;
                case InfoSpaceParameterTypes.UncomfortableLevel:
                    value = new AudiogramCurve(AudiogramCurveType.UCL, this._Data.UncomfortableLevel);
                    break;
                case InfoSpaceParameterTypes.InsituAirConduction:
                    value = new AudiogramCurve(AudiogramCurveType.AC_insitu, this._Data.InsituAirConduction);
                    break;
                case InfoSpaceParameterTypes.InsituUncomfortableLevel:
                    value = new AudiogramCurve(AudiogramCurveType.UCL_insitu, this._Data.InsituUncomfortableLevel);
                    break;
                case InfoSpaceParameterTypes.AudiogramIsUsingInsitu:
                    value = this._Data.AudiogramIsUsingInsitu;
                    break;
                #endregion
                #region RECD
                case InfoSpaceParameterTypes.RECD:
                    // A new DomainCurve is decoded from the stored bytes on each read.
                    value = new DomainCurve(CurveType.RECD, this._Data.RECD);
                    break;
                case InfoSpaceParameterTypes.UsingMeasuredRECDData:
                    value = this._Data.UsingMeasuredRECDData;
                    break;
                #endregion
                #region REUG
                case InfoSpaceParameterTypes.REUG:
                    value = new DomainCurve(CurveType.REUG, this._Data.REUG);
                    break;
                case InfoSpaceParameterTypes.UsingMeasuredREUGData:
                    value = this._Data.UsingMeasuredREUGData;
                    break;
                #endregion
                #region CustomTargetOffset
                case InfoSpaceParameterTypes.CustomTargetOffsets:
                    // Decodes three curves from the stored 30-byte block.
                    value = this.CustomTargetOffsetsFromStorage();
                    break;
                #endregion
                #region TargetPercentage
                case InfoSpaceParameterTypes.TargetPercentage:
                    value = this._Data.TargetPercentage;
                    break;
                #endregion
                case InfoSpaceParameterTypes.CouplerConfig:
                    value = this._Data.CouplerConfig;
                    break;
                case InfoSpaceParameterTypes.VentConfig:
                    value = this._Data.VentConfig;
                    break;

            #region First fit
            case InfoSpaceParameterTypes.FirstFitGainOffsets:
                // Returns the array reference held by the record.
                value = this._Data.FirstFitGainOffsets;
                break;
            case InfoSpaceParameterTypes.CustomTargetRulesStorageOffset:
                value = this._Data.CustomTargetRulesStorageOffset;
                break;
            case InfoSpaceParameterTypes.RecdTransducer:
                value = this._Data.RecdTransducer;
                break;
            case InfoSpaceParameterTypes.ReugTransducer:
                value = this._Data.ReugTransducer;
                break;
            case InfoSpaceParameterTypes.RecdEntryDate:
                value = this._Data.RecdEntryDate.ToDateTimeOffset();
                break;
            case InfoSpaceParameterTypes.ReugEntryDate:
                value = this._Data.ReugEntryDate.ToDateTimeOffset();
                break;
            case InfoSpaceParameterTypes.PinCodeTrialSavedDate:
                value = this._Data.PinCodeTrialSavedDate.ToDateTimeOffset();
                break;
            case InfoSpaceParameterTypes.LockCount:
                value = this._Data.LockCount;
                break;
            case InfoSpaceParameterTypes.UseGainClamping:
                value = this._Data.UseGainClamping;
                break;
            case InfoSpaceParameterTypes.StimulusType:
                value = this._Data.StimulusType;
                break;
                #endregion

            default:
                    // Caught by the handler below. The method then returns null for an unknown
                    // key.
                    throw new ArgumentException("Unknown parametertype in SetInfoSpaceEnumParameterValue: " + types.ToString());
            }
        }
        catch (Exception ex)
        {
            CyveZoLogger.Instance.LogException(ex);
        }
        // Still null if the switch threw.
        return value;
    }

    /// <summary>
    /// Get the InfoSpace values.
    /// </summary>
    /// <param name="types"></param>
    /// <returns></returns>
    internal object GetInfoSpaceValue(InfoSpaceParameterTypes types, int programIndex)
    {
        object value = null;
        try
        {
            switch (types)
            {
                #region IsAutoRelated
                case InfoSpaceParameterTypes.IsAutoRelated:
                    value = this._Data.IsAutoRelated.IsBitSet(programIndex);
                    break;
                #endregion
                #region ProgramLevelData
                case InfoSpaceParameterTypes.CompressionMode:
                    // Reading allocates the missing array, so a read alone can change the field
                    // from null to eight zero bytes.
                    if (this._Data.CompressionMode == null) { this._Data.CompressionMode = new byte[8]; }
                    value = this._Data.CompressionMode[programIndex];
                    break;
                case InfoSpaceParameterTypes.LFBassBoost:
                    if (this._Data.LFBassBoost == null) { this._Data.LFBassBoost = new byte[8]; }
                    value = this._Data.LFBassBoost[programIndex];
                    break;
                case InfoSpaceParameterTypes.TsgProfile:
                    if (this._Data.TsgProfile == null) { this._Data.TsgProfile = new byte[8]; }
                    value = this._Data.TsgProfile[programIndex];
                    break;
                case InfoSpaceParameterTypes.EvftEnabled:
                    value = this._Data.EvftEnabled.IsBitSet(programIndex);
                    break;
                #endregion
                #region IsBinauralEnvironment
                case InfoSpaceParameterTypes.IsBinauralEnvironment:
                    value = this._Data.IsBinauralEnvironment.IsBitSet(programIndex);
                    break;
                #endregion


                default:
                    throw new ArgumentException("Unknown parametertype in SetInfoSpaceEnumParameterValue: " + types.ToString());
            }
        }
        catch (Exception ex)
        {
            CyveZoLogger.Instance.LogException(ex);
        }
        return value;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Decodes the 30-byte block as three 10-byte slots: bytes 0–9 for Loud, 10–19 for Medium and
    /// 20–29 for Soft. The encoder's bias is then removed from each decoded intensity.
    /// </summary>
    private CurveCollection CustomTargetOffsetsFromStorage()
    {
        // The slot length comes from the constant, not from the stored offset field.
        int offsetslength = _CustomTargetRulesStorageOffset;

        CurveCollection dcc = new CurveCollection();

        for (int i = 0; i < 3; i++)
        {
            byte[] data = new byte[offsetslength];
            // If the stored array is null or shorter than 30 bytes, Array.Copy throws.
            // GetInfoSpaceValue then logs the error and returns null.
            System.Array.Copy(this._Data.CustomTargetOffsets, i * offsetslength, data, 0, offsetslength);
            // This slot order must match CustomTargetOffsetsToStorage: 0 is Loud, 1 is Medium and
            // 2 is Soft.
            var il = i switch { 0 => InputLevel.Loud, 1 => InputLevel.Medium, _ => InputLevel.Soft };
            DomainCurve dc = new DomainCurve(CurveType.CustomTargetDomainCurve, data) { SoundInputLevel = il };
            // The bias subtracted is the stored byte, not the constant. For example, with 10
            // stored, a decoded intensity of 7 becomes -3, and with 0 stored the intensities are
            // left as decoded.
            if (this.Data.CustomTargetRulesStorageOffset != 0)
            {
                foreach (IPoint point in dc.CurvePoints)
                {
                    // NaN points are left as NaN, matching the encoder, which also skips them.
                    if (!(double.IsNaN(point.Intensity)))
                    {
                        point.Intensity -= this.Data.CustomTargetRulesStorageOffset;
                    }
                }
            }
            // The curves are added in Loud, Medium, Soft order, so the collection always holds
            // three curves.
            dcc.Add(dc);
        }

        return dcc;
    }

    /// <summary>
    /// Builds the 30-byte block that CustomTargetOffsetsFromStorage reads. Every byte starts at 10,
    /// and up to three curves are then biased by +10 and copied into their slots.
    /// </summary>
    private byte[] CustomTargetOffsetsToStorage(CurveCollection offsets)
    {
        int offsetslength = _CustomTargetRulesStorageOffset;
        int arraylength = offsetslength * 3;
        byte[] data = new byte[arraylength];
        // Fills every byte with the constant, so any slot that gets no curve keeps 10 in all of
        // its bytes.
        for (int i = 0; i < arraylength; i++) { data[i] = _CustomTargetRulesStorageOffset; }

        // Only a collection of exactly three curves is encoded. Null or any other count returns
        // the all-10 block.
        if (offsets?.Count == 3)
        {
            for (int i = 0; i < 3; i++)
            {
                // The slot order must match the decoder: Loud at 0, Medium at 10 and Soft at 20.
                var il = i switch { 0 => InputLevel.Loud, 1 => InputLevel.Medium, _ => InputLevel.Soft };
                // Looks up the curve by input level and works on the result of Clone. A missing
                // curve, a curve that is not a DomainCurve, or a null clone leaves the slot as
                // filler.
                DomainCurve dc = (offsets.GetCurveByInputLevel(il) as DomainCurve)?.Clone() as DomainCurve;
                // A curve with no points also leaves its slot as filler.
                if (dc?.CurvePoints?.Any() == true)
                {
                    foreach (IPoint point in dc.CurvePoints)
                    {
                        if (!(double.IsNaN(point.Intensity)))
                        {
                            // Adds the bias before encoding. For example, an intensity of -3
                            // becomes 7, and the decoder subtracts the stored 10 to give -3 again.
                            point.Intensity += _CustomTargetRulesStorageOffset;
                        }
                    }
                    // Only the first 10 bytes of the encoded curve are copied into the slot. An
                    // encoding shorter than 10 bytes makes Array.Copy throw, which the setter's
                    // handler logs.
                    byte[] dcd = dc.GetBytesForStorage();
                    System.Array.Copy(dcd, 0, data, i * offsetslength, offsetslength);
                }
            }
        }

        return data;
    }

    #endregion
}
