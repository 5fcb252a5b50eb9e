/*
 * Declares two storage contracts for fitting information: a program-level one with a few
 * per-program settings, and a device-level one holding fitting-rule choices, audiogram, RECD and
 * REUG curves, Satisfy, ADL and PIN code settings, and measurement results. Program-level storage
 * is reached through the device-level object by index, and the device-level object can be reset
 * with ResetToDefault.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using CyveZo.XPlatform.FittingRules.Interfaces;
namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces
{
    /// <summary>
    /// Holds per-program settings only; every member is a read-write property.
    /// </summary>
    public interface  IInfoSpaceDataStorageProgramLevel 
    {
        bool IsAutoRelated { get; set; }
        CurveCompressionMode CompressionMode { get; set; }
        byte LFBassBoost { get; set; }
        byte TsgProfile { get; set; }
        bool IsBinauralEnvironment { get; set; }
        bool EvftEnabled { get; set; }

    }


    public interface IInfoSpaceDataStorage
    {
        /// <summary>
        /// IsValid is the only get-only member of this interface, so callers can read it but not
        /// set it.
        /// </summary>
        bool IsValid { get; }   
        /// <summary>
        /// Five DateTimeOffset properties hold dates for first fit, ADL reset, PIN trial save and
        /// the RECD and REUG entries.
        /// </summary>
        DateTimeOffset FirstFitDate { get; set; }
        FittingRuleTypes FittingRuleBase { get; set; }
        short FittingRuleCustom { get; set; }
        FittingDepth FittingRuleDepth { get; set; }
        NAL_Gender FittingRuleGender { get; set; }
        byte FittingRuleClientType { get; set; }
        AidQuantities FittingRuleTypeFitting { get; set; }
        Limits FittingRuleTypeLimits { get; set; }
        MicPositions FittingRuleTypeMicDirection { get; set; }
        Orientations FittingRuleTypeOrientation { get; set; }
        byte FittingRuleTypeChannel { get; set; }
        short FittingRuleAgeinMonths { get; set; }
        PowerBands PowerBands { get; set; }
        NAL_Language NAL_LanguageOptions { get; set; }
        MeasurementMethod AudiogramMeasurementMethod { get; set; }
        AudiometricMeasurement AudiogramMeasuredIn { get; set; }
        Transducer AudiogramTransducer { get; set; }
        bool SatisfyEnabled { get; set; }
        short SatisfyPerDay { get; set; }
        short SatisfyDuration { get; set; }
        byte SatisfyDirection { get; set; }
        short SatisfyGainPercentage { get; set; }
        byte ADLState { get; set; }
        DateTimeOffset ADLResetDate { get; set; }
        short PinCode { get; set; }
        byte PinCodePeriod { get; set; }
        DateTimeOffset PinCodeTrialSavedDate { get; set; }
        sbyte LockCount { get; set; }
        byte BinauralCorrection { get; set; }
        byte UserExpLevel { get; set; }
        short SpeechTestReSult { get; set; }
        double SNR { get; set; }
        double WRS { get; set; }
        byte CircuitType { get; set; }
        ExperienceLevels HiExperienceLevel { get; set; }
        ClientTypeFittingMode ClientFittingMode { get; set; }
        IAudiogram Audiogram { get; set; }
        DomainCurve RECD { get; set; }
        bool UsingMeasuredRECDData { get; set; }
        DomainCurve REUG { get; set; }
        bool UsingMeasuredREUGData { get; set; }
        CurveCollection CustomTargetOffsets { get; set; }
        TargetPercentage TargetPercentage { get; set; }
        CouplerTypes CouplerConfiguration { get; set; }
        byte VentConfiguration { get; set; }
         /// <summary>
         /// These offsets are exposed as a raw byte array rather than as a curve, unlike the RECD
         /// and REUG values.
         /// </summary>
         byte[] FirstFitGainsOffsets { get; set; }
        byte RecdTransducer { get; set; }
        byte ReugTransducer { get; set; }
        DateTimeOffset RecdEntryDate { get; set; }
        DateTimeOffset ReugEntryDate { get; set; }
        byte UseGainClamping { get; set; }
        StimulusTypes StimulusType { get; set; }
        bool CrosBiCrosEnabled { get; set; }
        CrosBiCrosModes CrosMode { get; set; }
        FittingTypes FittingType { get; set; }
        bool SpeechInNoiseEnabled { get; set; }
        /// <summary>
        /// Returns the program-level storage for the given index; the signature places no bound on
        /// the index.
        /// </summary>
        IInfoSpaceDataStorageProgramLevel GetProgramLevelStorage(int index);        

        /// <summary>
        /// This is the only method besides the index lookup, and it acts on the whole device-level
        /// object.
        /// </summary>
        void ResetToDefault();
    }
}
