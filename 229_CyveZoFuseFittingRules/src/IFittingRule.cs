using System;
using System.Collections.Generic;
using CyveZo.Fuse.Common;


namespace CyveZo.Fuse.FittingRules
{
    /// <summary>
    /// Interface to fitting rules
    /// </summary>
    public interface IFittingRule
    {
        /// <summary>
        /// indicates if Bone conduction is present
        /// </summary>
        bool UseBoneConduction { get; set; }
        /// <summary>
        /// indicates if UCL is present
        /// </summary>
        bool UseUCL { get; set; }
        /// <summary>
        /// Age of the patient in months
        /// </summary>
        int AgeInMonths { get; set; }
        /// <summary>
        /// Aid Type  StandAlone, Pair or Bimodal
        /// </summary>
        AidTypes AidType { get; set; }
        /// <summary>
        /// Gain Type
        /// </summary>
        GainTypes GainType { get; set; }
        /// <summary>
        /// Target type REUG or REGG
        /// </summary>
        TargetTypes TargetType { get; set; }
        /// <summary>
        /// Experience level  Naive or Exprienced
        /// </summary>

        ExperienceLevels ExperienceLevel { get; set; }

        /// <summary>
        /// Amount of aids per client    None, One or Two.
        /// </summary>
        AidQuantities AidQuantity { get; set; }

        /// <summary>
        /// Indicates type of hearing loss.  For example: either delta, nominal, conductive, etc...
        /// </summary>
        PowerBands CurveConfig { get; set; }

        /// <summary>
        /// type of Earphone speaker hp47 or hda 200
        /// </summary>
        Transducer AudiogramTransducer { get; set; }

        /// <summary>
        /// Indicates the context where the audiometric data is measured.
        /// For 'Field', real sound field loudspeaker is used. 
        /// For 'EarPhone', phone or headphone is used.
        /// </summary>
        AudiometricMeasurement MeasuredIn { get; set; }
        /// <summary>
        /// input level of the sound source of the audiogram  55 if measured in Equivalent else 65
        /// </summary>
        List<InputLevels> InputLevel { get; set; }

        /// <summary>
        /// Speech weighted offsets Applied if base level is 65 dB.  No speech weighted is Off,_55-65-75-85_exp, _55-65-75_exp ,_55-65-75_naive, _55-65-75-85_naive
        /// </summary>
        ResponseOffset SpeechWeightedOffsets { get; set; }

        /// <summary>
        /// Gets or sets the RECD measurement data.
        /// </summary>
        RealEarMeasurementData RECD { get; set; }

        /// <summary>
        /// Gets or sets the REUG measurement data.
        /// </summary>
        RealEarMeasurementData REUG { get; set; }

        /// <summary>
        /// Gets or sets the nHL to eHL conversion curve.
        /// </summary>
        SysCurve CurvenHLToeHL { get; set; }

        /// <summary>
        /// Tubing type
        /// </summary>
        Tubings Tubing { get; set; }
        /// <summary>
        /// Vent type.  None means closed earmold.
        /// </summary>
        Vents VentType { get; set; }

        /// <summary>
        /// MicPositions to be used in the fitting calculations
        /// </summary>
        MicPositions MicPosition { get; set; }

        /// <summary>
        /// Number of channel for aid fit
        /// </summary>
        int Channels { get; set; }

        /// <summary>
        /// Limit type either BTE or ITE (or custom)
        /// </summary>
        Limits Limiting { get; set; }

        /// <summary>
        /// position of the aid mic  Top or Bottom.  
        /// </summary>
        Orientations Orientation { get; set; }

        /// <summary>
        /// Gender Male ,Feamle, Average or None.
        /// </summary>
        NAL_NL2_Gender Gender { get; set; }

        /// <summary>
        /// indicates if target are calculated with ear molds in or out.  (Speech weighted noise applied if IN)
        /// </summary>
        FittingDepth Depth { get; set; }

        /// <summary>
        /// Language option in NL2 fitting
        /// </summary>
        NL2Language LanguageOption { get; set; }

        /// <summary>
        /// Gets the targets.
        /// </summary>
        /// <value>
        /// The targets.
        /// </value>
        CurveCollection Targets { get; }



        /// <summary>
        /// Gets the mpo curve.
        /// </summary>
        /// <value>
        /// The mpo.
        /// </value>
        SysCurve MPO { get; }

        /// <summary>
        /// Gets the REAR SPL offsets.
        /// </summary>
        /// <value>
        /// The REAR offsets.
        /// </value>
        CurveCollection RearOrOSPLTargetsOffsets { get; }

        /// <summary>
        /// Gets the cuplr MPO offsets.
        /// </summary>
        /// <value>
        /// The cuplr MPO offsets.
        /// </value>
        SysCurve CouplerMPOOffsets { get; }

        /// <summary>
        /// Gets the SGM criteria curve.
        /// </summary>
        /// <value>
        /// The SMG curve.
        /// </value>
        SysCurve MSGCurveOffsets { get; }


        /// <summary>
        /// Gets or sets the percentage.
        /// </summary>
        /// <value>
        /// The percentage.
        /// </value>
        TargetPercentage Percentage { get; set; }

        /// <summary>
        /// Sets the maximum MPO of the selected device
        /// </summary>
        /// <param name="curve">Indicate the maximum MPO curve allowed</param>
        void SetDeviceMaximumMPO(SysCurve curve);

        /// <summary>
        /// Indicates if pure tone or pulsed signal is used in audiometer
        /// </summary>
        /// <param name="type">enumeration indicating pure tone or pulsed</param>
        void SetStimulusType(StimulusTypes type);

        /// <summary>
        /// Indicates the type of coupler being targeted.
        /// </summary>
        /// <param name="couplerType">Coupler type</param>
        /// <param name="forceRefresh">if true and not applicable to target type anyway, refresh custom coupler offsets.</param>
        void SetCouplerType(CouplerTypes couplerType, bool forceRefresh=false);

        /// <summary>
        /// Sets the input levels.
        /// </summary>
        /// <param name="levels">The levels.</param>
        void SetInputLevels(List<InputLevels> levels);
        /// <summary>
        /// Sets the custom rule.
        /// </summary>
        /// <param name="curveOffsets">The curve offsets.</param>
        void SetCustomRuleOffsets(CurveCollection curveOffsets);
        /// <summary>
        /// Processes the fittings rule and generate targets.
        /// </summary>
        void Process();
        /// <summary>
        /// Applies the speech weighted noise offsets.
        /// </summary>
        /// <param name="curveOffsets">The curve offsets.</param>
        void ApplySpeechWeightedNoiseOffsets(ref CurveCollection curveOffsets);

        /// <summary>
        /// Applies the coupler correction.
        /// </summary>
        /// <param name="curveToCorrect">The curve to correct.</param>
        /// <param name="deviceCorfig">The device corfig.</param>
        void ApplyCouplerCorrection(ref CurveCollection curveToCorrect, SysCurve deviceCorfig);

        /// <summary>
        /// Gets the fitting targets.
        /// </summary>
        /// <param name="compMode">The comp mode.</param>
        /// <returns></returns>
        CurveCollection GetTargets(CurveCompressionMode compMode);

        /// <summary>
        /// Converts the speech and pure tone.
        /// </summary>
        /// <param name="curveOffsets">The curve offsets.</param>
        /// <param name="powerBands">The power bands.</param>
        /// <param name="sign">The sign.</param>
        /// <returns></returns>
        CurveCollection ConvertSpeechAndPureTone(ref CurveCollection curveOffsets, PowerBands powerBands, int sign);

        /// <summary>
        /// Occurs when [target updated].
        /// </summary>
        event EventHandler TargetUpdated;

        /// <summary>
        /// Occurs when [display target updated].
        /// </summary>
        event EventHandler DisplayTargetUpdated;
    }
}
