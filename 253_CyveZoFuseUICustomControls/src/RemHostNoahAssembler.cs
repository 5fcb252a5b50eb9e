/*
 * A factory that wraps one IRemHost in an IRemHostNoah chosen by driver type. The AuricalPlus
 * implementation reports success for start and stop without doing any work, and passes saves on to
 * the host tagged with its own driver type.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class RemHostNoahAssembler
    {
        private readonly IRemHost _remHost;

        /// <summary>
        /// Rejecting null here means every implementation built by this factory receives a non-null
        /// host.
        /// </summary>
        public RemHostNoahAssembler(IRemHost remHost)
        {
            if (remHost == null)
                throw new ArgumentNullException("remHost");

            _remHost = remHost;
        }

        /// <summary>
        /// Only AuricalPlus and FreeFitAurical are recognised. Any other type returns null, so
        /// callers must check the result before using it.
        /// </summary>
        public IRemHostNoah GetRemHostNoah(RemDriverType type)
        {
            switch (type)
            {
                case RemDriverType.AuricalPlus:
                    return new RemHostNoahImplAuricalPlus(_remHost);
                case RemDriverType.FreeFitAurical:
                    return new RemHostNoahImplFreeFit(_remHost);
                default:
                    return null;
            }
        }
    }

    class RemHostNoahImplAuricalPlus : IRemHostNoah
    {
        private readonly IRemHost _REMHost;

        public RemHostNoahImplAuricalPlus(IRemHost remHost)
        {
            if (remHost == null)
                throw new ArgumentNullException("remHost");

            _REMHost = remHost;
        }

        #region IRemHostNoah Members

        /// <summary>
        /// Reports success without touching the host, and the same holds for StopRemModule.
        /// </summary>
        public bool StartRemModule(EarSide side)
        {
            return true;
        }

        public bool StopRemModule()
        {
            return true;
        }

        /// <summary>
        /// Returns whatever the host's save reports, as a success flag.
        /// </summary>
        public bool Save(CurveCollection remCurves, EarSide side)
        {
            if (_REMHost == null)
                return false;
            
            // Saves under the AuricalPlus driver type no matter which host object is wrapped.
            return _REMHost.SaveRemAction(remCurves, side, (int)RemDriverType.AuricalPlus);            
        }

        #endregion
    }
}
