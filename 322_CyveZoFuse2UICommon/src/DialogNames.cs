/*
 * Holds string constants that name dialogs and dialog-hosted views, so code that opens or finds a
 * dialog can share one spelling instead of repeating literals. Most values come from nameof and so
 * equal the field name. A few are written as literals and differ from it, which matters when
 * matching against names stored or registered elsewhere.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class DialogNames
    {
        /// <summary>
        /// The value is "ExperienceLevelDialog", without the "Recalculate" prefix, so anything
        /// matching this dialog by text must use that shorter string.
        /// </summary>
        public const string RecalculateExperienceLevelDialog = "ExperienceLevelDialog";
        /// <summary>
        /// nameof gives the identifier as a compile-time string, so renaming the field with a
        /// refactoring tool also changes the value.
        /// </summary>
        public const string SaveDialog = nameof(SaveDialog);
        public const string CalibrateDialog = nameof(CalibrateDialog);
        public const string AboutDialog = nameof(AboutDialog);
        public const string AutoRelateDialog = nameof(AutoRelateDialog);
        public const string FeatureDemoPlayer = nameof(FeatureDemoPlayer);
        public const string RecalculateEnvironmentsDialog = nameof(RecalculateEnvironmentsDialog);
        public const string FittingRuleParametersDialog = nameof(FittingRuleParametersDialog);
        public const string FittingRuleParameterRecalculateView = nameof(FittingRuleParameterRecalculateView);
        public const string FittingRuleResetRecalculateView = nameof(FittingRuleResetRecalculateView);
        public const string DSLv5ABRCorrectionsDialog = nameof(DSLv5ABRCorrectionsDialog);
        public const string DSLv5AboutDialog = nameof(DSLv5AboutDialog);
        public const string EarToEarConfirmationView = nameof(EarToEarConfirmationView);
        public const string DowngradingDeviceWarningDialog = nameof(DowngradingDeviceWarningDialog);
        public const string LowBatteryWarningView = nameof(LowBatteryWarningView);
        public const string ConnectionAssistanceDialog = nameof(ConnectionAssistanceDialog);
        public const string ChangeFittingTypeWarningView = nameof(ChangeFittingTypeWarningView);
        public const string RestoreToDefaultsConfirmationView = nameof(RestoreToDefaultsConfirmationView);
        public const string CombinedReportSectionPreview = nameof(CombinedReportSectionPreview);
        public const string Warning70dbDialog = nameof(Warning70dbDialog);
        /// <summary>
        /// Same text as ExpressFitNames.ChooseAudiogramView, so both constants name the same view;
        /// renaming one alone makes them differ.
        /// </summary>
        public const string DialogImportThresholds = nameof(DialogImportThresholds);
        /// <summary>
        /// The value is "AudiogramSelection"; the ExpressFit_ prefix exists only in the field name.
        /// </summary>
        public const string ExpressFit_AudiogramSelection = "AudiogramSelection";
        public const string DFSUpdateDomesDialogView = nameof(DFSUpdateDomesDialogView);
        public const string TargetAndResponseViewerWindow = nameof(TargetAndResponseViewerWindow);
        public const string AirlinkUpdateNeededDialog = nameof(AirlinkUpdateNeededDialog);
        public const string SignInGNPage = nameof(SignInGNPage);
        public const string SignInMainPage = nameof(SignInMainPage);
        /// <summary>
        /// Same text as SignInRegionNames.SignInPartnerPage, so the two must change together to
        /// keep naming one page.
        /// </summary>
        public const string SignInPartnerPage = nameof(SignInPartnerPage);
        public const string SignInPartnerFullView = nameof(SignInPartnerFullView);
        public const string WebUpdateDialog = nameof(WebUpdateDialog);
        public const string ConnectedDialogView = nameof(ConnectedDialogView);

        /// <summary>
        /// The space before the parenthesis does not change the result; nameof still yields
        /// "SignInMainView".
        /// </summary>
        public const string SignInMainView = nameof (SignInMainView);
        public const string SignInIXDETORView = nameof(SignInIXDETORView);
        public const string SignInIXDETORFullView = nameof(SignInIXDETORFullView);
        public const string SignInDirectionView = nameof(SignInDirectionView);
        public const string SignInDirectionFullView = nameof(SignInDirectionFullView);
        public const string SignInStoreFullView = nameof(SignInStoreFullView);
        /// <summary>
        /// Same text as SignInRegionNames.StoreView.
        /// </summary>
        public const string StoreView = nameof(StoreView);
        public const string MigrationPromptView = nameof(MigrationPromptView);
        public const string MigrationPageView = nameof(MigrationPageView);
        public const string PartialWebComponent = nameof(PartialWebComponent);
    }
}
