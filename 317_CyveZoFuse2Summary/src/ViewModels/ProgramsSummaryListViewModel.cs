/*
 * Produces a table of program names per slot for both ears, each row holding the right name, the
 * 1-based slot number and the left name. Initialize registers the runtime string IDs and
 * subscribes to language changes; InitializeAsync validates remote-control display names, then
 * creates ProgramsList and fills it. On each language change the list is cleared and rebuilt from
 * the current program slots, which relies on InitializeAsync having created it. Dispose
 * unsubscribes before releasing the list.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class ProgramsSummaryListViewModel : ReportSectionBase
    {

        #region [Private]
        private readonly SummaryReportType _ReportType;

        /// <summary>
        /// Supplies the program slots for each ear; read through ProgramsHandler.
        /// </summary>
        private IFittingAPIProgramsHandler _ProgramsHandler;

        private readonly IStringServiceManager _StringServiceManager;

        private readonly IPreferenceService _PreferenceService;

        private readonly CyveZo.Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPISessionPropertiesHandler _SessionHandler;

        /// <summary>
        /// String IDs registered with the string service by Initialize through AddStrings.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string RIGHT = "7618";
            public const string LEFT = "7619";
            public const string PROGRAM = "2908";
        }

        #endregion

        #region [Properties]

        protected IFittingAPIProgramsHandler ProgramsHandler => _ProgramsHandler;

        /// <summary>
        /// Each tuple is (right name, slot number, left name); stays null until InitializeAsync
        /// runs.
        /// </summary>
        public ObservableCollection<Tuple<string, string, string>> ProgramsList { get; set; }

        #endregion

        #region [Ctor]

        public ProgramsSummaryListViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
            SummaryReportType sectionReportType, EarSide earSide, IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIProgramsHandler programs,
            IPreferenceService preferenceService)
            : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            _ReportType = sectionReportType;
            _ProgramsHandler = programs;
            _StringServiceManager = stringService;
            _PreferenceService = preferenceService;
            _SessionHandler = sessionHandler;
        }

        #endregion

        #region [API]

        public override void Initialize()
        {
            base.Initialize();
            AddStrings(typeof(RunTimeStringIDs));
            // Removed again in Dispose; each extra Initialize call adds one more subscription.
            _StringServiceManager.AfterLanguageChange += StringService_AfterLanguageChange;
        }

        /// <summary>
        /// async void to match the event signature; the list is cleared first so the rebuild does
        /// not append a second copy of every row.
        /// </summary>
        private async void StringService_AfterLanguageChange(object sender, EventArgs e)
        {
            ProgramsList.Clear();
            await GenerateProgramsSummaryList();
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            ValidateProgramNames();
            ProgramsList = new ObservableCollection<Tuple<string, string, string>>();
            await GenerateProgramsSummaryList();
        }

        private void ValidateProgramNames()
        {
            // The right active product is preferred; the left is used only when the right is null.
            Fuse2.Domain.Interfaces.IActiveProduct activeProduct =  this._SessionHandler.RightActiveProduct != null ? this._SessionHandler.RightActiveProduct : this._SessionHandler.LeftActiveProduct;
            this._SessionHandler.ValidateRemoteControlDisplayNames(activeProduct);
           
        }

        public override void Dispose()
        {
            // The handler is detached before the base and the list are disposed.
            _StringServiceManager.AfterLanguageChange -= StringService_AfterLanguageChange;
            base.Dispose();
            if (ProgramsList != null)
            {
                ProgramsList.DisposeList();
                ProgramsList = null;
            }
        }
        #endregion

        #region [Internal]

        private async Task GenerateProgramsSummaryList()
        {
            List<IUIProgramSlot> listLeToProgram = await ProgramsHandler?.GetProgramSlots(EarSide.Left);
            List<IUIProgramSlot> listRightProgram = await ProgramsHandler?.GetProgramSlots(EarSide.Right);

            // No rows are added unless both sides return a slot list, even if one ear alone has
            // programs.
            if (listLeToProgram != null && listRightProgram != null)
            {
                // Copy the programs to ProgramsList with sorted order
                int count1 = Math.Min(listLeToProgram.Count, 4);
                int count2 = Math.Min(listRightProgram.Count, 4);

                // Loop for max slot count of both ears
                int count = Math.Max(count1, count2);
                // Only the first four slots of each ear are scanned; e.g. 6 left and 3 right slots
                // give 4 and 3, so slots 1 to 4 are checked.
                for (int itr = 0; itr < count; itr++)
                {
                    string leftEarData = string.Empty;
                    // A name is shown only for Regular slots. Other slot types with a program
                    // still produce a row, but their side stays blank.
                    if (itr < listLeToProgram.Count && listLeToProgram[itr].HasProgramOnSlot && listLeToProgram[itr].EnvironmentId > 0 &&
                        listLeToProgram[itr].SlotType == UIProgramSlotType.Regular)
                    {
                        leftEarData = GetProgramName(listLeToProgram[itr]).StringValue;
                    }
                    string rightEarData = string.Empty;
                    if (itr < listRightProgram.Count && listRightProgram[itr].HasProgramOnSlot && listRightProgram[itr].EnvironmentId > 0 &&
                        listRightProgram[itr].SlotType == UIProgramSlotType.Regular)
                    {
                        rightEarData = GetProgramName(listRightProgram[itr]).StringValue;
                    }

                    // A row is added when either ear has a program with EnvironmentId above 0 at
                    // this slot, whatever its slot type; slots empty on both ears add no row, and
                    // since the number comes from the loop index the shown numbers can skip.
                    if (itr < listLeToProgram.Count && listLeToProgram[itr].HasProgramOnSlot && listLeToProgram[itr].EnvironmentId > 0 ||
                        itr < listRightProgram.Count && listRightProgram[itr].HasProgramOnSlot && listRightProgram[itr].EnvironmentId > 0)
                    {
                        // Right comes first in the tuple, then the 1-based slot number, then left.
                        ProgramsList.Add(new Tuple<string, string, string>(rightEarData, (itr + 1).ToString(), leftEarData));
                    }
                }
            }
        }

        private ObjectName GetProgramName(IUIProgramSlot uiProgramSlot)
        {
            // EnvironmentId indexes AvailableEnvironments to get the string ID passed to
            // GetString.
            var objNme = GetString(uiProgramSlot.AvailableEnvironments[uiProgramSlot.EnvironmentId]);
            if (objNme != null && IsDefaultLanguage())
            {
                // In the default language StringValue is replaced by OriginalString.
                objNme.StringValue = objNme.OriginalString;
            }
            return objNme;
        }

        private bool IsDefaultLanguage()
        {
            bool isDefaultLanaguge = false;
            // True only when the 'Language' preference exists and equals the string service's
            // current Language exactly, compared ordinally and so case-sensitively; a null
            // preference gives false.
            string defaultLanguageId = _PreferenceService.GetValue<string>("Language");
            if (defaultLanguageId != null)
            {
                isDefaultLanaguge = (string.Compare(defaultLanguageId, _StringServiceManager.Language, StringComparison.Ordinal) == 0);
            }

            return isDefaultLanaguge;
        }


        #endregion
    }
}
