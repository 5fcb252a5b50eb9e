/*
 * Checks that a file exists before a native library is used, throwing DllNotFoundException for a
 * missing path ending in ".dll" (case-insensitive) and FileNotFoundException for any other missing
 * path.
 */
using System;
using System.Globalization;
using System.IO;

namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    static class Guard
    {
        public static void FileExists(string filename)
        {
            var exists = File.Exists(filename);

            if (filename.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) && !exists)
                throw new System.DllNotFoundException(string.Format(CultureInfo.InvariantCulture, "Unable to find the dll file {0}.", filename));

            if (!exists)
                throw new FileNotFoundException();
        }
    }
}
