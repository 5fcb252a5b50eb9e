using System.Collections.Generic;

namespace CyveZo.Nibelung.Communication.Base.GATT
{
    /// <summary>
    /// Special class to contain all the Descriptors
    /// inside a Characteristic  
    /// </summary>
    /// <seealso cref="CyveZo.Nibelung.Communication.Base.GATT.GattCollection&lt;TypeDefinitions.IDescriptor&gt;" />
    public class DescriptorCollection : GattCollection<IDescriptor>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DescriptorCollection"/> class.
        /// </summary>
        /// <param name="list">The list.</param>
        public DescriptorCollection(IEnumerable<IDescriptor> list):
            base(list)
        {
        }
    }
}
