// +-------------------------------------
// |                             Satisfy
// +-------------------------------------

namespace CyveZo.Algorithm.Dooku2
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using CyveZo.Ratatosk.Product;
    using CyveZo.Ratatosk.Communication;
    using CyveZo.Ratatosk.Core;
    using CyveZo.Algorithm.Core;

    /// <summary>
    /// The code below treats Satisfy.Duration as hours, since it multiplies it by seconds per hour.
    /// Satisfy.RemainingDuration stays at -1 while satisfy is disabled.
    /// </summary>
    [Property("Satisfy.Duration", typeof(int), MinValue = 14, MaxValue = 2912, DefaultValue = 224, IsShared = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Satisfy.RemainingDuration", typeof(int), DefaultValue = -1, IsShared = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("SatisfySyncThreshPerc", typeof(int), MinValue = 0, MaxValue = 100, DefaultValue = 10, FromConfiguration = true)]
    [Property("Satisfy.Progress", typeof(int), MinValue = 0, MaxValue = 100, DefaultValue = 0, IsShared = true, IsVisibleOn = "GlobalPropertiesProgram")]
    public class SatisfyHandler : BlackboardComponent
    {
        private const double SecsPrHour = 3600.0;
        private const int BitShift = 1;

        /// <summary>
        /// When satisfy is disabled, the command carries no parameters. Otherwise it carries the
        /// progress-list index and then three scaled shorts.
        /// </summary>
        [PropertyEncoder("Satisfy.Duration", "SatisfySyncThreshPerc", "Satisfy.Progress", "Satisfy.Enabled", "CustomListId", "SatisfyCommandId")]
        public static DspCommand SatisfyEncoder(int satisfy_Duration, int satisfySyncThreshPerc, int satisfy_Progress, bool satisfy_Enabled, string[] customListId, short satisfyCommandId)
        {
            var dspCommandParameters = new List<short>();

            if (!satisfy_Enabled)
            {
                return new DspCommand(satisfyCommandId, true, dspCommandParameters.ToArray());
            }

            int satisfySysPerHour;

            if (satisfy_Duration > 0)
            {
                // The rate is the int range spread over the duration in seconds, then halved by
                // the shift. For example, 224 h gives 2147483647 / 806400 ≈ 2663.05, which rounds
                // to 2663 and shifts to 1331.
                satisfySysPerHour = (int)Math.Round(2147483647.0 / (satisfy_Duration * SecsPrHour));
                satisfySysPerHour = satisfySysPerHour >> BitShift;

                // Only durations far above the 2912 maximum round down to zero here, so the rate
                // floor is 1.
                if (satisfySysPerHour == 0)
                {
                    satisfySysPerHour = 1;
                }
            }
            else
            {
                // A zero or negative duration takes the largest rate a short can hold.
                satisfySysPerHour = short.MaxValue;
            }

            // The factor 327.67 maps 0–100 percent onto 0–32767, so 10 percent gives 3276.7, which
            // rounds to 3277.
            int syncRes = (int)Math.Round(327.67 * satisfySyncThreshPerc);
            int satisfy_ProgressRes = (int)Math.Round(327.67 * satisfy_Progress);
            // Values above short.MaxValue are clamped before the cast because a plain cast would
            // wrap them.
            var samples = new short[] { (short)(satisfySysPerHour > short.MaxValue ? short.MaxValue : satisfySysPerHour), (short)syncRes, (short)satisfy_ProgressRes };

            // Collect all parameters
            dspCommandParameters.Add((short)customListId.ToList().IndexOf("satisfy_progress_list"));
            // The command ends up with four shorts in this order: the list index, the rate, the
            // sync threshold and the progress. The list index is -1 when "satisfy_progress_list"
            // is absent from customListId.
            dspCommandParameters.AddRange(samples);

            // Finally create DspCommand
            return new DspCommand(satisfyCommandId, true, dspCommandParameters.ToArray());
        }

        /// <summary>
        /// The duration is persisted as a 16-bit value, and the 2912 maximum fits in a short.
        /// </summary>
        [PropertyEncoder("Satisfy.Duration")]
        public static PersistentVariable SatisfyDurationEncoder(int satisfy_Duration)
        {
            return PersistentVariable.Create(CommonHelpers.PersistentVariableName(System.Reflection.MethodBase.GetCurrentMethod()), typeof(short), (short)satisfy_Duration);
        }

        [PropertyDecoder("Satisfy.Duration")]
        public static int SatisfyDurationDecoder(Stream streamPersistentVariable)
        {
            var satisfyDuration = PersistentVariable.Create(CommonHelpers.PersistentVariableName(System.Reflection.MethodBase.GetCurrentMethod()), typeof(short));
            satisfyDuration.Read(streamPersistentVariable);
            // The stored short is unboxed and widened back to int.
            return (short)satisfyDuration.Value;
        }

        /// <summary>
        /// The total time is rebuilt from the unshifted rate and scaled by the unfinished share.
        /// For example, 224 h at 50 percent gives a rate of 2663 and 2147483647 / 2663 ≈ 806415.
        /// Half of that is 403207 seconds, which is 112 hours.
        /// </summary>
        [PropertyTransformation]
        public static void CalculateSatisfyRemainingDuration(int satisfy_Duration, bool satisfy_Enabled, int satisfy_Progress, out int satisfy_RemainingDuration)
        {
            int remainingHours = -1;
            if (satisfy_Enabled)
            {
                int correctedSatisfyProgress;
                if (satisfy_Progress < 100)
                {
                    var satisfySysPerHour = Math.Round(2147483647.0 / (satisfy_Duration * SecsPrHour));
                    correctedSatisfyProgress = (int)((1.0 - (satisfy_Progress / 100.0)) * Math.Round(2147483647.0 / satisfySysPerHour));
                }
                else
                {
                    // Progress of 100 or more means no time remains.
                    correctedSatisfyProgress = 0;
                }
                remainingHours = (int)Math.Round(correctedSatisfyProgress / SecsPrHour);
            }
            satisfy_RemainingDuration = remainingHours;
        }


        /// <summary>
        /// This undoes CommitSatisfyProgress using only the first array element, so 0.4 becomes 40;
        /// the array needs at least one element.
        /// </summary>
        [PropertyTransformation]
        public static void LoadSatisfyProgress(double[] dataLogging_SatisfyProgressPercentage, out int satisfy_Progress)
        {
            satisfy_Progress = (int)Math.Round(100.0 * dataLogging_SatisfyProgressPercentage[0]);
        }
    }
}
