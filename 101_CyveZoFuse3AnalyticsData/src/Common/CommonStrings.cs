namespace CyveZo.Fuse3.Analytics.Data.Common
{
    /// <summary>
    /// Static class for common strings.
    /// </summary>
    public static class CommonStrings
    {
        /// <summary>
        /// Analytics.
        /// </summary>
        public const string Analytics = "Analytics";

        /// <summary>
        /// Exception.
        /// </summary>
        public const string Exception = "Exception";

        /// <summary>
        /// Dialog.
        /// </summary>
        public const string Dialog = "Dialog";

        /// <summary>
        /// Action.
        /// </summary>
        public const string Action = "Action";

        /// <summary>
        /// ActionCollection.
        /// </summary>
        public const string ActionCollection = "ActionCollection";

        /// <summary>
        /// StateMachine.
        /// </summary>
        public const string StateMachine = "StateMachine";

        /// <summary>
        /// DetectedDevice.
        /// </summary>
        public const string DetectedDevice = "DetectedDevice";

        /// <summary>
        /// ConnectedDevice.
        /// </summary>
        public const string ConnectedDevice = "ConnectedDevice";

        /// <summary>
        /// Install.
        /// </summary>
        public const string Install = "Install";
    }
}
