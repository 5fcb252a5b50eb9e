/*
 * Event arguments carrying one NibelungSecurityCapabilities value. The internal constructor fixes
 * the value, so only this assembly can create these arguments, and ToString echoes it as "AuthReq:
 * ...".
 */
namespace CyveZo.Nibelung.Communication.Base.SMP
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public class SecurityRequestEventArgs : EventArgs
    {
        public NibelungSecurityCapabilities AuthReq { get; }

        internal SecurityRequestEventArgs(NibelungSecurityCapabilities authReq)
        {
            this.AuthReq = authReq;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return string.Format("AuthReq: {0}", this.AuthReq);
        }
    }
}
