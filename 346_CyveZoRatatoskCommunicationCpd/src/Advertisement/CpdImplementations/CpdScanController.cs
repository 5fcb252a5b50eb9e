using System;
using System.Threading.Tasks;
using Nibelung.CPD;
using CyveZo.Ratatosk.Communication.Advertisement;
using CyveZo.Ratatosk.Communication.Advertisement.ScanControllers;

namespace CyveZo.Ratatosk.Communication.Cpd.Advertisement.CpdImplementations
{
    /// <summary>
    /// Starts and stops the BLE scan of the Noahlink Wireless dongle (the CPD).
    /// </summary>
    internal class CpdScanController : ScanControllerBase
    {
        private readonly ICPDevice _cpd;

        public CpdScanController(ICPDevice cpd, ScanParameters scanParameters)
            : this(cpd, scanParameters, false)
        {
        }

        public CpdScanController(ICPDevice cpd, ScanParameters scanParameters, bool isAlreadyScanning)
            : base(scanParameters, isAlreadyScanning)
        {
            _cpd = cpd ?? throw new ArgumentNullException(nameof(cpd));
        }

        protected override Task StopScanning() => _cpd.StopScanningAsync();

        protected override Task StartScanning(bool duplicateFiltering, bool active, TimeSpan scanTimeout) =>
            _cpd.StartScanningAsync(false, active, scanTimeout);

        protected override Task StartScanning(bool duplicateFiltering, bool active, TimeSpan scanTimeout, TimeSpan scanInterval, TimeSpan scanWindow)
        {
            // Without a given interval and window the dongle's own timing is kept.
            if (scanInterval <= TimeSpan.Zero || scanWindow <= TimeSpan.Zero)
            {
                return StartScanning(duplicateFiltering, active, scanTimeout);
            }

            var timing = new ScanTiming((ushort)scanInterval.TotalMilliseconds, (ushort)scanWindow.TotalMilliseconds);
            return _cpd.StartScanningAsync(new StartScanParameters(false, active, scanTimeout, timing));
        }
    }
}
