/*
 * Loads a market file as XML, either decrypting it first or reading it as plain XML. Decryption
 * uses a legacy DES helper, or AES with a caller-supplied password and salt. A registry flag tells
 * callers which path to request. Any failure while loading is rethrown as a DFuseException
 * carrying the file path.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;
using CyveZo.XPlatform.Encryption;
using CyveZo.Fuse3.Exceptions;

namespace CyveZo.Fuse2.DataAccessLayer
{
    internal static class MarketHelper
    {
        /// <summary>
        /// Returns null when decryption yields null or zero bytes, so callers must check. Password
        /// and salt are passed only on the non-legacy AES path.
        /// </summary>
        public static async System.Threading.Tasks.Task<XElement> LoadMarketFile(
            string file, bool decyptFile = true, bool isLegacy = false, byte[] password = null, byte[] salt = null)
        {
            if (decyptFile)
            {
                try
                {
                    XElement xmlMarket = null;
                    var encryptedBytes = await File.ReadAllBytesAsync(file);
                    var decryptedBytes = isLegacy ? CyveZo.Fuse.Library.IOUtils.DESEncryptionHelper.DecryptByteArray(encryptedBytes) :
                        await new CyveZoAesEncryption().DecryptAsync(encryptedBytes,password,salt);
                    
                        if (decryptedBytes != null && decryptedBytes.Length!=0)
                        {
                             using var argsMemoryStream = new MemoryStream(decryptedBytes);
                            xmlMarket = XElement.Load(argsMemoryStream);
                        }
                    
                    return xmlMarket;
                }
                catch (Exception ex)
                {
                    // Read, decryption and XML parse errors are wrapped alike, with the original
                    // kept as the inner exception.
                    throw new DFuseException(string.Format("Cannot decrypt market file: {0}", file), ex);
                }
            }
            else
            {
                try
                {
                    return XElement.Load(file);
                }
                catch (Exception ex)
                {
                    throw new DFuseException(string.Format("Cannot load market file: {0}", file), ex);
                }
            }
        }

        /// <summary>
        /// Defaults to decrypting. The result is false only when the key exists and
        /// UseDecryptedMarket converts to true, e.g. a DWORD of 1. A missing value reads as 0, and
        /// any registry or conversion error falls back to true.
        /// </summary>
        public static bool ShouldDecryptMarketFile()
        {
            bool result = true;
            try
            {
                RegistryKey fuseRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\GN CyveZo\\Fuse");
                if (fuseRegKey != null)
                {

                    result = !Convert.ToBoolean(fuseRegKey.GetValue("UseDecryptedMarket", 0));
                    fuseRegKey.Dispose();
                }
            }
            catch
            {
                result = true;
            }
            return result;
        }
    }
}
