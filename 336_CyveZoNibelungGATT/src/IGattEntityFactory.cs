using System;
using Nibelung.Domain;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.GATT
{
    /// <summary>
    /// Allows any actual implementation to implement their own domain objects, which is usually an advantage, 
    /// if they have additional needs to their domain implemenation than a library specific implementation provides.
    /// </summary>
    public interface IGattEntityFactory
    {
        /// <summary>
        /// Creates the service.
        /// </summary>
        /// <param name="serviceHandle">The service handle.</param>
        /// <param name="serviceEndHandle">The service end handle.</param>
        /// <param name="serviceType">Type of the service.</param>
        /// <param name="parseUuid">A lazily parsed Uuid object.</param>
        /// <returns>IService.</returns>
        IService CreateService(AttributeHandle serviceHandle, AttributeHandle serviceEndHandle, ServiceType serviceType, Func<Uuid> parseUuid);
        
        /// <summary>
        /// Recreates a service object with all values its constructor requires from the given service.
        /// </summary>
        /// <param name="fromService">The original service instance.</param>
        /// <returns>A newly created service instance.</returns>
        IService RecreateService(IService fromService);

        /// <summary>
        /// Creates the characteristic.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <param name="handle">The handle.</param>
        /// <param name="valueHandle">The value handle.</param>
        /// <param name="parseUuid">A lazily parsed Uuid object.</param>
        /// <returns>ICharacteristic.</returns>
        ICharacteristic CreateCharacteristic(CharProperties properties, AttributeHandle handle, AttributeHandle valueHandle, Func<Uuid> parseUuid);
        
        /// <summary>
        /// Recreates a characteristic object with all values its constructor requires from the given characteristic.
        /// </summary>
        /// <param name="fromCharacteristic">The original characteristic instance.</param>
        /// <returns>A newly created characteristic instance.</returns>
        ICharacteristic RecreateCharacteristic(ICharacteristic fromCharacteristic);

        /// <summary>
        /// Creates the descriptor.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <param name="parseUuid">A lazily parsed Uuid object.</param>
        /// <returns>IDescriptor.</returns>
        IDescriptor CreateDescriptor(AttributeHandle handle, Func<Uuid> parseUuid);
        
        /// <summary>
        /// Recreates a descriptor object with all values its constructor requires from the given descriptor.
        /// </summary>
        /// <param name="fromDescriptor">The original descriptor instance.</param>
        /// <returns>A newly created descriptor instance.</returns>
        IDescriptor RecreateDescriptor(IDescriptor fromDescriptor);
    }
}
