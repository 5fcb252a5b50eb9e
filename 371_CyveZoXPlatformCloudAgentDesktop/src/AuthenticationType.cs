namespace CyveZo.XPlatform.CloudAgentDesktop
{
    /// <summary>
    /// How a cloud request authenticates: which Authorization scheme carries the given characters.
    /// </summary>
    public enum AuthenticationType
    {
        NA,
        Bearer,
        HASH,
        Login,
        PartnerToken,
        RefreshToken
    }
}
