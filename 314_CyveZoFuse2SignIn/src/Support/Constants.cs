/*
 * Holds string constants for the sign-in code: names for authorization and redirect URIs, store
 * and migration views, sign-in state, credentials and email, plus folder and executable names for
 * a notifier program.
 */
namespace CyveZo.Fuse2.SignIn.Support
{
    internal class Constants
    {
        public const string AUTHORIZATION_URI = "AuthorizationUri";

        public const string REDIRECT_URI = "RedirectUri";

        public const string STORE_VIEW = "StoreView";
        
        public const string SIGNED_IN = "SignedIn";

        public const string SIGNED_PAYLOAD = "SignedPayload";

        public const string SELECTED_STORE_ID = "SelectedStoreId";

        public const string IS_SELECTED = "IsSelected";

        public const string USERNAME = "UserName";


        public const string PASSWORD = "Password";

        public const string NOTIFY_DEBUG_DIR = "FSNotify";

        /// <summary>
        /// This has the same text as JALLERIX_NOTIFY, and NOTIFY_EXE has the same text as NOTIFY;
        /// they are separate constants, so editing one of a pair leaves the other unchanged.
        /// </summary>
        public const string NOTIFY_RELEASE_DIR = "JALLERIX Notify";

        public const string NOTIFY_EXE = "FSNotify.exe";

        public const string GN_CYVEZO_DIR = "GN CyveZo";

        public const string JALLERIX_NOTIFY = "JALLERIX Notify";

        public const string NOTIFY = "FSNotify.exe";

        public const string IS_IN_MIGRATION = "IsInMigration";

        public const string MIGRATION_PROMPT_VIEW = "MigrationPromptView";

        public const string MIGRATION_VIEW = "MigrationPageView";

        public const string MIGRATION_RESULT_VIEW = "MigrationResultView";

        public const string TASK_COMPLETION_SOURCE = "TaskCompletionSource";

        public const string USER_EMAIL_ADDRESS = "UserEmailAddress";
    }
}
