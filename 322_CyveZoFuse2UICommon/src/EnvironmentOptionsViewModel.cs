/*
 * Plain settable data for one environment: its id, which ear sides it has, whether sides can be
 * selected, and its segmented-control view model.
 */
using CyveZo.Fuse3.Controls.Extended.Interfaces;

namespace CyveZo.Fuse2.UICommon
{
    public class EnvironmentOptionsViewModel
    {
        public short EnvironmentId { get; set; }

        public bool HasLeftSide { get; set; }

        public bool HasRightSide { get; set; }

        public bool CanSelectSides { get; set; }
        
        public IObjectSegmentedControlViewModel ObjectSegmentedControlViewModel { get; set; }
    }
}
