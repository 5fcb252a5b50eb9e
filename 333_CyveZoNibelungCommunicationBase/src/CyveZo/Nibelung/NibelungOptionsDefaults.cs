using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Communication.Base;
using L2CapSignallingMode = CyveZo.Nibelung.Communication.Base.L2CAP.L2CapSignallingMode;

namespace CyveZo.Nibelung
{
    /// <summary>
    /// Default setting values.
    /// </summary>
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    [SuppressMessage("ReSharper", "ConvertToConstant.Global")]
    [ExcludeFromCodeCoverage]
    public static class NibelungOptionsDefaults
    {
        /// <summary>
        /// The default feature flag values. Should enable most features and all tested ones.
        /// </summary>
        public static FeatureFlags DefaultFeatureFlags => FeatureFlags.Default;

        /// <summary>
        /// Bypass reboot command with PIC
        /// </summary>
        public static bool DefaultBypassReboot = false;

        /// <summary>
        /// Use asynchronous access to the transport layer.
        /// </summary>
        public static bool DefaultUseAsynchronousIo = false;

        /// <summary>
        /// Specifies how to respond to connection update requests.
        /// </summary>
        public static L2CapSignallingMode DefaultL2CapSignallingMode = L2CapSignallingMode.On;

        /// <summary>
        /// Default value for the HCI_PIC_LED_Control command.
        /// </summary>
        /// <returns>Timeout</returns>
        public static TimeSpan GetHCIPicLedCommandResponseTimeout()
        {
            // While a debugger is attached, the timeouts are longer so that pausing at a
            // breakpoint does not cause timeouts. This is checked on every call, not cached.
            return Debugger.IsAttached
                ? TimeSpan.FromSeconds(10.0)
                : TimeSpan.FromSeconds(2.0);
        }

        /// <summary>
        /// Default value for the HCI response timeout.
        /// </summary>
        /// <returns>Timeout</returns>
        public static TimeSpan GetDefaultHciResponseTimeout()
        {
            // 120 s with a debugger attached, 10 s otherwise.
            return Debugger.IsAttached
                ? TimeSpan.FromSeconds(120.0)
                : TimeSpan.FromSeconds(10.0);
        }

        /// <summary>
        /// Default value for the ATT response timeout.
        /// </summary>
        /// <returns>Timeout</returns>
        public static TimeSpan GetDefaultAttResponseTimeout()
        {
            return Debugger.IsAttached
                ? TimeSpan.FromSeconds(120.0)
                : TimeSpan.FromSeconds(10.0);
        }

        /// <summary>
        /// Default value for the SMP response timeout.
        /// </summary>
        /// <returns>Timeout</returns>
        public static TimeSpan GetDefaultSmpResponseTimeout()
        {
            return Debugger.IsAttached
                ? TimeSpan.FromSeconds(120.0)
                : TimeSpan.FromSeconds(10.0);
        }

        /// <summary>
        /// Default value for the CoC Send response timeout.
        /// </summary>
        /// <returns>Timeout</returns>
        public static TimeSpan GetCoCSendTimeout()
        {
            // CoC send uses a shorter 5 s timeout without a debugger, compared with 10 s for HCI,
            // ATT and SMP.
            return Debugger.IsAttached
                ? TimeSpan.FromSeconds(120.0)
                : TimeSpan.FromSeconds(5.0);
        }

        /// <summary>
        /// Default value for the CoC Disconnect response timeout.
        /// </summary>
        /// <returns>Timeout</returns>
        public static TimeSpan GetCoCDisconnectTimeout()
        {
            return Debugger.IsAttached
                ? TimeSpan.FromSeconds(120.0)
                : TimeSpan.FromSeconds(5.0);
        }
    }
}
