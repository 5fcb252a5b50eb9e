/*
 * Typed collection of descriptors built on GattCollection.
 */
namespace Nibelung.CPD.GATT
{
    using System.Collections.Generic;

    public class DescriptorCollection : GattCollection<IDescriptor>
    {
        public DescriptorCollection(IEnumerable<IDescriptor> list)
            : base(list)
        {
        }
    }
}
