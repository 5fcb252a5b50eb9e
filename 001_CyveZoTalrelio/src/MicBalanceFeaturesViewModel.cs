/*
 * Groups the three mic-balance slots that AdvancedFeaturePageViewModel.AddFeature fills for one
 * ear, each a SynchronizedFeaturesViewModel holding a feature and an optional synchronized
 * partner. The group counts as valid or visible only when all three slots exist and report so, and
 * disposal cascades to whichever slots are set.
 */
using CyveZo.Fuse.DomainFeatures;

namespace CyveZo.Talrelio
{
    public class MicBalanceFeaturesViewModel : CyveZo.Fuse.UI.FittingControls.ViewModels.AbsractFeatureViewModel
    {
        private bool _IsDisposed = false;

        public SynchronizedFeaturesViewModel InputLevel { get; set; }
        public SynchronizedFeaturesViewModel MicLevel { get; set; }
        public SynchronizedFeaturesViewModel MicMute { get; set; }
        public string BalanceFeatureType { get; set; }

        public override bool IsValid()
        {
            // A missing slot makes the whole group invalid, so a group whose MicMute feature never
            // arrived returns false.
            return InputLevel != null && InputLevel.IsValid() && MicLevel != null && MicLevel.IsValid() && MicMute != null && MicMute.IsValid();
        }

        public override bool IsVisible
        {
            get { return InputLevel != null && InputLevel.IsVisible && MicLevel != null && MicLevel.IsVisible && MicMute != null && MicMute.IsVisible; }
        }

        public bool Enabled
        {
            get { return true; }
        }

        /// <summary>
        /// The flag stops the slots from being disposed twice, while base.Dispose still runs on
        /// every call.
        /// </summary>
        public override void Dispose()
        {
            if (!_IsDisposed)
            {
                if (InputLevel != null)
                {
                    InputLevel.Dispose();
                }
                if (MicLevel != null)
                {
                    MicLevel.Dispose();
                }
                if (MicMute != null)
                {
                    MicMute.Dispose();
                }
                _IsDisposed = true;
            }
            base.Dispose();
        }
    }
}
