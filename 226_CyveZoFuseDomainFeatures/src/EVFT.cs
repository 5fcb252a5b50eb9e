using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.DomainFeatures
{
    /// <summary>
    /// An environment fine-tuning feature (the volume or noise-reduction gain depths): its value
    /// is the array of its classifiers' values, each classifier at its ArrayIndex. Setting the
    /// array sets the classifiers; a classifier set on its own changes its place in the array.
    /// </summary>
    public class EVFT : Feature
    {
        private IDictionary<string, Feature> _ProductFeatures;

        public EVFT()
        {
            Classifiers = new List<EVFTClassifier>();
        }

        public EVFT(EVFT evft) : base(evft)
        {
            Classifiers = evft.Classifiers.Select(c => (EVFTClassifier)c.Clone()).ToList();
            Classifiers.ForEach(c => c.Owner = this);
            _ProductFeatures = evft._ProductFeatures;
        }

        public List<EVFTClassifier> Classifiers { get; private set; }

        /// <summary>
        /// The lowest and highest step the classifiers' values offer.
        /// </summary>
        public int MinLevel
        {
            get { return Levels.DefaultIfEmpty(0).Min(); }
        }

        public int MaxLevel
        {
            get { return Levels.DefaultIfEmpty(0).Max(); }
        }

        /// <summary>
        /// The step that leaves the classifiers' gain unchanged: 0, kept within the levels.
        /// </summary>
        public int ZeroValue
        {
            get { return Math.Max(MinLevel, Math.Min(0, MaxLevel)); }
        }

        public override object Value
        {
            get { return base.Value; }
            set
            {
                base.Value = value;
                Array values = value as Array;
                if (values == null)
                {
                    return;
                }
                foreach (EVFTClassifier classifier in Classifiers.Where(c => c.ArrayIndex >= 0 && c.ArrayIndex < values.Length))
                {
                    bool changing = classifier.IsCombinedEVFTValueChanging;
                    classifier.IsCombinedEVFTValueChanging = true;
                    classifier.Value = values.GetValue(classifier.ArrayIndex);
                    classifier.IsCombinedEVFTValueChanging = changing;
                }
            }
        }

        /// <summary>
        /// The product's features, where the classifiers the data loader adds come from.
        /// </summary>
        public void SetProductFeatures(IDictionary<string, Feature> productFeatures)
        {
            _ProductFeatures = productFeatures;
            foreach (EVFTClassifier classifier in Classifiers)
            {
                classifier.Owner = this;
            }
        }

        /// <summary>
        /// Sets the environment's gain depths for a fit: the program's own (loadInitial) or the
        /// defaults. No rule of this source derives them from the audiogram.
        /// </summary>
        public void Initialize(Audiogram audiogram, string environmentId, IDictionary<string, Feature> environmentFeatures, bool loadInitial)
        {
            foreach (EVFTClassifier classifier in Classifiers)
            {
                classifier.Owner = this;
            }
            if (!loadInitial || Value == null)
            {
                Value = DefaultFeatureValue is Array ? ((Array)DefaultFeatureValue).Clone() : DefaultFeatureValue;
            }
        }

        public override object Clone()
        {
            return new EVFT(this);
        }

        internal void OnClassifierChanged(EVFTClassifier classifier)
        {
            Array values = Value as Array;
            if (values == null || classifier.ArrayIndex < 0 || classifier.ArrayIndex >= values.Length)
            {
                return;
            }
            Array changed = (Array)values.Clone();
            changed.SetValue(Convert.ChangeType(classifier.Value, changed.GetType().GetElementType()), classifier.ArrayIndex);
            base.Value = changed;
        }

        private IEnumerable<int> Levels
        {
            get
            {
                int level;
                return Classifiers.SelectMany(c => c.Values.Keys).Concat(Values.Keys)
                    .Where(k => int.TryParse(k, out level)).Select(int.Parse);
            }
        }
    }

    /// <summary>
    /// One classifier of an environment fine-tuning feature, at its place in the array.
    /// </summary>
    public class EVFTClassifier : Feature
    {
        public EVFTClassifier()
        {
        }

        public EVFTClassifier(EVFTClassifier classifier) : base(classifier)
        {
            ArrayIndex = classifier.ArrayIndex;
        }

        public int ArrayIndex { get; set; }

        /// <summary>
        /// Set while the whole array is being set, so the classifier does not write back to it.
        /// </summary>
        public bool IsCombinedEVFTValueChanging { get; set; }

        internal EVFT Owner { get; set; }

        public override object Value
        {
            get { return base.Value; }
            set
            {
                base.Value = value;
                if (!IsCombinedEVFTValueChanging && Owner != null && value != null)
                {
                    Owner.OnClassifierChanged(this);
                }
            }
        }

        public override object Clone()
        {
            return new EVFTClassifier(this);
        }
    }
}
