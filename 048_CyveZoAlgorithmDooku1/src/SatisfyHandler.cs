/*
 * Converts satisfy settings between blackboard properties and DSP data. SatisfyEncoder packs
 * duration, sync threshold and progress into a command of 16-bit words, and EncodeData and
 * DecodeData store and restore the duration as a 16-bit persistent variable. The two
 * transformations derive the remaining duration from duration and progress, and the progress
 * percentage from the logged fraction.
 */
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CyveZo.Algorithm.Dooku1
{
    [PropertyAttribute("Satisfy.Duration", typeof(int),
        MaxValue = 364 * 8,
        MinValue = 14,
        DefaultValue = 4 * 7 * 8, //4 weeks
        IsShared = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [PropertyAttribute("Satisfy.RemainingDuration", typeof(int),
        DefaultValue = -1, IsShared = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [PropertyAttribute("SatisfySyncThreshPerc", typeof(int), MinValue = 0, MaxValue = 100, DefaultValue = 10, 
        FromConfiguration = true)]
    [PropertyAttribute("Satisfy.Progress", typeof(int), MaxValue = 100, MinValue = 0, DefaultValue = 0, 
        IsShared = true, IsVisibleOn = "GlobalPropertiesProgram")]
    public class SatisfyHandler : BlackboardComponent
    {
        private const double SecsPrHour = 60 * 60;
        /// <summary>
        /// Used both as a multiplier on int.MaxValue and as the right-shift count applied to the
        /// encoded gain.
        /// </summary>
        private const int BitShift = 1; //CA.modifySatisfy() in DSP

        [PropertyEncoder("Satisfy.Duration", "SatisfySyncThreshPerc", "Satisfy.Progress", "Satisfy.Enabled", "CustomListId", "SatisfyCommandId")]
        public static DspCommand SatisfyEncoder(int satisfy_Duration, int satisfySyncThreshPerc, int satisfy_Progress, bool satisfy_Enabled, string[] customListId, short satisfyCommandId)
        {
            List<short> raw = new List<short>();

            // When disabled, the command carries the same id but an empty payload.
            if (!satisfy_Enabled)
                return new DspCommand(satisfyCommandId, true, raw.ToArray());


            int satisfy_Gain = 0;
            if (satisfy_Duration > 0)
            {
                // Gain is int.MaxValue over the duration times 3600; the default 224 gives
                // 2147483647 / 806400 ≈ 2663.
                satisfy_Gain = (int)Math.Round((SatisfyHandler.BitShift * int.MaxValue) / ((double)satisfy_Duration * SecsPrHour));
                // Halving after rounding turns 2663 into 1331, while
                // CalculateSatisfyRemainingDuration keeps the unshifted value.
                satisfy_Gain = satisfy_Gain >> SatisfyHandler.BitShift; //time to match 32 bit version
                // Very long durations can shift down to zero; the floor keeps the coefficient at
                // least 1.
                if (satisfy_Gain == 0)
                {
                    satisfy_Gain = 1;
                }
            }
            else
            {
                // A zero or negative duration maps straight to the largest 16-bit gain.
                satisfy_Gain = (int)short.MaxValue;
            }

            // Percentages scale onto 0..32767, e.g. a threshold of 10 gives 3276.7, rounded to
            // 3277.
            int satisfySyncThreshPerFrame = (int)Math.Round((int)short.MaxValue / 100.0 * satisfySyncThreshPerc);
            int satisfy_ProgressInt;

            satisfy_ProgressInt = (int)Math.Round((int)short.MaxValue / 100.0 * satisfy_Progress);

            // Only the gain is clamped; threshold and progress stay within short range while their
            // percentages are within 0..100.
            short[] ccoeffs = {
                                (short) ((satisfy_Gain > short.MaxValue)? short.MaxValue : satisfy_Gain),
                                (short) satisfySyncThreshPerFrame,
                                (short) satisfy_ProgressInt,
            };

            // Payload order is list index, gain, threshold, progress; IndexOf yields -1 if the
            // list id is absent.
            raw.Add((short)customListId.ToList().IndexOf("satisfy_progress_list"));
            raw.AddRange(ccoeffs);

            return new DspCommand(satisfyCommandId, true, raw.ToArray());
        }

        [PropertyEncoder("Satisfy.Duration")]
        public static PersistentVariable EncodeData(int satisfy_Duration)
        {
            // The duration is narrowed to short; its maximum of 2912 fits.
            return PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodInfo.GetCurrentMethod()), typeof(short), (short)satisfy_Duration);
        }

        [PropertyDecoder("Satisfy.Duration")]
        public static int DecodeData(Stream streamPersistentVariable)
        {
            PersistentVariable persistentVariable = PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodInfo.GetCurrentMethod()), typeof(short));
            persistentVariable.Read(streamPersistentVariable);
            return (short)persistentVariable.Value;
        }

        [PropertyTransformation]
        public static void CalculateSatisfyRemainingDuration(int satisfy_Duration, bool satisfy_Enabled, int satisfy_Progress, out int satisfy_RemainingDuration)
        {
            int remainingDuration = -1; //unknown
            if (satisfy_Enabled)
            {
                double satisfy_GainDouble;
                int remainingDurationUnits;

                if (satisfy_Progress < 100)
                {
                    satisfy_GainDouble = Math.Round(((double)SatisfyHandler.BitShift * int.MaxValue) / ((double)satisfy_Duration * SecsPrHour));
                    // Tracing duration 224 and progress 40: gain 2663, int.MaxValue / 2663 rounds
                    // to 806415 units, and times 0.6 truncates to 483849.
                    remainingDurationUnits = (int)((1 - ((double)satisfy_Progress / 100)) * Math.Round(((double)SatisfyHandler.BitShift * int.MaxValue) / satisfy_GainDouble));
                }
                else
                {
                    remainingDurationUnits = 0;
                }

                // 483849 / 3600 rounds to 134; full progress gives 0.
                remainingDuration = (int)Math.Round(remainingDurationUnits / SecsPrHour);
            }
            satisfy_RemainingDuration = remainingDuration;
        }

        [PropertyTransformation]
        public static void CalcSatisfyProgress(double[] dataLogging_SatisfyProgressPercentage, out int satisfy_Progress)
        {
            // Only the first element is read; 0.4 becomes 40.
            satisfy_Progress = (int)Math.Round(100.0 * dataLogging_SatisfyProgressPercentage[0]);
        }
    }
}
