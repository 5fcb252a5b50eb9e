/*
 * Holds feature identifiers as digit strings, grouped by feature, most groups as an ID, a tooltip
 * and a sync or warning message. Because the members are const, their values are compiled into any
 * code that references them, so a changed value takes effect there only after that code is
 * rebuilt.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class E2EStringIDs
    {
        /// <summary>
        /// The ProgSync group has the full pattern: an ID, a tooltip and a sync message.
        /// </summary>
        public const string ProgSyncID = "6945"; //I SAV0698
        public const string ProgSyncTooltip = "6951";
        public const string ProgSyncMsg = "6960";

        /// <summary>
        /// Besides its base ID, the EVFT group has two more ID variants, Top and PlusBasic, and
        /// shares one tooltip and one message among them.
        /// </summary>
        public const string EVFTSyncID = "6944"; //I SAV0693
        public const string EVFTSyncIDTop = "3468";
        public const string EVFTSyncIDPlusBasic = "3062";
        public const string EVFTTooltip = "6952";
        public const string EvftSyncMsg = "6961";

        /// <summary>
        /// The Bass group holds several numbered ID and message variants, and only the base
        /// BassSyncID has a tooltip constant.
        /// </summary>
        public const string BassSyncID = "6946"; //I SAV0850
        public const string Bass4SyncID = "8661"; //I SAV1848
        public const string BassTooltip = "6953";
        public const string BassSyncMsg = "6962";
        public const string Bass5SyncMsg = "10557";
        public const string BassToSoftSwitchingSyncMsg = "10559";

        /// <summary>
        /// Bass45SyncID has no message constant of its own, while Bass5SyncID is paired with
        /// Bass5SyncMsg above.
        /// </summary>
        public const string Bass45SyncID = "9321";
        public const string Bass5SyncID = "10442";

        /// <summary>
        /// Bass6 pairs an ID with a message and has no tooltip constant.
        /// </summary>
        public const string Bass6SyncID = "10834";
        public const string Bass6SyncMsg = "10856";

        //HA Soft
        public const string IntelligentFocusID = "11192";
        /// <summary>
        /// Like the other focus groups down to UltraFocus, IntelligentFocus pairs its tooltip with
        /// a warning message rather than a sync message.
        /// </summary>
        public const string IntelligentFocusTooltip = "11241";
        public const string IntelligentFocusWarningMsg = "11243";

        public const string ClearFocusID = "11240";
        public const string ClearFocusTooltip = "11242";
        public const string ClearFocusWarningMsg = "11244";

        public const string FrontFocusID = "10835";
        public const string FrontFocusTooltip = "11140";
        public const string FrontFocusWarningMsg = "11138";

        public const string UltraFocusID = "10445";

        public const string UltraFocusTooltip = "11141";
        public const string UltraFocusWarningMsg = "11139";

        /// <summary>
        /// SpatialHearingLite has a second ID and message pair with a Mie suffix and no separate
        /// tooltip.
        /// </summary>
        public const string SpatialHearingLiteID = "8578";
        public const string SpatialHearingLiteTooltip = "8973";
        public const string SpatialHearingLiteSyncMsg = "8974";
        public const string SpatialHearingLiteMieID = "10458";
        public const string SpatialHearingLiteMieSyncMsg = "10610";

        /// <summary>
        /// The Vol, TSG, SoftSwitch, AsymPhone and Satisfy groups each follow the pattern of ID,
        /// tooltip and sync message.
        /// </summary>
        public const string VolSyncID = "6947"; //I SAV1340
        public const string VolTooltip = "6954";
        public const string VolSyncMsg = "6963";

        public const string TSGSyncID = "6950"; //I SAV1484
        public const string TSGTooltip = "6957";
        public const string TSGSyncMsg = "6966";

        public const string SoftSwitchID = "7847"; //I SAV1439
        public const string SoftSwitchTooltip = "6955";
        public const string SoftswitchingSyncMsg = "6964";

        public const string AsymPhoneID = "6949"; //I SAV1484
        public const string AsymPhoneTooltip = "6956";
        public const string AsymPhoneSyncMsg = "6965";

        public const string SatisfySyncID = "8049";
        public const string SatisfySyncTooltip = "8050";
        public const string SatisfySyncMsg = "8051";

        //Reresh Windows
        public const string ProgramNotSynched = "6421";
        public const string VolumeNotSynched = "6422";

        //E2E drop down
        public const string NoUndo = "6979";
    }
}
