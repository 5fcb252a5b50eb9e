using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.UI.FittingControls;
using CyveZo.Fuse.UI.FittingControls.ViewModels;

namespace CyveZo.Talrelio
{
     /// <summary>
    /// This class contains the previous balance behavior of the SAS, SM and BT platforms.
    /// </summary>
    public class LegacyMicBalanceFeaturesViewModel : BasicFeatureViewModel
    {
        /// <summary>
        /// Holds the Bt or Sas type that AddFeature sets, together with the input and mic labels
        /// and tips chosen for the current environment.
        /// </summary>
        public string BalanceFeatureType { get; set; }
        public ObjectName InputLevelLabel { get; set; }
        public ObjectName MicLevelLabel { get; set; }
        public ObjectName InputLevelTips { get; set; }
        public ObjectName MicLevelTips { get; set; }
    }
}
