/*
 * Reads a whole abbreviation table from the stream into Abbreviation objects, one for each
 * non-zero code. Each entry is a ULEB128 code, a ULEB128 tag, one children byte, and then
 * name/form ULEB128 pairs that end when either value is zero. An implicit-constant form carries an
 * extra signed LEB128 value after it.
 */
using System.Collections.Generic;
using System.IO;

namespace CyveZo.Ratatosk.DwarfParser.Domain
{
    internal class AbbreviationParser
    {
        public static IEnumerable<Abbreviation> ParseAbbreviationTable(MemoryStream stream)
        {
            var abbreviationTable = new List<Abbreviation>();

            // A do-while, so one code is read even from an empty stream, and reading goes on to
            // the stream end.
            do
            {
                var code = LEB128.ParseULEB128(stream);

                // A zero code yields no entry, but the loop does not stop, so every byte up to the
                // end of the stream is parsed as table data.
                if (code != 0)
                {
                    var tag = (DW_TAG) LEB128.ParseULEB128(stream);
                    var children = (DW_CHILDREN) stream.ReadByte();
                    var attributes = new List<AbbreviationAttribute>();

                    var nameValue = LEB128.ParseULEB128(stream);
                    var formValue = LEB128.ParseULEB128(stream);

                    while (nameValue != 0 && formValue != 0)
                    {
                        var name = (DW_ATT) ((int) nameValue);
                        var form = (DW_FORM) ((int) formValue);

                        if (form == DW_FORM.Implicit_Const)
                        {
                            var value = LEB128.ParseLEB128(stream);

                            attributes.Add(new AbbreviationAttribute(name, form, value));
                        }
                        else
                        {
                            attributes.Add(new AbbreviationAttribute(name, form));
                        }

                        nameValue = LEB128.ParseULEB128(stream);
                        formValue = LEB128.ParseULEB128(stream);
                    }

                    abbreviationTable.Add(new Abbreviation(code, tag, children, attributes));
                }

            } while (stream.Position < stream.Length);

            return abbreviationTable;
        }
    }
}
