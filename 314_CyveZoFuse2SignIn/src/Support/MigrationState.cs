namespace CyveZo.Fuse2.SignIn.Support
{
    /// <summary>
    /// These values are declared without explicit numbers. Inserting or reordering members changes
    /// the numeric values of those that follow.
    /// </summary>
    public enum MigrationState
    {
        /// <summary>
        /// Indicator for a migration undefined state, which means
        /// no migration have been started, so a migration prompts
        /// needs to be tried displayed
        /// </summary>
        Undefined,

        /// <summary>
        /// Indicator for a migration prompt state, which means
        /// Migration should be prompted before migration starts
        /// </summary>
        Prompt,

        /// <summary>
        /// Indicator for a migration started state, which means
        /// migration is started
        /// </summary>
        Started,

        /// <summary>
        /// Indicator for a migration success state, which means
        /// migration done
        /// </summary>
        Successful,


        /// <summary>
        /// Indicator for a migration fail state, which means
        /// migration fail
        /// </summary>
        Failed,


        /// <summary>
        /// Indicator for a migration not connected state, which means
        /// migration failed because NOT connected to Migration Server
        /// </summary>
        NotConnected,

        /// <summary>
        /// Indicator for a cancel Migration
        /// </summary>
        Cancelled,

        /// <summary>
        /// Indicator for a Browser error
        /// </summary>
        BrowserError
    }
}
