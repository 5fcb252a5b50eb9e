/*
 * Describes target curves. TargetData wraps an event type and status text around a TargetCurve. A
 * TargetCurve joins TargetConditions, which name the curve, side, device, fitting rule and hearing
 * aid, with per-frequency TargetPoint values. The curve type, hearing aid and fitting rule enums
 * supply the codes those conditions use. All the records are serializable structs with public
 * fields, so a copy gets its own TargetConditions but shares the TargetPoints sequence.
 */
using System;
using System.Collections.Generic;

namespace Privevex.IMC2.DataDefinitions
{
    /// <summary>
    /// Reserved (10) has no counterpart in TMeasurementType, so casting it across yields an unnamed
    /// value.
    /// </summary>
    public enum TCurveTypeCode : int
    {
        REUR        = 0,    // !< Real Ear Unaided Response (Free field).
        REOR        = 1,    // !< Real Ear Occluded Response.
        REAR        = 2,    // !< Real Ear Aided Response.
        REUG        = 3,    // !< Real Ear Unaided Gain (Free field, REUR - IO).
        REIG        = 4,    // !< Real Ear Insertion Gain (REAR - REUR).
        REAG        = 5,    // !< Real Ear Aided Gain (REAR - IO).
        MPO         = 6,    // !< Maximum Power Output.
        Occlusion   = 7,    // !< Real Ear Occlusion Effect (REOR - REUR).
        RECD_RER    = 8,
        RECD_CR     = 9,
        Reserved    =10,
    }

    /// <summary>
    /// BTEMini is zero, so an unset THearingAidType reads as BTEMini; Undefined is 14.
    /// </summary>
    public enum THearingAidType : int
    {
        BTEMini =0,
        ThinTubeOpen=1,
        RICMini= 2,
        RITE=3,
        MC=4,
        FullShell=5,
        BoneAnchored=6,
        SpectacleAir=7,
        SpectacleBone=8,
        ITE=9,
        BTE=10,
        ITC=11,
        MITC=12,
        Body=13,
        Undefined=14,
        Other1=15,
        Reserved=16,
    }

    /// <summary>
    /// Undefined is zero here, so an unset CalculationRule reads as Undefined.
    /// </summary>
    public enum TFittingRule : int
    {
        Undefined   = 0,
        DSLv5       = 1,
        DSLv42      = 2,
        POGO        = 3,
        POGOII      = 4,
        NAL         = 5,
        NALProf     = 6,
        NAL_NL1     = 7,
        NAL_NL2     = 8,
        Berger      = 9,
        HalfGain    =10,
        ThirdGain   =11,
        DSL         =12,
        Libby       =13,
        Byrne       =14,
        CoxMSU      =15,
        Measured    =16,
        PredDSL42   =17,
        PredDSL5    =18,
        PredNALN1   =19,
        PredNALN2   =20,
        Manual      =21,
        Other1      =22,
        Reserved    =23,
    }

    public enum TargetEventType : int
    {
        TargetValuesForMessurement  = 0,
        RequestTargetValues         = 1,
    }

    /// <summary>
    /// A default TargetData has EventType TargetValuesForMessurement, the zero member, and a null
    /// TargetCurveData.TargetPoints.
    /// </summary>
    [Serializable]
    public struct TargetData
    {
        public TargetEventType EventType;
        public string StatusText;
        public TargetCurve TargetCurveData;
    }

    [Serializable]
    public struct TargetCurve
    {
        public TargetConditions TargetConditions;
        public IEnumerable<TargetPoint> TargetPoints;
    }

    [Serializable]
    public struct TargetConditions
    {
        public int CurveIndex;
        public TSide Side;
        public TCurveTypeCode CurveTypeCode;
        public int ManufactureCode;
        public int DevTypeCode;
        public TFittingRule CalculationRule;
        public THearingAidType HearingAidType;
        /// <summary>
        /// Vent and gain details are plain strings, so their units and format are left to whoever
        /// produces and reads them.
        /// </summary>
        public string VentDiam;
        public string VentLength;
        public string ResGain;
        public TCouplerType CouplerType;
    }
}
