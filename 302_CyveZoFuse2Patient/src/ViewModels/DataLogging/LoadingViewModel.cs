using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    /// <summary>
    /// The view model for the loading indicator (right now only one, but more could come).
    /// </summary>
    public class LoadingViewModel : BaseViewModel
    {
        public LoadingViewModel(IStringServiceManager stringService) : base(stringService)
        {
            AddStrings(typeof(ADLLocalStrings));
        }

        private static class ADLLocalStrings
        {
            public const string Loading = "9274";
        }
    }
}
