/*
 * Typed collection of services built on GattCollection, used for included services.
 */
namespace Nibelung.CPD.GATT
{
    using System.Collections.Generic;

    public class ServiceCollection : GattCollection<IService>
    {
        public ServiceCollection(IEnumerable<IService> list)
            : base(list)
        {
        }
    }
}
