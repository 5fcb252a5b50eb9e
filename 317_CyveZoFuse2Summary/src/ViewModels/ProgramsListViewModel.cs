/*
 * Builds the summary report's program list: it validates remote-control display names on the
 * active product, reads the program slots of both ears, pairs them row by row, and turns each row
 * into a left/right section pair with a localized environment label. Each column holds a
 * HeaderedContentViewModel whose body comes from the abstract GenerateSectionContent, or a
 * TransparentPrintFlag when that ear has nothing to show. Derived classes also supply AddStrings,
 * which Initialize calls. InitializeAsync fixes the order: base setup, name validation, list
 * generation, then synchronous and asynchronous initialization of each row's section.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public abstract class ProgramsListViewModel : SectionContentListViewModel
    {
        #region ---     Constants      ---

        /// <summary>
        /// String ids resolved through GetString: NONE labels a slot without a usable environment
        /// name, PHONE_NOW is the fallback label for phone-now programs, and TSG prefixes or
        /// replaces the label when TSG is on.
        /// </summary>
        private const string NONE = "232";
        private const string PHONE_NOW = "6917";    // Phone now
        private const string TSG = "5765";          // TSG

        #endregion

        #region ---     Private Members     ---

        private readonly IFittingAPIProgramsHandler _Programs;
        private readonly IFittingAPISatisfyHandler _Satisfy;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly IFittingAPIFittingRuleHandler _FittingApiFittingRules;
        private readonly IPreferenceService _PreferenceService;
        private readonly IConfigMan _ConfigMan;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        /// <summary>
        /// When true, the columns are mirrored: the left column shows the right ear's slots and the
        /// right column the left ear's, and the ear passed to every per-side lookup flips with
        /// them.
        /// </summary>
        private readonly bool _ApplyPatientSide;

        #endregion

        #region ---     Properties      ---

        /// <summary>
        /// Read-only access for derived classes; the CROS/BiCROS handler and the side flag stay
        /// private.
        /// </summary>
        protected IFittingAPIProgramsHandler Programs => _Programs;

        protected IFittingAPISatisfyHandler Satisfy => _Satisfy;
        
        protected IFittingAPISessionPropertiesHandler SessionProperties => _SessionProperties;

        protected IFittingAPIFittingRuleHandler FittingApiFittingRules => _FittingApiFittingRules;

        protected IPreferenceService PreferenceService => _PreferenceService;

        protected IConfigMan ConfigMan => _ConfigMan;

        protected IFittingAPIFeaturesHandler FeaturesHandler => _FeaturesHandler;

        #endregion

        protected ProgramsListViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, SummaryReportType sectionReportType, 
            EarSide earSide, IFittingAPIProgramsHandler programs, IFittingAPISatisfyHandler satisfy, IFittingAPISessionPropertiesHandler sessionProperties,
            IFittingAPIFittingRuleHandler fittingRule, IPreferenceService preferenceService, IConfigMan configMan, IFittingAPIFeaturesHandler featuresHandler, 
            IFittingAPICrosBiCrosHandler crosBiCrosHandler, bool applyPatientSide) : 
            base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            _Programs = programs;
            _Satisfy = satisfy;
            _SessionProperties = sessionProperties;
            _FittingApiFittingRules = fittingRule;
            _PreferenceService = preferenceService;
            _ConfigMan = configMan;
            _FeaturesHandler = featuresHandler;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _ApplyPatientSide = applyPatientSide;
        }

        #region ---     ViewModel overrides     ---

        public override void Initialize()
        {
            base.Initialize();
            AddStrings();
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            ValidateProgramNames();

            await GeneratePrograms();

            // Runs after GeneratePrograms because it walks ItemsList; when _Programs is present,
            // that list has just been replaced with the new rows.
            InitializeItemList();
            await InitializeItemListAsync();
        }

        /// <summary>
        /// Picks one product to validate against: for a CROS fitting with a monaural transmitter
        /// side, the product on the receiver side; otherwise the right product, or the left one
        /// when no right product is active. Does nothing when no session properties were injected.
        /// </summary>
        private void ValidateProgramNames()
        {
            if (_SessionProperties == null)
                return;
            var activeProduct = _SessionProperties.FittingType == FittingTypes.CROS &&
                             _CrosBiCrosHandler.TxSide.IsMonaural()
                ? _SessionProperties.GetActiveProduct(_CrosBiCrosHandler.RxSide)
                : _SessionProperties.RightActiveProduct != null
                    ? _SessionProperties.RightActiveProduct
                    : _SessionProperties.LeftActiveProduct;
            _SessionProperties.ValidateRemoteControlDisplayNames(activeProduct);
        }

        /// <summary>
        /// Each item is cast to ProgramListItemViewModel, so the list must hold only that type;
        /// items are disposed before the list is cleared and dropped, and base cleanup runs last.
        /// </summary>
        public override void Dispose()
        {
            if (ItemsList != null)
            {
                foreach (ProgramListItemViewModel item in ItemsList)
                {
                    item.Dispose();
                }

                ItemsList.Clear();
                ItemsList = null;
            }

            base.Dispose();
        }

        #endregion

        /// <summary>
        /// A fresh ListViewModel is assigned to ItemsList only at the end, so a null slot list on
        /// either side leaves an empty list rather than the old rows. Without a programs handler it
        /// returns early and ItemsList is left as is.
        /// </summary>
        protected async Task GeneratePrograms()
        {
            if (_Programs == null)
            {
                await Task.CompletedTask;
                return;
            }

            // With _ApplyPatientSide set, the left list holds the right ear's slots and the right
            // list the left ear's.
            List<IUIProgramSlot> leftUIProgramSlots = _ApplyPatientSide
                ? await _Programs.GetProgramSlots(EarSide.Right)
                : await _Programs.GetProgramSlots(EarSide.Left);

            List<IUIProgramSlot> rightUIProgramSlots = _ApplyPatientSide
                ? await _Programs.GetProgramSlots(EarSide.Left)
                : await _Programs?.GetProgramSlots(EarSide.Right);

            var newList = new ListViewModel();

            if (leftUIProgramSlots != null && rightUIProgramSlots != null)
            {
                // At most four slots per side are considered. Example: 6 left slots and 3 right
                // slots give counts 4 and 3, so i runs from 0 to 3; at i = 3 only the left side
                // can qualify, because 3 < 3 fails for the right list.
                var leftProgramCount = System.Math.Min(leftUIProgramSlots.Count, 4);
                var rightProgramCount = System.Math.Min(rightUIProgramSlots.Count, 4);

                for (int i = 0; i < System.Math.Max(leftProgramCount, rightProgramCount); i++)
                {
                    ProgramListItemViewModel programListItem = new(StringService, CyveZoDialogService);

                    LeftRightCenterSectionViewModel leftRightCenterSectionViewModel = new();
                    leftRightCenterSectionViewModel.ReportType = SectionReportType;

                    // A side qualifies only if the slot exists, holds a program, has an
                    // EnvironmentId above zero and is a Regular slot. A row where neither side
                    // qualifies is skipped, so row positions can differ from slot indexes.
                    bool addLeftSlot = i < leftUIProgramSlots.Count &&
                                       leftUIProgramSlots[i].HasProgramOnSlot &&
                                       leftUIProgramSlots[i].EnvironmentId > 0 &&
                                       leftUIProgramSlots[i].SlotType == UIProgramSlotType.Regular;

                    bool addRightSlot = i < rightUIProgramSlots.Count &&
                                        rightUIProgramSlots[i].HasProgramOnSlot &&
                                        rightUIProgramSlots[i].EnvironmentId > 0 &&
                                        rightUIProgramSlots[i].SlotType == UIProgramSlotType.Regular;

                    if (addLeftSlot || addRightSlot)
                    {
                        // Each auto-phone flag reads the product of the ear whose slots feed the
                        // matching list: without _ApplyPatientSide the flag used for left slots
                        // reads the left-ear product, and with it the right-ear product. A missing
                        // session, product or store counts as unsupported.
                        var isRightAutoPhoneSupported = !_ApplyPatientSide ? SessionProperties?.GetActiveProduct(EarSide.Left)?.ProductStore?.IsAutoPhoneSupported ?? false : SessionProperties?.GetActiveProduct(EarSide.Right)?.ProductStore?.IsAutoPhoneSupported ?? false;
                        var isLeftAutoPhoneSupported = !_ApplyPatientSide ? SessionProperties?.GetActiveProduct(EarSide.Right)?.ProductStore?.IsAutoPhoneSupported ?? false : SessionProperties?.GetActiveProduct(EarSide.Left)?.ProductStore?.IsAutoPhoneSupported ?? false;

                        // A slot counts as phone-now only when its side qualifies, its ear's
                        // product supports auto phone, and both ProgramIndex and EnvironmentId
                        // equal 5.
                        bool isLeftProgramPhoneNow = addLeftSlot && isRightAutoPhoneSupported && leftUIProgramSlots[i] != null && leftUIProgramSlots[i].ProgramIndex == 5 && leftUIProgramSlots[i].EnvironmentId == 5;
                        bool isRightProgramPhoneNow = addRightSlot && isLeftAutoPhoneSupported && rightUIProgramSlots[i] != null && rightUIProgramSlots[i].ProgramIndex == 5 && rightUIProgramSlots[i].EnvironmentId == 5;

                        // Number and main name come from the left slot when it qualifies;
                        // otherwise they come from the right slot, which must qualify to reach
                        // this point.
                        programListItem.ProgramNumber = addLeftSlot ? leftUIProgramSlots[i].ProgramIndex : rightUIProgramSlots[i].ProgramIndex;
                        programListItem.MainProgramName = addLeftSlot ? leftUIProgramSlots[i].ProgramDisplayName : rightUIProgramSlots[i].ProgramDisplayName;

                        // The ear passed for the section and for the TSG lookups is the ear the
                        // slots came from, so it flips with _ApplyPatientSide. The other side's
                        // slot is passed only when it also qualifies.
                        if (addLeftSlot)
                        {
                            var leftSlot = leftUIProgramSlots[i];
                            var rightSlot = addRightSlot ? rightUIProgramSlots[i] : null;
                            var sectionViewModel = _ApplyPatientSide
                                ? GenerateHeaderedContentViewModelForSide(leftSlot, rightSlot, EarSide.Right)
                                : GenerateHeaderedContentViewModelForSide(leftSlot, rightSlot, EarSide.Left);

                            sectionViewModel.SectionDisplayName = _ApplyPatientSide
                                ? GetProgramEnvironmentDisplay(leftSlot, IsTsgEnabled(leftSlot.ProgramIndex, EarSide.Right), IsTsgMicEnabled(leftSlot.ProgramIndex, EarSide.Right), isRightProgramPhoneNow, isLeftProgramPhoneNow)
                                : GetProgramEnvironmentDisplay(leftSlot, IsTsgEnabled(leftSlot.ProgramIndex, EarSide.Left), IsTsgMicEnabled(leftSlot.ProgramIndex, EarSide.Left), isRightProgramPhoneNow, isLeftProgramPhoneNow);

                            leftRightCenterSectionViewModel.ContentLeft = sectionViewModel;
                        }
                        else
                        {
                            // A TransparentPrintFlag fills the empty column so the row still has
                            // both sides.
                            leftRightCenterSectionViewModel.ContentLeft = new TransparentPrintFlag();
                        }

                        if (addRightSlot)
                        {
                            var rightSlot = rightUIProgramSlots[i];
                            var leftSlot = addLeftSlot ? leftUIProgramSlots[i] : null;
                            var sectionViewModel = _ApplyPatientSide
                                ? GenerateHeaderedContentViewModelForSide(rightSlot, leftSlot, EarSide.Left)
                                : GenerateHeaderedContentViewModelForSide(rightSlot, leftSlot, EarSide.Right);

                            sectionViewModel = _ApplyPatientSide
                                ? GenerateHeaderedContentViewModelForSide(rightUIProgramSlots[i], leftSlot, EarSide.Left)
                                : GenerateHeaderedContentViewModelForSide(rightUIProgramSlots[i], leftSlot, EarSide.Right);

                            sectionViewModel.SectionDisplayName = _ApplyPatientSide
                                ? GetProgramEnvironmentDisplay(rightSlot, IsTsgEnabled(rightSlot.ProgramIndex, EarSide.Left), IsTsgMicEnabled(rightSlot.ProgramIndex, EarSide.Left), isRightProgramPhoneNow, isLeftProgramPhoneNow)
                                : GetProgramEnvironmentDisplay(rightSlot, IsTsgEnabled(rightSlot.ProgramIndex, EarSide.Right), IsTsgMicEnabled(rightSlot.ProgramIndex, EarSide.Right), isRightProgramPhoneNow, isLeftProgramPhoneNow);

                            leftRightCenterSectionViewModel.ContentRight = sectionViewModel;
                        }
                        else
                        {
                            leftRightCenterSectionViewModel.ContentRight = new TransparentPrintFlag();
                        }

                        programListItem.LeftRightCenterSection = leftRightCenterSectionViewModel;
                        newList.Add(programListItem);
                    }
                }
            }            

            ItemsList = newList;
        }

        /// <summary>
        /// TSG counts as off for the transmitter side while CROS/BiCROS is enabled; otherwise the
        /// features handler decides per side and program.
        /// </summary>
        private bool IsTsgEnabled(int programIndex, EarSide side)
        {
            return !IsCrosFitForSide(side) && FeaturesHandler.IsTsgEnabled(side, programIndex);
        }

        private bool IsCrosFitForSide(EarSide side)
        {
            return _CrosBiCrosHandler.CrosBiCrosEnabled() && _CrosBiCrosHandler.TxSide == side;
        }

        /// <summary>
        /// Products reporting SupportsDooku1OrNewer expose a mute flag, so its value is inverted;
        /// older ones expose the mic-enabled flag directly. A null feature value yields false in
        /// both cases.
        /// </summary>
        private bool IsTsgMicEnabled(int programIndex, EarSide side)
        {
            object isTsgMicEnabled;
            if (SessionProperties.SupportsDooku1OrNewer)
            {
                isTsgMicEnabled = FeaturesHandler.GetProgramFeatureValue(side, programIndex, "TSG.TSGRemoteControlMute");
                if (isTsgMicEnabled != null)
                {
                    isTsgMicEnabled = !((bool)isTsgMicEnabled);
                }

            }
            else
            {
                isTsgMicEnabled = FeaturesHandler.GetProgramFeatureValue(side, programIndex, "TSG.MicEnabled");
            }
            
            return isTsgMicEnabled != null && ((bool) isTsgMicEnabled);
        }

        /// <summary>
        /// Resolves the slot's EnvironmentId through AvailableEnvironments to a string id, then
        /// picks the label. A phone-now slot on its side gets the localized value, with the
        /// PHONE_NOW label as fallback. In the default language the original string is used, and
        /// otherwise the localized value. A null slot yields the NONE label.
        /// </summary>
        private string GetProgramEnvironmentDisplay(IUIProgramSlot slot, bool isTsg, bool isTsgMic, bool isRightSupportsPhoneNow, bool isLeftSupportPhoneNow)
        {
            string returnValue = string.Empty;
            if (slot != null)
            {
                var programName = string.Empty;
                if (slot.AvailableEnvironments?.ContainsKey(slot.EnvironmentId) ?? false)
                {
                    programName = slot.AvailableEnvironments[slot.EnvironmentId];
                }

                // A missing or blank environment name falls back to the NONE id and also
                // suppresses the TSG label for this slot.
                if (string.IsNullOrWhiteSpace(programName))
                {
                    programName = NONE;
                    isTsg = false;
                }

                // The flags are matched against the slot's own Side, so a right-side phone-now
                // flag never relabels a left slot.
                if (slot.Side == EarSide.Right && isRightSupportsPhoneNow || slot.Side == EarSide.Left && isLeftSupportPhoneNow)
                {
                    returnValue = GetString(programName)?.StringValue ?? GetString(PHONE_NOW)?.StringValue ?? string.Empty;
                }
                else if (IsDefaultLanguage())
                {
                    returnValue = GetString(programName)?.OriginalString ?? string.Empty;
                }
                else
                {
                    returnValue = GetString(programName)?.StringValue ?? string.Empty;
                }
                

                // With TSG on, the label becomes "T + N" when the mic is enabled and a name was
                // found, where T is the TSG label and N the name; otherwise the TSG label replaces
                // the name.
                if (isTsg)
                {
                    if (isTsgMic && !string.IsNullOrWhiteSpace(returnValue))
                    {
                        returnValue = string.Format("{0} + {1}", GetString(TSG).StringValue,
                            returnValue);
                    }
                    else
                    {
                        returnValue = GetString(TSG).StringValue;
                    }
                }
            }
            else
            {
                returnValue = GetString(NONE).StringValue;
            }

            return returnValue;
        }

        #region ---     Private Methods     ---

        /// <summary>
        /// The header name comes from GetProgramName and the body from the subclass's
        /// GenerateSectionContent, both built for the given ear.
        /// </summary>
        private HeaderedContentViewModel GenerateHeaderedContentViewModelForSide(IUIProgramSlot uiProgramSlot, IUIProgramSlot uiProgramSlotOtherSide, EarSide earSide)
        {
            var headeredContentViewModel = new HeaderedContentViewModel(StringService, CyveZoDialogService, SectionReportType, earSide);
            headeredContentViewModel.SectionName = GetProgramName(uiProgramSlot);

            headeredContentViewModel.SectionContent = GenerateSectionContent(uiProgramSlot, uiProgramSlotOtherSide, earSide);

            return headeredContentViewModel;
        }

        /// <summary>
        /// Implemented by subclasses to build a section's body; the other side's slot is null when
        /// that side has no qualifying program in the same row.
        /// </summary>
        protected abstract object GenerateSectionContent(IUIProgramSlot uiProgramSlot, IUIProgramSlot uiProgramSlotOtherSide, EarSide earSide);

        /// <summary>
        /// Called from Initialize to register the subclass's strings.
        /// </summary>
        protected abstract void AddStrings();

        /// <summary>
        /// Looks up the environment name keyed by the slot's EnvironmentId; subclasses may override
        /// it to choose a different name object.
        /// </summary>
        protected virtual ObjectName GenerateSectionName(IUIProgramSlot uiProgramSlot)
        {
            return GetString(uiProgramSlot.AvailableEnvironments[uiProgramSlot.EnvironmentId]);
        }

        /// <summary>
        /// In the default language the name object from GenerateSectionName is cloned and the clone
        /// shows the slot's ProgramDisplayName, so the returned object itself is not written to.
        /// Other languages use the looked-up name unchanged.
        /// </summary>
        private ObjectName GetProgramName(IUIProgramSlot uiProgramSlot)
        {
            ObjectName sectionName = null;
            if(IsDefaultLanguage())
            {
                sectionName = Utils.Clone(GenerateSectionName(uiProgramSlot)) as ObjectName;
                sectionName.StringValue = uiProgramSlot.ProgramDisplayName;
            }
            else
            {
                sectionName = GenerateSectionName(uiProgramSlot);
            }

            return sectionName;
        }

        /// <summary>
        /// True only when the stored Language preference matches the string service's language
        /// exactly (ordinal, case-sensitive); a missing preference gives false.
        /// </summary>
        private bool IsDefaultLanguage()
        {
            var isDefaultLanguage = false;

            var currentLanguage = _PreferenceService.GetValue<string>("Language");
            if (currentLanguage != null)
            {
                isDefaultLanguage = System.String.Compare(currentLanguage, StringService?.Language,
                    System.StringComparison.Ordinal) == 0;
            }
            
            return isDefaultLanguage;
        }

        private void InitializeItemList()
        {
            foreach (var programItem in ItemsList)
            {
                var sectionViewModel = ((ProgramListItemViewModel)programItem).LeftRightCenterSection;
                sectionViewModel?.Initialize();
            }
        }

        /// <summary>
        /// Rows are initialized one after another, and each is awaited before the next starts.
        /// </summary>
        private async Task InitializeItemListAsync()
        {
            foreach (var programItem in ItemsList)
            {
                var sectionViewModel = ((ProgramListItemViewModel)programItem).LeftRightCenterSection;
                await sectionViewModel?.InitializeAsync();
            }
        }

        #endregion

    }
}
