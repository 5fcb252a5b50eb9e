/*
 * Builds a six-character pass code and stores it on the given model. For each ear whose unique id
 * is set, it also stores an SHA-256 hash of that id followed by the code bytes. One entry point
 * takes bytes from the caller, and the other draws random digits. Both return the same model
 * instance, and they leave it unchanged when it is null or when both ids are null.
 */
using System.Security.Cryptography;
using System.Text;

namespace CyveZo.Fuse3.Shared.Common
{
    public static class PassCodeHelper
    {
        public static PassCodeModel GeneratePassCode(PassCodeModel passCodeModel, byte[] newPassword)
        {
            if (null != passCodeModel)
            {
                if (!(null == passCodeModel.RightHIUniqueID && null == passCodeModel.LeftHIUniqueID))
                {
                    // A password that is not exactly six bytes is ignored without error, and the
                    // model's existing codes are kept.
                    if (null != newPassword && 6 == newPassword.Length)
                    {
                        // The UTF-8 text is the readable code, while the hashes below are computed
                        // from the raw bytes rather than from this string.
                        passCodeModel.PassCode = Encoding.UTF8.GetString(newPassword, 0, newPassword.Length);
                        if (passCodeModel.RightHIUniqueID is not null) passCodeModel.RightHIPassCode = GeneratePassCodeHash(passCodeModel.RightHIUniqueID, newPassword);
                        if (passCodeModel.LeftHIUniqueID != null) passCodeModel.LeftHIPassCode = GeneratePassCodeHash(passCodeModel.LeftHIUniqueID, newPassword);
                    }
                }
            }

            return passCodeModel;
        }

        public static PassCodeModel GeneratePasscode(PassCodeModel passCodeModel)
        {
            if (passCodeModel is not null)
            {
                if (!(passCodeModel.RightHIUniqueID is null && passCodeModel.LeftHIUniqueID is null))
                {
                    byte[] randomBytes = new byte[6];
                    {
                        randomBytes = GenerateRandom(6);
                        byte[] passCodeDigits = new byte[6];
                        for (int i = 0; i < 6; i++)
                        {
                            // Each random byte mod 10, added to 0x30, gives an ASCII digit: for
                            // example, 201 % 10 = 1, and 0x30 + 1 is the character '1'.
                            passCodeDigits[i] = (byte)(0x30 + (randomBytes[i] % 10));
                        }

                        passCodeModel.PassCode = Encoding.UTF8.GetString(passCodeDigits);
                        // The hashes use the digit bytes, so the stored PassCode string and the
                        // hash input describe the same six characters.
                        if (passCodeModel.RightHIUniqueID is not null) passCodeModel.RightHIPassCode = GeneratePassCodeHash(passCodeModel.RightHIUniqueID, passCodeDigits);
                        if (passCodeModel.LeftHIUniqueID is not null) passCodeModel.LeftHIPassCode = GeneratePassCodeHash(passCodeModel.LeftHIUniqueID, passCodeDigits);
                    }
                }
            }

            return passCodeModel;
        }

        /// <summary>
        /// The id bytes are fed first and the code bytes last, which equals hashing their
        /// concatenation; swapping the order changes the result.
        /// </summary>
        private static byte[] GeneratePassCodeHash(byte[] hiid, byte[] assignedPasscode)
        {
            byte[] secureAccessCode;
            using (var sha256 = SHA256.Create())
            {
                sha256.Initialize();
                sha256.TransformBlock(hiid, 0, hiid.Length, null, 0);
                sha256.TransformFinalBlock(assignedPasscode, 0, assignedPasscode.Length);
                // Hash is only filled once TransformFinalBlock has run, so it must be read after
                // that call.
                secureAccessCode = sha256.Hash;
            }

            return secureAccessCode;   
        }

        private static byte[] GenerateRandom(int size)
        {
            // The bytes come from the cryptographic random number generator rather than from
            // System.Random.
            byte[] result = RandomNumberGenerator.GetBytes(size);
            return result;
        }
    }
}
