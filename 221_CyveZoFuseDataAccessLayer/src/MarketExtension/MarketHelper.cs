/*
 * Loads a market XML file, decrypting it first unless told not to, and decides from a machine-wide
 * registry value whether decryption is needed. Both methods absorb failures: loading logs the
 * problem and returns null, and the registry check falls back to expecting an encrypted file.
 */
using Microsoft.Win32;
using CyveZo.Fuse.Library.IOUtils;
using CyveZo.Fuse.Support;
using System;
using System.IO;
using System.Xml.Linq;

namespace CyveZo.Fuse.DataAccessLayer.MarketExtension
{
    public static class MarketHelper
    {
        /// <summary>
        /// Loads a market XElement
        /// </summary>
        /// <param name="file">Full path to market file</param>
        /// <param name="decyptFile">if in the rare event we need to decrypt file, use this flag</param>
        /// <returns></returns>
        public static XElement LoadMarketFile(string file, bool decyptFile = true)
        {
            if (decyptFile)
            {
                try
                {
                    // The decrypted bytes are parsed from memory. A decryption or XML parse
                    // failure lands in the catch and is logged, and the method ends with null, so
                    // callers must check for it.
                    return XElement.Load(new MemoryStream(DESEncryptionHelper.DecryptFileToByteArray(file)));
                }
                catch
                {
                    Logger.LogData(String.Format("Cannot decrypt market file: {0}", file), false);
                }
            }
            else
            {
                try
                {
                    return XElement.Load(file);
                }
                catch
                {
                    Logger.LogData(String.Format("Cannot load market file: {0}", file), false);
                }
            }

            return null;
        }

        /// <summary>
        /// Checks registry key if file should be decrypted
        /// </summary>
        public static bool ShouldDecryptMarketFile()
        {
            // If the registry cannot be read, assume the latest version and therefore an encrypted market xml
            const bool defaultValue = true;
            bool readValue = defaultValue;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GN CyveZo\Fuse"))
                {
                    if (key != null)
                    {
                        // The value defaults to 0 when absent, and its meaning is inverted:
                        // UseDecryptedMarket = 1 gives false (load plain XML), while 0 or no value
                        // gives true. A value that Convert.ToBoolean cannot parse throws, and the
                        // catch returns true.
                        readValue = !Convert.ToBoolean(key.GetValue("UseDecryptedMarket", 0));
                    }
                }
            }
            catch
            {
                readValue = defaultValue;
            }

            return readValue;
        }
    }
}
