/*
 * Specialises the fine-tuning item for in-office and live sessions: it sets a localized title and
 * turns off expansion.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.Fuse2.Patient.Models;

public class InOfficeTuningViewModel : FineTuningViewModel
{
    #region Constructors
    public InOfficeTuningViewModel(IStringServiceManager stringManager, RemoteFineTuningDataModel rft) : base(rft)
    {
        // A LiveFitting subtype picks the live-session string, and any other subtype picks the
        // in-office one; without a string manager, Title stays null.
        Title = stringManager?.GetString(rft.RFTSubType == RFTSubType.LiveFitting ? RunTimeStringIDs.LiveAssistSession : RunTimeStringIDs.InOfficeSession);
    }
    #endregion

    #region Properties
    public override bool CanExpand => false;

    #endregion

    #region Fields

    private static class RunTimeStringIDs
    {
        public const string InOfficeSession = "9420";
        public const string LiveAssistSession = "10511";
    }
    #endregion
}
