using System;
using CyveZo.Fuse2.BeepsVC.ViewModels.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    /// <summary>
    /// Manages creation and lifecycle of BeepsVCSoundService.
    /// The manager holds BeepsVCSoundService as separate instances. One for each ear side.
    /// </summary>
    public sealed class BeepsVCSoundServiceManager : IDisposable
    {
        public BeepsVCSoundService Left
        {
            get; private set;
        }
        public BeepsVCSoundService Right
        {
            get; private set;
        }

        public BeepsVCSoundServiceManager(IFittingAPIFeaturesHandler features, ICyveZoLogger logger)
        {
            // Both services share the same features handler and logger; only the ear side differs,
            // so each ear plays its tones through its own instance.
            Left = new BeepsVCSoundService(EarSide.Left, features, logger);
            Right = new BeepsVCSoundService(EarSide.Right, features, logger);
        }

        /// <summary>
        /// Null checks guard a constructor that threw before both properties were set.
        /// </summary>
        public void Dispose()
        {
            Left?.Dispose();
            Right?.Dispose();
        }
    }
}
