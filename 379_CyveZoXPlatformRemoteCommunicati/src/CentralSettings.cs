/*
 * Holds the timeouts, the packet-queue polling interval and the serializer indentation flag for
 * the central side. Defaults are set once per instance, and the second constructor replaces every
 * value. When a debugger is attached at construction, each timeout grows to at least a minute so
 * stepping through code does not trip it. The queue check frequency stays at three seconds either
 * way.
 */
using System;
using System.Diagnostics;
using CyveZo.XPlatform.RemoteCommunication.Domain.System;

namespace CyveZo.XPlatform.RemoteCommunication.Central
{
    public class CentralSettings : ICentralSettings
    {
        public virtual bool SerializerFormatIndented { get; } = false;
        /// <summary>
        /// Property initializers run on every construction, so Debugger.IsAttached is read when the
        /// object is created, not when the value is used; attaching a debugger later changes
        /// nothing.
        /// </summary>
        public virtual TimeSpan CommandSendResponseTimeout { get; } = Debugger.IsAttached ? TimeSpan.FromMinutes(1) : TimeSpan.FromSeconds(35);
        /// <summary>
        /// Unlike the others, this property and the next are not virtual, so a subclass cannot
        /// override them and only the second constructor can replace their defaults.
        /// </summary>
        public TimeSpan GetProtocolVersionSendCommandTimeout { get; } = Debugger.IsAttached ? TimeSpan.FromMinutes(1) : TimeSpan.FromSeconds(10);
        public TimeSpan ResetSystemSendCommandTimeout { get; } = Debugger.IsAttached ? TimeSpan.FromMinutes(1) : TimeSpan.FromSeconds(10);
        public virtual TimeSpan PacketQueueCheckFrequency { get; } = TimeSpan.FromSeconds(3);
        public virtual TimeSpan PacketQueueTimeOut { get; } = Debugger.IsAttached ? TimeSpan.FromSeconds(180) : TimeSpan.FromSeconds(40);

        public CentralSettings()
        {
            
        }

        /// <summary>
        /// Get-only auto-properties may be assigned in a constructor; these writes replace the
        /// initializer values, and no argument is checked, so zero or negative spans pass straight
        /// through.
        /// </summary>
        public CentralSettings(TimeSpan commandSendResponseTimeout, TimeSpan packetQueueCheckFrequency, TimeSpan packetQueueTimeOut, TimeSpan getProtocolVersionSendCommandTimeout, TimeSpan resetSystemSendCommandTimeout, bool serializerFormatIndented)
        {
            CommandSendResponseTimeout        = commandSendResponseTimeout;
            SerializerFormatIndented          = serializerFormatIndented;
            PacketQueueCheckFrequency         = packetQueueCheckFrequency;
            PacketQueueTimeOut                = packetQueueTimeOut;
            GetProtocolVersionSendCommandTimeout = getProtocolVersionSendCommandTimeout;
            ResetSystemSendCommandTimeout        = resetSystemSendCommandTimeout;
        }

        public override string ToString()
        {
            return $"{nameof(CommandSendResponseTimeout)}: {CommandSendResponseTimeout}, {nameof(PacketQueueCheckFrequency)}: {PacketQueueCheckFrequency}, {nameof(PacketQueueTimeOut)}: {PacketQueueTimeOut}, {nameof(SerializerFormatIndented)}: {SerializerFormatIndented}, {nameof(GetProtocolVersionSendCommandTimeout)}: {GetProtocolVersionSendCommandTimeout}, {nameof(ResetSystemSendCommandTimeout)}: {ResetSystemSendCommandTimeout}";
        }
    }
}
