/*
 * Fine-tuning view model for remote fittings: it hands the data model to the base class and sets
 * Title from the string manager, or leaves it null when no manager is given.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.Fuse2.Patient.Models
{
    public class RemoteFineTuningViewModel : FineTuningViewModel
    {
        public RemoteFineTuningViewModel(IStringServiceManager stringManager, RemoteFineTuningDataModel rft) : base(rft) 
        {
            Title = stringManager?.GetString(RunTimeStringIDs.RemoteFitting);
        }

        private static class RunTimeStringIDs
        {
            public const string RemoteFitting = "9467";
        }
    }
}
