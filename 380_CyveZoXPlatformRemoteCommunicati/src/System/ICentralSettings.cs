namespace CyveZo.XPlatform.RemoteCommunication.Domain.System
{
    using global::System;

    /// <summary>
    /// Settings of the central: how long it waits for the responses to its commands.
    /// </summary>
    public interface ICentralSettings : ISystemSettings
    {
        TimeSpan CommandSendResponseTimeout { get; }

        TimeSpan GetProtocolVersionSendCommandTimeout { get; }

        TimeSpan ResetSystemSendCommandTimeout { get; }
    }
}
