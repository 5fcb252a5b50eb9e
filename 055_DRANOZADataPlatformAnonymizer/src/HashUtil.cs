/*
 * Computes a salted SHA-256 digest as 64 uppercase hex characters, with the dashes from
 * BitConverter removed. Null or empty input is returned as is, so a salt alone is never hashed.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DRANOZA.DataPlatform.Anonymizer {
    internal class HashUtil {
        public static string GetSha256Hash( string input, string salt )
        {
            string sha256Hash;
            if ( !string.IsNullOrEmpty( input ) ) {
                var bytesLowercase = Encoding.UTF8.GetBytes( input + salt );
                using ( SHA256Managed sha256 = new SHA256Managed() ) {
                    sha256Hash = BitConverter.ToString( sha256.ComputeHash( bytesLowercase ) ).Replace( "-", "" );
                }
            }
            else
                return input;
            return sha256Hash;
        }
    }
}
