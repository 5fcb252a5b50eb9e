/*
 * Abstract base for a signal strength reading that subclasses reduce to a
 * NormalizedSignalStrength, which drives both ToString and comparison. It also offers medium and
 * strong thresholds. Each threshold is read once from the "CyveZo.Ratatosk.Communication"
 * configuration section, using a setting name and default that the subclass sets, and is then
 * cached. Ordering compares normalized strengths, with null sorting below any value.
 */
namespace CyveZo.Ratatosk.Communication
{
    using System;

    public abstract class SignalStrengthValue : IComparable
    {
        protected abstract NormalizedSignalStrength GetNormalizedSignalStrength();

        public abstract bool IsInFittingMode { get; }
        public abstract bool HasTimedOut { get; }

        /// <summary>
        /// Subclasses must set the setting names and defaults before the first threshold read,
        /// because the value is cached at that point and later changes are ignored.
        /// </summary>
        protected string MediumThresholdName { get; set; }
        protected string StrongThresholdName { get; set; }
        protected int DefaultMediumThreshold { get; set; }
        protected int DefaultStrongThreshold { get; set; }

        public NormalizedSignalStrength NormalizedSignalStrength => GetNormalizedSignalStrength();

        private int? mediumThreshold;
        protected int MediumThreshold
        {
            get
            {
                if (!mediumThreshold.HasValue)
                {
                    mediumThreshold = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", MediumThresholdName, DefaultMediumThreshold);
                }
                return mediumThreshold.Value;
            }
        }

        private int? strongThreshold;
        protected int StrongThreshold
        {
            get
            {
                if (!strongThreshold.HasValue)
                {
                    strongThreshold = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", StrongThresholdName, DefaultStrongThreshold);
                }
                return strongThreshold.Value;
            }
        }

        /// <summary>
        /// Null ranks below this value, and the same instance is equal without computing strengths.
        /// Otherwise the result follows the underlying value order of the NormalizedSignalStrength
        /// enum.
        /// </summary>
        public virtual int CompareTo(SignalStrengthValue other)
        {
            if (other == null)
            {
                return 1;
            }

            if (ReferenceEquals(this, other))
            {
                // If actually the same object, return 0.
                return 0;
            }

            return GetNormalizedSignalStrength().CompareTo(other.GetNormalizedSignalStrength());
        }

        /// <summary>
        /// This is the non-generic IComparable entry. A null or non-SignalStrengthValue argument
        /// throws ArgumentException, so unlike the typed overload a null here does not return 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            SignalStrengthValue left = obj as SignalStrengthValue;

            if (left == null)
            {
                throw new ArgumentException("Object must be of type SignalStrengthValue");
            }

            return CompareTo(left);
        }

        public override string ToString()
        {
            return this.NormalizedSignalStrength.ToString();
        }
    }
}
