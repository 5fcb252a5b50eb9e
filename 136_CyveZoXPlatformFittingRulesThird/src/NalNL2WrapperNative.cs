using System.Runtime.InteropServices;
using CyveZo.XPlatform.FittingRules.ThirdParty.Native.Common;
// ReSharper disable InconsistentNaming

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Native;

/// <summary>
/// P/Invoke surface over the NAL-NL2 library with the default calling convention. Array outputs are
/// filled in place through pinned arrays sized by the caller.
/// </summary>
public static class NalNl2WrapperNative
{
    /// <summary>
    /// bool marshals by default as a 4-byte Win32 BOOL.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern void test_Set_calcOnly(bool calcOnly);

    /// <summary>
    /// Major and minor versions are written through the ref parameters. The int result is the
    /// library's status.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int dllVersion(ref int major, ref int minor);

    /// <summary>
    /// Arrays are passed without lengths. The caller must size REDD to what the library writes,
    /// which here is presumably the non-9 variant.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int GetREDDindiv(double[] REDD, int defValues);

    /// <summary>
    /// The *9 variants are a separate export from the plain ones, so their array sizes can differ.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int GetREDDindiv9(double[] REDD, int defValues);


    /// <summary>
    /// Direction values are 0 to 2 and mic values are 1 to 7, as listed further down in this class.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int GetREURindiv(double[] REUR,  // Real Ear to eardrum transform
        int defValues, // Default values 1=Yes, 0= No
        int dateOfBirth, // Subjects date of birth
        int direction, // Directional microphone 0= off, 1= front, 2 = rear
        int mic); // Microphone location - 7 options similar to Real Ear values

    /// <summary>
    /// Same parameters as GetREURindiv, against the separate *9 export.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int GetREURindiv9(double[] REUR,  // Real Ear to eardrum transform
        int defValues, // Default values 1=Yes, 0= No
        int dateOfBirth, // Subjects date of birth
        int direction, // Directional microphone 0= off, 1= front, 2 = rear
        int mic); // Microphone location - 7 options similar to Real Ear values



    /// <summary>
    /// Pushes individual REDD values into library state for later calculations.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int SetREDDindiv(double[] REDD, int defValues);

    /// <summary>
    /// Same as SetREDDindiv, against the separate *9 export.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int SetREDDindiv9(double[] REDD, int defValues);

    /// <summary>
    /// Stores REUR in library state. defValues selects defaults instead of the supplied array.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int SetREURindiv(double[] REUR,  // Real Ear to eardrum transform
        int defValues, // Default values 1=Yes, 0= No
        int dateOfBirth, // Subjects date of birth
        int direction, // Directional microphone 0= off, 1= front, 2 = rear
        int mic); // Microphone location - 7 options similar to Real Ear values

    /// <summary>
    /// Same as SetREURindiv, against the separate *9 export.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int SetREURindiv9(double[] REUR,  // Real Ear to eardrum transform
        int defValues, // Default values 1=Yes, 0= No
        int dateOfBirth, // Subjects date of birth
        int direction, // Directional microphone 0= off, 1= front, 2 = rear
        int mic); // Microphone location - 7 options similar to Real Ear values



    /// <summary>
    /// Fills three caller-allocated arrays in a single call.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int ReturnValues_NL2(double[] MAF, double[] BWC, double[] ESCD);

    /// <summary>
    /// Stores an individual RECDh array for later coupler and ear-simulator results.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int SetRECDh_indiv9_NL2(double[] RECDh);

    /// <summary>
    /// Stores an individual RECDt array for later coupler and ear-simulator results.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int SetRECDt_indiv9_NL2(double[] RECDt);

    /// <summary>
    /// Option codes for aidType, tubing, vent, earpiece and coupler are listed in the block comment
    /// below.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int GetRECDt_indiv9_NL2(double[] RECDt,
        int RECDtmeasType,
        int dateOfBirth,
        int aidType,
        int tubing,
        int vent,
        int earpiece,
        int coupler,
        int fittingDepth);


    /// <summary>
    /// Same parameters as GetRECDt_indiv9_NL2, without earpiece.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int GetRECDh_indiv9_NL2(double[] RECDh,
        int RECDhmeasType,
        int dateOfBirth,
        int aidType,
        int tubing,
        int vent,
        int coupler,
        int fittingDepth);




    // Default direction (args)
    // 0 = directional microphone off 
    // 1  = directional microphone, front
    // 2 = directional microphone, rear

    // Default mic (args)
    // 1 = Omni-directional (0.318 cm)
    // 2 = Semi-directional (0.859 cm)
    // 3 = ITC (1.094 cm)
    // 4 = ITE (1.785 cm)
    // 5 = CIC (2.245 cm)
    // 6 = Front directional (0.318cm)
    // 7 = Rear directionnal (0.318 cm)

    // Default limiting (args)
    // 0 = None
    // 1 = Adults
    // 2 = Children

    // aidType (args)
    // 0 = hearing aid behind ear (BTE)
    // 1 = hearing aid in ear (ITE/ITC/CIC)

    // tubing (args)
    // 0 = 2mm tubing
    // 1 = 3mm tubing
    // 2 = other tubing

    // vent (args)
    // 0 = open mold
    // 1 = 1.2mm
    // 2 = 2.0mm 

    // earpiece
    // 0 = single mould
    // 1 = double mould impressions for sizes 30mm and under 
    // 2 = double mould impressions for sizes 31mm and over

    // coupler
    // 0 = 2cc
    // 1 = 6cc

    // calcCh (args)
    // 0 to 9


    [DllImport(Constants.NalNl2DllFile)]
    public static extern int RealEarInsertionGain_NL2(double[] REIR, // Real Ear Aided Gain output
        double[] AC, // Air Conductance thresholds
        double[] BC, // Bone Conductance thresholds
        double L, // Input Level in dB SPL
        int limiting, // 0 no limiting, 1 = adults MPO, 2 = children MPO
        int channels,// Number of channels of hearing aid amplification

        int direction, // Calculated Dir 0 = omni, 1 = front directional, 2 = rear directional
        int mic, // Calculated Mic; 1 = Omni-directional (0.318 cm),  2 = Semi-directional (0.859 cm), 
        // 3 = ITC (1.094 cm),  4 = ITE (1.785 cm),  5 = CIC (2.245 cm),
        // 6 = Front directional (0.318cm)

        double[] ACother,
        int noOfAids);


    /// <summary>
    /// REAG receives one value per frequency. AC, BC and ACother are read as threshold arrays of
    /// the length the library expects.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int RealEarAidedGain_NL2(double[] REAG, // Real Ear Aided Gain output
        double[] AC, // Air Conductance thresholds
        double[] BC, // Bone Conductance thresholds
        double InputLevel,// Input Level in dB SPL
        int limiting, // 0 no limiting, 1 = adults MPO, 2 = children MPO
        int channels, // Number of channels of hearing aid amplification

        int direction, // Calculated Dir 0 = omni, 1 = front directional, 2 = rear directional
        int mic, // Calculated Mic; 1 = Omni-directional (0.318 cm),  2 = Semi-directional (0.859 cm),
        // 3 = ITC (1.094 cm),  4 = ITE (1.785 cm),  5 = CIC (2.245 cm),
        // 6 = Front directional (0.318cm)

        double[] ACother,
        int noOfAids);


    /// <summary>
    /// lineType is an int[] array, not a single value, and is filled or read by the library. Codes
    /// are listed in the trailing comment.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int TccCouplerGain_NL2(double[] TccCG, // Coupler Gain output
        double[] AC, // Air Conductance thresholds
        double[] BC, // Bone Conductance thresholds
        double InputLevel,// Input Level in dB SPL
        int limiting, // 0 no limiting, 1 = adults MPO, 2 = children MPO
        int channels, // Number of channels of hearing aid amplification

        int direction,// Calculated Dir 0 = omni, 1 = front directional, 2 = rear directional
        int mic, // Calculated Mic; 1 = Omni-directional (0.318 cm),  2 = Semi-directional (0.859 cm),
        // 3 = ITC (1.094 cm),  4 = ITE (1.785 cm),  5 = CIC (2.245 cm),
        // 6 = Front directional (0.318cm)

        int target, // Prescriptive Target - 0 = NAL, 1= DSL

        int aidType, // Type of hearing aid BTE = 0, ITE/ITC/CIC = 1,
        double[] ACother, 
        int noOfAids,

        int tubing, // Tubing 0 = 2mm, 1 = 3mm, 2 = other
        int vent, // Vent; 0 (open mold), 1 (1.2mm), 2 (2mm)

        int RECDmeasType, // 0 = Speciﬁc, 1 = Typical

        int[] lineType); // 0 = front, 1 = rear, 2 = ipsilateral speciﬁc, 3 = ipsilateral typical,
    // 4 = contralateral speciﬁc, 5 = contralateral typical


    [DllImport(Constants.NalNl2DllFile)]
    public static extern int EarSimulatorGain_NL2(double[] ESG, // Ear Simulator Gain
        double[] AC, // Air Conductance thresholds
        double[] BC, // Bone Conductance thresholds
        double InputLevel,// Input Level in dB SPL
        int limiting, // (args) [0..3]not specific [0..1] not none required
        int channels, // (args) [0..9]not specific
        int direction, // [0..2] args may not be specific or a QW value
        int mic, // (args) [1..7] not specific or a QW value

        int target,  // [0.01] target may not be specific, 0 = NAL, 1 = DSL

        int aidType,//(args) [0..1] type of aid may be QW
        double[] ACother,
        int noOfAids,

        int tubing, //(args) [0..2] type of tubing specified may be not specific or a QW value
        int vent,  //(args) [0,1,2] type of vent specified may be not specific or a QW value

        int RECDmeasType, //(args) Type of ear-mould/aid-coupling measurement, 0: Speciﬁc, 1: Typical
        int[] lineType //(args) type of line, 0: front; 1: rear; 2: ipsilateral speciﬁc; 3: ipsilateral typical;
    );


    /// <summary>
    /// Produces an I/O curve at one frequency index, from startLevel to finishLevel. REIO and
    /// REIOunl must each hold one value for every level in that span.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int RealEarInputOutputCurve_NL2(double[] REIO, // Real Ear Aided Gain output Level
        double[] REIOunl,//Real Ear Insertion Gain (unlimited)
        double[] AC, // Air Conductance thresholds
        double[] BC, // Bone Conductance thresholds
        int graphFreq, // Frequency required for graph
        int startLevel, // Start IO Level
        int finishLevel, // Finish IO Level
        int direction,// Calculated Dir 0 = omni, 1 = front directional, 2 = rear directional
        int mic, // Calculated Mic; 1 = Omni-directional (0.318 cm),  2 = Semi-directional (0.859 cm),
        // 3 = ITC (1.094 cm),  4 = ITE (1.785 cm),  5 = CIC (2.245 cm),
        // 6 = Front directional (0.318cm)

        int limiting, // 0 no limiting, 1 = adults MPO, 2 = children MPO
        int channels, // Number of channels of hearing aid amplification
        int target, // 0 = NAL, 1 = DSL
        double[] ACother,
        int noOfAids);


    /// <summary>
    /// Same span rule as RealEarInputOutputCurve_NL2. Note the parameter order differs: limiting
    /// and channels come before direction and mic, so arguments must follow this declaration.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int TccInputOutputCurve_NL2(double[] TccIO, // Coupler Gain Output curve
        double[] TccIOunl,//Coupler Gain (unlimited) output curve
        double[] AC, // Air Conductance thresholds
        double[] BC, // Bone Conductance thresholds
        int graphFreq, // Frequency required for graph
        int startLevel, // Start IO Level
        int finishLevel, // Finish IO Level
        int limiting, // 0 no limiting, 1 = adults MPO, 2 = children MPO
        int channels, // Number of channels of hearing aid amplification
        int direction,// Calculated Dir 0 = omni, 1 = front directional, 2 = rear directional
        int mic, // Calculated Mic; 1 = Omni-directional (0.318 cm),  2 = Semi-directional (0.859 cm),
        // 3 = ITC (1.094 cm), 4 = ITE (1.785 cm),  5 = CIC (2.245 cm),
        // 6 = Front directional (0.318cm)

        int target, // 0 = NAL, 1 = DSL
        int aidType, // Type of hearing aid BTE = 0, ITE = 1,
        double[] ACother,
        int noOfAids,
        int tubing, // Tubing 0 = 2mm, 1 = 3mm, 2 = other
        int vent, // Vent; 0 (open mold), 1 (1.2mm), 2 (2mm)
        int RECDmeasType,// 0 = Speciﬁc, 1 = Typical
        int[] lineType);  // 0 = front, 1 = rear, 2 = ipsilateral speciﬁc, 3 = ipsilateral typical,
    // 4 = contralateral speciﬁc, 5 = contralateral typical


    [DllImport(Constants.NalNl2DllFile)]
    public static extern int EarSimulatorInputOutputCurve_NL2(double[] ESIO, // Ear Simulator Gain output Level
        double[] ESIOunl,//Ear Simulator Gain (unlimited)
        double[] AC, // Air Conductance thresholds
        double[] BC, // Bone Conductance thresholds
        int graphFreq, // (args) frequency for curve required [0..13] will need specific freq here
        int startLevel, // (args) = start level for curve [0..100] Recommend 30dB
        int finishLevel, //(args) = finish level for curve [0..100] Recommend 90dB
        int limiting, //(args) [0..2] 0 = level limiting required, 1 = MPO limiting
        int channels, //(args) [0..9] number of channels of amplification
        int direction, //(args) [0..2] 0 = no directional, 1 = front microphone only, 2 = rear microphone only
        int mic, // (args) [1..7] not specific
        int target, // (args) [0..1] not specific 0 = NAL, 1 = DSL

        int aidType , //(args) [0..1] 0 if type of aid required not specific 
        double[] ACother,
        int noOfAids, //(args) [1..9] Number of aids, require 4 arrays of size 8 and noOfAids * 19 frequencies

        int tubing, //(args) [0..2] type of tubing specified may be not specific or a QW value
        int vent,  //(args) [0,1,2] type of vent specified may be not specific or a QW value
        int RECDmeasType, //(args) Type of ear-mould/aid-coupling measurement, 0: Speciﬁc, 1: Typical
        int[] lineType //(args) type of line, 0: front; 1: rear; 2: ipsilateral speciﬁc; 3: ipsilateral typical;
        // 4: contralateral speciﬁc; 5: contralateral typical

    );

    /// <summary>
    /// Sets the crossover frequencies for the given channel count. crossOver must hold channels − 1
    /// values or more, as the library expects.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int setBWC(int channels, double[] crossOver);

    /// <summary>
    /// calcCh receives the calculated channel result.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int CompressionThreshold_NL2(double[] CT, // Compression Threshold output
        int bandWidth, // 2 or 4 equivalent band width
        int selection, // 1 = diotic, 2 = monaural
        int WBCT, // Absolute lowest CT from a choice of 65 to 85 dB SPL. 
        int aidType, // Type of hearing aid BTE = 0, ITE/ITC/CIC = 1,
        int direction,// Calculated Dir 0 = omni, 1 = front directional, 2 = rear directional
        int mic, // Calculated Mic; 1 = Omni-directional (0.318 cm),  2 = Semi-directional (0.859 cm),
        // 3 = ITC (1.094 cm),  4 = ITE (1.785 cm),  5 = CIC (2.245 cm),
        // 6 = Front directional (0.318cm)
        int[] calcCh); // Calculated result

    /// <summary>
    /// Library state setting. It affects the target calculations that follow.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern void SetAdultChild(int adultChild, int dateOfBirth);

    /// <summary>
    /// 0 means first-time user and 1 means experienced user. This is stored state used by the
    /// following calculations.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern void SetExperience(int experience); // 0 = first-time user, 1 = experienced user 


    /// <summary>
    /// 0 means slow and 1 means fast. This is used in SII-related calculations.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern void SetCompSpeed(int compSpeed); //set slow = 0 or fast = 1 compression to adjust speech intelligibility index SII

    /// <summary>
    /// Codes 0 to 3 as the trailing comment lists them.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern void SetTonalLanguage(int tonal); // 0, 1 - Mandarin; 2, 3 - Cantonese


    /// <summary>
    /// 1 means male and 2 means female.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern void SetGender(int gender); // 1-male / 2-female



    /// <summary>
    /// type takes aidType codes, 0 for BTE and 1 for ITE.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int getMPO_NL2(double[] MPO, // MPO output
        int type, // aidType: 0 = behind-the-ear, 1 = in-the ear
        double[] AC, // Air Conductance thresholds
        double[] BC, // Bone Conductance thresholds
        int channels, // (args) [0..9] number of channels of amplification
        int limiting); // (args) [0..2] 0 = level limiting required, 1 = adults MPO, 2 = children


    /// <summary>
    /// Fills MLE for the given aid type, direction and mic.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int GetMLE(double[] MLE, // MLE output,
        int aidType, // aidType: 0 = behind-the-ear, 1 = in-the ear
        int direction, // 0 = no directional, 1 = front microphone only, 2 = rear microphone only
        int mic); // 1 to 7 (conditioned type of microphine)

    /// <summary>
    /// dbOption selects the unit of the results: 1 for dB SPL and 2 for dB HL.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int AidedThreshold_NL2(double[] AT, // Aided Threshold
        double[] AC,

        double[] BC,
        double[] CT,

        int dbOption, // 1 = dBSPL; 2 = dBHL, SPL is calculated when no value is entered for audiometric thresholds

        double[] ACother,
        int noOfAids, // 1 to 9 - Purpose: specific for future development

        int limiting, // 0,1,2  1 = Adults, 2 = Children
        int channels, // number of chanels = 2, 3 or 4
        int direction, // 0,1,2  0 = Omni, 1 = Fixed Front, 2 = Fixed Rear directional microphine output
        int mic); //1 to 7 (conditioned type of microphine)

    /// <summary>
    /// Fills four caller-allocated output arrays. Entries with no level are set to zero.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int Speech_o_Gram_NL2(double[] Speech_rms, // Speech_rms - rms speech in dB SPL, Set to zero when no level
        double[] Speech_max, // Speech_max - linear peaks in speech in dB SPL, " "
        double[] Speech_min, // Speech_min - linear troghs in speech in dB SPL, " "
        double[] Speech_thresh,// Speech_thresh - realear unaided threshold of speech, " "

        double[] AC,
        double[] BC,

        double L, // Input request from HLB to SPL 
        int limiting, // 0,1,2  1 = Adults, 2 = Children
        int channels, // number of channels = 2, 3 or 4
        int direction, // 0,1,2  0 = Omni, 1 = Fixed Front, 2 = Fixed Rear directional microphine output
        int mic, //1 to 7 (conditioned type of microphine)

        double[] ACother,
        int noOfAids);

    /// <summary>
    /// FreqInCh is an output array filled with the frequencies assigned to each channel.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int CrossOverFrequencies_NL2(double[] CFArray,
        int channels,

        double[] AC,
        double[] BC,

        int[] FreqInCh);

    /// <summary>
    /// centerF is filled from CFArray for 2, 3 or 4 channels.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int CenterFrequencies(int[] centerF,
        double[] CFArray,
        int channels); // Number of channels of amplification; 2, 3 or 4

    /// <summary>
    /// centreFreq is typically the output of CenterFrequencies for the same channel count.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int CompressionRatio_NL2(double[] CR,
        int channels,
        int[] centreFreq,
        double[] AC,
        double[] BC,
        int direction,
        int mic,
        int limiting,
        double[] ACother,
        int noOfAids);

    /// <summary>
    /// Returns one gain value as a double, not through an array, for a single frequency index.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern double GainAt_NL2(int freqRequired,
        int targetType,
        double[] AC,
        double[] BC,
        double L,
        int limiting, // 0 no limiting, 1 = adults MPO, 2 = children MPO
        int channels, // Number of channels of hearing aid amplification
        int direction, // Calculated Dir 0 = omni, 1 = front directional, 2 = rear directional
        int mic,
        double[] ACother,
        int noOfAids,

        int bandWidth, // 2 or 4 wide band speech option (something called just noticeable wideband requirements)
        int target, // 0 = NAL, 1 = DSL
        int aidType, // 0 = BTE, 1 = ITE
        int tubing, // 0 = 2mm, 1 = 3mm, 2 = other
        int vent, // 0 = open, 1 = 1.2mm vent, 2 = 2mm vent
        int RECDmeasType); // 0 = Specific, 1 = Typical


    /// <summary>
    /// Returns a speech intelligibility value directly as a double.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern double Get_SI_NL2(int s,
        double[] REAG, double[] limit);

    /// <summary>
    /// Takes speech-threshold and three REAG curves. The result is returned as a double.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern double Get_SII(int nCompSpeed,
        double[] Speech_thresh,
        int s,
        double[] REAG, double[] REAGp, double[] REAGm,
        double[] REUR);


    /// <summary>
    /// The *9 variant below is a separate export, so its output array size can differ.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int GetTubing_NL2(double[] Tubing, int tubing);

    /// <summary>
    /// Same as GetTubing_NL2, against the separate *9 export.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int GetTubing9_NL2(double[] Tubing, int tubing);

    /// <summary>
    /// Fills the vent-out curve for the vent code: 0 open, 1 for 1.2mm, 2 for 2mm.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int GetVentOut_NL2(double[] VentOut, int vent);

    /// <summary>
    /// Same as GetVentOut_NL2, against the separate *9 export.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int GetVentOut9_NL2(double[] VentOut, int vent);

    /// <summary>
    /// Non-9 counterpart of GetRECDh_indiv9_NL2, with the same parameter order.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int GetRECDh_indiv_NL2(double[] RECDh, int RECDmeasType, int dateOfBirth,
        int aidType, int tubing, int vent,
        int coupler, int fittingDepth);

    /// <summary>
    /// Non-9 counterpart of GetRECDt_indiv9_NL2, with the same parameter order.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int GetRECDt_indiv_NL2(double[] RECDt, int RECDmeasType, int dateOfBirth,
        int aidType, int tubing, int vent,
        int earpiece, int coupler, int fittingDepth);


    /// <summary>
    /// Stores RECDh in library state for later calculations.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int SetRECDh_indiv_NL2(double[] RECDh);

    /// <summary>
    /// Stores RECDt in library state for later calculations.
    /// </summary>
    [DllImport(Constants.NalNl2DllFile)]
    public static extern int SetRECDt_indiv_NL2(double[] RECDt);
}
