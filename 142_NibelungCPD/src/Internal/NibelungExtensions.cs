/*
 * Shorthand extension methods that ask a connection for one of its protocol controllers (HCI, ATT,
 * GATT, GAP or SMP) through the generic GetController, so callers don't spell out the interface
 * type.
 */
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.GAP;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.SMP;

namespace Nibelung.CPD.Internal
{
    internal static class NibelungExtensions
    {
        public static IHciController GetHciController(this IConnection connection)
        {
            // Each method returns whatever GetController yields for its interface, with no caching
            // or extra checks.
            return connection.GetController<IHciController>();
        }
        public static IAttController GetAttController(this IConnection connection)
        {
            return connection.GetController<IAttController>();
        }
        public static IGattController GetGattController(this IConnection connection)
        {
            return connection.GetController<IGattController>();
        }
        public static IGapController GetGapController(this IConnection connection)
        {
            return connection.GetController<IGapController>();
        }
        public static ISmpController GetSmpController(this IConnection connection)
        {
            return connection.GetController<ISmpController>();
        }
    }
}
