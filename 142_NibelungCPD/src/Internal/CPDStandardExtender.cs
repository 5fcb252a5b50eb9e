/*
 * Implements the scan calls of ICPDExtender by passing each one straight to the GAP layer of the
 * factory's controller and returning its results unchanged. The methods are virtual so a derived
 * extender can replace them. Dispose(bool) does no work in this class.
 */
using System;
using NLog;
using CyveZo.Nibelung;
using CyveZo.Nibelung.GAP;

namespace Nibelung.CPD.Internal
{
    public class CPDStandardExtender: ICPDExtender, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IGapLayer _gapLayer;

        public CPDStandardExtender(INibelungAbstractFactory factory, ICPDExenderHost host)
        {
            if (factory == null)
                throw new ArgumentNullException(nameof(factory));
            // host is only checked for null here; it is not stored.
            if (host == null)
                throw new ArgumentNullException(nameof(host));

            // The GAP layer is fetched once here, so every later call goes to that same instance.
            _gapLayer = factory.Controller.Gap;
            Logger.Debug("Instantiating {0}()", typeof(CPDStandardExtender).Name);
        }

        public virtual void DiscoverAsync(DiscoverConfig discoverConfig)
        {
            _gapLayer.DiscoverAsync(discoverConfig);
        }

        public virtual DiscoverResult Discover(DiscoverConfig discoverConfig)
        {
            return _gapLayer.Discover(discoverConfig);
        }

        public virtual DiscoverResult StopDiscover()
        {
            return _gapLayer.StopDiscover();
        }

        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable
    }
}
