using Nibelung.Domain;
using NLog;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CyveZo.Nibelung.GATT.Domain
{
    /// <summary>
    /// Defines a C# wrapped instance of an actual Gatt service on a ble peripheral device.
    /// </summary>
    public class Service : GattEntityBase, IService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets the start handle of the Service.
        /// </summary>
        /// <value>The start handle.</value>
        public AttributeHandle StartHandle { get; }

        /// <summary>
        /// Gets the last handle of the Service.
        /// </summary>
        /// <value>The end handle.</value>
        public AttributeHandle ServiceEndHandle { get; }

        /// <summary>
        /// Gets the type of the service.
        /// </summary>
        /// <value>The type of the service.</value>
        public ServiceType ServiceType { get; }

        /// <summary>
        /// Gets a list of the included services.
        /// </summary>
        /// <value>The related services.</value>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public ServiceCollection IncludedServices
        {
            // Hidden from the debugger and stepped over, so that inspecting the service does not
            // trigger device discovery.
            [System.Diagnostics.DebuggerStepThrough]
            get
            { 
                // Checked before EnsureNotDisposed, so once discovered the list is still returned
                // after disposal, with no further device traffic.
                if (_includedServices != null)
                {
                    return _includedServices;
                }
                
                // Discovery runs only on the first access. If it throws, the field stays null and
                // the next access retries. ToList runs the whole discovery here, so its errors
                // surface on this access.
                EnsureNotDisposed();
                
                // Enumerate the list
                _includedServices = new ServiceCollection(Protocol.DiscoverIncludedServices(this, false).ToList());
                
                return _includedServices;
            }
        }

        /// <summary>
        /// Gets a list of the Gatt characteristics related to this service.
        /// </summary>
        /// <value>The characteristics.</value>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public CharacteristicsCollection Characteristics
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            { 
                if (_characteristics != null)
                {
                    return _characteristics;
                }
                
                // Same cache-first pattern as IncludedServices: characteristics are discovered
                // once, on first access, and a failed discovery leaves the cache empty for a
                // retry.
                EnsureNotDisposed();
                
                // Enumerate the list
                _characteristics = new CharacteristicsCollection(Protocol.DiscoverAllCharacteristics(this).ToList());
                
                return _characteristics;
            }
        }

        private ServiceCollection _includedServices;

        private CharacteristicsCollection _characteristics;

        #region Overrides of GattEntityBase

        /// <inheritdoc />
        public bool Equals(IService other)
        {
            // Accepts subclasses of Service, unlike Equals(object), which requires the runtime
            // types to match.
            return other is Service service && Equals(service);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="T:System.Object" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        protected bool Equals(Service other)
        {
            if (other == null)
            {
                return false;
            }
            // Equality uses only Uuid and Handle; StartHandle, ServiceEndHandle and ServiceType
            // are not compared.
            return Uuid == other.Uuid && Handle == other.Handle;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((Service)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.  This hash code can be used to determine unicity in a <see cref="T:System.Collections.Generic.List`1" />, for example.
        /// </summary>
        /// <returns>
        /// A hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Mirrors the fields in Equals so equal services hash alike; unchecked lets the
                // product wrap.
                return (Handle.GetHashCode() * 397) ^ (Uuid != null ? Uuid.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Returns whether the left <see cref="T:CyveZo.Nibelung.GATT.Domain.Service" /> is equal to the right.
        /// </summary>
        /// <param name="left">The left <see cref="T:CyveZo.Nibelung.GATT.Domain.Service" />.</param>
        /// <param name="right">The right <see cref="T:CyveZo.Nibelung.GATT.Domain.Service" />.</param>
        /// <returns>A <see langword="bool" />.</returns>
        public static bool operator ==(Service left, Service right)
        {
            // Binds to the static object.Equals, which handles nulls before calling
            // Equals(object), so the operator never recurses.
            return Equals(left, right);
        }

        /// <summary>
        /// Returns whether the left <see cref="T:CyveZo.Nibelung.GATT.Domain.Service" /> is not equal to the right.
        /// </summary>
        /// <param name="left">The left <see cref="T:CyveZo.Nibelung.GATT.Domain.Service" />.</param>
        /// <param name="right">The right <see cref="T:CyveZo.Nibelung.GATT.Domain.Service" />.</param>
        /// <returns>A <see langword="bool" />.</returns>
        public static bool operator !=(Service left, Service right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// This interface should never be instantiated directly, instead use the InternalGattProtocol.CreateService methods.
        /// </summary>
        /// <param name="protocol">The underlying GATT protocol used to communicate.</param>
        /// <param name="serviceHandle">The handle, associated with this service.</param>
        /// <param name="serviceEndHandle">The last handle associated with this service.</param>
        /// <param name="serviceType">Type of the service.</param>
        /// <param name="uuid">The actual Gatt servicee Uuid.</param>
        protected internal Service(IGattProtocol protocol, AttributeHandle serviceHandle, AttributeHandle serviceEndHandle, ServiceType serviceType, Uuid uuid) : base(protocol, serviceHandle, uuid)
        {
            // Handle stays the service declaration handle, while StartHandle is one past it, the
            // first attribute the service can contain. A declaration at 0x0010 gives a StartHandle
            // of 0x0011.
            StartHandle = serviceHandle.AddOneHandle();
            ServiceEndHandle = serviceEndHandle;
            ServiceType = serviceType;

            // Skips the argument work, including the name lookup, when debug logging is off.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Instantiating GATT {0}(Uuid: {1} ({2}))", GetType().Name, TryGetKnownName(), Uuid);
            }
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Uuid: {TryGetKnownName()} ({Uuid}), ServiceType: {ServiceType}, StartHandle: {StartHandle}, EndHandle: {ServiceEndHandle}";
        }

        #endregion
    }
}
