/*
 * Adds no state or behavior to the base view model and passes it null for the string service.
 */
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    public class DeviceControlsMainContentViewModel : BaseViewModel
    {
        #region Constructor
        public DeviceControlsMainContentViewModel() : base(null)
        {
            
        }
        #endregion
    }   
}
