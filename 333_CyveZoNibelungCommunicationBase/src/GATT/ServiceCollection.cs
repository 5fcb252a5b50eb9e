using System.Collections.Generic;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.GATT
{
    /// <summary>
    /// Special class to contain all the Services
    /// inside a Remote Device  
    /// </summary>
    /// <seealso cref="System.Collections.Generic.IReadOnlyCollection{IService}" />
    public class ServiceCollection :GattCollection<IService>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCollection"/> class.
        /// </summary>
        /// <param name="list">The list.</param>
        public ServiceCollection(IEnumerable<IService> list):
            base(list)
        {
        }

    }
}
