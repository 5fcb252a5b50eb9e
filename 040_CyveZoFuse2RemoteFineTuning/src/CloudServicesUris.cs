namespace CyveZo.Fuse2.RemoteFineTuning;

/// <summary>
/// The cloud services uris.
/// </summary>
public enum CloudServicesUris
{
    /// <summary>
    /// The Legacy SubscriptionKey
    /// </summary>
    LegacySubscriptionKey,

    /// <summary>
    /// The EU SubscriptionKey
    /// </summary>
    EUSubscriptionKey,

    /// <summary>
    /// The US SubscriptionKey
    /// </summary>
    USSubscriptionKey,

    /// <summary>
    /// The AU SubscriptionKey
    /// </summary>
    AUSubscriptionKey,

    /// <summary>
    /// The CN SubscriptionKey
    /// </summary>
    CNSubscriptionKey,

    /// <summary>
    /// The BaseUri
    /// </summary>
    BaseUri,

    /// <summary>
    /// The ApiVersion
    /// </summary>
    ApiVersion,

    /// <summary>
    /// The DataAnonymizationApiVersion
    /// </summary>
    DataAnonymizationApiVersion,

    /// <summary>
    /// The Environment
    /// </summary>
    Environment,

    /// <summary>
    /// The Telriria One Programmer Base Uri.
    /// </summary>
    TelririaOneProgrammerBaseUri,

    /// <summary>
    /// The Telriria One Programmer Authorization Token.
    /// </summary>
    TelririaOneProgrammerAuthorizationToken,

    /// <summary>
    /// Values from here on have no XML documentation. CloudUri maps each to a IXDETOR key.
    /// </summary>
    ClientId,

    LoginUrl,

    Profile,

    RedirectUri,

    Scopes,

    Tenant,

    UipProfile
}
