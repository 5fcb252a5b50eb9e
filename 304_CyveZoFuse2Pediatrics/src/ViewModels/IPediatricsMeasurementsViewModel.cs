/*
 * Contract for the top-level measurements view. It exposes the shared context, a segmented control
 * for switching between measurements, a minimum-points flag and a close command.
 */
using System.Windows;
using System.Windows.Input;

using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Controls.Extended.Interfaces;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public interface IPediatricsMeasurementsViewModel : IBaseViewModel
    {
        #region Properties

        IPediatricsContext PediatricsRegionContext { get; set; }

        IObjectSegmentedControlViewModel PediatricsMeasurementsSegments { get; }

        bool IsMinimumPoints { get; }

        ICommand CloseCommand { get; }

        #endregion
    }
}
