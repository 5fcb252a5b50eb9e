/*
 * Pairs a left and a right IUIProgramSlot for one program position and turns their environment ids
 * into a display name and tooltip text. Callers assign slots through SetSlotForSide or the
 * properties, then set the TSG, PhoneNow and simulation flags. Name and description building reads
 * those flags and each slot's AvailableEnvironments map from environment id to string id, and
 * GetString resolves that id to text. Environment setters write through to the slots and notify
 * the derived Has* properties. GetEnvironments merges both sides' maps and can rewrite one side's
 * ULTRA_FOCUS_ENVIRONMENT_ID entry to match the other.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    public class ProgramSlotViewModel : BaseViewModel
    {
        /// <summary>
        /// Sits on its own line between the right and left texts in Description when the left side
        /// adds something different.
        /// </summary>
        internal const string ToolTipSeparator = "   ~~~~~~~~~~~";
        
        /// <summary>
        /// These are string ids passed to GetString, not display text; NONE is the fallback id when
        /// a slot's environment has no usable string id, and the *_DESC ids feed
        /// GetEnvironmentDescr.
        /// </summary>
        private const string NONE = "232";
        private const string TSG = "5765";
        private const string TSG_DESC = "10071";
        private const string PHONE_NOW = "6917";
        private const string PHONE_NOW_DESC = "9803";
        /// <summary>
        /// This is reported as the environment id of a missing slot, so HasLeftEnvironment and
        /// HasRightEnvironment read false; it is also the id given to every ObjectName built here.
        /// </summary>
        private const short NO_ENVIRONMENT_ID = -1;
        /// <summary>
        /// String id that marks the preferred entry for ULTRA_FOCUS_ENVIRONMENT_ID when the two
        /// sides' environment maps disagree on that key.
        /// </summary>
        private const string ULTRA_FOCUS = "10445";
        private const short ULTRA_FOCUS_ENVIRONMENT_ID = 15;
        private readonly IPreferenceService _PreferenceService;
        private readonly bool _IsProgram;

        public int ProgramIndex { get; set; }

        public IUIProgramSlot RightProgramSlot { get; set; }

        public IUIProgramSlot LeftProgramSlot { get; set; }

        public ObjectName DisplayName => GetDisplayName();

        public ObjectName Description => GetDescription();

        public bool IsProgram => _IsProgram;

        /// <summary>
        /// Reads through to the left slot and gives NO_ENVIRONMENT_ID when there is none. The
        /// setter ignores writes when there is no slot or the value is unchanged, so no
        /// notification fires then. Otherwise it also notifies HasLeftEnvironment and
        /// HasEnvironment, because both derive from this id.
        /// </summary>
        public short LeftEnvironmentId
        {
            get => LeftProgramSlot?.EnvironmentId ?? NO_ENVIRONMENT_ID;
            set
            {
                if (LeftProgramSlot != null && value != LeftEnvironmentId)
                {
                    LeftProgramSlot.EnvironmentId = value;
                    RaisePropertyChanged(nameof(LeftEnvironmentId));
                    RaisePropertyChanged(nameof(HasLeftEnvironment));
                    RaisePropertyChanged(nameof(HasEnvironment));
                }
            }
        }
        /// <summary>
        /// Only ids above zero count, so both a missing slot (-1) and an environment id of 0 read
        /// as no environment.
        /// </summary>
        public bool HasLeftEnvironment => LeftEnvironmentId > 0;

        /// <summary>
        /// Mirrors LeftEnvironmentId for the right slot, with the same no-slot and unchanged-value
        /// guards.
        /// </summary>
        public short RightEnvironmentId
        {
            get => RightProgramSlot?.EnvironmentId ?? NO_ENVIRONMENT_ID;
            set
            {
                if (RightProgramSlot != null && value != RightEnvironmentId)
                {
                    RightProgramSlot.EnvironmentId = value;
                    RaisePropertyChanged(nameof(RightEnvironmentId));
                    RaisePropertyChanged(nameof(HasRightEnvironment));
                    RaisePropertyChanged(nameof(HasEnvironment));
                }
            }
        }
        public bool HasRightEnvironment => RightEnvironmentId > 0;

        public bool HasEnvironment => HasRightEnvironment || HasLeftEnvironment;

        /// <summary>
        /// These are set only through SetTsg; the mic variants decide whether the TSG text is
        /// prefixed to the environment label or replaces it.
        /// </summary>
        public bool IsLeftTsg { get; private set; }

        private bool IsLeftTsgMic { get; set; }

        public bool IsRightTsg { get; private set; }

        private bool IsRightTsgMic { get; set; }

        /// <summary>
        /// SetPhoneNow computes these, and label and description building reads them to switch to
        /// the PhoneNow string fallbacks.
        /// </summary>
        private bool IsRightSupportsPhoneNow { get; set; }

        private bool IsLeftSupportPhoneNow { get; set; }

        /// <summary>
        /// Environment ids for which CanSelectSides reports true.
        /// </summary>
        private readonly List<short> _CanSelectOneSideEnvironments = new List<short>
        {
            5,
            6,
            7,
            9,
        };

        public ProgramSlotViewModel(IStringServiceManager stringService, IPreferenceService preferenceService, bool isProgram)
            : base(stringService, null)
        {
            _IsProgram = isProgram;
            _PreferenceService = preferenceService;
        }

        /// <summary>
        /// Builds a fresh id-to-string-id map. With both slots present it unions their pairs; pairs
        /// that share a key but differ in value both survive Distinct, which is how
        /// NeedToSyncUltraFocusOnSides sees more than one ULTRA_FOCUS_ENVIRONMENT_ID entry. With
        /// one slot, that slot's map is copied as is; with none, the result is empty.
        /// </summary>
        public Dictionary<short, string> GetEnvironments()
        {
            Dictionary<short, string> environments = new Dictionary<short, string>();

            if (LeftProgramSlot != null && RightProgramSlot != null)
            {
                var combinedEnvironmentsList = LeftProgramSlot.AvailableEnvironments?.Union(RightProgramSlot.AvailableEnvironments)
                                                                                     .Distinct()
                                                                                     .ToList();

                // When the sides disagree on the ULTRA_FOCUS_ENVIRONMENT_ID entry, one pair is
                // dropped from the merged list and the disagreeing side's own map is rewritten
                // before copying.
                if (NeedToSyncUltraFocusOnSides(combinedEnvironmentsList))
                {
                    SetUltraFocusForBothSides(combinedEnvironmentsList);
                }

                if (combinedEnvironmentsList != null)
                {
                    foreach (var item in combinedEnvironmentsList)
                    {
                        environments.Add(item.Key, item.Value);
                    }
                }
            }
            else if (LeftProgramSlot != null)
            {
                LeftProgramSlot.AvailableEnvironments?.ToList().ForEach(x => environments.Add(x.Key, x.Value));
            }
            else if (RightProgramSlot != null)
            {
                RightProgramSlot.AvailableEnvironments?.ToList().ForEach(x => environments.Add(x.Key, x.Value));
            }

            return environments;
        }

        /// <summary>
        /// True only when the merged list holds two or more pairs keyed ULTRA_FOCUS_ENVIRONMENT_ID,
        /// which after Distinct means the sides map that key to different string ids; a null list
        /// compares as false.
        /// </summary>
        private bool NeedToSyncUltraFocusOnSides(IList<KeyValuePair<short, string>> combinedEnvironmentsList)
        {
            return combinedEnvironmentsList?.Where(el => el.Key == ULTRA_FOCUS_ENVIRONMENT_ID)?.Count() > 1;
        }

        private void SetUltraFocusForBothSides(IList<KeyValuePair<short, string>> combinedEnvironmentsList)
        {
            if (combinedEnvironmentsList == null)
            {
                return;
            }

            // Drops the pair whose value is not ULTRA_FOCUS, leaving the ULTRA_FOCUS pair in the
            // merged list.
            var env = combinedEnvironmentsList.FirstOrDefault(el => el.Key == ULTRA_FOCUS_ENVIRONMENT_ID && el.Value != ULTRA_FOCUS);
            combinedEnvironmentsList.Remove(env);

            // The target is the side whose own map holds a non-ULTRA_FOCUS value for the key; left
            // is checked first, so it is chosen if both qualify.
            if (LeftProgramSlot?.AvailableEnvironments?.Where(el => el.Key == ULTRA_FOCUS_ENVIRONMENT_ID && el.Value != ULTRA_FOCUS)?.Count() > 0)
            {
                SetUltraFocusForSide(LeftProgramSlot.AvailableEnvironments, RightProgramSlot.AvailableEnvironments);
            }
            else if (RightProgramSlot?.AvailableEnvironments?.Where(el => el.Key == ULTRA_FOCUS_ENVIRONMENT_ID && el.Value != ULTRA_FOCUS)?.Count() > 0)
            {
                SetUltraFocusForSide(RightProgramSlot.AvailableEnvironments, LeftProgramSlot.AvailableEnvironments);
            }
        }

        /// <summary>
        /// Mutates targetEnvironments in place: it removes that map's ULTRA_FOCUS_ENVIRONMENT_ID
        /// entry and adds the source's entry whose value is ULTRA_FOCUS. Later label lookups for
        /// that side then resolve the same string id as the other side.
        /// </summary>
        private void SetUltraFocusForSide(Dictionary<short, string> targetEnvironments, Dictionary<short, string> sourceEnvironments)
        {
            var targetEnv = targetEnvironments.FirstOrDefault(ev => ev.Key == ULTRA_FOCUS_ENVIRONMENT_ID);
            targetEnvironments.Remove(targetEnv.Key);

            var sourceEnv = sourceEnvironments.FirstOrDefault(el => el.Key == ULTRA_FOCUS_ENVIRONMENT_ID && el.Value == ULTRA_FOCUS);
            targetEnvironments.Add(sourceEnv.Key, sourceEnv.Value);
        }

        /// <summary>
        /// Flags follow ContainsSide, so one call can update either side or both; a side that is
        /// not matched keeps its earlier values. No change notification is raised.
        /// </summary>
        public void SetTsg(EarSide side, bool isTsg, bool isTsgMic)
        {
            if (side.ContainsSide(EarSide.Left))
            {
                IsLeftTsg = isTsg;
                IsLeftTsgMic = isTsgMic;
            }

            if (side.ContainsSide(EarSide.Right))
            {
                IsRightTsg = isTsg;
                IsRightTsgMic = isTsgMic;
            }
        }


        /// <summary>
        /// PhoneNow counts only when the side's slot is at program index 5 with environment 5,
        /// whatever flag is passed in.
        /// </summary>
        /// <summary>
        /// Whether the side's program is offered for simulation (a second DAI program is not).
        /// </summary>
        public bool IsLeftSimulatedProgramSupported { get; private set; } = true;

        public bool IsRightSimulatedProgramSupported { get; private set; } = true;

        /// <summary>
        /// Both properties are notified on every call, even for a side that was left unchanged.
        /// </summary>
        public void SetSimulatedProgramSupport(EarSide side, bool isSupported)
        {
            if (side.ContainsSide(EarSide.Left)) IsLeftSimulatedProgramSupported = isSupported;
            if (side.ContainsSide(EarSide.Right)) IsRightSimulatedProgramSupported = isSupported;
            RaisePropertyChanged(nameof(IsLeftSimulatedProgramSupported));
            RaisePropertyChanged(nameof(IsRightSimulatedProgramSupported));
        }

        /// <summary>
        /// This is evaluated once against the slots as they are now, so slots and environment ids
        /// must be assigned first; later changes to them leave the flags as they were until this
        /// runs again.
        /// </summary>
        public void SetPhoneNow(bool isLeftPhoneNow, bool isRightPhoneNow)
        {
            IsLeftSupportPhoneNow = isLeftPhoneNow && (LeftProgramSlot != null && LeftProgramSlot.ProgramIndex == 5 && LeftProgramSlot.EnvironmentId == 5);

            IsRightSupportsPhoneNow = isRightPhoneNow && (RightProgramSlot != null && RightProgramSlot.ProgramIndex == 5 && RightProgramSlot.EnvironmentId == 5);
        }

        /// <summary>
        /// Membership test against _CanSelectOneSideEnvironments; any other id, including -1, gives
        /// false.
        /// </summary>
        public bool CanSelectSides(short environmentID)
        {
            return _CanSelectOneSideEnvironments.Contains(environmentID);
        }

        /// <summary>
        /// Both slots present gives Both even without environments. A lone slot counts only if its
        /// environment id is above zero, with right checked before left; otherwise the result is
        /// None. Example: a right slot alone with id 0 yields None.
        /// </summary>
        public EarSide GetActiveSideForProgram()
        {
            EarSide side = EarSide.None;

            if (RightProgramSlot != null && LeftProgramSlot != null)
            {
                side = EarSide.Both;
            }
            else if (RightProgramSlot != null && RightEnvironmentId > 0)
            {
                side = EarSide.Right;
            }
            else if (LeftProgramSlot != null && LeftEnvironmentId > 0)
            {
                side = EarSide.Left;
            }

            return side;
        }

        /// <summary>
        /// Matches the side exactly with Equals, so a side value other than plain Left or Right
        /// assigns nothing; no change notification is raised.
        /// </summary>
        public void SetSlotForSide(IUIProgramSlot slot, EarSide side)
        {
            if (side.Equals(EarSide.Left))
            {
                LeftProgramSlot = slot;
            }
            else if (side.Equals(EarSide.Right))
            {
                RightProgramSlot = slot;
            }
        }

        /// <summary>
        /// Unlike SetSlotForSide, this uses ContainsSide, so a combined side updates each present
        /// slot through the property setters and their notifications.
        /// </summary>
        public void SetEnvironmentIDForSide(EarSide side, short enviromentID)
        {
            if (side.ContainsSide(EarSide.Left) && LeftProgramSlot != null)
            {
                LeftEnvironmentId = enviromentID;
            }

            if (side.ContainsSide(EarSide.Right) && RightProgramSlot != null)
            {
                RightEnvironmentId = enviromentID;
            }
        }

        /// <summary>
        /// The right label comes first. The left label is appended only when it differs ordinally,
        /// with " | " between them only if both are non-blank. Example: right "A" and left "B" give
        /// "A | B"; equal labels give just "A"; no environment on either side gives an empty name.
        /// </summary>
        private ObjectName GetDisplayName()
        {
            var displayName = string.Empty;

            if (HasEnvironment)
            {
                string rightProgramEnvLabel = GetProgramEnvironmentDisplay(RightProgramSlot, IsRightTsg, IsRightTsgMic);
                string leftProgramEnvLabel = GetProgramEnvironmentDisplay(LeftProgramSlot, IsLeftTsg, IsLeftTsgMic);

                displayName = rightProgramEnvLabel;

                if (leftProgramEnvLabel != null && !leftProgramEnvLabel.Equals(rightProgramEnvLabel, StringComparison.Ordinal))
                {
                    if (!string.IsNullOrWhiteSpace(leftProgramEnvLabel) && !string.IsNullOrWhiteSpace(rightProgramEnvLabel))
                    {
                        displayName += " | ";
                    }
                    displayName += leftProgramEnvLabel;
                }
            }

            return new ObjectName(NO_ENVIRONMENT_ID, displayName);
        }

        /// <summary>
        /// Each side's block is its label, a newline, then its description text, or the description
        /// alone when the label is blank. The left block follows the right one only if the left
        /// label or description is non-empty and differs from the right's. A newline,
        /// ToolTipSeparator and newline go between them when the right block is non-blank.
        /// </summary>
        private ObjectName GetDescription()
        {
            var description = string.Empty;

            if (HasEnvironment)
            {
                string rightProgramEnvLabel = GetProgramEnvironmentDisplay(RightProgramSlot, IsRightTsg, IsRightTsgMic);
                string leftProgramEnvLabel = GetProgramEnvironmentDisplay(LeftProgramSlot, IsLeftTsg, IsLeftTsgMic);

                string rightProgramEnvDescr = GetEnvironmentDescr(RightProgramSlot, IsRightTsg, IsRightTsgMic);
                string leftProgramEnvDescr = GetEnvironmentDescr(LeftProgramSlot, IsLeftTsg, IsLeftTsgMic);

                string rightProgramEnvDescription = rightProgramEnvDescr;
                string leftProgramEnvDescription = leftProgramEnvDescr;

                if (!string.IsNullOrWhiteSpace(rightProgramEnvLabel))
                {
                    rightProgramEnvDescription = rightProgramEnvLabel + Environment.NewLine + rightProgramEnvDescr;
                }

                if (!string.IsNullOrWhiteSpace(leftProgramEnvLabel))
                {
                    leftProgramEnvDescription = leftProgramEnvLabel + Environment.NewLine + leftProgramEnvDescr;
                }

                description = rightProgramEnvDescription;

                if ((!string.IsNullOrEmpty(leftProgramEnvLabel) && !leftProgramEnvLabel.Equals(rightProgramEnvLabel, StringComparison.Ordinal)) ||
                    (!string.IsNullOrEmpty(leftProgramEnvDescr) && !leftProgramEnvDescr.Equals(rightProgramEnvDescr, StringComparison.Ordinal)))
                {
                    if (!string.IsNullOrWhiteSpace(rightProgramEnvDescription))
                    {
                        description +=  Environment.NewLine + ToolTipSeparator + Environment.NewLine;
                    }
                    description += leftProgramEnvDescription;
                }
            } 

            return new ObjectName(NO_ENVIRONMENT_ID, description);
        }

        /// <summary>
        /// The string id comes from AvailableEnvironments at the slot's EnvironmentId, with NONE as
        /// the fallback when it is blank. GetString turns the id into text, and the TSG settings
        /// may then prefix or replace that text. The logging does not change the result.
        /// </summary>
        private string GetProgramEnvironmentDisplay(IUIProgramSlot slot, bool isTsg, bool isTsgMic)
        {
            string environmentLabel = string.Empty;

            if (slot != null)
            {
                if (slot.UIProgram == null)
                {
                    CyveZoLogger.Instance.Log($"ProgramName:: Side={slot.Side} slot.UIProgram is null", Category.Debug);
                }

                string displayStringID = string.Empty;
                // Environment id 0 with no matching entry returns an empty label early when the
                // stored id for the slot's side is also 0, instead of showing the NONE text.
                if (slot.AvailableEnvironments?.ContainsKey(slot.EnvironmentId) ?? false)
                {
                    displayStringID = slot.AvailableEnvironments[slot.EnvironmentId];
                }
                else if (slot.EnvironmentId == 0)
                {
                    // The Side is not assigned
                    short envID = slot.Side == EarSide.Right ? RightEnvironmentId : LeftEnvironmentId;
                    CyveZoLogger.Instance.Log($"ProgramName:: Side={slot.Side} slot.EnvironmentId={slot.EnvironmentId} cannot be found in AvailableEnvironments. SideEnvironmentId={envID}", Category.Debug);
                    if (envID == slot.EnvironmentId) return environmentLabel;
                }

                if (string.IsNullOrWhiteSpace(displayStringID))
                {
                    CyveZoLogger.Instance.Log($"ProgramName:: Side={slot.Side} displayStringID={displayStringID}. Return None", Category.Debug);

                    // isTsg is a local copy, so clearing it affects only this call: a slot without
                    // a string id shows the NONE text rather than the TSG text.
                    displayStringID = NONE;
                    isTsg = false;
                }

                // Under PhoneNow, a missing string for the environment falls back to the PHONE_NOW
                // string; otherwise the result is the environment string or empty.
                if ((slot.Side == EarSide.Right && IsRightSupportsPhoneNow) || (slot.Side == EarSide.Left && IsLeftSupportPhoneNow))
                {
                    environmentLabel = GetString(displayStringID)?.StringValue ?? GetString(PHONE_NOW)?.StringValue ?? string.Empty;
                }
                else if (IsDefaultLanguage())
                {
                    environmentLabel = GetString(displayStringID)?.StringValue ?? string.Empty;
                }
                else
                {
                    environmentLabel = GetString(displayStringID)?.StringValue ?? string.Empty;
                }

                // With a TSG mic and a non-blank label, the result is "TSG text + label"; TSG
                // without a mic, or with a blank label, shows the TSG text alone.
                if (isTsg)
                {
                    if (isTsgMic && !string.IsNullOrWhiteSpace(environmentLabel))
                    {
                        environmentLabel = string.Format("{0} + {1}", GetString(TSG).StringValue, environmentLabel);
                    }
                    else
                    {
                        environmentLabel = GetString(TSG).StringValue;
                    }
                }
            }
            else
            {
                // A null slot gives the NONE text only when both stored environment ids are zero
                // or more; otherwise the label stays empty.
                if (RightEnvironmentId >= 0 && LeftEnvironmentId >= 0)
                {
                    CyveZoLogger.Instance.Log($"ProgramName:: Side={slot?.Side} RightEnvironmentId >= 0 && LeftEnvironmentId >= 0. Return None", Category.Debug);
                    environmentLabel = GetString(NONE).StringValue;
                }
            }

            CyveZoLogger.Instance.Log($"ProgramName:: Side={slot?.Side} displayName={environmentLabel}", Category.Info);
            return environmentLabel;

        }

        /// <summary>
        /// Ordinal, case-sensitive match between the "Language" preference and the string service's
        /// current language; a missing preference yields false.
        /// </summary>
        private bool IsDefaultLanguage()
        {
            bool isSameLanguage = false;
            string lang = _PreferenceService.GetValue<string>("Language");

            if (lang != null)
                isSameLanguage = string.Compare(lang, StringService.Language, StringComparison.Ordinal) == 0;

            return isSameLanguage;
        }

        /// <summary>
        /// Under PhoneNow, the description id is the slot's id, or PHONE_NOW_DESC when that id is
        /// null. Otherwise TSG without a mic forces TSG_DESC, else the slot's id is used. A blank
        /// id or a null slot yields an empty description.
        /// </summary>
        private string GetEnvironmentDescr(IUIProgramSlot slot, bool isTsg, bool isTsgMic)
        {
            string environmentDesc = string.Empty;

            if (slot != null)
            {
                if ((slot.Side == EarSide.Right && IsRightSupportsPhoneNow) || (slot.Side == EarSide.Left && IsLeftSupportPhoneNow))
                {
                    string descriptionStringID = slot.EnvironmentDescriptionStringId ?? PHONE_NOW_DESC;

                    environmentDesc = GetString(descriptionStringID)?.StringValue ?? string.Empty;
                }
                else
                {
                    string descriptionStringID = (isTsg && !isTsgMic) ? TSG_DESC : slot.EnvironmentDescriptionStringId;
                    if (!string.IsNullOrWhiteSpace(descriptionStringID))
                    {
                        environmentDesc = GetString(descriptionStringID)?.StringValue ?? string.Empty;
                    }
                }
            }

            return environmentDesc;
        }
    }
}
