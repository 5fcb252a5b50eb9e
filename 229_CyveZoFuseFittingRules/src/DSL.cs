// ReSharper disable InconsistentNaming
namespace CyveZo.Fuse.FittingRules
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using CyveZo.Fuse.Common;
  using CyveZo.Fuse.DomainSupport;

  /// <summary>
  /// Digital Speech Levels prescriptive fitting rule.
  /// </summary>
  public class DSL : FittingRule
  {
    /// <summary>
    ///  The local copy of the source audiogram. Stable point for DSL calculations.
    /// </summary>
    private Audiogram LocalCopy;

    /// <summary>
    /// The local targets; use to compute the satisfytargets.
    /// </summary>
    private CurveCollection localTargets = null;
    
    private const int ConversionCount = 41;

    /// <summary>
    /// Contains the generic LDL values computed from the source air conduction. 
    /// </summary>
    private SysCurve GenLDLData = new SysCurve(FittingRuleConstants.DSLFrequencies);
    
    /// <summary>
    /// Contains the impaired LDL for the source data.
    /// </summary>
    private DoubleValues ImpLDL = DSLParams.Creator.Create();

    /// <summary>
    /// The coupler max out put
    /// </summary>
    private DoubleValues CoupOMax = DSLParams.Creator.Create();
    
    /// <summary>
    /// Quick access to the count of freuencies.
    /// </summary>
    private int FrequencyCount = FittingRuleConstants.DSLFrequencies.Length;

    /// <summary>
    /// Flag to indicate that the LDL is missing for the source data. 
    /// </summary>
    private bool LDLMissing = false;

    /// <summary>
    /// Flag to indicate that the source LCL has been reduced.
    /// </summary>
    private bool LDLReduced = false;

    internal DSL()
    {
      // Internal constructor prevents users from creating FittingRule directly.
    }

    public DSL(Audiogram source) : base(source)
    {
      // Constructor only
    }
    
    /// <summary>
    /// Builds the MPO curve by copying CoupOMax at each of the nine DSL frequencies, so it only
    /// gives meaningful values after CreateInitialTargets has filled CoupOMax.
    /// </summary>
    private void ProcessMPO()
    {
 	    // Set the Max Pressure Output
      int[] Indexes = { 0, 1, 2, 3, 4, 5, 6, 7, 8 };
      SysCurve MaxPressureOutputCurve = new SysCurve(CurveTypes.MPO);
      foreach (int index in Indexes)
      {
        double freq = FittingRuleConstants.DSLFrequencies[index];
        double currVal = CoupOMax[freq];
        MaxPressureOutputCurve.Pairs.Add(freq, new SysCurvePoint(freq, currVal));
      }
      
      _MPO = MaxPressureOutputCurve;
    }

    /// <summary>
    /// The order matters because each step reads state the previous one wrote: LocalCopy from
    /// PrepareSource, GenLDLData before ImpLDL, localTargets before _Targets, _Targets before the
    /// satisfy targets, and CoupOMax before the MPO curve.
    /// </summary>
    public override void Process()
    {
      InitializeCommonParams();
      PrepareSource();
      ComputeGenLDLData();
      ComputeImpairedData();
      CreateInitialTargets();
      InstallTargets();
      InstallSatisfyTargets();
      ProcessMPO();
      PostProcess();
    }

    /// <summary>
    /// Builds LocalCopy, the working audiogram that later steps modify freely so that Source is not
    /// changed, apart from GenLDLData, which reads Source.AirConduction directly.
    /// </summary>
    private void PrepareSource()
    {
      // Clone the current audiogram.
      if (LocalCopy == null)
      {
	      // Created once and reused on later calls to Process, and its values are overwritten from
	      // Source each time.
	      LocalCopy = new Audiogram(Source.EarSide, FittingRuleConstants.DSLFrequencies);
      }
      LocalCopy.CopyAudiogramValues(Source);
      LocalCopy.BoneConduction = GetBoneConductionCurve(Source);
      
      // If the source LoudnessDiscomfort does not include a threshold data for
      // a DSL frequency, set the value for that frequency to NaN.
      foreach (double freq in FittingRuleConstants.DSLFrequencies)
      {
        // Marking missing loudness-discomfort values as NaN lets ComputeImpairedData detect gaps
        // at 500, 1000, 2000 and 4000 Hz.
        if (! Source.LoudnessDiscomfort.AssignedFrequencies.Contains((double) freq))
        {
          LocalCopy.LoudnessDiscomfort[(double) freq] = double.NaN;
        }
      }

      // Caps the 250 Hz threshold at the 500 Hz threshold plus 5, before the headphone correction.
      // For example, 60 at 250 Hz and 40 at 500 Hz gives 45.
      LocalCopy.AirConduction[250] = Math.Min(LocalCopy.AirConduction[250], LocalCopy.AirConduction[500] + 5);
    
      // Update the air conduction based on the source audiometer head phone.
      foreach (double freq in FittingRuleConstants.DSLFrequencies)
      {
        // Adds a per-frequency correction for TDH4950 or insert phones. Any other headphone leaves
        // air conduction unchanged here, but CreateInitialTargets later throws for it.
        switch (Source.HeadPhone)
        {
          case AudiometerHeadPhones.TDH4950:
          {
            LocalCopy.AirConduction[(double) freq] += DSLParams.HL6cc2cc[(double) freq];
            break;
          }
          case AudiometerHeadPhones.InsertPhones:
          {
            LocalCopy.AirConduction[(double) freq] += DSLParams.InsPhThr[(double) freq];
            break;
          }
          default:
          {
            // NOP - Eveything is ok.
            break;
          }
        }
      }     
    }
    
    private void ComputeGenLDLData()
    {
      // Calculate the GenericLDL values from the source data.
      foreach (double freq in FittingRuleConstants.DSLFrequencies)
      {
        // Generic LDL is NormLDL plus RangeLDL times the square of (threshold / 85). At the first
        // DSL frequency (100, 15), a threshold of 42.5 gives 100 + 15 × 0.25 = 103.75, and a
        // threshold of 85 gives 115.
        this.GenLDLData[(double) freq] = DSLParams.NormLDL[(double) freq]
                                         + DSLParams.RangeLDL[(double) freq]
                                         * Math.Pow((double) Source.AirConduction[(double) freq] / 85, 2);
      }
    }

    private void ComputeImpairedData()
    {      
      // An LDL with no assigned frequencies counts as missing, and LDLReduced is reset so that a
      // previous run does not leak into this one.
      this.LDLMissing = LocalCopy.LoudnessDiscomfort.AssignedFrequencies.Count == 0;
      this.LDLReduced = false;

      if (! this.LDLMissing)
      {
        // The LDL counts as missing if 500, 2000 or 4000 Hz is NaN.
        this.LDLMissing = (double.IsNaN((double) LocalCopy.LoudnessDiscomfort[500])
                           || double.IsNaN((double) LocalCopy.LoudnessDiscomfort[2000])
                           || double.IsNaN((double) LocalCopy.LoudnessDiscomfort[4000]));
        // When only 4000 Hz is absent but 500, 1000 and 2000 Hz are present, the 2000 Hz value is
        // copied to 4000 Hz and the data is treated as usable ("reduced").
        if (this.LDLMissing
            && !double.IsNaN((double) LocalCopy.LoudnessDiscomfort[500]) 
            && !double.IsNaN((double) LocalCopy.LoudnessDiscomfort[1000]) 
            && !double.IsNaN((double) LocalCopy.LoudnessDiscomfort[2000]))
        {
          LocalCopy.LoudnessDiscomfort[4000] = LocalCopy.LoudnessDiscomfort[2000];
          this.LDLReduced = true;
        }
      }

      // With no usable measured LDL, the impaired LDL is simply the generic LDL, and none of the
      // per-frequency adjustments below are applied.
      if (this.LDLMissing && !this.LDLReduced)
      {
        this.ImpLDL = DSLParams.Creator.Create(this.GenLDLData.GetIntensities());
        return;
      }

      // Prepare the local LoudnessDiscomfort for calculating impaired LDL and  CoupOMax
      List<double> tmpFreqList
        = new List<double>((IEnumerable<double>) LocalCopy.LoudnessDiscomfort.Pairs.Keys);

      foreach(double currFreq in tmpFreqList)
      {
        // Frequencies outside the DSL list fall back to the last table index (Length - 1) for
        // their corrections and limits.
        bool matching = FittingRuleConstants.DSLFrequencies.Contains(currFreq);
        int index = FittingRuleConstants.DSLFrequencies.Length - 1;
        if (matching)
        {
          index = DSLParams.NormLDL.IndexOfFrequency(currFreq);
        }

        switch(Source.HeadPhone)
        {
          case AudiometerHeadPhones.TDH4950:
          {
            LocalCopy.LoudnessDiscomfort[(double) currFreq] += DSLParams.HL6cc2cc[index];
            break;
          }

          case AudiometerHeadPhones.InsertPhones:
          {
            LocalCopy.LoudnessDiscomfort[(double) currFreq] += DSLParams.InsPhThr[index];
            break;
          }
            // No default needed, this was checked at its setting.
        }

        // Clamps the LDL between NormLDL - 12 and GenLDL + 20. For example, NormLDL 100 gives a
        // floor of 88.
        LocalCopy.LoudnessDiscomfort[(double) currFreq] = Math.Max(LocalCopy.LoudnessDiscomfort[(double) currFreq], 
                                                                   DSLParams.NormLDL[index] - 12.0);
        LocalCopy.LoudnessDiscomfort[(double) currFreq] = Math.Min(LocalCopy.LoudnessDiscomfort[(double) currFreq], 
                                                                   GenLDLData[(double) currFreq] + 20.0);

        // Keeps the LDL at least 5 dB above threshold. For example, LDL 80 and threshold 90 gives
        // (80 + 90) / 2 + 5 = 90, and the threshold becomes 80.
        if (LocalCopy.LoudnessDiscomfort[(double) currFreq] < LocalCopy.AirConduction[(double) currFreq] + 5.0)
        {
          LocalCopy.LoudnessDiscomfort[(double) currFreq] = 
                  (LocalCopy.LoudnessDiscomfort[(double) currFreq] + LocalCopy.AirConduction[(double) currFreq]) / 2 + 5;
          if (LocalCopy.AirConduction.Pairs.Keys.Contains(currFreq))
          {
            LocalCopy.AirConduction[(double) currFreq] = LocalCopy.LoudnessDiscomfort[(double) currFreq] - 10;
          }
        }
      }

      // Compute the ImpLDL values
      foreach (double currFreq in FittingRuleConstants.DSLFrequencies)
      {
        this.ImpLDL[(double) currFreq] = LocalCopy.LoudnessDiscomfort[(double) currFreq];
      }
    }
    
    /// <summary>
    /// Runs the DSLWrapper calculations on fixed-size DataRecords passed by ref. It fills CoupOMax
    /// from one of two result sets and turns targetSpL minus SpL into per-input-level targets in
    /// localTargets.
    /// </summary>
    private void CreateInitialTargets()
    {
      // The record sizes must agree with the marshalled sizes in DataRecord: 41 conversion chars
      // and 9 values.
      DataRecord thr = new DataRecord(ConversionCount, FrequencyCount);
      DataRecord thr0 = new DataRecord(ConversionCount, FrequencyCount);
      DataRecord fitMPO = new DataRecord(ConversionCount, FrequencyCount);
      DataRecord bte = new DataRecord(ConversionCount, FrequencyCount);
      DataRecord bte0 = new DataRecord(ConversionCount, FrequencyCount);
      DataRecord Out = new DataRecord(ConversionCount, FrequencyCount);
      DataRecord MPO = new DataRecord(ConversionCount, FrequencyCount);
      DataRecord SpL = new DataRecord(ConversionCount, FrequencyCount);
      
      DataRecord soSpL = new DataRecord(ConversionCount, FrequencyCount);
      DataRecord thrCalc = new DataRecord(ConversionCount, FrequencyCount);

      DataRecord ipLCL = new DataRecord(ConversionCount, FrequencyCount);
      DataRecord thrCLD = new DataRecord(ConversionCount, FrequencyCount);
      DataRecord ipLDL = new DataRecord(ConversionCount, FrequencyCount);
      DataRecord targetSpL = new DataRecord(ConversionCount, FrequencyCount);
      DataRecord limitSpL = new DataRecord(ConversionCount, FrequencyCount);

      //*********** CALCULATION ************
      for (int progIndx = 0; progIndx < ConversionCount; progIndx++)
      {
        // Clears the conversion arrays of the records passed into the wrapper.
        thr.Conversion[progIndx] = (char) 0;
        thr0.Conversion[progIndx] = (char) 0;
        bte.Conversion[progIndx] = (char) 0;
        bte0.Conversion[progIndx] = (char) 0;
        MPO.Conversion[progIndx] = (char) 0;
        soSpL.Conversion[progIndx] = (char) 0;
      }

      // Compute parameter values

      // prepare thr(index)
      foreach(double freq in FittingRuleConstants.DSLFrequencies)
      {
        int index = DSLParams.NormLDL.IndexOfFrequency(freq);
        // Thresholds go to the wrapper in tenths of a dB after removing HL6cc2cc. For example, 50
        // - 13.2 = 36.8 becomes 368, which is then clamped to 0..1140, or 0..900 at index 8.
        thr.Values[index] =
                (short) Math.Round((LocalCopy.AirConduction[(double) freq] - DSLParams.HL6cc2cc[(double) freq]) * 10, 
                                   0);
        thr.Values[index] = Math.Max((short) 0, thr.Values[index]);
        thr.Values[index] = (index == 8) 
                            ? Math.Min((short) 900, thr.Values[index]) 
                            : Math.Min((short) 1140, thr.Values[index]);
        // These records are preset to -999 at every frequency before the first CalcThreshold call.
        bte.Values[index] = -999;
        fitMPO.Values[index] = -999;
        thr0.Values[index] = -999;
        bte0.Values[index] = -999;
        MPO.Values[index] = -999;
        soSpL.Values[index] = -999;
      }

      //Prepare Conversion
      {
        // Aid Type
	      short AidPosition = 0;
        // Maps the aid type to the wrapper's position code. Any type not listed keeps 0, the same
        // as BTE.
        switch(AidType)
        {
          case AidTypes.BTE:
          {
            AidPosition = 0;
            break;
		      }
          case AidTypes.CIC:
          {
            AidPosition = 1;
            break;
          }
          case AidTypes.ITC:
          {
            AidPosition = 2;
            break;
          }
          case AidTypes.ITE:
          {
            AidPosition = 3;
            break;
          }
        }
	    
        // Headphone type
        short HeadPhoneCondition = (Source.HeadPhone == AudiometerHeadPhones.TDH4950)
                                    ? (short) 1
                                    : ((Source.HeadPhone == AudiometerHeadPhones.InsertPhones) ? (short) 0 : (short) -1);
        // Only TDH4950 (1) and insert phones (0) are accepted, so any other headphone makes
        // Process throw.
        if (HeadPhoneCondition == -1)
        {
          // Internal Error. Headphone must be either HA1 or HAD200WI
          throw new Exception("Invalid Audiometer Headphones type");
        }
	      
        // Age in months
        short spIA = (short) (AgeInMonths * 10);
        // Both flags are always passed to the wrapper as 0.
        short gain486DBFlag = 0;
        short BteFlag = 0;
        
        //Calculate University Threshold
        DSLWrapper.CalcThreshold(spIA, HeadPhoneCondition, gain486DBFlag, AidPosition, BteFlag, 
                                  ref thr, ref thr0, ref bte, ref Out, ref MPO);
        //Calculate final outputlimit. MPO
        DSLWrapper.CalcUpperLimit(spIA, HeadPhoneCondition, AidPosition, BteFlag, 
                                  ref Out, ref bte, ref ipLCL, ref ipLDL);
      

        //Normal-Hearing parameters are used in the simulation of the prescription.
        foreach(double freq in FittingRuleConstants.DSLFrequencies)
        {
          // The second pass reuses thr, now filled from the impaired LDL instead of air
          // conduction, with the same scaling and limits but away-from-zero rounding.
          int index = DSLParams.NormLDL.IndexOfFrequency(freq);
          thr.Values[index] = (short) Math.Round((ImpLDL[(double) freq] - DSLParams.HL6cc2cc[(double) freq]) * 10, 
                                                 0, MidpointRounding.AwayFromZero);
          thr.Values[index] = Math.Max((short) 0, thr.Values[index]);
          thr.Values[index] = (index == 8) 
                              ? Math.Min((short) 900, thr.Values[index]) 
                              : Math.Min((short) 1140, thr.Values[index]);
        }
	      
        //Calculate University Threshold
        DSLWrapper.CalcThreshold(spIA, HeadPhoneCondition, gain486DBFlag, AidPosition, BteFlag, 
                                  ref thr, ref thr0, ref bte, ref bte0, ref MPO);
        
        foreach(double freq in FittingRuleConstants.DSLFrequencies)
        {
          int index = DSLParams.NormLDL.IndexOfFrequency(freq);
          // With a measured or reduced LDL, the second-pass bte0 and MPO results are used.
          // Otherwise the ipLCL and ipLDL results from CalcUpperLimit are used. The /10 turns
          // tenths into dB, so 1105 becomes 110.5.
          if (!LDLMissing || LDLReduced)
          {
            thrCalc.Values[index] = bte0.Values[index];
            this.CoupOMax[(double) freq] = MPO.Values[index] / 10.0;
          }
          else
          {
            thrCalc.Values[index] = ipLCL.Values[index];
            this.CoupOMax[(double) freq] = ipLDL.Values[index] / 10.0;
          }
        }
	    
        //Load Speech Spectrum
        DSLWrapper.GetSpeechSpectrum(1, ref soSpL);
	    
        //Set Initial Parameters
        for (int I = 0; I < FittingRuleConstants.DSLFrequencies.Length; I++)
        {
          // Every frequency starts at an input of 500 (tenths) with thrCLD 10.
          SpL.Values[I] = 500;
          thrCLD.Values[I] = 10;
        }
	    
        // Initialize
        this.localTargets = new CurveCollection();
      
        // Progressive Value per input level
        short ProgIncr = 300;
        // The step between successive input levels is 200 if DB65 is present, else 150 if DB70 is
        // present, else 300. An empty or null list keeps 300.
        if(InputLevel != null && InputLevel.Count > 0)
        {
          if(InputLevel.Contains(InputLevels.DB65))
            ProgIncr = 200;
          else if(InputLevel.Contains(InputLevels.DB70))
            ProgIncr = 150;
          else
            ProgIncr = 300;//recommended also for Soft
        }

        //preset offset bin only/aid with no damping mechanism.
        double offset = 0;
     
      
        //Input Levels
        foreach(InputLevels inputLevel in InputLevel)
        { 
          // A curve is added for each input level before it is filled, so GetCurveByInputLevel
          // below finds it.
          localTargets.Add(new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.Target, inputLevel));
        
          // CalcOutput fills targetSpL for the current SpL, which advances by ProgIncr after each
          // input level.
          DSLWrapper.CalcOutput(spIA, AidPosition, BteFlag, 1, 0, 0, 2, 
                              ref SpL, ref thrCLD, ref fitMPO, ref Out, 
                              ref thrCalc, ref ipLCL, ref targetSpL, ref limitSpL);
                                
          foreach(double freq in FittingRuleConstants.DSLFrequencies)
          {
            int index = DSLParams.NormLDL.IndexOfFrequency(freq);
		
            // Calc Offset/frequency from Insertion Gain Calcs... (binaural only)
            // Offset = 0 for monaural application with a BinauralAidQuantity of 1

            offset = FittingRule.BinauralCorrection(AidQuantity, index);
            // The target is (targetSpL - SpL) in dB, rounded, minus SFtoEarCanal, plus the
            // binaural correction. For example, 800 - 500 gives 30, and minus 1.0 at the first
            // frequency gives 29 with a zero offset.
            localTargets.GetCurveByInputLevel(inputLevel)[(double) freq] = 
                        Math.Round((targetSpL.Values[index] - SpL.Values[index]) / 10.0, 0, MidpointRounding.AwayFromZero) 
                        - DSLParams.SFtoEarCanal[(double) freq] 
                        + offset;
            // SpL is raised here, so the order of InputLevel decides which level each target is
            // computed for. With step 200 the levels are 500, 700, 900 and so on.
            SpL.Values[index] += ProgIncr;
          }
        }

      }
    }

    /// <summary>
    /// Copies localTargets into _Targets, adding a soft (DB50), normal (DB65/DB70) or loud
    /// (DB80/DB90) offset per frequency. Any other input level gets a curve with no values
    /// assigned.
    /// </summary>
    private void InstallTargets()
    {
      if (_Targets == null)
      {
        _Targets = new CurveCollection();
      }
      else
      {
        _Targets.Clear();
      }

      // Create the targets for each input level.
      foreach (InputLevels inputLevel in InputLevel)
      {
        _Targets.Add(new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.Target, inputLevel));
        foreach (double freq in FittingRuleConstants.DSLFrequencies)
        {
          switch (inputLevel)
          {
            case InputLevels.DB50:
            {
              _Targets.GetCurveByInputLevel(inputLevel)[freq] = 
                      localTargets.GetCurveByInputLevel(inputLevel)[freq] + DSLParams.DSLmodOffsetsSoft[freq];
              break;
            }
            case InputLevels.DB70:
            case InputLevels.DB65:
            {
              _Targets.GetCurveByInputLevel(inputLevel)[freq] = 
                      localTargets.GetCurveByInputLevel(inputLevel)[freq] + DSLParams.DSLmodOffsetsNorm[freq];        
              break;
            }
            case InputLevels.DB80:
            case InputLevels.DB90:
            {
              _Targets.GetCurveByInputLevel(inputLevel)[freq] = 
                      localTargets.GetCurveByInputLevel(inputLevel)[freq] + DSLParams.DSLmodOffsetsLoud[freq];
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// The satisfy targets are a clone of _Targets. The freshly cleared collection only remains
    /// when _Targets is null.
    /// </summary>
    private void InstallSatisfyTargets()
    {
      if (_SatisfyTargets == null)
      {
        _SatisfyTargets = new CurveCollection();
      }
      else
      {
        _SatisfyTargets.Clear();
      }

      if (this._Targets != null)
      {
        _SatisfyTargets = this._Targets.Clone() as CurveCollection;
      }
    }
  }
}
// ReSharper restore InconsistentNaming
