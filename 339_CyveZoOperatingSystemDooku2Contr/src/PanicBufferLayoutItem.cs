/*
 * Turns the raw bytes of a 4096-byte panic buffer into a readable text report. Render reads the
 * bytes as 16-bit words and decodes up to nine panic entries from the start, each with a cause
 * code in its high byte. On reaching a zero cause it prints three reset counters and walks a list
 * of tagged variable-length records starting at word 16. Each record is decoded at fixed word
 * offsets from its tag: loader info, timing info, receiver change, or anything else as a radio
 * core dump. The constructor places the item at address 0 with the buffer size.
 */
using System;
using System.Text;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.OperatingSystem.Dooku2.Controls {


    /// <summary>
    /// Renders a 4k panic buffer that is located in the end of control
    /// </summary>
    public class PanicBufferLayoutItem : FixedSizeLayoutItem {

        /// <summary>
        /// This is the buffer size in bytes. Inside Render's record walk, a local named Length
        /// hides this constant and holds the record length in words instead.
        /// </summary>
        private const int Length = 4096;
        /// <summary>
        /// These tag words select how a record is decoded; any other tag value is decoded as a core
        /// dump.
        /// </summary>
        private const ushort TAG_FOR_LOADER_INFO = 0xAAAA;
        private const ushort TAG_FOR_TIMINING_INFO = 0xAAAB;
        private const ushort TAG_FOR_CHANGED_RECEIVER = 0xAAAC;

        public string Render() {
            StringBuilder builder = new StringBuilder();
            // Each pair of bytes becomes one word in the platform's byte order, low byte first on
            // little-endian hardware; 4096 bytes give 2048 words.
            ushort[] Data = new ushort[this.RawData.Length / 2];
            Buffer.BlockCopy(RawData, 0, Data, 0, RawData.Length);
 
            builder.AppendLine("Panic buffer");

            // This is the word index of the first tagged record, used only once a zero cause is
            // reached.
            int addr = 16;

            // At most nine entries, words 0 to 8, are read. If none of them has cause 0, the loop
            // ends and the counters and records are never printed.
            for (int i = 0; i < 9;i++) {

                // The cause is the high byte, and some cases use the low byte as a subcode; for
                // example, 0x0305 gives cause 3 and subcode 5.
                var Cause = Data[i] >> 8;
                // Nonzero causes get their entry index as a prefix. Causes with no case below
                // print only this prefix, so the next entry continues on the same line.
                if (Cause != 0x0000)
                {
                    builder.Append("[" + i.ToString() + "] ");
                }
                switch (Cause) {
                    case 0x0000: // No panic 
                        // We have hit the end ---- ----
                        builder.AppendLine("*** End of Panics**");
                        // The counters sit at fixed words 11, 12 and 13, reached by reusing i. The
                        // method returns inside this case, so the outer loop does not resume.
                        i = 11;
                        builder.AppendLine("Total number of resets " + Data[i++].ToString());
                        builder.AppendLine("Number of resets requested by DSP " + Data[i++].ToString());
                        builder.AppendLine("Number of resets by VRF to low " + Data[i].ToString());


                        // The walk stops at a zero header word or at the end of the word array.
                        while (addr < Data.Length && Data[addr] != 0x0000)
                        {
                            // The header value is halved to get the record length in words, header
                            // included. For example, header 8 at word 16 gives length 4: the tag
                            // is at word 17, and advancing by length minus one lands on word 20,
                            // the next header.
                            int Length = Data[addr] >> 1;
                            addr++;
                            var Tag = Data[addr];
                            if (Tag == TAG_FOR_LOADER_INFO)
                            {
                                // The 32-bit address is built low word first from the two words
                                // after the tag.
                                uint loadAddress = (uint)Data[addr + 1] | ((uint)Data[addr + 2] << 16);
                                var SubCode = "0x" + loadAddress.ToString("X8");
                                builder.AppendLine("Panic when trying to chunck load from addr:" + SubCode);

                                addr += Length - 1;
                            }
                            else if (Tag == TAG_FOR_TIMINING_INFO)
                            {
                                // i becomes a read cursor starting just after the tag, while addr
                                // is moved past the record before the fields are read.
                                i = addr + 1;
                                addr += Length - 1; // subtracted one because the index will take care of it self.
                                builder.AppendLine("Panic Mips overflow");
                                // One word holds two values: the loop counter in its low byte and
                                // the transaction count in its high byte.
                                builder.AppendLine("LowPriority LoopCounter: " + (Data[i] & 0xFF).ToString());
                                builder.AppendLine("Number of carl transactions " + (Data[i] >> 8).ToString());
                                i++;
                                builder.AppendLine("Low Priority function 0x" + Data[i].ToString("X4"));
                                i++;
                                builder.AppendLine("High Priority function 0x" + Data[i].ToString("X4"));
                                i++;
                                // This two-word value is read low word first; for example, words
                                // 0x0010 and 0x0001 give 0x00010010, which is 65552.
                                builder.AppendLine("Time spent in time slot :" + ((uint)(Data[i + 1]) << 16 | ((uint)(Data[i]) & 0xFFFF)).ToString() + "uS");
                                i += 2;
                                // The block time has 1536 subtracted and is also the starting
                                // point for the timestamp differences below.
                                uint start = (((uint)(Data[i + 1]) << 16 | ((uint)(Data[i]) & 0xFFFF)) - 1536);
                                builder.AppendLine("Block time 0x" + start.ToString("X8"));
                                i += 2;
                                builder.AppendLine("Time spend in spi interrupt " + Data[i].ToString() + "us");
                                i++;
                                builder.AppendLine("Time spend in MI interrupt " + Data[i].ToString() + "uS");

                                

                                // The 11 words of header, tag and fixed fields are removed,
                                // leaving two words per stamp. The loop starts at j = 1, so one
                                // fewer line is printed; for example, length 21 gives (21 - 11) >>
                                // 1 = 5 slots and four lines.
                                int numberOfTimeStamps = (Length - 11) >> 1; // How many entries we could fit / 2
                                uint pre = start;
                                i++;
                                for (int j = 1; j < numberOfTimeStamps; j++) {

                                    // Unlike the fields above, timestamps are read high word
                                    // first.
                                    uint ts1 = ((uint)(Data[i]) << 16) | ((uint)(Data[i + 1]) & 0xFFFF);
                                    // Each line shows the difference from the previous stamp and
                                    // that difference times 32/1536; a difference of 768 prints
                                    // 16.00. The difference is unsigned, so a stamp smaller than
                                    // its predecessor wraps to a large number.
                                    builder.AppendLine("Application entry " + j.ToString() + " timming " + (ts1 - pre).ToString() + "uS =  " + (((32.0 * (ts1 - pre)) / 1536.0)).ToString("#0.00") + "Mips");
                                    pre = ts1;
                                    i += 2;
                                }

                            } else if (Tag == TAG_FOR_CHANGED_RECEIVER)
                            {
                                builder.AppendLine("Reset because of receiver changed");
                                builder.AppendLine("   Receiver Status " + Data[addr + 1].ToString());
                                // The receiver change time is built low word first from the two
                                // words after the status.
                                builder.AppendLine("   Time receiver was changed " + (Data[addr + 2] + ((uint)Data[addr + 3] << 16)).ToString());
                                addr += Length - 1;
                            } else {
                                // Print Coredump informations.
                                i = addr;
                                // From here on, the record length is not consulted; the dump is
                                // read at fixed offsets up to 104 words past the tag.
                                addr += Length - 1; // subtracted one because the index will take care of it self.
                                builder.Append("Radio Core Dump ");
                                Console.Write("    ");

                                // In a dump record, the tag word itself is the fault code; values
                                // outside 1 to 7 print Unknown.
                                switch (Data[i]) {
                                    case 1:
                                        builder.AppendLine("GENERIC_FAULT_CODE_HARDFAULT ");
                                        break;
                                    case 2:
                                        builder.AppendLine("GENERIC_FAULT_CODE_WATCHDOG ");
                                        break;
                                    case 3:
                                        builder.AppendLine("GENERIC_FAULT_CODE_SVC ");
                                        break;
                                    case 4:
                                        builder.AppendLine("GENERIC_FAULT_CODE_PENDSV ");
                                        break;
                                    case 5:
                                        builder.AppendLine("GENERIC_FAULT_CODE_SYSTICK ");
                                        break;
                                    case 6:
                                        builder.AppendLine("GENERIC_FAULT_CODE_DEFAULT ");
                                        break;
                                    case 7:
                                        builder.AppendLine("GENERIC_FAULT_CODE_NMI ");
                                        break;
                                    default:
                                        builder.AppendLine("Unknown");
                                        break;
                                }

                                i++; //hw should be 0x00
                                builder.AppendLine("    Service mode " + Data[i].ToString());
                                i++; //hw should be 'This is service mode'
                                // Four more words are skipped, so the separator is read six words
                                // after the tag.
                                i += 4;
                                builder.AppendLine("    Separator " + Data[i].ToString());
                                i++;

                                // The link register comes from words seven and eight after the
                                // tag, low word first.
                                uint lr = (uint)Data[i] + (((uint)Data[i + 1]) << 16);
                                builder.AppendLine("    Link register 0x" + lr.ToString("X8"));
                                i += 2;
                                // The loop reads 48 stack values of two words each, from tag+9
                                // through tag+104.
                                for (int j = 0; j < 48; j++) {
                                    uint sp = (uint)Data[i] + (((uint)Data[i + 1]) << 16);
                                    i += 2;
                                    builder.AppendLine("    sp 0x" + sp.ToString("X8"));
                                }
                            }

                        }

                        return builder.ToString();
                    case 0x02:
                        builder.AppendLine("Panic from high priority child failure");
                        break;
                    case 0x03:
                        builder.AppendLine("Panic from stack overflow");
                        break;
                    case 0x04:
                        builder.AppendLine("Panic from clock skew");
                        break;
                    case 0x05:
                        builder.AppendLine("Panic from debug macro");
                        break;
                    case 0x06:
                        builder.AppendLine("Panic from watchdog reset");
                        break;
                    case 0x07:
                        builder.AppendLine("Panic from overflow in event queue");
                        break;
                    case 0x08:
                        // Cases 0x08, 0x0E and 0x50 take a subcode from the low byte of the same
                        // word. Here it is appended in decimal with no space, so 0x0807 ends in 7.
                        builder.AppendLine("Panic from low priority child failure" + (Data[i] & 0xFF).ToString());
                        break;
                    case 0x09:
                        builder.AppendLine("Panic from stack corruption");
                        break;
                    case 0x0A:
                        builder.AppendLine("Panic from initialization");
                        break;
                    case 0x0B:
                        builder.AppendLine("Panic from chunck load");
                        break;
                    case 0x0C:
                        builder.AppendLine("Panic from osloader module");
                        break;
                    case 0x0E:
                        // The low byte is formatted as four hex digits, so subcode 0x12 prints as
                        // 0x0012.
                        builder.AppendLine("Panic from radio caused by watch dog timeout subcode 0x" + (Data[i] & 0xFF).ToString("X4"));
                        break;
                    case 0x0F:
                        builder.AppendLine("Panic from radio caused by failure of the radio to boot properly");
                        break;
                    case 0x10:
                        builder.AppendLine("Panic caused by DSP watchdog");
                        break;
                    case 0x20:
                        builder.AppendLine("Panic because Vcore is to low");
                        break;
                    case 0x30:
                    case 0x31:
                    case 0x32:
                    case 0x33:
                    case 0x34:
                    case 0x35:
                        // Causes 0x30 to 0x35 share this text and print the whole cause; for
                        // example, 0x32 prints 0x0032.
                        builder.AppendLine("Panic because the MI sample interrupt has been offset. Subcode 0x" + Cause.ToString("X4"));
                        break;

                    case 0x40:
                        builder.AppendLine("Panic because PMAD voltage monitors request");
                        break;
                    case 0xD0:
                        builder.AppendLine("Panic from DFU Mode");
                        break;
                    case 0x50:
                        // The low byte names the layout item, and values outside 1 to 13 keep the
                        // default text; for example, word 0x5006 reports Configuration Data item.
                        var type = (byte)(Data[i] & 0xFF);
                        var errorText = "Unknown layout item";
                        switch (type) {
                            case 1:
                                errorText = "DFU DSP Code item";
                                break;
                            case 2:
                                errorText = "DFU Radio Code item";
                                break;
                            case 3:
                                errorText = "DFU Bootloader item";
                                break;
                            case 4:
                                errorText = "DFU Mac low item";
                                break;
                            case 5:
                                errorText = "DFU Mac high item";
                                break;
                            case 6:
                                errorText = "Configuration Data item";
                                break;
                            case 7:
                                errorText = "Preset code slot";
                                break;
                            case 8:
                                errorText = "Gatt Data base Item";
                                break;
                            case 9:
                                errorText = "Feature Data Table Item";
                                break;
                            case 10:
                                errorText = "Feature Data Item";
                                break;
                            case 11:
                                errorText = "GattDatabase Factory Default";
                                break;
                            case 12:
                                errorText = "Security Database Default item";
                                break;
                            case 13:
                                errorText = "Product Configuration Version Item";
                                break;
                        }
                        builder.AppendLine("Panic after DFU update. Failure on :  " + errorText);
                        break;
                    default:
                        break;
                }
            }
            // This is reached only when none of the nine entries has cause 0, so the report lists
            // panics without counters or records.
            return builder.ToString();
        }

        /// <summary>
        /// Places the buffer at address 0 with the 4096-byte Length.
        /// </summary>
        public PanicBufferLayoutItem() : base("PanicBuffer", 0, Length, true) {
        }
    }
}
