/*
 * Wraps a lower-level GATT service for a BLE device and builds its included services and
 * characteristics lazily on first access, wrapping each in this layer's types with the same
 * connection status and descriptor flag. Equality and hashing follow the wrapped service, so two
 * wrappers of the same underlying service compare equal. FixupConnection replaces the wrapped
 * service through the factory and passes the new status down to any children already built;
 * collections not yet built are created later from the new service.
 */
namespace Nibelung.CPD.GATT
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Device;
    using Internal;
    using NLog;
    using CyveZo.Nibelung.Core.Domain;
    using CyveZo.Nibelung.GATT;

    internal sealed class Service : GattEntity, IServiceEx
    {
        private static readonly ActionLogHelper ActionLogHelper = new ActionLogHelper(LogManager.GetCurrentClassLogger());

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IBleDevice _device;

        /// <summary>
        /// Not readonly because FixupConnectionInternal swaps in the service returned by the
        /// factory.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CyveZo.Nibelung.Communication.Base.GATT.IService _gattService;

        /// <summary>
        /// Passed unchanged to every child Service and Characteristic this wrapper creates.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _enableAllDescriptors;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ServiceCollection _includedServices;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CharacteristicsCollection _characteristics;

        public Domain.Uuid Uuid => this._gattService.Uuid;

        public IBleDevice Device => _device;

        public object Tag { get; set; }

        public ServiceCollection IncludedServices
        {
            [DebuggerStepThrough]
            get
            {
                // Built once; later reads return the cached collection without calling
                // MustBeConnected again, even if the connection has dropped since.
                if (_includedServices == null)
                {
                    MustBeConnected();
                    // The build runs through ActionLogHelper.ActionLogException under the label
                    // "IncludedServices"; the collection constructor copies the Select, so each
                    // child Service is created right here and shares this device, status and flag.
                    ActionLogHelper.ActionLogException(() => _includedServices = new ServiceCollection(_gattService.IncludedServices.Select(c => new Service(Device, c, ConnectionStatus, _enableAllDescriptors))), "IncludedServices");
                }

                return _includedServices;
            }
        }

        public CharacteristicsCollection Characteristics
        {
            [DebuggerStepThrough]
            get
            {
                if (this._characteristics == null)
                {
                    MustBeConnected();
                    // Each characteristic is given this Service as its parent, along with the
                    // current status and the descriptor flag.
                    ActionLogHelper.ActionLogException(() => _characteristics = new CharacteristicsCollection(_gattService.Characteristics.Select(c => new Characteristic(this, c, ConnectionStatus, _enableAllDescriptors))), "Characteristics");
                }

                return _characteristics;
            }
        }

        public Service(IBleDevice bleDevice, CyveZo.Nibelung.Communication.Base.GATT.IService gattService, Device.IConnectionStatus connectionStatus, bool enableAllDescriptors)
            : base(connectionStatus)
        {
            _device = bleDevice ?? throw new ArgumentNullException(nameof(bleDevice));
            _gattService = gattService ?? throw new ArgumentNullException(nameof(gattService));
            _enableAllDescriptors = enableAllDescriptors;
        }

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [DebuggerStepThrough]
        [EditorBrowsable(EditorBrowsableState.Never)]
        T IServiceEx.GetByType<T>()
        {
            // Only the wrapped lower-level service type is exposed; any other T gives default(T).
            if (typeof(T) == typeof(CyveZo.Nibelung.Communication.Base.GATT.IService))
            {
                return _gattService as T;
            }

            return default(T);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        CyveZo.Nibelung.Core.Domain.AttributeHandle IServiceEx.Handle
        {
            [DebuggerStepThrough]
            get { return this._gattService.Handle; }
        }

        public bool Equals(IService other)
        {
            // Only another Service wrapper can be equal; null or any other IService implementation
            // gives false.
            var o = other as Service;
            return o != null && this._gattService.Equals(o._gattService);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The exact runtime type must match, so the cast below cannot fail.
            if (obj.GetType() != GetType())
                return false;

            // The cast to IService selects the Equals(IService) overload instead of calling this
            // method again.
            return Equals((IService)(Service)obj);
        }

        public override int GetHashCode()
        {
            // Matches Equals by hashing the wrapped service, and so follows whatever _gattService
            // currently is, including after FixupConnectionInternal replaces it.
            return this._gattService.GetHashCode();
        }

        public static bool operator ==(Service left, Service right)
        {
            // object.Equals returns true for two nulls, false when only one is null, and otherwise
            // calls the Equals override above.
            return object.Equals(left, right);
        }

        public static bool operator !=(Service left, Service right)
        {
            return !object.Equals(left, right);
        }

        protected override void FixupConnectionInternal(Device.IConnectionStatus connectionStatus, IGattEntityFactory gattFactory)
        {
            // The base runs first, so the status is set and gattFactory has been checked for null
            // before RecreateService is called.
            base.FixupConnectionInternal(connectionStatus, gattFactory);
            _gattService = gattFactory.RecreateService(_gattService);

            // Only collections already built need fixing up; unbuilt ones will be created from the
            // new _gattService on first access.
            if (_includedServices != null)
            {
                // OfType keeps the Service wrappers, which carry FixupConnection; each child
                // receives the same status and factory.
                foreach (var s in _includedServices.OfType<Service>())
                {
                    s.FixupConnection(connectionStatus, gattFactory);
                }
            }

            if (_characteristics != null)
            {
                // Characteristics are fixed up in the same way, after the included services.
                foreach (var c in _characteristics.OfType<Characteristic>())
                {
                    c.FixupConnection(connectionStatus, gattFactory);
                }
            }
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Service UUID: {Uuid}, Handle: {this._gattService.Handle}";
        }
    }
}
