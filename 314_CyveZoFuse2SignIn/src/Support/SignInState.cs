namespace CyveZo.Fuse2.SignIn.Support
{
    /// <summary>
    /// These values are also implicitly numbered, so adding a member in the middle shifts the
    /// numbers of all later members.
    /// </summary>
    internal enum SignInState
    {
        /// <summary>
        /// Login is ready, waiting for user to initiate a login
        /// </summary>
        ReadyToLogin,

        /// <summary>
        /// Login is in progress - no time frame was specified for how long this state lives
        /// </summary>
        SigningIn,

        /// <summary>
        /// Login failed - unspecified reason, perhaps user typed in bad password and no further information is available
        /// </summary>
        LoginFailed,

        /// <summary>
        /// Login failed - cannot connect to web service
        /// </summary>
        WebConnectionFailed,

        /// <summary>
        /// Login failed - gn service connection failed, perhaps due to bad device communication
        /// </summary>
        GNConnectionFailed,

        /// <summary>
        /// Login was successful
        /// </summary>
        SignedIn,

        /// <summary>
        /// Login failed - browser error
        /// </summary>
        BrowserError
    }
}
