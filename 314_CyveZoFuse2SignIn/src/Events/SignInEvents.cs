/*
 * Prism pub/sub events for sign-in (token set, store chosen with its token, internet lost), plus
 * the payload carrying token, store ID and status.
 */
using Prism.Events;
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.Fuse2.SignIn.Events
{
    public class TokenSetEvent : PubSubEvent<SecureToken>
    { }

    public class StoreSelectedWithTokenEvent : PubSubEvent<SignInPayload>
    { }

    public class InternetDisconnectedEvent : PubSubEvent<bool>
    { }

    public class SignInPayload
    {
        public SecureToken Token { get; set; }
        public string StoreID { get; set; }
        public TelekeyStatus TelekeyStatus { get; set; }
    }
}
