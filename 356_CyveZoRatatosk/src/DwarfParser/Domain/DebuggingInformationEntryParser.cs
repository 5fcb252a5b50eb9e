/*
 * Decodes one debugging information entry at the current stream position. It reads the ULEB128
 * abbreviation code, finds the matching abbreviation, then decodes each listed attribute in order
 * according to its form, leaving the stream after the last value. ParseValue sends each form to a
 * reader. Forms whose width depends on the format read 4 bytes for 32-bit DWARF and 8 otherwise,
 * and Strp offsets are looked up in the debug string bytes passed in. Fixed-width integers are
 * converted with BitConverter, so they use the host byte order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CyveZo.Ratatosk.DwarfParser.Domain
{
    internal class DebuggingInformationEntryParser
    {
        public static (DebuggingInformationEntry die, DW_CHILDREN children) Parse(Stream stream, DwarfFormat dwarfFormat, DwarfUnit parentUnit, IEnumerable<Abbreviation> abbreviationTable, byte[] debugStr)
        {
            var debugStrArray = debugStr;
            // Offset of the entry itself, taken before its code is read; it becomes the entry's
            // Index.
            var debuggingInformationEntryIndex = stream.Position;
            var abbreviationCode = LEB128.ParseULEB128(stream);

            // Code 0 marks a null entry. Both it and an unknown code return (null, 0), with the
            // stream left just after the code.
            if (abbreviationCode == 0)
            {
                return (null, 0);
            }

            var abbreviation = abbreviationTable.FirstOrDefault(a => a.AbbreviationCode == abbreviationCode);

            if (abbreviation == null)
            {
                return (null, 0);
            }

            var attributes = new List<Attribute>();

            foreach (var attribute in abbreviation.Attributes)
            {
                // Each attribute's Index is the offset where its value starts.
                var index = stream.Position;
                // Reset for each attribute, so every attribute may go through Indirect once.
                var alreadyCalled = false;
                var value = ParseValue(stream, attribute.Name, attribute.Form, parentUnit, dwarfFormat, debugStrArray, ref alreadyCalled);

                attributes.Add(new Attribute(index, attribute.Name, attribute.Form, value));
            }

            // The children flag comes from the abbreviation and tells the caller whether child
            // entries follow this one.
            return (new DebuggingInformationEntry(debuggingInformationEntryIndex, abbreviation.Tag, parentUnit, attributes), abbreviation.HasChildren);
        }

        /// <summary>
        /// Any form not listed throws NotImplementedException, which aborts the whole entry.
        /// </summary>
        private static object ParseValue(Stream stream, DW_ATT name, DW_FORM form, DwarfUnit parentUnit, DwarfFormat dwarfFormat, byte[] debugStrArray, ref bool alreadyCalled)
        {
            switch (form)
            {
                case DW_FORM.Addr:
                    return ParseAddress(stream, parentUnit.Header);
                case DW_FORM.Block2:
                case DW_FORM.Block4:
                case DW_FORM.Block:
                case DW_FORM.Block1:
                    return ParseBlock(stream, form);
                case DW_FORM.Data2:
                case DW_FORM.Data4:
                case DW_FORM.Data8:
                case DW_FORM.Data1:
                case DW_FORM.Sdata:
                case DW_FORM.Udata:
                    return ParseConstant(stream, form);
                case DW_FORM.Exprloc:
                    return ParseExprloc(stream);
                case DW_FORM.Flag:
                case DW_FORM.Flag_Present:
                    return ParseFlag(stream);
                case DW_FORM.Sec_Offset:
                    return ParsePtr(stream, dwarfFormat);
                case DW_FORM.Ref_Addr:
                case DW_FORM.Ref1:
                case DW_FORM.Ref2:
                case DW_FORM.Ref4:
                case DW_FORM.Ref8:
                case DW_FORM.Ref_Udata:
                case DW_FORM.Ref_Sig8:
                    return ParseReference(stream, form, dwarfFormat);
                case DW_FORM.String:
                case DW_FORM.Strp:
                    return ParseString(stream, form, debugStrArray, dwarfFormat);
                case DW_FORM.Indirect:
                    return ParseIndirect(stream, name, parentUnit, dwarfFormat, debugStrArray, ref alreadyCalled);
                default:
                    throw new NotImplementedException($"{form} is not handled for DWARF 4 attribute parsing.");
            }
        }

        private static ulong ParseAddress(Stream stream, CompilationUnitHeader header)
        {
            // An 8-byte zeroed buffer receives AddressSizeBytes bytes. For example, the 4-byte
            // address 10 20 00 00 becomes 0x2010 on a little-endian host, with the upper four
            // bytes zero.
            var buffer = new byte[8];
            stream.Read(buffer, 0, (int) header.AddressSizeBytes);

            return BitConverter.ToUInt64(buffer.ToArray(), 0);
        }

        private static byte[] ParseBlock(Stream stream, DW_FORM form)
        {
            byte[] buffer;
            ulong length;

            // Block uses a ULEB128 length, Block1 a one-byte length, and Block2 and Block4 a 2- or
            // 4-byte length. Each length is checked against the remaining stream before the buffer
            // is allocated.
            switch (form)
            {
                case DW_FORM.Block:
                    return ReadVariableLengthBytes(stream).ToArray();
                case DW_FORM.Block1:
                    length = (ulong) stream.ReadByte();
                    EnsureAvailable(stream, length);
                    buffer = new byte[length];

                    stream.Read(buffer, 0, (int) length);

                    return buffer;
                case DW_FORM.Block2:
                    return ReadBlock(2, b => BitConverter.ToUInt16(b, 0));
                case DW_FORM.Block4:
                    return ReadBlock(4, b => BitConverter.ToUInt32(b, 0));
                default:
                    return new byte[0];
            }

            // Local function that shares buffer and length with the enclosing method. It reads a
            // length of byteWidth bytes, checks it, then reads that many bytes; for example, a
            // Block2 prefix of 03 00 yields the next 3 bytes on a little-endian host.
            byte[] ReadBlock<T>(int byteWidth, Func<byte[], T> integerReader)
            {
                buffer = new byte[byteWidth];
                stream.Read(buffer, 0, byteWidth);

                length = Convert.ToUInt64(integerReader(buffer));
                EnsureAvailable(stream, length);

                buffer = new byte[length];
                stream.Read(buffer, 0, (int) length);

                return buffer;
            }
        }

        /// <summary>
        /// Constants are returned as raw bytes, not numbers. Fixed widths come back exactly as
        /// read, while Udata and Sdata are decoded from LEB128 and then turned back into bytes with
        /// BitConverter.GetBytes.
        /// </summary>
        private static byte[] ParseConstant(Stream stream, DW_FORM form)
        {
            switch (form)
            {
                case DW_FORM.Data1:
                    var @byte = (byte) stream.ReadByte();

                    return new[] { @byte };
                case DW_FORM.Data2:
                    var data2 = new byte[2];

                    stream.Read(data2, 0, 2);

                    return data2;
                case DW_FORM.Data4:
                    var data4 = new byte[4];

                    stream.Read(data4, 0, 4);

                    return data4;
                case DW_FORM.Data8:
                    var data8 = new byte[8];

                    stream.Read(data8, 0, 8);

                    return data8;
                case DW_FORM.Udata:
                    return BitConverter.GetBytes(LEB128.ParseULEB128(stream));
                case DW_FORM.Sdata:
                    return BitConverter.GetBytes(LEB128.ParseLEB128(stream));
                default:
                    return new byte[0];
            }
        }

        /// <summary>
        /// An expression location is a ULEB128 length followed by that many bytes, which are
        /// returned undecoded.
        /// </summary>
        private static IEnumerable<byte> ParseExprloc(Stream stream)
        {
            return ReadVariableLengthBytes(stream);
        }

        private static byte ParseFlag(Stream stream)
        {
            return (byte) stream.ReadByte();
        }

        private static ulong ParsePtr(Stream stream, DwarfFormat format)
        {
            // Section offsets are 4 bytes in the 32-bit format and 8 otherwise; in the 32-bit case
            // the unused upper bytes of the buffer stay zero.
            var value = new byte[8];

            stream.Read(value, 0, format == DwarfFormat.DWARF_32_BIT ? 4 : 8);

            return format == DwarfFormat.DWARF_32_BIT
                ? BitConverter.ToUInt32(value, 0)
                : BitConverter.ToUInt64(value, 0);
        }

        /// <summary>
        /// References are returned as the raw value read, and no unit offset is added here.
        /// Ref_Sig8 is read as an 8-byte value like Ref8, and Ref_Addr uses the same 4-or-8-byte
        /// rule as section offsets.
        /// </summary>
        private static ulong ParseReference(Stream stream, DW_FORM form, DwarfFormat format)
        {
            byte[] value;
            switch (form)
            {
                case DW_FORM.Ref1:
                    return (ulong) stream.ReadByte();

                case DW_FORM.Ref2:
                    value = new byte[2];
                    stream.Read(value, 0, 2);
                    return BitConverter.ToUInt16(value, 0);

                case DW_FORM.Ref4:
                    value = new byte[4];
                    stream.Read(value, 0, 4);
                    return BitConverter.ToUInt32(value, 0);

                case DW_FORM.Ref8:
                case DW_FORM.Ref_Sig8:
                    value = new byte[8];
                    stream.Read(value, 0, 8);
                    return BitConverter.ToUInt64(value, 0);

                case DW_FORM.Ref_Udata:
                    return LEB128.ParseULEB128(stream);

                case DW_FORM.Ref_Addr:
                    value = new byte[8];
                    stream.Read(value, 0, format == DwarfFormat.DWARF_32_BIT ? 4 : 8);
                    return format == DwarfFormat.DWARF_32_BIT
                        ? BitConverter.ToUInt32(value, 0)
                        : BitConverter.ToUInt64(value, 0);

                default:
                    throw new NotImplementedException($"The form {form} is not handled.");
            }
        }

        private static string ParseString(Stream stream, DW_FORM form, byte[] debugStr, DwarfFormat dwarfFormat)
        {
            // Strp holds an offset into debugStr. The string is the bytes from that offset up to a
            // NUL or the end of the array, decoded as UTF-8.
            if (form == DW_FORM.Strp)
            {
                var stringSize =
                    dwarfFormat == DwarfFormat.DWARF_32_BIT
                        ? 4
                        : 8;

                var leadingPaddingSize =
                    dwarfFormat == DwarfFormat.DWARF_32_BIT
                        ? 0
                        : 4;

                stream.Position += leadingPaddingSize;
                var value = new byte[stringSize];
                stream.Read(value, 0, stringSize);
                var index = stringSize == 4 ? BitConverter.ToUInt32(value, 0) : BitConverter.ToUInt64(value, 0);
                var length = (ulong) debugStr.Length;
                var stringValue = new List<byte>();

                // For example, offset 5 with the bytes m a i n 00 from there gives "main". An
                // offset at or past the array end gives an empty string.
                for (var i = index; i < length && debugStr[i] != 0; i++)
                {
                    stringValue.Add(debugStr[i]);
                }

                return Encoding.UTF8.GetString(stringValue.ToArray());
            }

            // Inline String form: bytes are read from the stream up to and including the NUL
            // terminator, which is consumed but not kept.
            var bytes = new List<byte>();
            byte b;

            do
            {
                b = (byte)stream.ReadByte();

                if (b != 0)
                {
                    bytes.Add(b);
                }
            } while (b != 0);

            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        private static object ParseIndirect(Stream stream, DW_ATT name, DwarfUnit parentUnit, DwarfFormat dwarfFormat, byte[] debugStrArray, ref bool alreadyCalled)
        {
            // alreadyCalled is set once the first indirection is resolved, so an indirect form
            // that names Indirect again throws instead of recursing.
            if (alreadyCalled)
            {
                throw new NotSupportedException("Dereferencing Indirect format to another Indirect format is not currently supported.");
            }

            var form = (DW_FORM)LEB128.ParseULEB128(stream);
            alreadyCalled = true;

            return ParseValue(stream, name, form, parentUnit, dwarfFormat, debugStrArray, ref alreadyCalled);
        }

        /// <summary>
        /// Reads a ULEB128 length, then that many bytes in pieces of at most 1000. For example,
        /// length 2500 takes reads of 1000, 1000 and 500.
        /// </summary>
        private static List<byte> ReadVariableLengthBytes(Stream stream)
        {
            var list = new List<byte>();
            var length = LEB128.ParseULEB128(stream);
            EnsureAvailable(stream, length);

            const int BufferSize = 1000;
            var buffer = new byte[BufferSize];

            while (length > 0)
            {
                var readLength = length >= BufferSize ? BufferSize : length;

                stream.Read(buffer, 0, (int) readLength);

                list.AddRange(buffer.Take((int) readLength));

                length -= readLength;
            }

            return list;
        }

        /// <summary>
        /// Throws InvalidDataException when length is more than the bytes left. For example, Length
        /// 100, Position 90 and length 12 fail, reporting 10 bytes remaining. A position past the
        /// end gives a negative remainder, which is reported as 0.
        /// </summary>
        private static void EnsureAvailable(Stream stream, ulong length)
        {
            var remaining = stream.Length - stream.Position;

            if (remaining < 0 || length > (ulong) remaining)
            {
                throw new InvalidDataException($"Block length {length} exceeds the {Math.Max(remaining, 0)} bytes remaining in the stream.");
            }
        }
    }
}
