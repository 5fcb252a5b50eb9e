using System;
using CyveZo.Fuse.Common;   // For EarSide, RemDriverType and CurveCollection
using CyveZo.Fuse.Domain;   // For IRemHost

namespace CyveZo.Fuse.UI.CustomControls
{
	/// <summary>
	/// Implementation of the Noah Rem Host client in order to support the Rem module.
	/// </summary>
	internal class RemHostNoahImplFreeFit : IRemHostNoah
	{
		private readonly IRemHost _remHost;

		/// <summary>
		/// Constructor of RemHostNoahImplFreeFit.
		/// </summary>
		/// <param name="remHost">IRemHost: Instance to use the actual IRemHost functionality.</param>
		public RemHostNoahImplFreeFit(IRemHost remHost)
		{
			// Rejecting null here means every later call can rely on _remHost being set.
			if (remHost == null){
				throw new ArgumentNullException("remHost");
			}
			_remHost = remHost;
		}

		/// <summary>
		/// The method will start the Rem module by calling the StartRemModule.
		/// </summary>
		/// <param name="side">THe ear side for Rem measurement.</param>
		/// <returns>Returns true if the Rem module operation succeeds. Otherwise, false is returned.</returns>
		public bool StartRemModule(EarSide side)
		{
			// Only one ear is measured at a time, so Both and None are refused before any call
			// reaches the host.
			if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS){
				throw new ArgumentException("Ear side must be either left or right for FreeFit RemHost Noah implementation.", "side");
			}

			// The driver type is fixed to FreeFitAurical here, and the four trailing numeric arguments
			// are always zero.
			return _remHost.StartRemModule(RemDriverType.FreeFitAurical, side, 0, 0, 0, 0);
		}

		/// <summary>
		/// The method will stop the Rem module by calling the StopRemModule.
		/// </summary>
		/// <returns>Returns true if the Rem module operation succeeds. Otherwise, false is returned.</returns>
		public bool StopRemModule()
		{
			return _remHost.StopRemModule();
		}

		/// <summary>
		/// The method will save the REM data by calling the SaveRemData method on the IRemHost instance.
		/// </summary>
		/// <param name="remCurves">REM Curves to save.</param>
		/// <param name="side">Ear side for REM measurement.</param>
		/// <returns>The result of SaveRemData if the IRemHost instance is available. Otherwise, false.</returns>
		public bool Save(CurveCollection remCurves, EarSide side)
		{
			if (_remHost == null){
				return false;
			}

			return _remHost.SaveRemData();
		}
	}
}
