/*
 * Encrypts and decrypts files, byte arrays and BinaryFormatter-serialized objects with DES in ECB
 * mode and PKCS#7 padding, using the single built-in key DESKey. Each public method checks its
 * arguments and then hands off to one of two private cores. Every encrypt path ends in
 * DESEncryptByteArray and every decrypt path ends in DESDecryptByteArray, while UtilsCommon does
 * the file reads, file writes and deserialization around them. No state is kept between calls, so
 * methods can be called in any order, but data only decrypts with the same key and settings it was
 * encrypted with. Empty input becomes null rather than an empty array, and
 * UtilsCommon.WriteByteArrayToFile then writes no file at all.
 */
using CyveZo.Fuse.Library.IOUtils;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace CyveZo.Fuse.Library.IOUtils
{
    /// <summary>
    /// Encryption data helper  class. 
    /// </summary>
    public   static class DESEncryptionHelper
    {
        //The Key used for encrypting/decrypting-this is  referred to as the CleaningKey and IV within the Market documentation
        private const string DESKey = "CHANGEME";
        /// <summary>
        /// Encrypts the specified file in input into specified output
        /// the method called is DESEncryptFile
        /// </summary>
        /// <param name="InputFilename">Input file</param>
        /// <param name="OutputFilename">Output file </param>
        public static void EncryptFile(string InputFilename, string OutputFilename)
        {

            if (String.IsNullOrWhiteSpace(InputFilename) || String.IsNullOrWhiteSpace(OutputFilename))
                throw new
                    ArgumentNullException("filename should have at least one non white space caracter");

            // The names are compared as text, ignoring case, so "Data.bin" and "DATA.BIN" are
            // rejected; this keeps a call from replacing its own source file with the encrypted
            // result.
            if (String.Compare(InputFilename, OutputFilename, true) == 0)
                throw new
                    ArgumentException("output file name has to be different than input file name ");

            DESEncryptFile(InputFilename, OutputFilename, DESKey);
        }

        /// <summary>
        /// Encrypts the specified  file into a byte array
        /// the method called is DESEncryptFileToByteArray
        /// </summary>
        /// <param name="InputFilename">Input file</param>
        public static byte[] EncryptFiletoByteArray(string InputFilename)
        {

            if (String.IsNullOrWhiteSpace(InputFilename))
                throw new
                    ArgumentNullException("filename should have at least one non white space caracter");

            return DESEncryptFileToByteArray(InputFilename, DESKey);
        }

        /// <summary>
        /// Serialize object and encrypt the resulting file
        /// the method called is DESEncryptObject. Serialization is using BinaryFormatter
        /// </summary>
        /// <param name="data">Data to encrypt in a file</param>
        /// <param name="OutputFilename">Out file to write</param>
        public static void EncryptObjectToFile(object data, string OutputFilename)
        {
            if (data == null)
                throw new
                    ArgumentNullException("data cannot be null");
            if (String.IsNullOrWhiteSpace(OutputFilename))
                throw new
                    ArgumentNullException("filename should have at least one non white space caracter");

            // Serializing a non-null object yields bytes, so unless serialization throws, this
            // path produces an output file of at least 8 bytes after padding, unlike the file and
            // array paths, which can yield nothing.
            UtilsCommon.WriteByteArrayToFile(DESEncryptObject(data, DESKey), OutputFilename);

        }

        /// <summary>
        /// Serialize object  and encrypt the resulting byte array
        /// the method called is DESEncryptObject. Serialization is using BinaryFormatter
        /// </summary>
        /// <param name="data">Data to encrypt in byte array</param>
        /// <returns></returns>
        public static byte[] EncryptObjectToByetArray(object data)
        {
            if (data == null)
                throw new
                  ArgumentNullException("data cannot be null");


            return DESEncryptObjectToByteArray(data, DESKey);
        }

        /// <summary>
        /// Encrypt the byte array and return the resulting one
        /// the method called is DESEncryptByteArray. 
        /// </summary>
        /// <param name="data"> Byte array to encrypt</param>
        /// <returns></returns>
        public static byte[] EncryptByteArray(byte[] data)
        {
            if (data == null)
                throw new
                 ArgumentNullException("data cannot be null");


            // An empty array passes the null check but comes back from DESEncryptByteArray as
            // null, not as an empty array.
            return DESEncryptByteArray(data, DESKey);

        }

        /// <summary>
        /// Encrypt the byte array and write in the  output the resulting one
        /// the method called is DESEncryptByteArray. 
        /// </summary>
        /// <param name="data"> Byte array to encrypt</param>
        /// <param name="OutputFilename"> Output file name</param>
        public static void EncryptByteArrayToFile(byte[] data, string OutputFilename)
        {
            if (data == null)
                throw new
                ArgumentNullException("data cannot be null");
            if (String.IsNullOrWhiteSpace(OutputFilename))
                throw new
                ArgumentNullException("filename should have at least one non white space caracter");

            // If data is empty, encryption yields null and WriteByteArrayToFile returns without
            // touching OutputFilename, so an existing file keeps its old content.
            UtilsCommon.WriteByteArrayToFile(DESEncryptByteArray(data, DESKey), OutputFilename);

        }



        /// <summary>
        ///  Encrypt the byte array read from Input filename with the DES-ECB encryption with PKCS#7 Padding
        /// </summary>
        /// <param name="InputFilename"></param>
        /// <param name="OutputFilename"></param>
        /// <param name="sKey">The Key used for encrypting/decrypting-this is  referred to as the CleaningKey and IV within the Market documentation</param>
        private static void DESEncryptFile(string InputFilename, string OutputFilename, string sKey)
        {
          
            // No argument checks here; callers must validate both names first, as EncryptFile
            // does.
            UtilsCommon.WriteByteArrayToFile(DESEncryptFileToByteArray(InputFilename, sKey), OutputFilename);
        }

        /// <summary>
        ///  Encrypt the byte array read from Input filename with the DES-ECB encryption with PKCS#7 Padding
        /// </summary>
        /// <param name="InputFilename">Filename to encrypt</param>
        /// <param name="key">The Key used for encrypting/decrypting-this is  referred to as the CleaningKey and IV within the Market documentation</param>
        /// <returns>ByteArray rapresenting the encrypted file </returns>
        private static byte[] DESEncryptFileToByteArray(string InputFilename, string key)
        {

            // The whole file is read into memory before encrypting. An empty file gives an empty
            // array, which DESEncryptByteArray turns into null, so EncryptFile on an empty file
            // creates no output.
            return DESEncryptByteArray(UtilsCommon.ReadFileToByteArray(InputFilename), key);
        }

        /// <summary>
        /// Serialize object and encrypt with de method DESEncryptObject the object
        /// </summary>
        /// <param name="data"> Object to serialize and DES Encrypt</param>
        /// <param name="key">The Key used for encrypting/decrypting-this is  referred to as the CleaningKey and IV within the Market documentation </param>
        ///<returns>ByteArray rapresenting the encrypted object data</returns>
        private static byte[] DESEncryptObjectToByteArray(object data, string key)
        {
            return DESEncryptObject(data, key);
        }
/// <summary>
/// Serialize object and encrypt the stream . 
/// The object data is first serialized using BinaryFormatter
/// </summary>
/// <param name="data"> Object to serialize and DES Encrypt</param>
/// <param name="key">The Key used for encrypting/decrypting-this is  referred to as the CleaningKey and IV within the Market documentation </param>
/// <returns>ByteArray rapresenting the encrypted object data</returns>
        private static byte[] DESEncryptObject(object data, string key)
        {

            if (data == null) return null;

            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream memStream = new MemoryStream();
            MemoryStream cryptoStream = new MemoryStream();
            // BinaryFormatter throws a SerializationException for types not marked serializable.
            // The bytes it writes are what UtilsCommon.ByteArrayToObject reads back after
            // DecryptFileToObject or DecryptByteArrayToObject decrypts them.
            bf.Serialize(memStream, data);

            return DESEncryptByteArray(memStream.ToArray(), key);
        }

        /// <summary>
        ///  Encrypt the byte array with the DES-ECB encryption with PKCS#7 Padding and print to byte array
        /// </summary>
        /// <param name="data">Byte array to encrypt</param>
        /// <param name="key"> The Key used for encrypting/decrypting-this is  referred to as the CleaningKey and IV within the Market documentation</param>
        /// <returns> byte array as encrypted input data</returns>
        private static byte[] DESEncryptByteArray(byte[] data, string key)
        {
            // Zero-length input returns null instead of a padding-only block, so encrypting
            // nothing produces no ciphertext.
            if (data == null || data.Length == 0) return null;
          
            MemoryStream encryptStream = new MemoryStream();

            byte[] bytearray;
            //DES encrypter, encrypts the message (using Stream implementation) 
            //using ECB fashion 
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                // PKCS#7 always adds 1 to 8 bytes so the length becomes a multiple of the 8-byte
                // DES block: 10 input bytes become 16, and exactly 8 bytes also become 16 because
                // a whole padding block is appended.
                des.Padding = PaddingMode.PKCS7;
                // ECB encrypts each 8-byte block on its own, so the IV set below does not change
                // the output. These exact settings must be repeated in DESDecryptByteArray.
                des.Mode = CipherMode.ECB;
                // Key and IV are both set from the ASCII bytes of the key string, which must
                // therefore be 8 bytes long.
                des.Key = Encoding.ASCII.GetBytes(key);
                des.IV = Encoding.ASCII.GetBytes(key);
                ICryptoTransform encryptor = des.CreateEncryptor(des.Key, des.IV);
                using (CryptoStream encryptCs = new CryptoStream(encryptStream, encryptor, CryptoStreamMode.Write))
                {
                    //write the encrypted bytes to the temporary stream 
                    MemoryStream ms = new MemoryStream(data);
                    // Copying pushes the plaintext through the encryptor, and the ciphertext lands
                    // in encryptStream.
                    ms.CopyTo(encryptCs);

                    // FlushFinalBlock pads and encrypts the last partial block; without it, the
                    // trailing bytes and the padding would be missing and decryption would fail.
                    // Closing the CryptoStream also closes encryptStream, but MemoryStream.ToArray
                    // still returns the contents of a closed stream.
                    encryptCs.FlushFinalBlock();
                    encryptCs.Close();

                    //convert temporary stream to byte array 
                    bytearray = encryptStream.ToArray();
                    return bytearray;
                }
            }
        }


        /// <summary>
        /// Decrypts the Input Filename into the output file
        /// </summary>
        /// <param name="InputFilename">File  to Decrypt the  method used is DecryptFileToByteArray  </param>
        /// <param name="OutputFilename">File where the data will be written using  method used is UtilsCommon.WriteByteArrayToFile </param>
        public static void DecryptFile(string InputFilename, string OutputFilename)
        {
            if (String.IsNullOrWhiteSpace(InputFilename) || String.IsNullOrWhiteSpace(OutputFilename))
                throw new
                    ArgumentNullException("filename should have at least one non white space caracter");

            if (String.Compare(InputFilename, OutputFilename, true) == 0)
                throw new
                    ArgumentException("output file name has to be different than input file name ");

            // Decryption finishes in memory before the output file is opened. An empty input file
            // decrypts to null, so no output file is written.
            UtilsCommon.WriteByteArrayToFile(DecryptFileToByteArray(InputFilename), OutputFilename);



        }


        /// <summary>
        /// Decrypt Byte array and write it in filename de method used is  UtilsCommon.WriteByteArrayToFile
        /// </summary>
        /// <param name="data"> Byte array to decrypt</param>
        /// <param name="OutputFilename">Output filename</param>
        public static void DecryptByteArrayToFile(byte[] data, string OutputFilename)
        {

            if (data == null)
                throw new
                    ArgumentNullException("data cannot be null");
            if (String.IsNullOrWhiteSpace(OutputFilename))
                throw new
                    ArgumentNullException("filename should have at least one non white space caracter");
            UtilsCommon.WriteByteArrayToFile(DESDecryptByteArray(data, DESKey), OutputFilename);
        }

        /// <summary>
        /// Decrypt input Filename input and returns the resulting object, de method used is  ByteArrayToObject()
        /// </summary>
        /// <param name="InputFilename"> Filename tho decrypt</param>
        /// <returns>Return dencrypted data</returns>
       public static object DecryptFileToObject(string InputFilename)
        {

            if (String.IsNullOrWhiteSpace(InputFilename))
                throw new
                    ArgumentNullException("filename should have at least one non white space caracter");

            // If the file is empty, decryption returns null and ByteArrayToObject passes that null
            // through, so the caller gets null rather than an exception.
            return UtilsCommon.ByteArrayToObject(DecryptFileToByteArray(InputFilename));

        }

        /// <summary>
        /// Decrypt input Filename input and returns the resulting byte array, de method used is  DESDecryptByteArray()
        /// </summary>
        /// <param name="InputFilename"> Filename tho decrypt</param>
        /// <returns>Return dencrypted data</returns>
        public static byte[] DecryptFileToByteArray(string InputFilename)
        {

            if (String.IsNullOrWhiteSpace(InputFilename))
                throw new
                    ArgumentNullException("filename should have at least one non white space caracter");

            // Uses the same DESKey as every encrypt path, so only data encrypted with that key and
            // these settings decrypts correctly. Other input is likely to fail the padding check
            // and throw a CryptographicException.
            return DESDecryptByteArray(UtilsCommon.ReadFileToByteArray(InputFilename), DESKey);

        }

        /// <summary>
        /// Decrypt input byte[] and returns the resulting byte[], de method used is  DESDecryptByteArray()
        /// </summary>
        /// <param name="data">Byte array to decrypt</param>
        /// <returns>Return decrypted data</returns>
        public static byte[] DecryptByteArray(byte[] data)
        {
            if (data == null)
                throw new
                    ArgumentNullException("data cannot be null");
            return DESDecryptByteArray(data, DESKey);
        }

        /// <summary>
        /// Decrypt input byte[], de method used is  
        /// DESDecryptByteArray and ByteArrayToObject()
        /// </summary>
        /// <param name="data"> byte array to decrypt</param>
        /// <returns> Object decrypted </returns>
        public static object DecryptByteArrayToObject(byte[] data)
        {
            if (data == null)
                throw new
                    ArgumentNullException("data cannot be null");
            // The decrypted bytes must be BinaryFormatter output, as written by
            // EncryptObjectToFile or EncryptObjectToByetArray, or deserialization throws.
            return UtilsCommon.ByteArrayToObject(DESDecryptByteArray(data, DESKey));

        }

        /// <summary>
        /// Retrieve the market version from a encrypted file
        /// </summary>
        /// <param name="InputFilename"> File to read encrypted with DESEncryption</param>
        /// <returns> A string with this format Major.Minor.DataVersion</returns>
        public  static string GetMarketVersion(string InputFilename)
        {


            if (String.IsNullOrWhiteSpace(InputFilename))
                throw new
                  ArgumentNullException("filename should have at least one non white space caracter");

            string version = string.Empty;
            // The root element of the decrypted XML is passed to the UtilsCommon extension, which
            // reads its Version child. Any failure along the chain is caught and turns into an
            // empty string. Examples are a missing file, a wrong key, bytes that are not XML, or
            // an empty file, whose null decryption result makes the MemoryStream constructor
            // throw.
            try{return UtilsCommon.GetMarketVersion(XElement.Load(new MemoryStream(DecryptFileToByteArray(InputFilename))));}
   
        catch {return version; }
        }


        /// <summary>
        /// Decrypt the byte array with the DES-ECB decryption with PKCS#7 Padding
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key">The Key used for encrypting/decrypting-this is  referred to as the CleaningKey and IV within the Market documentation</param>
        /// <returns>Raw byte array data </returns>
        private static byte[] DESDecryptByteArray(byte[] data, string key)
        {
            // Null or empty ciphertext yields null, matching the encrypt side.
            if (data == null || data.Length == 0 ) return null;
            
            MemoryStream decryptStream, encryptedStream;

            byte[] bytearray;

            encryptedStream = new MemoryStream(data);

            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                // Padding, mode, key and IV must match DESEncryptByteArray exactly; otherwise the
                // blocks decrypt to garbage and the padding check fails.
                des.Padding = PaddingMode.PKCS7;
                des.Mode = CipherMode.ECB;
                des.Key = Encoding.ASCII.GetBytes(key);
                des.IV = Encoding.ASCII.GetBytes(key);

                ICryptoTransform decryptor = des.CreateDecryptor(des.Key, des.IV);

                // In Read mode, the CryptoStream pulls ciphertext from encryptedStream and strips
                // the PKCS#7 padding at the end. A length that is not a multiple of 8, or padding
                // that does not check out, makes the read throw a CryptographicException.
                using (CryptoStream encryptCs = new CryptoStream(encryptedStream, decryptor, CryptoStreamMode.Read))
                {
                    //write the decrypted bytes to the temporary stream 
                    decryptStream = new MemoryStream();
                    // CopyTo drains all plaintext into decryptStream. For example, the 16
                    // ciphertext bytes made from a 10-byte input come back as exactly 10 bytes
                    // once the 6 padding bytes are removed.
                    encryptCs.CopyTo(decryptStream);
                    encryptCs.Close();
                    // Closing decryptStream does not stop ToArray below, since a closed
                    // MemoryStream still returns its contents.
                    decryptStream.Close();

                    //convert temporary stream to byte array 
                    bytearray = decryptStream.ToArray();
                    return bytearray;
                }
            }
        }
    }
}
