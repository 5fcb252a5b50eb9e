/*
 * Turns a raw panic dump into readable text. The bytes are viewed as 16-bit words, and the first
 * read of Panics walks them from a fixed word offset as a chain of sections. Each section opens
 * with a three-word header and is decoded by a per-tag branch through a shared cursor, which
 * throws once a read passes the declared section length. Text before the first PANIC section
 * becomes the header, and each PANIC section opens a new entry. Addresses are named from lazily
 * loaded firmware symbols or an external addr2line run, and loading problems gather in a shared
 * error builder that is later flushed into the output.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using CyveZo.OperatingSystem.Dooku3.Controls.Diagnostic;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    /// <summary>
    /// Class for decoding the panic buffer.
    /// </summary>
    public class PanicBufferDecoder
    {
        /// <summary>
        /// The esprit OS panic tags
        /// </summary>
        private enum SectionTag : int
        {
            /// <summary>
            /// The third header word of each section is cast to this type. A value without a member
            /// here lands in the default branch of the section switch, which prints the header and
            /// moves on. STOP and ERASED both end the walk.
            /// </summary>
            STOP = 0, // aka ESPRIT_PANIC_TAG_EOD
            ERASED = 0xFFFF,
            PANIC = 1,
            RADIO_DUMP = 3,
            DSP_DUMP = 2,
            COMMIT_ID = 4,
            HI_IDENTITY = 6,
            RADIO_PANIC_CODE = 10,
            RADIO_LONG_CLOCK = 13,
            RADIO_CPU_REGS = 14,
            RADIO_STACK = 15,
            SUBTASK = 19, // see OS_panic.c:osPanic_addSubTaskModule()
            DSP_SYSTEM = 20,
            DSP_STACK = 21,
            OWN_NETWORK_ID = 25,   // see esprit_OSPanic.h: esprit_OSPanic_addHiModule() 
            OTHER_NETWORK_ID = 26, // see esprit_OSPanic.h: esprit_OSPanic_addHiModule() 
            DSP_PANIC_DETAILS = 27,
            MIPS_PANIC = 28,
            BRICK_INFO = 29,
            CCOS_STATS = 30, // see OS_panic.h
            CODESLOT_CRC = 31,
            DSP_CALLER = 32, // dsp caller of panic - currently only 4 bytes (byte address, LSB being 1 == 16-bit-mode)
            DSP_OS_STATE_MACHINES = 33,
            DSP_ALGO_STATE_MACHINES = 34,
            DSP_HISTORY = 35,
            MIRROR_SERVICE = 36,
            BLE_CONNECTIONS = 37,
            CHARGING = 38,
            PROGRAM_HANDLING = 39,
            MIPS_INVALID_DATA_INDEX = 40,
        };

        /// <summary>
        /// Panic IDs tested by DecodeDetailedPanicSection against the ID kept from the latest PANIC
        /// or RADIO_PANIC_CODE section. Only these exact values select a layout; any other ID falls
        /// back to a plain word dump.
        /// </summary>
        private const ushort OS_SYSTEM_PANIC_TIMER_LIB = 0x0300;
        private const ushort OS_SYSTEM_PANIC_ASSERT = 0x0500;
        private const ushort OS_SYSTEM_PANIC_DEBUG_ASSERT = 0x05DE;
        private const ushort OS_SYSTEM_PANIC_INIT = 0x0A00;
        private const ushort OS_SYSTEM_PANIC_CHUNCK_LOAD = 0x0B00;
        private const ushort OS_SYSTEM_PANIC_DSP_SOFT_WDT = 0x1100;
        /// <summary>
        /// Inclusive bounds checked first in PanicNumberDescription, so an ID in this range never
        /// reaches the high-byte switch there.
        /// </summary>
        private const ushort OS_SYSTEM_PANIC_CALLANO_RANGE_BEGIN = 0xC000;
        private const ushort OS_SYSTEM_PANIC_CALLANO_RANGE_END = 0xCFFF;

        /// <summary>
        /// The whole dump as 16-bit words in host byte order. Every offset and length the decoder
        /// keeps is counted in these words, not in bytes.
        /// </summary>
        private ushort[] panicBuffer;
        /// <summary>
        /// Together with TimePerBrick this scales a duration in GetMips: 768 gives 32 * 768 / 1536
        /// = 16.0. The DSP_HISTORY branch also splits times into multiples of 1536, using a local
        /// value of its own.
        /// </summary>
        private static readonly double MipsPerBrick = 32;
        private static readonly int TimePerBrick = 1536;
        /// <summary>
        /// Null until Panics is first read. That read fills it, and its being non-null is what
        /// keeps the buffer from being decoded a second time.
        /// </summary>
        private List<string> _panics;
        /// <summary>
        /// Text gathered before the first PANIC section, or the whole output when there is no PANIC
        /// section. It is set only by AnalyzePanicSections.
        /// </summary>
        private string _header;
        /// <summary>
        /// Set when a firmware image could not be loaded, or when the dump's code slot CRC differs
        /// from the local one. It then stops DSP stack walking and makes ToString append a raw
        /// dump.
        /// </summary>
        private bool invalidDspDebugFirmware;
        /// <summary>
        /// Filled at the end of AnalyzePanicSections with the count of unread bytes and the first
        /// non-0xFFFF word left after the last section. ToString prints it after the panics.
        /// </summary>
        public StringBuilder Footer = new StringBuilder();
        /// <summary>
        /// Candidate addr2line programs, tried in this order until one starts. The user profile
        /// placeholder is expanded before each attempt.
        /// </summary>
        private readonly string[] addr2lineExecutables = new string[] { "addr2line.exe"
                                                               , @"%USERPROFILE%\.nuget\packages\tool.mingw\6.3.0.1-talderio1\bin\addr2line.exe"
                                                               , @"C:\msys64\mingw64\bin\addr2line.exe"
                                                               , @"C:\msys64\mingw32\bin\addr2line.exe"
                                                             };
        /// <summary>
        /// Remembers the program that last started without an exception, so later lookups skip the
        /// search. It is reset to null when that program fails.
        /// </summary>
        private string verifiedAddr2lineExecutable;
        // path to a radio executable
        private string radioAXFFile = "LEWiS.axf";
        /// <summary>
        /// Word index in panicBuffer where the current section's header begins. It is advanced by
        /// sectionLength after each section.
        /// </summary>
        private int sectionStartIndex;
        /// <summary>
        /// Words read so far inside the current section, counting the three header words, so the
        /// first field after the header is read at index 3.
        /// </summary>
        private int sectionInternalIndex;
        /// <summary>
        /// Declared length of the current section in words, header included. It is the header's
        /// byte count halved, so an odd byte count loses its last byte. Zero disables the overrun
        /// check and also ends the section walk.
        /// </summary>
        private int sectionLength;
        /// <summary>
        /// Collects firmware loading messages. It is flushed into the output when a code slot CRC
        /// mismatch is reported, and again at the end of the walk, and cleared each time so no
        /// message repeats.
        /// </summary>
        private StringBuilder errors = new StringBuilder();
        private DspStackParser _dspStackParser;
        private FirmwareInfo _firmware;

        /// <summary>
        /// Constructor for the PanicBufferDecoder.
        /// </summary>
        /// <param name="panicBytes">The panic bytes to be decoded.</param>
        public PanicBufferDecoder(byte[] panicBytes)
        {
            // Takes one word per byte pair, so the byte count must be even. With an odd count,
            // BlockCopy is asked for more bytes than the word array holds and throws. Pairs are
            // combined in host byte order.
            panicBuffer = new ushort[panicBytes.Length / 2];
            Buffer.BlockCopy(panicBytes, 0, panicBuffer, 0, panicBytes.Length);
        }

        /// <summary>
        /// The decoded header of the panic log.
        /// </summary>
        public string Header
        {
            get
            {
                // Counting Panics first forces the lazy decode, which is what fills _header.
                // Reading _header before that would give only the panic count line.
                var panicCount = Panics.Count();
                var sb = new StringBuilder();
                sb.Append(_header);
                sb.AppendLine("Total number of panics: " + panicCount);
                return sb.ToString();
            }
        }

        /// <summary>
        /// The decoded panics of the panic log.
        /// </summary>
        public ReadOnlyCollection<string> Panics
        {
            get
            {
                // Decoding happens here once, from word offset 10 (byte 20) up to the word limit
                // 2048. No section starting after word 2045 is decoded.
                if (_panics == null)
                {
                    _panics = new List<string>();
                    AnalyzePanicSections(10, 2048);
                }
                return _panics.AsReadOnly();
            }
        }

        /// <summary>
        /// Once true, GetRadioAddressDecoration returns an empty decoration without trying again,
        /// and ToString adds the raw dump.
        /// </summary>
        private bool addr2lineDecorationNotPossible = false;
        DspStackParser dspStackParser
        {
            get
            {
                // Built on first use with the firmware property, so the first DSP stack section
                // also triggers firmware loading if nothing earlier did.
                if (_dspStackParser == null)
                {
                    _dspStackParser = new DspStackParser(firmware);
                }
                return _dspStackParser;
            }
        }
        FirmwareInfo firmware
        {
            get
            {
                // Loads the symbol files once, on the first read from any section decoder. Which
                // section triggers the load decides where its error text ends up in the output.
                if (_firmware == null)
                {
                    _firmware = new FirmwareInfo();
                    // Relative folders searched in this order for each image name. An empty string
                    // from the search means the file was not found.
                    var searchPaths = new string[] { @"..\..\obj\C6\ccos", "*Firmware*\\Debug", "." };
                    var sw = new Stopwatch();
                    sw.Start();
                    // Each of the two image names is looked up and loaded independently, and a
                    // failure for one does not stop the other.
                    foreach (string fw in new string[] { "xwing602.elf", "App_Skyhopper602.elf" })
                    {
                        bool loaded = false;
                        string namePrefix = GlobSearch.FindFile(searchPaths, fw);
                        sw.Stop();
                        // Loading is attempted only when the search returned a path.
                        if (namePrefix != "")
                        {
                            sw.Restart();
                            loaded = _firmware.Load(namePrefix);
                            sw.Stop();
                            // Calculate and override expected Os code slot CRC since we have the firmware
                            if (fw.Contains("xwing602"))
                            {
                                // Only the first image name also yields the expected code slot
                                // CRC, read by GetUInt32(0) from its large firmware layout item.
                                // The CODESLOT_CRC branch compares the dump's value against it.
                                var osCodeSlotFirmwareItem = new Ratatosk.NvramLayout.LargeFirmwareItem(new Ratatosk.Firmware(namePrefix));
                                _firmware.ExpectedOsCodeSlotCrc = ((Ratatosk.NvramLayout.LayoutItem)osCodeSlotFirmwareItem).GetUInt32(0);
                            }
                            // Parser messages from the load are kept for later output even when
                            // loading succeeded.
                            errors.Append(_firmware.ParserErrors );
                        }
                        // Reached both when the file was not found and when Load reported failure.
                        // The advice goes to the error builder, and DSP stack walking is turned
                        // off for the rest of the run.
                        if (!loaded)
                        {
                            errors.AppendLine("Could not find "+fw+".map and "+fw+".as in any of these folders:");
                            foreach (string path in searchPaths)
                            {
                                errors.AppendLine(" - \"" + path + "\"");
                            }
                            errors.AppendLine();
                            errors.AppendLine("This means that the panic decoding will only include limited information - to remedy, make sure these files are placed in one of the folder.");
                            errors.AppendLine("These file must match the build generated the panic. The files are in Jenkins/artifactory in the Debug.zip or binFolder.zip inside the *Firmware*/Debug folder.");
                            errors.AppendLine();
                            invalidDspDebugFirmware = true;
                        }
                    }
                }
                return _firmware;
            }
        }

        private string GetRadioAddressDecoration(UInt32 address)
        {
            // A single failure to find the executable or the radio image disables every later
            // lookup, so the "not found" text appears on one stack line only.
            if (addr2lineDecorationNotPossible)
            {
                return "";
            }

            // The radio image name is first tried as given. When the search finds it, the field is
            // replaced by the found path, so the search runs at most once.
            if (!System.IO.File.Exists(radioAXFFile))
            {
                string folder = GlobSearch.FindFile(new String[] { @"*Firmware*\Debug" }, radioAXFFile);
                if (folder == "")
                {
                    addr2lineDecorationNotPossible = true;
                    return ": " + radioAXFFile + " not found";
                }
                radioAXFFile = folder;
            }
            var decoration = "";
            // Tries each candidate until a process starts. An already verified program is used on
            // the first pass; if it fails there, it is reset and the loop moves on to the
            // remaining candidates.
            for (int i = 0; i < addr2lineExecutables.Length; i++)
            {
                try
                {
                    var startInfo = new ProcessStartInfo();

                    if (verifiedAddr2lineExecutable == null)
                    {
                        startInfo.FileName = addr2lineExecutables[i];
                        startInfo.FileName = startInfo.FileName.Replace("%USERPROFILE%", Environment.GetEnvironmentVariable("USERPROFILE"));
                    }
                    else
                    {
                        startInfo.FileName = verifiedAddr2lineExecutable;
                    }
                    // addr2line is asked for the function name (-f) and base file names (-s) of
                    // one hex address in the given image. Quotes are removed from the path before
                    // it is wrapped in quotes.
                    startInfo.Arguments = "-s -f -e \"" + radioAXFFile.Replace("\"", "") + "\"" + string.Format(" 0x{0:X8}", address);
                    startInfo.RedirectStandardOutput = true;
                    startInfo.UseShellExecute = false;
                    startInfo.CreateNoWindow = true;
                    var process = new Process { StartInfo = startInfo };
                    process.Start();
                    // Reads all output before moving on. The output is expected as a function line
                    // followed by a file:line line.
                    decoration = process.StandardOutput.ReadToEnd();
                    verifiedAddr2lineExecutable = startInfo.FileName; // Don't use the same GUESS the next time.

                }
                catch (Exception)
                {
                    // Unfortunate, but let's try the next candidate
                    verifiedAddr2lineExecutable = null;
                    continue;
                }
                break;
            }
            // Non-null only when a start succeeded in this call or an earlier one.
            if (verifiedAddr2lineExecutable != null)
            {
                // Splitting on CR and LF with empty parts removed handles both line ending styles.
                // For output "main" and "dir\main.c:42" the result is ": main():main.c:42".
                // Unknown names ("??") and the $d.realdata marker are blanked, and fewer than two
                // lines give no decoration.
                var decorationParts = decoration.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (decorationParts.Length < 2)
                {
                    return "";
                }
                var functionNameDecoration = decorationParts[0];
                var fileLineDecoration = decorationParts[1];
                if (functionNameDecoration == "??")
                    functionNameDecoration = "";
                else
                if (functionNameDecoration == "$d.realdata")
                    functionNameDecoration = "";
                else
                    functionNameDecoration += "()";
                // A file part containing "??" anywhere is dropped entirely.
                if (fileLineDecoration.Contains("??"))
                    fileLineDecoration = "";
                else
                {
                    // Keeps only the part after the last backslash, so a Windows path shrinks to
                    // its file name and line.
                    fileLineDecoration = fileLineDecoration.Split('\\').Last();
                    fileLineDecoration = ":" + fileLineDecoration;
                }
                decoration = ": " + functionNameDecoration + fileLineDecoration;
                return decoration;
            }
            else
            {
                // No candidate could be started. The message is returned this once, and later
                // calls return an empty string.
                addr2lineDecorationNotPossible = true;
                return ": addr2line.exe not found"; ;
            }
        }

        /// <summary>
        /// Panic reason decoder
        /// </summary>
        private static string ConvertPanicCode(ushort panicCode)
        {
            // Maps the radio's fault number to a name. Numbers outside 1 to 7 are shown as
            // "Unknown" with the decimal value.
            switch (panicCode)
            {
                case 1: return "GENERIC_FAULT_CODE_HARDFAULT";
                case 2: return "GENERIC_FAULT_CODE_WATCHDOG";
                case 3: return "GENERIC_FAULT_CODE_SVC";
                case 4: return "GENERIC_FAULT_CODE_PENDSV";
                case 5: return "GENERIC_FAULT_CODE_SYSTICK";
                case 6: return "GENERIC_FAULT_CODE_DEFAULT";
                case 7: return "GENERIC_FAULT_CODE_NMI";
            }
            return "Unknown: " + panicCode.ToString();
        }

        private static string ConvertIrqCode(int irqCode)
        {
            // Maps one interrupt number to its name. ConvertIrqMask feeds it bit positions, so
            // positions 12 to 15 come out as "Unknown".
            switch (irqCode)
            {
                case 1: return "IRQ_SPI_COMPLETE";
                case 2: return "IRQ_APP_BLOCK";
                case 3: return "IRQ_RF";
                case 4: return "IRQ_I2CTX";
                case 5: return "IRQ_I2CRX";
                case 6: return "IRQ_MIBLOCK";
                case 7: return "IRQ_I2C_STOP";
                case 8: return "IRQ_I2C_ALMOSTFULL";
                case 9: return "IRQ_I2C_ALMOST_EMPTY";
                case 10: return "IRQ_TIMER1";
                case 11: return "IRQ_WL_DEASSERT";
            }
            return "Unknown: " + irqCode.ToString();
        }

        private static string ConvertBleActivePart(int BleActive)
        {
            // Names the BLE activity number stored in a BRICK_INFO section. Values above 17 are
            // shown as "Unknown".
            switch (BleActive)
            {
                case 0: return "BLE_INIT";
                case 1: return "BLE_RADIO_BOOTED";
                case 2: return "BLE_RUNNING_MAIN_LOOP";
                case 3: return "BLE_RUNNING_SUBTASK";
                case 4: return "BLE_RUNNING_HCI_EVENT";
                case 5: return "BLE_RUNNING_ACL_EVENT";
                case 6: return "BLE_RUNNING_ISO_EVENT";
                case 7: return "BLE_RUNNING_APP";
                case 8: return "BLE_RUNNING_FLUSH_MAIL";
                case 9: return "BLE_RUNNING_GATT_REQUEST";
                case 10: return "BLE_RUNNING_PENDING_API";
                case 11: return "BLE_RUNNING_PENDING_SIGNALS";
                case 12: return "BLE_RUNNING_PENDING_LEAP";
                case 13: return "BLE_RUNNING_PENDING_ASHA";
                case 14: return "BLE_RUNNING_PENDING_HOST";
                case 15: return "BLE_RUNNING_PENDING_HCI";
                case 16: return "BLE_RUNNING_RC";
                case 17: return "BLE_YIELD";
            }
            return "Unknown: " + BleActive.ToString();
        }


        private static string ConvertIrqMask(ushort irqMask)
        {
            // Bit 0 is never looked at, and each set bit from 1 to 15 adds its name with a leading
            // space. For 0x0006, bits 1 and 2 give " IRQ_SPI_COMPLETE IRQ_APP_BLOCK". Both 0 and
            // 0x0001 give "(none)".
            var sb = new StringBuilder();
            for (int i = 1; i < 16; i++)
            {
                if ((irqMask & (1 << i)) != 0)
                {
                    sb.Append(" " + ConvertIrqCode(i));
                }
            }
            if (sb.Length == 0)
                sb.Append("(none)");
            return sb.ToString();
        }

        private static string ConvertTimeslotCodeLow(ushort timeSlotCodeLow)
        {
            // Maps a low time slot number to its name. Anything outside 1 to 19 is "Unknown".
            switch (timeSlotCodeLow)
            {
                case 1: return "osEventTimeSlot";
                case 2: return "osCmdCntTimeSlot";
                case 3: return "osLoaderTimeSlot";
                case 4: return "osPdsTimeSlot";
                case 5: return "osSystemTimeSlot";
                case 6: return "osAudioTimeSlot";
                case 7: return "osHostFlashFuncTimeSlot";
                case 8: return "osGattHandlerTimeSlot";
                case 9: return "osBufI2cTimeSlot";
                case 10: return "osVcoreTimeSlot";
                case 11: return "osLowBattRechargeableTimeSlot";
                case 12: return "osLolaTimeSlot";
                case 13: return "osLedSignalingTimeslot";
                case 14: return "osAdcTimeSlot";
                case 15: return "osMiTimeSlot";
                case 16: return "osMiTestTimeSlot";
                case 17: return "osOdlTimeSlot";
                case 18: return "osScTimeSlot";
                case 19: return "ble_Bonding_TimeSlot";
            }
            return "Unknown: " + timeSlotCodeLow.ToString();
        }

        private static string ConvertTimeslotCodeHigh(ushort timeSlotCodeHigh)
        {
            // Same mapping for the high time slot numbers 0 to 3.
            switch (timeSlotCodeHigh)
            {
                case 0: return "osLowBattTimeSlot";
                case 1: return "osVolumeHandlerTimeSlot";
                case 2: return "osWirelessTimeslot";
                case 3: return "osWmsTimeSlot";
            }
            return "Unknown: " + timeSlotCodeHigh.ToString();
        }

        /// <summary>
        /// The panic buffer decoder
        /// </summary>
        private string DecodeDetailedPanicSection(ushort PanicId, int length, FirmwareInfo firmware, ushort threadId)
        {
            // Called right after the three header words were read, so the reduced length is the
            // number of words still unread in the section. The caller passes the PanicId kept from
            // the latest PANIC or RADIO_PANIC_CODE section; no ID is read here.
            var sb = new StringBuilder();
            length -= 3; // 3 = length for Fault Code + Panic ID

            switch (PanicId)
            {
                case OS_SYSTEM_PANIC_ASSERT:
                case OS_SYSTEM_PANIC_DEBUG_ASSERT:
                    // Example: a section of 7 words leaves 4 here. One is the line number, so
                    // three data words follow.
                    length--; // 1 = length Assert Line
                    var assertLine = GetNext16();
                    sb.AppendLine(string.Format("Assertion failed at line {0}", assertLine));
                    for (int i = 0; i < length; i++)
                    {
                        var assertData = GetNext16();
                        sb.AppendLine("Assert data " + (i + 1) + " : 0x" + assertData.ToString("X4"));
                    }
                    break;

                // Timer callbacks are 32-bit, two words each, so 4 remaining words give two
                // addresses. Each address is named only when the firmware knows that exact
                // function start.
                case OS_SYSTEM_PANIC_TIMER_LIB:
                    for (var i = 0; i < length / 2; i++)
                    {
                        var functionAdress = GetNext32();

                        FirmwareInfo.FunctionInfo fi;
                        if(firmware.functionAddresses.TryGetValue(functionAdress, out fi))
                        {
                            sb.AppendLine("Call back " + (i + 1) + " : 0x" + functionAdress.ToString("X8") + " : " + fi.name);
                        }
                        else
                        {
                            sb.AppendLine("Call back " + (i + 1) + " : 0x" + functionAdress.ToString("X8"));
                        }
                    }
                    break;

                // A failed flash load stores one 32-bit start address.
                case OS_SYSTEM_PANIC_CHUNCK_LOAD:
                    uint flashAddr = GetNext32();
                    sb.AppendLine("Flash load failed, start address: 0x" + flashAddr.ToString("X8"));
                    break;

                // Both registers are 32-bit. The link value is looked up at one less than stored,
                // the same adjustment the DSP_CALLER branch applies to its address.
                case OS_SYSTEM_PANIC_DSP_SOFT_WDT:
                    uint pc = GetNext32();
                    sb.AppendLine("PC: 0x" + pc.ToString("X6") + " : " + firmware.GetAddressInfoString(pc, threadId));
                    uint ra = GetNext32();
                    sb.AppendLine("LR: 0x" + ra.ToString("X6") + " : " + firmware.GetAddressInfoString(ra-1, threadId));
                    break;

                // Init failures store the init function's address, which is looked up by name, and
                // its 32-bit return value.
                case OS_SYSTEM_PANIC_INIT:
                    uint initAddress = GetNext32();
                    sb.AppendLine("Init function: 0x" + initAddress.ToString("X6") + " : " + firmware.GetAddressInfoString(initAddress, threadId));
                    uint initReturn = GetNext32();
                    sb.AppendLine("Return value: 0x" + initReturn.ToString("X6"));
                    break;

                // Any other ID dumps the remaining words in hex, numbered from 1.
                default:
                    for (int i = 0; i < length; i++)
                    {
                        var data = GetNext16();
                        sb.AppendLine("auxillary panic data " + (i + 1) + " : 0x" + data.ToString("X4"));
                    }
                    break;
            }

            return sb.ToString();
        }

        private static double GetMips(UInt32 v)
        {
            // Converts a duration to Mips by its share of one brick: 32 Mips times the duration
            // over 1536. So 1536 gives 32.0 and 384 gives 8.0.
            return MipsPerBrick * (double)v / (double)TimePerBrick;
        }

        private UInt16 GetNext16()
        {
            // The cursor is advanced before the check, so reading the first word past the section
            // throws instead of returning it. Reading past the array throws
            // IndexOutOfRangeException before any check.
            var data = panicBuffer[sectionStartIndex + sectionInternalIndex];
            sectionInternalIndex += 1;
            CheckForSectionOverrun();
            return data;
        }

        private UInt32 GetNext32()
        {
            // Combines two words, low first: 0x1234 then 0xABCD give 0xABCD1234. The shift is done
            // in int, and the cast to UInt32 keeps the bit pattern even when the high bit is set.
            var data = panicBuffer[sectionStartIndex + sectionInternalIndex] | (panicBuffer[sectionStartIndex + sectionInternalIndex + 1] << 16);
            sectionInternalIndex += 2;
            CheckForSectionOverrun();
            return (UInt32)data;
        }

        private void UnGet16(int rewind)
        {
            // Moves the cursor back by a number of words without any check. The DSP_STACK branch
            // uses it to re-read fields under an older layout.
            sectionInternalIndex -= rewind;
        }

        private UInt16[] GetNext16Array(int count)
        {
            // Reads count words in order through GetNext16, so each read is checked for overrun.
            var next = new UInt16[count];
            for (int i = 0; i < count; ++i)
            {
                next[i] = GetNext16();
            }
            return next;
        }

        private Byte[] GetNextByteArray(int count)
        {
            // Reads count / 2 words and copies their bytes in host order. Count must be even: an
            // odd count asks for one byte more than the words hold, and BlockCopy throws.
            var u16array = GetNext16Array(count / 2);
            var bytearray = new Byte[count];
            Buffer.BlockCopy(u16array, 0, bytearray, 0, count);
            return bytearray;
        }

        private String ConvertU16Utf8(UInt16[] u16Array, Int32 byteMaxSize)
        {
            // Copies the first byteMaxSize bytes of the words and decodes them as UTF-8. The array
            // must hold at least that many bytes, and zero bytes are kept as characters.
            var byteArray = new Byte[byteMaxSize];
            Buffer.BlockCopy(u16Array, 0, byteArray, 0, byteMaxSize);
            return Encoding.UTF8.GetString(byteArray);
        }


        /// <summary>
        /// Returns number of Bytes left in section, if known.
        /// </summary>
        int DataLeftInSection()
        {
            // The result is in words, like both operands. It means something only when
            // sectionLength is non-zero, and it turns negative once a read has passed the section.
            return sectionLength - sectionInternalIndex;
        }

        /// <summary>
        /// Check for section overrun and if so, throw a format exception. Typically this indicates SW/FW mismatch.
        /// </summary>
        /// <exception cref="FormatException"></exception>
        void CheckForSectionOverrun()
        {
            // With an unknown (zero) length no check is made, and reads are bounded only by the
            // array.
            if (sectionLength > 0) // If length is known ...
            {
                if (DataLeftInSection() < 0)
                {
                    throw new FormatException("Too much data read from section... decoding might be incorrect");
                }
            }
        }

        private string GetChargingStateString( ushort chargingState )
        {
            // Names the charging state word of a CHARGING section. Values above 5 give "Unknown".
            switch( chargingState )
            {
                case 0:
                    return "Charging off";
                case 1:
                    return "Charging request";
                case 2:
                    return "Charging initialized";
                case 3:
                    return "Charging ack";
                case 4:
                    return "Charging done";
                case 5:
                    return "Charging failed";
                default:
                    return "Unknown";
            }
        }

        private string GetStreamerStateString( ushort StreamerState )
        {
            // Names the streamer state word of a PROGRAM_HANDLING section. Values above 7 give the
            // default text.
            switch( StreamerState )
            {
                case 0:
                    return "Idle";
                case 1:
                    return "Scanning";
                case 2:
                    return "Syncing";
                case 3:
                    return "Streaming";
                case 4:
                    return "Resyncing";
                case 5:
                    return "Suspended";
                case 6:
                    return "Waitforbass";
                case 7:
                    return "Last";
                default:
                    return "Unkown";
            }
        }

        // Introduced due to SonarQube spewing about complexity and lengths. Ideally placed elsewhere.
        private void AnalyzePanicSections(int offset, int length)
        {
            // Walks sections from the word offset to the word limit, appending text to one builder
            // that is cut into the header and panic entries at each PANIC tag. Every branch must
            // stay within its section's declared length. The walk advances by that length, not by
            // how much the branch read.
            var panicLength = length;
            var sb = new StringBuilder();
            // Need at least tag and length
            const int MinSectionLength = 3;
            var sectionTotalLength = 0;
            var sectionLengthBytes = 0;
            sectionLength = 0;
            // These values carry over from one section to the next. PanicId from PANIC or
            // RADIO_PANIC_CODE feeds DSP_PANIC_DETAILS, and panicTimeStamp and threadId from
            // DSP_SYSTEM feed later address lookups and the history. Each stays 0 until its
            // section has been seen.
            UInt16 PanicId = 0;
            UInt32 panicTimeStamp = 0;
            int panicIndex = 0;
            ushort threadId = 0;
            sectionStartIndex = offset;
            // A header needs three words, so no section is started when fewer than three words
            // remain before the limit. With limit 2048 the last start is word 2045.
            while (sectionStartIndex <= panicLength - MinSectionLength)
            {
                // Initialize default values, so they will have defaults in case of exceptions
                SectionTag tag = SectionTag.STOP;
                // The cursor restarts at 0 for each section. sectionLength still holds the
                // previous section's value while the three header words are read.
                sectionInternalIndex = 0;

                try
                {
                    // Header words in order: a total length, the payload length in bytes (halved
                    // here into words), and the tag.
                    sectionTotalLength = GetNext16();
                    sectionLengthBytes = GetNext16();
                    sectionLength = sectionLengthBytes / 2;
                    tag = (SectionTag)GetNext16();
                }
                catch (Exception)
                {
                    // Any header read failure ends the walk. The reported size is the whole buffer
                    // in bytes, and the second form, which adds the length, is used when
                    // sectionLength is non-zero.
                    if (sectionLength == 0)
                    {
                        sb.AppendLine("Unexpected end of data after " + (panicBuffer.Length * 2) + " bytes. Unterminated section?");
                    }
                    else
                    {
                        sb.AppendLine("Unexpected end of data after " + (panicBuffer.Length * 2) + " bytes. Unterminated section of length " + (sectionLength * 2) + " bytes?");
                    }
                    break;
                }
                // An erased tag skips the sanity checks. The switch below then stops the walk for
                // it, as it does for STOP.
                if ((UInt16)tag != (UInt16)SectionTag.ERASED)
                {
                    bool sectionHasProblem = false;
                    // The first header word must be at least the word length. A section reaching
                    // past the end of the array is reported with its missing byte count: start
                    // 2040, length 20 and a 2050-word buffer miss (2060 - 2050) * 2 = 20 bytes.
                    // Either problem prints the header and ends the walk.
                    if (sectionTotalLength < sectionLength)
                    {
                        sb.AppendLine("Section is corrupt");
                        sectionHasProblem = true;
                    }
                    else if (panicBuffer.Length < sectionStartIndex + sectionLength)
                    {
                        sb.AppendLine("Section with tag " + tag.ToString() + " is missing " + ((sectionStartIndex + sectionLength - panicBuffer.Length) * 2) + " bytes of data");
                        sectionHasProblem = true;
                    }

                    if (sectionHasProblem)
                    {
                        printSectionHeader(sb, sectionTotalLength, sectionLengthBytes, tag, sectionStartIndex);
                        break; // "Can't continue"
                    }
                }
                // Decode a panic section
                try
                {
                    switch (tag)
                    {
                        // Prints only a title. The walk then skips the rest of the section by its
                        // length.
                        case SectionTag.RADIO_DUMP:
                            // Section starts with index=0
                            sb.AppendLine();
                            sb.AppendLine("RADIO_DUMP");
                            break;

                        case SectionTag.COMMIT_ID:
                            // Four words give eight bytes, high byte of each word first, so 0x1a2b
                            // becomes "1a2b". The short form is the first seven of the sixteen hex
                            // digits.
                            byte[] tmpCommitId = new byte[8];

                            for (int i = 0; i < 4; i++)
                            {
                                ushort tmpValue = GetNext16();
                                tmpCommitId[2 * i] = (byte)((tmpValue >> 8) & 0xff);
                                tmpCommitId[(2 * i) + 1] = (byte)((tmpValue) & 0xff);
                            }

                            string fullCommitId = string.Join("", tmpCommitId.Select(b => string.Format("{0:x2}", b)));
                            string shortCommitId = fullCommitId.Substring(0, 7);
                            sb.AppendLine($"git commit:{fullCommitId}[{shortCommitId}]");
                            sb.AppendLine();
                            break;

                        case SectionTag.CODESLOT_CRC:
                            {
                                // Compares the code slot CRC read from the dump with the one
                                // derived from the local image, which may trigger loading. On a
                                // mismatch, pending loading errors are printed before the warning,
                                // and DSP stack walking is turned off for later sections.
                                uint osCodeSlotCrcFromRunningFirmware = GetNext32();
                                sb.AppendLine($"Code slot CRC: 0x{osCodeSlotCrcFromRunningFirmware:X8} (running OS in HI generating panic data)");
                                sb.AppendLine($"Expected  CRC: 0x{firmware.ExpectedOsCodeSlotCrc:X8} (found on disk)");
                                if (osCodeSlotCrcFromRunningFirmware != firmware.ExpectedOsCodeSlotCrc)
                                {
                                    sb.Append( errors );
                                    errors.Clear();
                                    sb.AppendLine("!!! --------------------------------------------------------------------------- !!!");
                                    sb.AppendLine("!!! The local firmware used for decoding does NOT match the firmware in the HI  !!!");
                                    sb.AppendLine("!!! --------------------------------------------------------------------------- !!!");
                                    invalidDspDebugFirmware = true;
                                }
                                break;
                            }

                        case SectionTag.RADIO_PANIC_CODE:
                            // Also updates PanicId, so a later DSP_PANIC_DETAILS section decodes
                            // with this code instead of the ID from the PANIC banner.
                            PanicId = GetNext16();
                            sb.AppendLine("Panic code: " + PanicId + " (" + ConvertPanicCode(PanicId) + ")");
                            break;

                        case SectionTag.RADIO_LONG_CLOCK:
                            // Four words build a 64-bit count, least significant word first: word
                            // i is shifted left by 16 * i bits.
                            UInt64 radioClock = 0;
                            for (int i = 0; i < 4; i++)
                            {
                                UInt64 word = (UInt64)GetNext16();
                                word <<= (16 * i);
                                radioClock |= word;
                            }
                            sb.AppendLine("Radio clock: " + radioClock.ToString());
                            break;

                        case SectionTag.RADIO_CPU_REGS:
                            // Stack pointer first, then link register, each 32-bit and shown
                            // without a symbol lookup.
                            var radioRegisterSp = GetNext32();
                            var radioRegisterLr = GetNext32();
                            sb.AppendLine("SP: 0x" + radioRegisterSp.ToString("X8"));
                            sb.AppendLine("LR: 0x" + radioRegisterLr.ToString("X8"));
                            break;

                        case SectionTag.RADIO_STACK:
                            sb.AppendLine("--------------  Radio stack  --------------");
                            // count / 4 entries of 32 bits are read, so a count of 40 gives ten
                            // lines. Each address gets an addr2line decoration when one is
                            // available, which starts one external process per line.
                            ushort count = GetNext16();
                            for (int i = 0; i < (count / 4); i++)
                            {
                                var address = GetNext32();
                                var decoration = GetRadioAddressDecoration(address);
                                sb.AppendLine(string.Format("[{0,2}]: 0x{1:X8}{2}", i, address, decoration));
                            }
                            sb.AppendLine();
                            break;

                        case SectionTag.PANIC:
                            // A PANIC tag closes the text gathered so far. Before the first one
                            // that text becomes the header; after that it becomes the previous
                            // panic's entry. The new entry starts with a banner built from the
                            // counter and the panic ID.
                            if (panicIndex == 0)
                            {
                                _header = sb.ToString();
                            }
                            else
                            {
                                _panics.Add(sb.ToString());
                            }
                            sb.Clear();
                            PanicId = GetNext16();
                            // Actually generate a header
                            panicIndex++;
                            sb.AppendLine();
                            sb.AppendLine();
                            sb.AppendLine(string.Format("+-----------------------------------------------+"));
                            sb.AppendLine(string.Format("|              Panic #{0,-2}                        |", panicIndex));
                            sb.AppendLine(string.Format("|              Panic ID: [{0:X4}]                 |", PanicId));
                            sb.AppendLine(string.Format("+-----------------------------------------------+"));
                            // PanicNumberDescription adds a one-line reading of the ID under the
                            // banner.
                            sb.AppendLine(PanicNumberDescription(PanicId));
                            break;

                        case SectionTag.HI_IDENTITY:
                            // Three words give the five serial bytes, low byte first, using only
                            // the low byte of the third word: 0x2211, 0x4433, 0x0055 print as
                            // "1122334455".
                            var serialnumber = new Byte[5]; //Length of serial is 5
                            Ratatosk.Side Side;

                            for (int i = 0; i < 3; i++)
                            {
                                ushort inputValue = GetNext16();
                                serialnumber[2 * i] = (byte)(inputValue & 0xff);

                                if (i < 2)
                                {
                                    serialnumber[(2 * i) + 1] = (byte)((inputValue >> 8) & 0xff);
                                }
                            }

                            sb.AppendLine("Serial number:    " + string.Join("", serialnumber.Select(b => string.Format("{0:x2}", b))));
                            Side = (Ratatosk.Side)GetNext16();

                            // After the side word comes the name length word, then a fixed 16-byte
                            // block. Only that many bytes are decoded, at most 16, and a zero
                            // length prints "-".
                            var patientNameLength = GetNext16();
                            var patientNameByte = GetNextByteArray(16);
                            String patientName = "-";
                            if (patientNameLength != 0)
                            {
                                patientName = Encoding.UTF8.GetString(patientNameByte.Take((Int32)patientNameLength).ToArray());
                            }

                            // A 12-byte block whose first byte is tested for zero. When it is
                            // non-zero, the remaining eleven bytes are decoded as UTF-8, trailing
                            // zero bytes included, and that first byte is printed in parentheses
                            // after the version. The branch reads 19 words after the header.
                            var productVersionPlusLengthByte = GetNextByteArray(12);
                            var productVersion = "-";
                            if (productVersionPlusLengthByte[0] != 0)
                            {
                                productVersion = Encoding.UTF8.GetString(productVersionPlusLengthByte.Skip(1).ToArray());
                            }
                            patientNameLength = productVersionPlusLengthByte[0];
                            sb.AppendLine("PatientName:      " + patientName);
                            sb.AppendLine("Side:             " + Side.ToString());
                            sb.AppendLine("Product version:  " + productVersion + "(" + patientNameLength + ")");

                            sb.AppendLine();
                            break;

                        case SectionTag.DSP_STACK:
                            {
                                // Section starts with index=0
                                var spStart = GetNext16();
                                // Six words follow the header: the thread ID, stack start, stack
                                // size, stack pointer, a signed top offset and the number of
                                // 32-bit entries dumped. The guard value printed later is computed
                                // here from the thread ID.
                                var spEnd = (UInt16)(0x4200 + spStart - 1);
                                var stackStart = GetNext16();
                                var stackSize = GetNext16();
                                var currentStackPointer = GetNext16();
                                var stackTop = (short)GetNext16();
                                var bytesInStack = GetNext16();
                                // The label marks the thread that was running at the panic, as
                                // reported by the latest DSP_SYSTEM section.
                                var key = spStart.ToString()+" "+GetThreadName(spStart);
                                if(spStart == threadId)
                                    key += " (current)";
                                // A zero entry count marks the thread info as corrupt. The
                                // geometry is printed and the branch leaves without reading
                                // further, while the walk still moves on by the section length.
                                if(bytesInStack == 0)
                                {
                                    sb.AppendLine(string.Format("--------------  Info for thread {0} is corrupt --------------", key));
                                    sb.AppendLine(string.Format("stack address:  0x{0:X4}", stackStart - stackSize));
                                    sb.AppendLine(string.Format("stack size:     {0}", stackSize));
                                    sb.AppendLine(string.Format("stack pointer:: 0x{0:X4}", currentStackPointer));
                                    break;
                                }
                                int panicStackBottom = stackStart - stackSize;

                                sb.AppendLine(string.Format("--------------  Stack for thread {0}  --------------", key));

                                // The current layout needs 3 header words, 6 fields and two words
                                // per entry, so 10 entries expect 29 words. On a mismatch the
                                // cursor goes back five words, to just after the thread ID. Those
                                // words are re-read as the top offset and entry count of an older
                                // layout, and size, start and pointer get simulated values.
                                int expectedLength = bytesInStack * 2 + 9;
                                if (expectedLength != sectionLength)
                                {
                                    sb.AppendLine(string.Format("Incompatible stack dump format. Expected length={0}, actual section length={1}", expectedLength, sectionLength));
                                    UnGet16(5);
                                    stackTop = (short)GetNext16();
                                    bytesInStack = GetNext16();
                                    stackSize = 1000; // We don't know anymore
                                    stackStart = (ushort)(0x1000+stackSize-stackTop-bytesInStack);
                                    currentStackPointer = 0;
                                    expectedLength = bytesInStack*2 + 5;
                                    if (expectedLength == sectionLength)
                                    {
                                        sb.AppendLine(string.Format("Recovering old format - some information is simulated"));
                                    }
                                    else
                                    {
                                        sb.AppendLine(string.Format("Cannot recover stack dump format. Expected length={0}, actual section length={1}", expectedLength, sectionLength));
                                    }
                                }

                                // Stack use is start minus pointer, since the stack occupies the
                                // range from stackStart - stackSize up to stackStart.
                                sb.AppendLine(string.Format("Allocated stack size {0}. Currently in use: {1}. GuardValue: 0x{2:X4}", stackSize, stackStart - currentStackPointer, spEnd));
                                // When the top offset plus the dumped entries differs from the
                                // size, the number of bottom entries left out is printed.
                                if (stackTop + bytesInStack != stackSize)
                                {
                                    sb.AppendLine(string.Format("Truncated to show only {0} entries - not showing last (bottom) {1} entries of stack beginning at address 0x{2:X4}", bytesInStack, stackSize - stackTop - bytesInStack, stackStart));
                                }
                                // A pointer outside the range from bottom to start is reported
                                // with its distance below the bottom. Start 0x2000, size 0x100 and
                                // pointer 0x1EF0 give 0x1F00 - 0x1EF0 = 16.
                                if (currentStackPointer < panicStackBottom || currentStackPointer > stackStart)
                                {
                                    sb.AppendLine(string.Format("Stack overflow! SP is 0x{0:X4} which is out of bounds by {1}", currentStackPointer, panicStackBottom - currentStackPointer));
                                }

                                // Entries are read even when no parser will show them, so the
                                // cursor still ends at the section's end.
                                var stack = new uint[bytesInStack];

                                // Read stack 
                                for (int i = 0; i < bytesInStack; i++)
                                {
                                    stack[i] = GetNext32();
                                }
                                // The frame walk is skipped when the firmware is missing or a CRC
                                // mismatch was seen earlier in the walk. A mismatch reported by a
                                // later section does not affect stacks already printed.
                                if(!invalidDspDebugFirmware)
                                {
                                    sb.Append(dspStackParser.ToString(stack, stackTop, stackStart, stackSize, currentStackPointer, spEnd, spStart));
                                }
                                break;
                            }
                        case SectionTag.OWN_NETWORK_ID:
                            // Each network ID is a single 32-bit value shown in hex.
                            var ownId1 = GetNext32(); sb.AppendLine("Own network id:   0x" + ownId1.ToString("X8"));
                            break;

                        case SectionTag.OTHER_NETWORK_ID:
                            var otherId1 = GetNext32(); sb.AppendLine("Other network id: 0x" + otherId1.ToString("X8"));
                            break;

                        case SectionTag.DSP_DUMP:
                            // Section starts with 2 bytes of OS_PANIC_DSP_DATA_VERSION + 1 bytes of length (zero terminating):
                            var version = GetNext16();   // The version of the OS_PANIC protocol
                            // Nothing after the version word is decoded here; the walk skips the
                            // rest by the section length.
                            sb.AppendLine("----- DSP PANIC DATA DUMP ----- ");
                            break;

                        case SectionTag.DSP_PANIC_DETAILS:
                            sb.AppendLine("----- DSP PANIC DETAILS ----- ");
                            // Uses the panic ID from the latest PANIC or RADIO_PANIC_CODE section
                            // and the thread ID from the latest DSP_SYSTEM section. Those sections
                            // must come earlier in the buffer for a correct decode.
                            sb.Append(DecodeDetailedPanicSection(PanicId, sectionLength, firmware, threadId));
                            break;

                        case SectionTag.MIPS_PANIC:
                            {
                                sb.AppendLine("----- DSP MIPS OVERFLOW DUMP ----- ");
                                sb.AppendLine(string.Format("Mips overflow: Mips usage higher than supported by the platform ({0:F1} Mips)", MipsPerBrick));
                                // Field order matters because each format argument performs a
                                // read: the loop counter, the transaction count, then two
                                // interrupt times, each one word.
                                sb.AppendLine(string.Format("LowPriority LoopCounter:     {0,2}", GetNext16()));
                                sb.AppendLine(string.Format("Number of carl transactions: {0,2}", GetNext16()));
                                sb.AppendLine(string.Format("Time spent in SPI interrupt: {0,4} usec", GetNext16()));
                                sb.AppendLine(string.Format("Time spent in MI interrupt   {0,4} usec", GetNext16()));
                                // Three 32-bit times, a word with the number of app entries, and
                                // the first app entry time. With block start 1000 and end 1768 the
                                // total is 768 usec = 16.00 Mips.
                                var tBlockStart = GetNext32();
                                var tOsEntry = GetNext32();
                                var tBlockEnd = GetNext32();
                                var numMetrics = GetNext16();
                                var tIntToAppEntry = GetNext32();
                                // The first two lines print "invalid" when the end time is below
                                // the other time, where the unsigned difference would wrap to a
                                // huge value.
                                sb.AppendLine(tBlockEnd < tBlockStart ?
                                    "Total block execution time:  invalid (panic happened before reaching end of block)" :
                                    string.Format("Total block execution time:  {0,4} usec = {1,5:F2} Mips", tBlockEnd - tBlockStart, GetMips(tBlockEnd - tBlockStart)));
                                sb.AppendLine(tBlockEnd < tOsEntry ?
                                    "Time spent in OS time slot:  invalid (panic happened before reaching end of block)" :
                                    string.Format("Time spent in OS time slot:  {0,4} usec = {1,5:F2} Mips", tBlockEnd - tOsEntry, GetMips(tBlockEnd - tOsEntry)));
                                sb.AppendLine(string.Format("Time spent in Algo App:      {0,4} usec = {1,5:F2} Mips", tOsEntry - tIntToAppEntry, GetMips(tOsEntry - tIntToAppEntry)));
                                sb.AppendLine(string.Format("Time between brick interrupt and first Algo App entry: {0,3} usec", tIntToAppEntry - tBlockStart));
                                var tPreviousEntry = tIntToAppEntry;
                                // numMetrics counts the first app entry already read, so
                                // numMetrics - 1 further times follow. Each is shown as the gap to
                                // the one before.
                                for (int i = 1; i < numMetrics; i++)
                                {
                                    var tCurrentEntry = GetNext32();
                                    sb.AppendLine(string.Format("Algo App entry[{0,2}]: {1,3} usec = {2,5:F2} Mips", i, tCurrentEntry - tPreviousEntry, GetMips(tCurrentEntry - tPreviousEntry)));
                                    tPreviousEntry = tCurrentEntry;
                                }
                                break;
                            }
                        case SectionTag.MIPS_INVALID_DATA_INDEX:
                            var msgIndexPrev = GetNext16();
                            // 0xFFFF means no index was recorded, and nothing is printed.
                            // Otherwise the panic lies between the stored index minus one and the
                            // index.
                            if (msgIndexPrev != 0xFFFF)
                            {
                                sb.AppendLine("---------- MIPS Panic info ----------");
                                sb.AppendLine(string.Format("Panic happened in Algo between MIPS indices {0} & {1}", msgIndexPrev - 1, msgIndexPrev));
                            }
                            break;

                        case SectionTag.BRICK_INFO:
                            {
                                sb.AppendLine("----- Brick info ----- ");
                                // Read order is the low-priority address, the high-priority
                                // address, the flag word, the BLE activity word, and a fifth word
                                // read inside the "Next is" line. Flag bits 0, 1 and 2 mark the
                                // app, high and low slots active.
                                var lp = GetNext32();
                                var hp = GetNext32();
                                var brickinfo = GetNext16();
                                var bleinfo = GetNext16();
                                sb.AppendLine(string.Format("Algo App               {0,10}", (brickinfo & 1) != 0 ? "(active)" : "(inactive)"));
                                sb.AppendLine(string.Format("High Priority slot     {2,10} = 0x{0:X5} - {1}",
                                  hp, firmware.GetAddressInfoString(hp, threadId), (brickinfo & 2) != 0 ? "(active)" : "(inactive)"));
                                sb.AppendLine(string.Format("Low  Priority slot     {2,10} = 0x{0:X5} - {1}",
                                  lp, firmware.GetAddressInfoString(lp, threadId), (brickinfo & 4) != 0 ? "(active)" : "(inactive)"));
                                sb.AppendLine(string.Format("Next is {0} priority time slot", GetNext16() == 1 ? "HIGH" : "LOW"));
                                sb.AppendLine(string.Format("Ble Task               {0,10}", ConvertBleActivePart(bleinfo)));
                                break;
                            }
                        case SectionTag.DSP_SYSTEM:
                            sb.AppendLine("----- DSP System ----- ");
                            // Besides printing, this branch sets panicTimeStamp and threadId,
                            // which later sections use for address lookups and for the closing
                            // history entry.
                            var currentIrq = GetNext16();
                            var lastIrq = GetNext16();
                            sb.AppendLine("Current Irq          = " + ConvertIrqMask(currentIrq));
                            sb.AppendLine("Last Irq             = " + ConvertIrqMask(lastIrq));
                            panicTimeStamp = GetNext32();
                            sb.AppendLine("Panic timestamp      = " + panicTimeStamp.ToString());
                            var regImcr = GetNext32();
                            sb.AppendLine("reg imcr             = " + regImcr.ToString("X8"));
                            var regImr = GetNext32();
                            sb.AppendLine("reg imr              = " + regImr.ToString("X8"));
                            var regIrmr = GetNext32();
                            sb.AppendLine("reg irmr             = " + regIrmr.ToString("X8"));
                            var regNmir = GetNext32();
                            sb.AppendLine("reg nmir             = " + regNmir.ToString("X8"));

                            // Not a pair of 16  so no use of GetNext32()
                            threadId = GetNext16();
                            sb.AppendLine("Running thread ID    = " + threadId.ToString());
                            var bootIndicator = GetNext16();
                            sb.AppendLine("BootIndicator        = 0x" + bootIndicator.ToString("X4"));
                            // Read as signed, so temperatures below zero print with their sign.
                            var temperature = (short)GetNext16();
                            sb.AppendLine("Temperature          = " + temperature.ToString() + " c");
                            break;

                        case SectionTag.SUBTASK:
                            // Four 32-bit values (previous task, its start time, current task, its
                            // start time) and a task count. A count of 0xFFFF prints as 0, and a
                            // zero address leaves its line out.
                            var previousSubTask = GetNext32();
                            var startTimeOfPrevious = GetNext32();
                            var currentSubTask = GetNext32();
                            var startTimeOfCurrent = GetNext32();
                            var numberOfSubTasks = GetNext16();
                            sb.AppendLine("--- Sub task system ---");
                            sb.AppendLine(string.Format("Tasks expected to run was {0}", numberOfSubTasks == 0xffff ? 0 : numberOfSubTasks));
                            if (previousSubTask != 0)
                            {
                                sb.AppendLine(string.Format("Start time= {0} usec -> Previous subtask = 0x{1:X5} - {2}",
                                    startTimeOfPrevious, previousSubTask, firmware.GetAddressInfoString(previousSubTask, threadId)));
                            }
                            if (currentSubTask != 0)
                            {
                                sb.AppendLine(string.Format("Start time= {0} usec -> Current subtask  = 0x{1:X5} - {2}",
                                    startTimeOfCurrent, currentSubTask, firmware.GetAddressInfoString(currentSubTask, threadId)));
                            }
                            break;

                        case SectionTag.CCOS_STATS:
                            // Both counts size the two statistic blocks read next, current values
                            // then maximum values, each 8 + bins + connections words. With 4 bins
                            // and 2 connections the section should be 3 + 2 + 28 + 1 = 34 words.
                            var ccosbinCount = GetNext16();
                            var ccosConnectionCount = GetNext16();
                            sb.AppendLine("--- CCOS Statistics - Current values ---");
                            AnalyzeCcosStatistics(sb, ccosbinCount, ccosConnectionCount);

                            sb.AppendLine("--- CCOS Statistics - Max values ---");

                            AnalyzeCcosStatistics(sb, ccosbinCount, ccosConnectionCount);

                            var xmemOverwriteAddress = GetNext16();
                            // Checked only after both blocks and the overwrite word are read, so a
                            // longer section gets the warning and its overwrite address is not
                            // shown.
                            if (DataLeftInSection() != 0)
                            {
                                sb.AppendLine("CCOS Statistics does not have the expected length, so it might not be trustworthy");
                            }
                            else if (xmemOverwriteAddress != 0)
                            {
                                sb.AppendLine("---------------------------------------------------------");
                                sb.AppendLine(" -----> CHECK THIS: XMEM addr. overwritten: 0x" + xmemOverwriteAddress.ToString("X8"));
                                sb.AppendLine("---------------------------------------------------------");
                            }
                            break;
                        case SectionTag.DSP_CALLER:
                            {
                                sb.AppendLine("--- CALLER ---");
                                var caller = GetNext32() - 1;  // -1 is to remove the LSB (os_Panic trace type - see also DspStackDecoder class)
                                sb.AppendLine($"Called from: 0x{caller:X5} - " + firmware.GetAddressInfoString(caller, threadId));
                            }
                            break;

                        case SectionTag.DSP_OS_STATE_MACHINES:
                            {
                                sb.AppendLine("---------------- OS State machines ----------------");
                                // Names come by position from the firmware's OS state machine list
                                // and are right-aligned to the longest; entries beyond the list
                                // show "??". Addresses are read while any word is left, so their
                                // count follows from the section length.
                                int maxStateMachineNameLength = 0;
                                for (int i = 0; i < firmware.OsStateMachines.Count; i++)
                                {
                                    if (firmware.OsStateMachines[i].Length > maxStateMachineNameLength)
                                        maxStateMachineNameLength = firmware.OsStateMachines[i].Length;
                                }
                                var stateMachineIndex = 0;
                                // With an odd number of words left, the last GetNext32 passes the
                                // section and throws, which is reported as a decoding error.
                                while (DataLeftInSection() > 0)
                                {
                                    string name = "??";
                                    if (stateMachineIndex < firmware.OsStateMachines.Count)
                                    {
                                        name = firmware.OsStateMachines[stateMachineIndex];
                                    }
                                    var address = GetNext32();
                                    sb.AppendLine(name.PadLeft(maxStateMachineNameLength) + string.Format(" : 0x{0:X6} - ", address) + firmware.GetAddressInfoString(address, threadId));
                                    stateMachineIndex++;
                                }
                            }
                            break;

                        case SectionTag.DSP_ALGO_STATE_MACHINES:
                            {
                                sb.AppendLine("---------------- Algo State machines ----------------");
                                // The count of 32-bit addresses left after removing the three
                                // header words: a section of 11 words holds four. Names come by
                                // position from the firmware's algo list, with "??" beyond it.
                                int stateMachineCount = (sectionLength - 3) / 2;       // 3 byte header, 2 bytes for each SM
                                int maxStateMachineNameLength = 0;
                                for (int i = 0; i < firmware.AlgoStateMachines.Count; i++)
                                {
                                    if (firmware.AlgoStateMachines[i].Length > maxStateMachineNameLength)
                                        maxStateMachineNameLength = firmware.AlgoStateMachines[i].Length;
                                }
                                for (int i = 0; i < stateMachineCount; i++)
                                {
                                    var address = GetNext32();
                                    string name = "??";
                                    if (i < firmware.AlgoStateMachines.Count)
                                    {
                                        name = firmware.AlgoStateMachines[i];
                                    }
                                    sb.AppendLine(name.PadLeft(maxStateMachineNameLength) + string.Format(" : 0x{0:X6} - ", address) + firmware.GetAddressInfoString(address, threadId));
                                }
                            }
                            break;

                        case SectionTag.DSP_HISTORY:
                            {
                                sb.AppendLine("---------------- HISTORY ----------------");
                                // Each stored entry is eight words: time, PC and caller as 32-bit
                                // values, then a word holding thread and interrupt bits, then a
                                // filler word.
                                int entryCount = GetNext16();
                                int IndexRead = GetNext16();
                                HistoryEntry[] entries = new HistoryEntry[entryCount + 1];                  // Add 1 for the current entry
                                for (int i = 0; i < entryCount; i++)
                                {
                                    var entryTime = GetNext32();
                                    var entryPC = GetNext32();
                                    var entryLR = GetNext32();
                                    var entryIrqThread = GetNext16();
                                    GetNext16(); // dummy filler just for alignment
                                    var entry = new HistoryEntry(entryTime, entryPC, entryLR, entryIrqThread);
                                    // Rotates the ring so the entry at IndexRead lands first. With
                                    // 4 entries and IndexRead 1, entries 1, 2, 3, 0 go to slots 0,
                                    // 1, 2, 3. A count of zero skips the loop, so the modulo never
                                    // divides by zero.
                                    entries[(i + entryCount - IndexRead) % entryCount] = entry;
                                }
                                // One more entry is added for the panic itself. It uses the
                                // DSP_SYSTEM timestamp and thread and the start address of
                                // osPanicAndReset from the firmware's names.
                                entries[entryCount] = new HistoryEntry(panicTimeStamp, firmware.functionNames["osPanicAndReset"].startAddress, 0, threadId);

                                // Times are shown relative to the first entry, split into whole
                                // bricks and a remainder. A gap of 4000 prints as "2*B+ 928",
                                // since 4000 = 2 * 1536 + 928.
                                UInt32 time = entries[0].time;
                                // Entry counter
                                for (int j = 0; j < entries.Length; j++)
                                {
                                    var entry = entries[j];
                                    var deltaTime = entry.time - time;
                                    string pcName = firmware.GetAddressInfoString(entry.pc, entry.thread);
                                    string lrName = firmware.GetAddressInfoString(entry.caller, entry.thread);
                                    int TimePerBrick = 1536;
                                    sb.Append($" {j,2}: {entries[j].time,9}~{deltaTime / TimePerBrick}*B+{deltaTime % TimePerBrick,4}: {GetThreadName(entry.thread),8} : {lrName} -> {pcName} - {ConvertIrqMask(entry.irq)}");
                                    sb.AppendLine();
                                }
                            }
                            break;

                        case SectionTag.MIRROR_SERVICE:
                            sb.AppendLine("---------- Mirror Service ----------");
                            // The mirror, BLE and program sections are flat lists of words printed
                            // in decimal, apart from the two state words that are turned into
                            // text.
                            var MirrorServiceStatus = GetNext16();
                            sb.AppendLine($"Mirror Status        = " + MirrorServiceStatus);
                            var MirrorServiceLatency = GetNext16();
                            sb.AppendLine($"Mirror Latency       = " + MirrorServiceLatency);
                            break;

                        case SectionTag.BLE_CONNECTIONS:
                            sb.AppendLine("------ BLE Connections Status ------");
                            var BleConnectionPrimary = GetNext16();
                            sb.AppendLine($"Primary BLE conn     = " + BleConnectionPrimary);
                            var BleConnectionSecondary = GetNext16();
                            sb.AppendLine($"Secondary BLE conn   = " + BleConnectionSecondary);
                            var AdvertisingLegacy = GetNext16();
                            sb.AppendLine($"Legacy Advertising   = " + AdvertisingLegacy);
                            var AdvertisingExtended = GetNext16();
                            sb.AppendLine($"Extended Advertising = " + AdvertisingExtended);
                            break;

                        case SectionTag.CHARGING:
                            sb.AppendLine("---------- Charging State ----------");
                            var ChargingState = GetNext16();
                            sb.AppendLine($"Charging State       = " + GetChargingStateString(ChargingState));
                            var ChargingVoltage = GetNext16();
                            sb.AppendLine($"Battery Voltage      = " + ChargingVoltage + " mV");
                            break;

                        case SectionTag.PROGRAM_HANDLING:
                            sb.AppendLine("--------- Program Handling ---------");
                            var StreamerState = GetNext16();
                            sb.AppendLine($"Streamer State       = " + GetStreamerStateString(StreamerState));
                            var StreamerIndex = GetNext16();
                            sb.AppendLine($"Streamer Index       = " + StreamerIndex);
                            var ActivePreset = GetNext16();
                            sb.AppendLine($"Active Preset        = " + ActivePreset);
                            var ActiveStreamer = GetNext16();
                            sb.AppendLine($"Active Streamer      = " + ActiveStreamer);
                            var MixInType = GetNext16();
                            sb.AppendLine($"MixIn Type           = " + MixInType);
                            var CodecType = GetNext16();
                            sb.AppendLine($"Codec Type           = " + CodecType);
                            var CodecDelay = GetNext16();
                            sb.AppendLine($"Codec Delay          = " + CodecDelay);
                            var CodecParam = GetNext16();
                            sb.AppendLine($"Codec Param          = " + CodecParam);
                            break;

                        // Both tags end the walk: the zero length breaks the loop below and leaves
                        // sectionStartIndex at this section.
                        case SectionTag.STOP:
                        case SectionTag.ERASED:
                            sectionLength = 0;  // Write some value so we can break out
                            break;

                        // An unknown tag is reported with its header and skipped by its length, so
                        // later sections are still decoded.
                        default:
                            sb.AppendLine("Unknown section tag");
                            printSectionHeader(sb, sectionTotalLength, sectionLengthBytes, tag, sectionStartIndex);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Any exception in a branch, including an overrun from the GetNext helpers, is
                    // reported with its message and stack trace. The walk then continues with the
                    // next section if the length is positive.
                    sb.AppendLine("Error decoding section");
                    printSectionHeader(sb, sectionTotalLength, sectionLengthBytes, tag, sectionStartIndex);
                    sb.AppendLine(e.Message);
                    sb.AppendLine(e.StackTrace);
                }

                // It seems like sectionLength is used as a flag, if specified to 0 it will zero out at next panic start
                if (sectionLength <= 0)
                    break;

                // Advances by the declared word length, header included, regardless of how many
                // words the branch read.
                sectionStartIndex += sectionLength;
            } // End of section

            // Pending firmware errors are appended to the last gathered text. That text goes to
            // the header if no PANIC tag was seen; otherwise it becomes the final panic entry.
            sb.Append(errors);
            errors.Clear();

            if (panicIndex == 0)
            {
                _header = sb.ToString();
            }
            else
            {
                _panics.Add(sb.ToString());
            }

            // Post panic buffer decoding
            Footer.AppendLine( string.Format( "Bytes left in panic buffer: {0}", (panicLength - sectionStartIndex)*2 ));
            // Scans from the start of the section where the walk stopped, up to the limit or the
            // array end. The first word that is not 0xFFFF is reported as a byte offset. The
            // bytes-left count above is the words from that same point to the limit, times two.
            for (int i = sectionStartIndex; i < panicLength && i < panicBuffer.Length; i++)
            {
                if (panicBuffer[i] != 0xffff) // If we come up to the last 0xffff value that will be all fine
                {
                    Footer.AppendLine( string.Format( "Unexpected garble at the end of the panic, starting at offset 0x{0:X4}", (i*2) ));
                    break;
                }
            }
        }


        private void printSectionHeader(StringBuilder sb, int sectionTotalLength, int sectionLength, SectionTag tag, int sectionStartIndex)
        {
            // Offsets are shown both as a word index and as a byte offset, and the sectionLength
            // parameter receives the byte count from callers. The next offset adds the first
            // header word as bytes: index 10 with total 24 prints 0x14, next at 0x2C.
            sb.AppendLine($"TAG={tag}={(int)tag}=0x{(int)tag:X4}, totalLength={sectionTotalLength} bytes, length={sectionLength} bytes, index={sectionStartIndex}~0x{sectionStartIndex*2:X} byte offset. Next at 0x{sectionStartIndex*2+sectionTotalLength:X}"); 
        }

        /// <summary>
        /// One decoded history record. The constructor splits the packed word: the two low bits are
        /// the thread and the rest is the interrupt mask, so 0x0009 gives thread 1 and mask 2,
        /// which prints as IRQ_SPI_COMPLETE.
        /// </summary>
        private struct HistoryEntry
        {
            public UInt32 time;
            public UInt32 pc;
            public UInt32 caller;
            public UInt16 thread;
            public UInt16 irq;

            public HistoryEntry(UInt32 time, UInt32 pc, UInt32 caller, UInt16 threadIrq)
            {
                this.time = time;
                this.pc = pc;
                this.caller = caller;
                this.thread = (UInt16)(threadIrq & 0x3);
                this.irq = (UInt16)(threadIrq >> 2);
            }
        }

        private string GetThreadName(UInt16 threadId)
        {
            // Thread IDs 0 to 3 have names, and any other value prints "NoName". History entries
            // always fall in this range because only two bits are kept.
            switch (threadId)
            {
                case 0: return "Init";
                case 1: return "Brick";
                case 2: return "Timer";
                case 3: return "BLE";
                default: return "NoName";
            }
        }

        private void AnalyzeCcosStatistics(StringBuilder sb, int binCount, int connectionCount)
        {
            // Reads 8 + binCount + connectionCount words in a fixed order. The per-connection
            // values are joined with commas inside parentheses, and zero connections give "()".
            sb.AppendLine(string.Format("hciEvt:    {0,2}", GetNext16()));
            sb.AppendLine(string.Format("hciAcl:    {0,2}", GetNext16()));
            sb.AppendLine(string.Format("subTask:   {0,2}", GetNext16()));
            sb.AppendLine(string.Format("timerTask: {0,2}", GetNext16()));
            sb.AppendLine(string.Format("att_notify_queue:    {0,2}", GetNext16()));
            for (var i = 0; i < binCount; i++)
            {
                sb.AppendLine(string.Format("memBlocks[{0}]:        {1,2}", i, GetNext16()));
            }
            sb.AppendLine(string.Format("carlOutgoingToRadio: {0,2}", GetNext16()));
            sb.AppendLine(string.Format("bleApiWrite queue:   {0,2}", GetNext16()));
            sb.AppendLine(string.Format("bleApiNotify queue:  {0,2}", GetNext16()));
            var sbEmbedded = new StringBuilder();
            for (var i = 0; i < connectionCount; i++)
            {
                sbEmbedded.Append(string.Format("{0,2}", GetNext16()));
                if (i < (connectionCount - 1))
                {
                    sbEmbedded.Append(",");
                }
            }
            sb.AppendLine("free acl hci:        (" + sbEmbedded + ")");
        }

        /// <summary>
        /// Convert panic bytes to string
        /// </summary>
        /// <param name="panicBytes">Panic buffer bytes</param>
        /// <returns>The panic string</returns>
        public static string ToString(byte[] panicBytes)
        {
            // Each call builds and decodes a new instance, so nothing carries over between calls.
            return new PanicBufferDecoder(panicBytes).ToString();
        }

        public static string PanicNumberDescription(UInt16 panic)
        {
            var sb = new StringBuilder();
            // IDs from 0xC000 to 0xCFFF are reported whole; any other ID is classified by its high
            // byte, so 0x0512 reads as an assert panic. Some groups add the low byte as a subcode:
            // 0x0E05 gives subcode 0x0005.
            if ((panic >= OS_SYSTEM_PANIC_CALLANO_RANGE_BEGIN) && (panic <= OS_SYSTEM_PANIC_CALLANO_RANGE_END))
            {
                sb.AppendLine("Callano panic code 0x" + panic.ToString("X4"));
                return sb.ToString();
            }

            switch ((panic >> 8) & 0xff)
            {
                case 0x02: sb.AppendLine("Panic from high priority child failure"); break; // We try to decode the sub component
                case 0x03: sb.AppendLine("Panic from timer lib failure"); break;
                case 0x04: sb.AppendLine("Panic from clock skew"); break;
                case 0x05: sb.AppendLine("Panic from assert"); break;
                case 0x06: sb.AppendLine("Panic from watchdog reset"); break;
                case 0x07: sb.AppendLine("Panic from Mips overflow"); break;
                case 0x08: sb.AppendLine("Panic from low priority child failure" + (panic & 0x00ff)); break; // We try to decode the sub component
                case 0x09: sb.AppendLine("Panic from stack corruption"); break;
                case 0x0a: sb.AppendLine("Panic from initialization"); break;
                case 0x0b: sb.AppendLine("Panic from chunck load"); break;
                case 0x0c: sb.AppendLine("Panic from osloader module"); break;
                case 0xD0: sb.AppendLine("Panic from DFU Mode"); break;
                case 0x0e: sb.AppendLine("Panic from radio caused by watch dog timeout subcode 0x" + (panic & 0x00ff).ToString("X4")); break;
                case 0x0f: sb.AppendLine("Panic from radio"); break;
                case 0x10: sb.AppendLine("Panic caused by DSP watchdog"); break;
                case 0x11: sb.AppendLine("Panic caused by DSP soft watchdog"); break;

                case 0x20: sb.AppendLine("Panic because Vcore is to low"); break;
                // High bytes 0x30 to 0x35 share one text and print the full ID as the subcode.
                case 0x30:
                case 0x31:
                case 0x32:
                case 0x33:
                case 0x34:
                case 0x35:
                    sb.AppendLine("Panic because the MI sample interrupt has been offset. Subcode 0x" + panic.ToString("X4")); break;
                case 0x40: sb.AppendLine("Panic because PMAD voltage monitors request"); break;
                case 0x60: sb.AppendLine("OS_SYSTEM_PANIC_BLE sub code 0x" + (panic & 0x00ff).ToString("X4")); break;
                case 0x70: sb.AppendLine("OS_SYSTEM_PANIC_PTS_ODL"); break;
                default: sb.AppendLine("Unknown panic code 0x" + panic.ToString("X4")); break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Convert the buffer to a formated string
        /// </summary>
        /// <returns>A formated string</returns>
        public override string ToString()
        {

            // Returns an empty string when no PANIC tag was found, even if a header was decoded.
            // Otherwise the header, each panic entry and the footer follow in that order.
            if (Panics.Count() > 0)
            {
                var sb = new StringBuilder();
                sb.Append(Header);
                foreach (var panic in Panics)
                {
                    sb.Append(panic);
                };
                sb.AppendLine();
                sb.Append(Footer);

                // The raw dump is added when radio symbols or DSP firmware were unavailable. It
                // prints eight words per line, each low byte first, so 0x1234 prints as "34 12 ".
                if (addr2lineDecorationNotPossible || invalidDspDebugFirmware)
                {
                    sb.AppendLine();
                    sb.Append("Raw dump of panicBuffer:");
                    for (int i = 0; i < panicBuffer.Length; ++i)
                    {
                        if (i % 8 == 0)
                            sb.AppendLine();
                        sb.AppendFormat("{0:x2} {1:x2} ", panicBuffer[i] & 0xff, panicBuffer[i] >> 8);
                    }
                    sb.AppendLine();
                }

                return sb.ToString();
            }
            return "";
        }

    }
}
