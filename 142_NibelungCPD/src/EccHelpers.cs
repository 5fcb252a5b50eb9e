using System;
using System.Collections.Generic;
using System.Text;
using NLog;
using CyveZo.Nibelung.NoahLink;

namespace Nibelung.CPD
{
    /// <summary>
    /// Helper class for the ECC implementation
    /// </summary>
    internal static class EccHelpers
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static ElectronicLabelCollection LoadAndParseEcc(IAirLink airLink, out string errorMessage)
        {
            try
            {
                // get the PIC firmware version to determine NoahLink type
                var picInfo = airLink.GetFirmwareVersion(false);

                // check for ECC support
                var airLinkFirmwareVersion = picInfo.Version;
                // This is checked again here because the helper is reachable with an IAirLink
                // whose version was not checked before.
                if (airLinkFirmwareVersion < CpdInternalConsts.FirmwareVersions.VersionNeededForEccInfo)
                {
                    errorMessage = string.Format("Electronic label only supported in PIC firmware {0} or later. Current device version is {1}", CpdInternalConsts.FirmwareVersions.VersionNeededForEccInfo, airLinkFirmwareVersion);
                    return null;
                }

                // flash memory layout of the ECC area
                /*
                    • 0xF800 – ECC (electronic compliance concept) version
                    uint16 – currently version 0x1
                    • 0xF802 – ECC length
                    two bytes that hold a uint16 (legth of the ecc area)

                    • 0xF804 - Begin ECC area
                    a sequence of strings, each preceded by its uint16 size in bytes
                    (model, FCC-ID, IC, optionally followed by further fields)
                */
                const UInt16 startAddress = 0xF800;   // version#, totalEccSize (version must come before size)
                // Six bytes are read though only the first four (version and size) are parsed.
                const int numberOfBytesToRead = 6;    // version#, totalEccSize and the two bytes following them

                // read the version#, totalEccSize
                var initialFlashContents = airLink.ReadFlash(startAddress, numberOfBytesToRead);

                var eccFormatVersion = BitConverter.ToUInt16(initialFlashContents, 0);
                // 0xFFFF is what unwritten flash reads as, so it means no label was ever stored.
                if (eccFormatVersion == UInt16.MaxValue)
                {
                    errorMessage = "Error reading electronic label. Read uninitialized version from the device";
                    return null;
                }

                if (eccFormatVersion != CpdInternalConsts.RecognizedEccFormatVersion)
                {
                    errorMessage = string.Format("Error reading electronic label. Unrecognized format version: {0}", eccFormatVersion);
                    return null;
                }

                var totalEccSize = BitConverter.ToUInt16(initialFlashContents, 2);
                if (totalEccSize == UInt16.MaxValue)
                {
                    errorMessage = "Error reading electronic label. Read uninitialized data size from the device";
                    return null;
                }

                // A size of 2 or less leaves room only for the stop code and holds no label.
                if (totalEccSize <= 2) // only a stop-code is there
                {
                    errorMessage = "Error reading electronic label. The data length specified on the device was too short";
                    return null;
                }

                // start address for the ecc data
                const UInt16 eccStartAddress = 0xF804;

                // read the data after the version#, totalEccSize
                var flashContents = airLink.ReadFlash(eccStartAddress, totalEccSize);

                var labels = new List<string>();

                // read size-prefixed strings until the two-byte stop code at the end of the ECC area
                int readOffset = 0;
                // Each entry is a two-byte length followed by that many ASCII bytes: for "AB" the
                // bytes 02 00 41 42 move the offset by 4. A length that runs past the end of the
                // buffer throws and is caught below, giving a null result.
                while (readOffset < totalEccSize - sizeof(UInt16))
                {
                    var stringLenInBytes = BitConverter.ToUInt16(flashContents, readOffset);
                    readOffset = readOffset + sizeof(UInt16);
                    var knownFieldString = Encoding.ASCII.GetString(flashContents, readOffset, stringLenInBytes);
                    readOffset = readOffset + stringLenInBytes;
                    labels.Add(knownFieldString);
                }

                errorMessage = "";
                return new ElectronicLabelCollection(labels, eccFormatVersion);
            }
            catch (Exception ex)
            {
                // Any read or parse failure gives null with the message filled in; this method
                // never throws.
                Logger.Warn(ex, "Failed to read the electronic label from the device");
                errorMessage = ex.Message;
                return null;
            }
        }
    }
}
