using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.RealEarMeasurement.Hosts;
using CyveZo.Fuse.Library.RealEarMeasurement.Interfaces;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Assembly
{
	/// <summary>
	/// Assembles a properly configured RemHostNoah.
	/// </summary>
	public class RemHostNoahAssembler
	{
		/// <summary>
		/// Shared by every host built here; the constructor guarantees it is never null.
		/// </summary>
		private readonly IRemHost _REMHost;

		/// <summary>
		/// Initializes a new instance of the <see cref="RemHostNoahAssembler"/> class.
		/// </summary>
		/// <param name="remHost">The rem host.</param>
		/// <exception cref="System.ArgumentNullException">remHost</exception>
		public RemHostNoahAssembler(IRemHost remHost)
		{
			if (remHost == null)
				throw new ArgumentNullException("remHost");

			_REMHost = remHost;
		}
		
		/// <summary>
		/// Gets the configured rem host noah.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns></returns>
		public IRemHostNoah GetRemHostNoah(RemDriverType type)
		{
			// Any driver type other than Auricalplus or FreeFit yields null rather than an
			// exception, so callers must check the result before use.
			switch (type)
			{
				case RemDriverType.AuricalPlus:
					return new RemHostNoahImplAuricalPlus(_REMHost);
				case RemDriverType.FreeFitAurical:
					return new RemHostNoahImplFreeFit(_REMHost);
				default:
					return null;
			}
		}
	}
}
