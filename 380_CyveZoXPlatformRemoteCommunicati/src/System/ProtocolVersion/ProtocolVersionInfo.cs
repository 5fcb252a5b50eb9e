/*
 * Holds an immutable minimum and maximum protocol version. Its constructor rejects a reversed
 * range, and ToString prints the pair.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion
{
	[StructLayout(LayoutKind.Auto)]
	public readonly struct ProtocolVersionInfo
	{
		public int MinimumVersion { get; }
		public int MaximumVersion { get; }

		public ProtocolVersionInfo(int minimumVersion, int maximumVersion)
		{
			// Equal bounds pass, e.g. (7, 7). (12, 7) throws. default(ProtocolVersionInfo) skips
			// this check and gives (0, 0).
			if (maximumVersion < minimumVersion)
				throw new ArgumentOutOfRangeException(nameof(minimumVersion), "maximumVersion must be greater than or equal to minimumVersion");

			MinimumVersion = minimumVersion;
			MaximumVersion = maximumVersion;
		}

		public override string ToString()
		{
			return $"({MinimumVersion}, {MaximumVersion})";
		}

	}
}
