using System;
using System.Globalization;
using System.IO;

namespace CyveZo.Fuse.FittingRules
{
    internal static class Guard
    {
        /// <summary>
        /// Throws DllNotFoundException, naming the file, when the native library is not there.
        /// </summary>
        public static void FileExists(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new DllNotFoundException(string.Format(CultureInfo.InvariantCulture, "Unable to find the dll file {0}.", fileName));
            }
        }
    }
}
