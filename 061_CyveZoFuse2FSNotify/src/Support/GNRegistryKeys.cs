/*
 * Registry subkey paths and a value name; the second path nests under the first.
 */
namespace CyveZo.Fuse2.FSNotify.Support;

internal static class GNRegistryKeys
{
	public const string GN_KEY = "Software\\GN\\FSNotify";

	public const string BRANDS_KEY = "Software\\GN\\FSNotify\\Exes";

	public const string INSTALL_LOCATION_VALUE = "InstallLocation";
}
