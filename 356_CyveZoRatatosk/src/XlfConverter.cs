/*
 * Turns a firmware file into an AES-encrypted ".xlf" file and decrypts such data back into memory.
 * Every direction builds the cipher the same way, from SHA256Key and the same fixed IV. Data
 * written by Convert therefore decrypts only through ConvertBack with those same settings.
 */
using System.IO;
using System.Security.Cryptography;
using System; 

namespace CyveZo.Ratatosk
{
    internal class XlfConverter : FirmwareConverter
    {
        internal XlfConverter()
        {
            SupportedConversion = FirmwareConversion.Xlf;
        }

        internal override string Convert(Firmware fw, string outPath = null)
        {
            var newpath = GetOutputFilePath(fw.Path, outPath, ".xlf");
            // FileMode.Create replaces any existing file at the output path.
            using (var outStream = new FileStream(newpath, FileMode.Create, FileAccess.Write))
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256Key;
                aes.IV = new byte[16];

                var encryptor = aes.CreateEncryptor();

                using (var cryptoStream = new CryptoStream(outStream, encryptor, CryptoStreamMode.Write))
                {
                    // The whole firmware file is read into memory before encryption.
                    var bytes = File.ReadAllBytes(fw.Path);
                    cryptoStream.Write(bytes, 0, bytes.Length);
                    // FlushFinalBlock writes the padded last block. Without it the file would be
                    // missing its final cipher block.
                    cryptoStream.FlushFinalBlock();
                }
            }
            // Returns the absolute form of the output path.
            return Path.GetFullPath(newpath);
        }

        internal Stream ConvertBack(string path)
        {
            using (var brokenData = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256Key;
                aes.IV = new byte[16];

                var decryptor = aes.CreateDecryptor();

                using (var fixedData = new MemoryStream())
                using (var cryptoStream = new CryptoStream(fixedData, decryptor, CryptoStreamMode.Write))
                {
                    // The byte count comes from the open stream's length. Wrong key material or
                    // damaged data makes FlushFinalBlock throw when the padding is checked.
                    cryptoStream.Write(File.ReadAllBytes(path), 0, (int)brokenData.Length);
                    cryptoStream.FlushFinalBlock();

                    // The bytes are copied into a new MemoryStream positioned at 0, so the result
                    // stays usable after fixedData and the cipher are disposed.
                    return new MemoryStream(fixedData.ToArray());
                }
            }
        }

        internal Stream ConvertBack(Stream stream)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256Key;
                aes.IV = new byte[16];

                var decryptor = aes.CreateDecryptor();

                using (var fixedData = new MemoryStream())
                using (var cryptoStream = new CryptoStream(fixedData, decryptor, CryptoStreamMode.Write))
                using (var memory = new MemoryStream())
                {
                    // The input is read from its current position to the end and is not disposed
                    // here; the caller still owns it.
                    stream.CopyTo(memory);
                    var bytes = memory.ToArray();
                    cryptoStream.Write(bytes, 0, bytes.Length);
                    cryptoStream.FlushFinalBlock();

                    // As with the path overload, a separate MemoryStream is returned so it
                    // outlives the disposed buffers.
                    return new MemoryStream(fixedData.ToArray());
                }
            }
        }
    }
}
