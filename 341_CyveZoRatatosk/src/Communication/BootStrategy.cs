namespace CyveZo.Ratatosk.Communication
{
	using System;
	using System.Collections.Generic;
	using System.Security.Permissions;
	using CyveZo.Ratatosk.Extensions;

	/// <summary>
	/// Boot strategy.
	/// </summary>
	/// <remarks>
	/// Designed to be implemented once.
	/// </remarks>
	public abstract class BootStrategy : CommunicationStrategy
	{
		/// <summary>
		/// Gets a set of supported boot types.
		/// </summary>
		public abstract IReadOnlyCollection<BootType> SupportedBootTypes { get; }

		/// <summary>
		/// Boots the platform.
		/// </summary>
		/// <param name="side"></param>
		/// <param name="bootType"></param>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public abstract void Boot(Side side, BootType bootType);

		/// <summary>
		/// Gets the address of the boot indicator
		/// </summary>
		protected virtual int BootIndicatorAddress => this.Platform.BootIndicatorAddress;

		/// <summary>
		/// Constructor for the <see cref="BootStrategy"/> class.
		/// </summary>
		protected BootStrategy(CommunicationDevice device, Platform platform)
			: this(device, platform, true)
		{
		}

		/// <summary>
		/// Constructor for the <see cref="BootStrategy"/> class.
		/// </summary>
		protected BootStrategy(CommunicationDevice device)
			: this(device, null, false)
		{

		}

	    /// <summary>
		/// Constructor for the <see cref="BootStrategy"/> class.
		/// </summary>
		protected BootStrategy(CommunicationDevice device, Platform platform, bool shouldHavePlatform)
		{
			// Device is always required. Platform is required only when shouldHavePlatform is
			// true, so the device-only constructor leaves Platform null.
			if (device == null)
			{
				throw new ArgumentNullException("device");
			}

			if (shouldHavePlatform && platform == null)
			{
				throw new ArgumentNullException("platform");
			}
			Device = device;
			// Platform may be null here. Members that read it, such as BootIndicatorAddress, then
			// need an override or a platform-bearing constructor.
			Platform = platform;
		}

		/// <summary>
		/// Detects the device mode of the device.
		/// </summary>
		/// <param name="side"></param>
		public virtual DetectedMode DetectDeviceMode(Side side)
		{
			// Default for strategies that cannot detect the mode. Callers get a
			// CommunicationException unless a derived strategy overrides this.
			throw new CommunicationException("DetectDeviceMode is not supported");
		}
	}
}
