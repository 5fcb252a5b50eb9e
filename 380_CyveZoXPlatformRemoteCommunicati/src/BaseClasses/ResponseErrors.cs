namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    /// <summary>
    /// Error codes a response carries when its command failed.
    /// </summary>
    public enum ResponseErrors
    {
        InsufficientAuthentication
    }
}
