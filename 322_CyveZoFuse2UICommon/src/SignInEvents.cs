using Prism.Events;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// Published by the sign-in migration views with their migration state; the sign-in button
    /// follows it.
    /// </summary>
    public class MigrationStateChangedEvent : PubSubEvent<object> { }

    /// <summary>
    /// Published by the partner sign-in with the partner's "Token" and "UserEmailAddress"; the
    /// sign-in button signs in with them.
    /// </summary>
    public class SigninWithPartnerTokenEvent : PubSubEvent<object> { }
}
