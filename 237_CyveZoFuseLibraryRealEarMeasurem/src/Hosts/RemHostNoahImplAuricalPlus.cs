using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.RealEarMeasurement.Interfaces;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Hosts
{
	internal class RemHostNoahImplAuricalPlus : IRemHostNoah
	{
		private readonly IRemHost _REMHost;

		/// <summary>
		/// Initializes a new instance of the <see cref="RemHostNoahImplAuricalPlus"/> class.
		/// </summary>
		/// <param name="remHost">The rem host.</param>
		/// <exception cref="System.ArgumentNullException">remHost</exception>
		public RemHostNoahImplAuricalPlus(IRemHost remHost)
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
		public bool StartRemModule(EarSide side)
		{
			return true;
		}

		/// <summary>
		/// Stops the rem module.
		/// </summary>
		/// <returns></returns>
		public bool StopRemModule()
		{
			return true;
		}

		/// <summary>
		/// Saves the specified ear path.
		/// </summary>
		/// <param name="remCurves">The rem curves.</param>
		/// <param name="side">The ear path.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentException">side cannot be No Ears;side</exception>
		public bool Save(CurveCollection remCurves, EarSide side)
		{
			if (side == EarSide.NO_EARS)
				throw new ArgumentException("side cannot be No Ears", "side");

			// Unreachable after a successful construction, because the constructor rejects null.
			if (_REMHost == null)
				return false;

			bool status;

			// Both is saved as two separate host calls, and the result is true only when both
			// succeed; the right save still runs if the left one fails.
			if (side == EarSide.BOTH_EARS)
			{
				status = _REMHost.SaveRemAction(remCurves, EarSide.LEFT_EAR, (int)RemDriverType.AuricalPlus);
				status &= _REMHost.SaveRemAction(remCurves, EarSide.RIGHT_EAR, (int)RemDriverType.AuricalPlus);
			}
			else
			{
				status = _REMHost.SaveRemAction(remCurves, side, (int)RemDriverType.AuricalPlus);
			}

			return status;
		}
	}
}
