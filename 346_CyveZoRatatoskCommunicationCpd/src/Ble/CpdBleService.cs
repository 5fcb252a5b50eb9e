/*
 * Wraps a CPD GATT service as a cross-platform IBleService. On first discovery it builds
 * CpdBleCharacteristic and CpdBleService wrappers around the inner service's children and caches
 * them in lists that the read-only properties expose. Discovery methods return already-completed
 * tasks. Dispose disposes every cached wrapper and then drops the inner service reference.
 */
using CyveZo.Ratatosk.Communication.Cpd.Authentication;
using CyveZo.Ratatosk.Communication.Cpd.Ble.Helpers;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Communication.Cpd.Ble
{
    internal sealed class CpdBleService : IBleService
    {
        private readonly ILogger _logger;
        private readonly ILoggerFactory _loggerFactory;
        private List<CpdBleCharacteristic> _characteristics;
        private global::Nibelung.CPD.GATT.IService _cpdService;
        private List<CpdBleService> _includedServices;

        public CpdBleService(global::Nibelung.CPD.GATT.IService service, IBleDevice owner, ILoggerFactory loggerFactory)
        {
            _cpdService = service ?? throw new ArgumentNullException(nameof(service));
            // A null factory falls back to NullLoggerFactory, so the logger and every child
            // wrapper built later still receive a usable factory.
            _loggerFactory = loggerFactory ?? new NullLoggerFactory();
            Uuid = _cpdService.Uuid.GetAsXPlatformUuid();
            // The logger name embeds the converted UUID, so Uuid must be assigned before this
            // line.
            _logger = _loggerFactory.CreateLogger($"CpdBleService : {Uuid}");
            _characteristics = new List<CpdBleCharacteristic>();
            _includedServices = new List<CpdBleService>();

            Device = owner;
        }

        public Uuid Uuid { get; }

        public IBleDevice Device { get; }

        public IReadOnlyList<IBleCharacteristic> Characteristics => _characteristics;

        public IReadOnlyList<IBleService> IncludedServices => _includedServices;

        public Task<IEnumerable<IBleCharacteristic>> DiscoverCharacteristics(params Uuid[] uuids)
        {
            CpdLogHelper.LogApiCall(_logger);
            // The cache is filled only while it is empty; if the CPD service has no
            // characteristics, every call queries it again.
            if (!_characteristics.Any())
            {
                var characteritics = _cpdService.Characteristics.ToList();
                _characteristics = characteritics.Select(c => new CpdBleCharacteristic(c, this, _loggerFactory)).ToList();
            }

            // A null or empty uuids array returns all characteristics; otherwise a lazy filter is
            // returned, e.g. uuids {A} over cached A and B yields only A.
            if (uuids != null && uuids.Any())
            {
                return Task.FromResult<IEnumerable<IBleCharacteristic>>(_characteristics.Where(c => uuids.Contains(c.Uuid)));
            }

            return Task.FromResult<IEnumerable<IBleCharacteristic>>(_characteristics);
        }

        public Task<IEnumerable<IBleService>> DiscoverIncludedServices()
        {
            CpdLogHelper.LogApiCall(_logger);
            if (_includedServices.Any())
            {
                return Task.FromResult((IEnumerable<IBleService>)_includedServices);
            }

            var services = _cpdService.IncludedServices.ToList();
            // Included-service wrappers get this service's owning device and logger factory, not
            // this service, as their owner.
            _includedServices = services.Select(c => new CpdBleService(c, Device, _loggerFactory)).ToList();
            return Task.FromResult((IEnumerable<IBleService>)_includedServices);
        }

        public void Dispose()
        {
            // Disposing included services recurses through their own included services and
            // characteristics.
            foreach (var service in _includedServices)
            {
                service.Dispose();
            }

            foreach (var service in _characteristics)
            {
                service.Dispose();
            }
            _cpdService = null;
        }
    }
}
