using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeatures;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// The product's device options and the features that come and go with them.
    /// </summary>
    public partial class ActiveProduct
    {
        /// <summary>
        /// Whether the product's options (filtered by what it offers) hold every bit of option.
        /// </summary>
        public bool HasDeviceOption(DeviceOptions option)
        {
            return _Options.HasValue && ((DeviceOptions)_Options.Value & option) == option;
        }

        /// <summary>
        /// Whether the program in that slot is a telecoil program (its environment has the
        /// telecoil feature).
        /// </summary>
        public bool IsTelcoilActive(int slotIndex)
        {
            return AvailablePrograms != null && slotIndex >= 0 && slotIndex < AvailablePrograms.Count &&
                   AvailablePrograms[slotIndex].CurrentEnvironment != null &&
                   AvailablePrograms[slotIndex].CurrentEnvironment.ContainsFeatureWithId("Tel");
        }

        public SysCurve GetMsgCurve()
        {
            return CurrentProgram != null ? CurrentProgram.MSGCurve : null;
        }

        /// <summary>
        /// The TSG features (UI category TSG) leave the instrument features, kept aside to come
        /// back when the option does.
        /// </summary>
        private void RemoveTsgFeature()
        {
            if (HIFeatures == null)
            {
                return;
            }
            foreach (Feature feature in HIFeatures.Values.Where(f => f.UICategory == "TSG").ToList())
            {
                _tsgFeaturesToRemove.Add(feature);
                HIFeatures.Remove(feature.ID);
            }
        }

        private void AddFeatures(IEnumerable<Feature> features)
        {
            if (HIFeatures == null)
            {
                return;
            }
            foreach (Feature feature in features.Where(f => !HIFeatures.ContainsKey(f.ID)))
            {
                HIFeatures.Add(feature.ID, feature);
            }
        }
    }
}
