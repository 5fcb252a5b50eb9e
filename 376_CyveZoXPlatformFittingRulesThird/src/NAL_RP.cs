/*
 * Computes NAL-RP insertion-gain targets from the Source audiogram and writes them to the soft,
 * medium and loud pure-tone target curves. Process first builds a working audiogram on the rule's
 * frequency grid and pads it with any extra air-conduction frequencies the Source assigns. It then
 * derives one gain curve from a three-frequency average, a per-frequency offset and a correction
 * chosen by the 2000 Hz threshold. The same curve is copied to every input level before the MPO
 * curve and post-processing are applied.
 */
using CyveZo.XPlatform.Curves;
using System;
using CyveZo.XPlatform.Common;
using System.Linq;

namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    public class NAL_RP : ThirdPartyFittingRule
    {
        public NAL_RP() { }

        public NAL_RP(Audiogram audiogram, FrequencySet frequencySet = FrequencySet.Basic) :
            base(audiogram, frequencySet)
        { }

        /// <summary>
        /// Basic maps to the normal table and Extended to the full table; any other set throws, so
        /// Process fails at its first use of this property.
        /// </summary>
        private short[] NAL_RP_Frequencies
        {
            get
            {
                return FrequencySet switch
                {
                    FrequencySet.Basic => FittingRuleNALConstants.NAL_RP_FrequenciesNormal,
                    FrequencySet.Extended => FittingRuleNALConstants.NAL_RP_Frequencies,
                    _ => throw new NotSupportedException($"Fitting Rule does not support Frequency Set: {FrequencySet}"),
                };
            }
        }

        public override void Process()
        {
            InitializeCommonParams();

            // Clearing first keeps repeated Process calls from stacking duplicate targets.
            _PureToneTargets.Clear();

            _PureToneTargets.Add(new DomainCurve(CurveType.PureToneGain, NAL_RP_Frequencies, InputLevel.Soft, double.NaN));
            _PureToneTargets.Add(new DomainCurve(CurveType.PureToneGain, NAL_RP_Frequencies, InputLevel.Medium, double.NaN));
            _PureToneTargets.Add(new DomainCurve(CurveType.PureToneGain, NAL_RP_Frequencies, InputLevel.Loud, double.NaN));

            Audiogram audiogram = new Audiogram(Source.Side, NAL_RP_Frequencies);

            //Pad audiogram for missing extended frequencies using assigned normal frequency values
            foreach (short frequency in Source.AirConduction.AssignedFrequencies)
            {
                if (!audiogram.AirConduction.AssignedFrequencies.Contains(frequency))
                {
                    audiogram.AirConduction.CurvePoints.Add(new AudiogramPoint(frequency));
                }
            }

            audiogram.CopyAudiogramValues(Source);
            audiogram.BoneConduction = GetBoneConductionCurve(Source);

            DomainCurve pureToneGain = new DomainCurve(CurveType.InsertionGain, NAL_RP_Frequencies, InputLevel.Aggregated, double.NaN);

            // For NAL_RP_Frequencies Extended (and Normal)

            double airConduction2000Hz = audiogram.AirConduction[2000];
            double threeFreqPTA = (audiogram.AirConduction[500] + audiogram.AirConduction[1000] + audiogram.AirConduction[2000]) / 3;

            // Example: a PTA of 70 gives 0.15 × 70 + 0.2 × 10 = 12.5, while a PTA of 40 gives 0.15
            // × 40 = 6.
            double pta = 0;

            //if the PTA is less than 60 dB HL  SPL_I =  0.15 (PTA) for 0 < pta <= 60
            //if the PTA is over 60 dB HL        SPL_ I - 0.15(PTA) - 0.20(PTA -60)  for 60 <= pta
            if (threeFreqPTA <= 60)
            {
                pta = 0.15 * threeFreqPTA;
            }
            else
            {
                pta = 0.15 * threeFreqPTA + 0.2 * (threeFreqPTA - 60);
            }

            foreach (var frequency in audiogram.AirConduction.AssignedFrequencies)
            {
                int offset = 0;

                if (FittingRuleNALConstants.NAL_RP_Offsets.ContainsKey(frequency))
                {
                    offset = FittingRuleNALConstants.NAL_RP_Offsets[frequency];
                }

                // The index depends only on the 2000 Hz threshold, so it comes out the same for
                // every frequency: it is the first range bound at or above that threshold.
                int rangeIndex = 0;
                for (int i = 0; i < FittingRuleNALConstants.NAL_RP_PC_Ranges.Count(); i++)
                {
                    //If the two-frequency low-to-high  PTA or pc falls between ≤55, ≥60 to ≤75, 
                    //and ≥80 the corrections change, correcting for average speech levels and tolerances.
                    if (airConduction2000Hz <= FittingRuleNALConstants.NAL_RP_PC_Ranges[i])
                    {
                        rangeIndex = i;
                        break;
                    }
                }

                // The position of the frequency among the offset table's keys selects the column
                // in the correction row; frequencies without an offset get no correction.
                int frequencyIndex = -1;
                for (int i = 0; i < FittingRuleNALConstants.NAL_RP_Offsets.Count; i++)
                {
                    if (FittingRuleNALConstants.NAL_RP_Offsets.Keys.ElementAt(i) == frequency)
                    {
                        frequencyIndex = i;
                    }
                }

                double pcCorrection = frequencyIndex < 0 ? 0 : FittingRuleNALConstants.NAL_RP_PC_Offsets[rangeIndex][frequencyIndex];

                // Example: with the 12.5 PTA term, a 60 dB HL threshold adds 0.31 × 60 = 18.6,
                // giving 31.1 before the offset and correction are added.
                double result = pta + 0.31 * audiogram.AirConduction[frequency] + offset + pcCorrection;

                pureToneGain[frequency] = result;
            }

            // Gain is limited from below at 0 before it is copied to the targets.
            pureToneGain.ApplyMinLimit(0);

            // Each input level receives the same aggregated gain values and is then prepared.
            for (int i = 0; i < _PureToneTargets.Count; i++)
            {
                var level = _PureToneTargets[i].SoundInputLevel;
                _PureToneTargets.GetCurveByInputLevel(level).CopyValues(pureToneGain);
                _PureToneTargets.GetCurveByInputLevel(level).Prepare();
            }

            // When no safe MPO curve is returned, the existing MPO is kept.
            DomainCurve newMPO = SafeFitMPO.GetSafeMPOCurve(audiogram, FrequencySet);
            if (newMPO != null)
            {
                MPO = newMPO;
            }
            PostProcess();
        }
    }
}
