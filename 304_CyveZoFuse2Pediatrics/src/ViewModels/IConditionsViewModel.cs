/*
 * Contract for the list of measurement conditions for one ear and REM data type. It exposes the
 * selected acoustic transform procedure and a callback that receives the view model and the
 * property-change arguments.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public interface IConditionsViewModel : IBaseViewModel
    {
        #region Properties

        ObservableCollection<ConditionItemViewModel> Conditions { get; }

        ISideREMType SideREMType { get; set; }

        Acoustic_Transform_Procedures SelectedCondition { get; set; }

        IPediatricsContext RegionContext { get; set; }

        System.Action<IConditionsViewModel, PropertyChangedEventArgs> OnConditionsChanged { get; set; }

        #endregion
    }
}
