using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.Fuse2.RemoteFineTuning.Models
{
    /// <summary>
    /// Login Result Model
    /// </summary>
    public class LoginResultModel
    {
        /// <summary>
        /// Secure token
        /// </summary>
        public SecureToken Token { get; set; }

        /// <summary>
        /// Result Status
        /// </summary>
        public ResultStatus Status { get; set; }

        /// <summary>
        /// Gets or sets Login UnauthorizedStates will be used to suggest use of MFA.
        /// </summary>
        public UnauthorizedStates UnauthorizedState { get; set; }

    }
}
