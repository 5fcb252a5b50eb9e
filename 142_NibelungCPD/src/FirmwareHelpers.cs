using System;
using System.IO;
using Nibelung.CPD.Helpers;

namespace Nibelung.CPD
{
    /// <summary>
    /// These helpers work without a device, so a file can be checked before any unit is found.
    /// </summary>
    public static class FirmwareHelpers
    {
        /// <summary>
        /// Verifies the data (manifest and signature) in and around the NoahLINK Wireless firmware
        /// update file, and gets the version number, if the data is valid.
        ///
        /// The validity of the firmware content (.fdata) itself is not checked, though.
        /// </summary>
        /// <param name="updContent">The contents of the firmware update (.upd) file</param>
        /// <returns>The version of this firmware update file, if the file is authentic; otherwise <c>null</c></returns>
        public static Version VerifyGetUpdateVersion(byte[] updContent)
        {
            if (updContent == null)
            {
                throw new ArgumentNullException(nameof(updContent));
            }
            try
            {
                // Any unpack or verification failure becomes null instead of an exception.
                var upd = UpdFileLoader.UnpackUpd(updContent);
                return upd.Version;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Verifies the data (manifest and signature) in and around the NoahLINK Wireless firmware
        /// update file, and gets the version number, if the data is valid.
        ///
        /// The validity of the firmware content (.fdata) itself is not checked, though.
        /// </summary>
        /// <param name="updFilename">The filename (.upd) of the firmware update file</param>
        /// <returns>The version of this firmware update file, if the file is authentic; otherwise <c>null</c></returns>
        public static Version VerifyGetUpdateVersion(string updFilename)
        {
            if (updFilename == null)
            {
                throw new ArgumentNullException(nameof(updFilename));
            }

            // File read errors are not caught here; only the unpack errors in the byte overload
            // are turned into null.
            return VerifyGetUpdateVersion(File.ReadAllBytes(updFilename));
        }
    }
}
