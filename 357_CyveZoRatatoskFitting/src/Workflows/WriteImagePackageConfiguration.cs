using System;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Fitting.Workflows {
	/// <summary>
	/// Describes one image write to a single device side.
	/// </summary>
	public class WriteImagePackageConfiguration {
		/// <summary>
		/// Gets the mode.
		/// </summary>
		/// <value>
		/// The mode.
		/// </value>
		public BootType Mode { get; }

		/// <summary>
		/// Gets the side.
		/// </summary>
		/// <value>
		/// The side.
		/// </value>
		public Side Side { get; }

		/// <summary>
		/// Gets the device update package.
		/// </summary>
		/// <value>
		/// The device update package.
		/// </value>
		public DeviceUpdatePackage DeviceUpdatePackage { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="WriteImagePackageConfiguration"/> class.
		/// </summary>
		/// <param name="side">The side.</param>
		/// <param name="deviceUpdatePackage">The device update package.</param>
		/// <param name="mode">The boot mode.</param>
		/// <exception cref="ArgumentException">Side must be either left or right. </exception>
		/// <exception cref="ArgumentNullException">DeviceUpdatePackage  is null!</exception>
		public WriteImagePackageConfiguration(Side side, DeviceUpdatePackage deviceUpdatePackage , BootType mode = BootType.Normal) {
			// Both is rejected because the configuration targets one device only.
			if (side == Side.Both)
				throw new ArgumentException("Side must be either left or right. ");

			if (deviceUpdatePackage == null)
				throw new ArgumentNullException("deviceUpdatePackage is null!");

			this.Side = side;
			this.DeviceUpdatePackage = deviceUpdatePackage;
			this.Mode = mode;
		}
	}
}
