using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.RealEarMeasurement.Interfaces;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Hosts
{
	internal class RemHostNoahImplFreeFit : IRemHostNoah
	{
		private readonly IRemHost _REMHost;
		/// <summary>
		/// Initializes a new instance of the <see cref="RemHostNoahImplFreeFit"/> class.
		/// </summary>
		/// <param name="remHost">The rem host.</param>
		/// <exception cref="System.ArgumentNullException">remHost</exception>
		public RemHostNoahImplFreeFit(IRemHost remHost)
		{
			if (remHost == null)
				throw new ArgumentNullException("remHost");

            _REMHost = remHost;
        }
        
		/// <summary>
		/// Starts the rem module.
		/// </summary>
		/// <param name="side">The side.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentException">Ear side must be either left or right or both for FreeFit RemHost Noah implementation.;side</exception>
		public bool StartRemModule(EarSide side)
		{
			// None is rejected here, while Save accepts any side without checking.
			if (side == EarSide.NO_EARS )
				throw new ArgumentException(
					"Ear side must be either left or right or both for FreeFit RemHost Noah implementation.",
					"side");
            
			// The four trailing zeros are passed unchanged to the host for this driver type.
			return _REMHost.StartRemModule(RemDriverType.FreeFitAurical, side, 0, 0, 0, 0);
		}

		/// <summary>
		/// Stops the rem module.
		/// </summary>
		/// <returns></returns>
		public bool StopRemModule()
		{
			return _REMHost.StopRemModule();
		}

        /// <summary>
        /// Saves the specified ear path.
        /// </summary>
        /// <param name="remCurves">The rem curves.</param>
        /// <param name="side">The ear path.</param>
        /// <returns></returns>
        public bool Save(CurveCollection remCurves, EarSide side)
		{
			if (_REMHost == null)
				return false;

			return _REMHost.SaveRemData();
		}
	}
}
