/*
 * Contract for the middle panel between the two ears. It has per-ear dirty flags, an accuracy
 * message, and a copy command whose callback receives an EarSide.
 */
using System.Windows.Input;

using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public interface IRECDREUGCenterViewModel : IBaseViewModel
    {
        #region Properties

        IPediatricsContext PediatricContext { get; set; }

        ObjectName AccuracyMessageWithAgeObjectName { get; }

        ICommand CopyCommand { get; }

        bool IsRightDirty { get; set; }

        bool IsLeftDirty { get; set; }

        System.Action<EarSide> OnCopy { get; set; }

        #endregion
    }
}
