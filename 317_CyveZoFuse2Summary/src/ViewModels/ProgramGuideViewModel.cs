using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.Summary.ViewModels;

/// <summary>
/// Class for handling Program Guide app section.
/// </summary>
public class ProgramGuideViewModel : ProgramsListViewModel
{
    /// <summary>
    /// GenerateSectionContent.
    /// </summary>
    /// <param name="uiProgramSlot"></param>
    /// <param name="uiProgramSlotOtherSide"></param>
    /// <param name="earSide"></param>
    /// <returns></returns>
    protected override object GenerateSectionContent(IUIProgramSlot uiProgramSlot, IUIProgramSlot uiProgramSlotOtherSide, EarSide earSide)
    {
        // The body text is the slot's environment description. The other-side slot and ear side
        // are ignored here.
        return GetString(uiProgramSlot.EnvironmentDescriptionStringId);
    }

    /// <summary>
    /// The heading comes from the slot's environment, not from a user-set program name.
    /// </summary>
    protected override ObjectName GenerateSectionName(IUIProgramSlot uiProgramSlot)
    {
        return GetString(uiProgramSlot.GetDisplayNameIdFromEnvironment());
    }

    /// <summary>
    /// The base calls this override so the string IDs below are registered before content is
    /// generated.
    /// </summary>
    protected override void AddStrings()
    {
        AddStrings(typeof(RunTimeStringIDs));
    }

    /// <summary>
    /// The final true is passed on to the base class, which decides what it controls.
    /// </summary>
    public ProgramGuideViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, SummaryReportType sectionReportType, EarSide earSide, IFittingAPIProgramsHandler programs, IFittingAPISatisfyHandler satisfy, IFittingAPISessionPropertiesHandler sessionProperties, IFittingAPIFittingRuleHandler fittingRule, IPreferenceService preferenceService, IConfigMan configMan, IFittingAPIFeaturesHandler featuresHandler, IFittingAPICrosBiCrosHandler crosBiCrosHandler)
        : base(stringService, cyvezoDialogService, sectionReportType, earSide, programs, satisfy, sessionProperties, fittingRule, preferenceService, configMan, featuresHandler, crosBiCrosHandler, true)
    {

    }

    /// <summary>
    /// The strings are removed after the base dispose, so base teardown can still resolve texts.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        RemoveStrings(typeof(RunTimeStringIDs));
    }

    /*****************************************************
     * Private stuff
    *****************************************************/

    /// <summary>
    /// This classs is used for handling UI string ID.
    /// </summary>
    internal static class RunTimeStringIDs
    {
        #region Public constants
        /// <summary>
        /// Program
        /// </summary>
        public const string PROGRAM = "2908";
        /// <summary>
        /// All Around
        /// </summary>
        public const string ALL_AROUND = "3654";
        /// <summary>
        /// Restaurant
        /// </summary>
        public const string RESTAURANT = "3655";
        /// <summary>
        /// Music
        /// </summary>
        public const string MUSIC = "3656";
        /// <summary>
        /// Party
        /// </summary>
        public const string PARTY = "3657";
        /// <summary>
        /// Traffic
        /// </summary>
        public const string TRAFFIC = "3658";
        /// <summary>
        /// Description for ProgramID=0
        /// </summary>
        public const string DESCRIPTION_4999 = "4999";
        /// <summary>
        /// Description for ProgramID=1
        /// </summary>
        public const string DESCRIPTION_5000 = "5000";
        /// <summary>
        /// Description for ProgramID=2
        /// </summary>
        public const string DESCRIPTION_5001 = "5001";
        /// <summary>
        /// Description for ProgramID=3
        /// </summary>
        public const string DESCRIPTION_5002 = "5002";
        /// <summary>
        /// Description for ProgramID=4
        /// </summary>
        public const string DESCRIPTION_5003 = "5003";
        /// <summary>
        /// Description for ProgramID=5
        /// </summary>
        public const string DESCRIPTION_5004 = "5004";
        /// <summary>
        /// Description for ProgramID=6
        /// </summary>
        public const string DESCRIPTION_5005 = "5005";
        /// <summary>
        /// Description for ProgramID=7
        /// </summary>
        public const string DESCRIPTION_5006 = "5006";
        /// <summary>
        /// Description for ProgramID=8
        /// </summary>
        public const string DESCRIPTION_5007 = "5007";
        /// <summary>
        /// Description for ProgramID=9
        /// </summary>
        public const string DESCRIPTION_5008 = "5008";
        /// <summary>
        /// Description for ProgramID=10
        /// </summary>
        public const string DESCRIPTION_5009 = "5009";
        /// <summary>
        /// Description for ProgramID=11
        /// </summary>
        public const string DESCRIPTION_5010 = "5010";
        #endregion
    }
}
