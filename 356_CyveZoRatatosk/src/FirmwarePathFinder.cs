/*
 * Resolves a firmware name to a file by searching ResourceManager's registered locations for the
 * firmware extensions. A miss is rethrown as a FirmwareException that wraps the
 * FileNotFoundException.
 */
using System.IO;
using CyveZo.Ratatosk.ResourceManaging;

namespace CyveZo.Ratatosk
{
    internal static class FirmwarePathFinder
    {
        internal static string ResolvePathName(string name)
        {
            try
            {
                return ResourceManager.LocateResource(name, Firmware.Extensions);
            }
            catch (FileNotFoundException e)
            {
                throw new FirmwareException(e, "Cannot find Elf file for firmware " + name + " in any of the registered locations");
            }
        }
    }
}
