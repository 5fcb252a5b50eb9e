using System;
using System.Runtime.CompilerServices;
using System.Text;

// ReSharper disable InconsistentNaming
namespace CyveZo.Nibelung.Core.Formatters
{
    /// <summary>
    /// Formats a byte range as hex text, WordsPerLine bytes per line, with an optional ASCII column
    /// after the hex column. Instances hold mutable settings and are not synchronized, so configure
    /// one before sharing it.
    /// </summary>
    internal class HexFormatter
    {
        #region WordSizeType enum

        /// <summary>
        /// Size8 is the only size the formatter handles, and every size-dependent switch throws
        /// NotSupportedException for any other value.
        /// </summary>
        public enum WordSizeType
        {
            Size8 = 0
        }

        #endregion

        #region LinePrefixFormatDelegate delegate

        public delegate string LinePrefixFormatDelegate(int index);

        #endregion

        /// <summary>
        /// The table is built once per type and shared by all instances. Each entry packs the two
        /// hex chars of one byte value.
        /// </summary>
        private static readonly uint[] FastCharLookup = CreateFastLookup();

        private HexFormatter.WordSizeType _wordSize;
        private int _wordSpacing;
        private int _wordsPerLine;

        private int _columnSpacing;
        private string _columnSpacingString;

        private string _linePrefix;

        private string _newLine;
        private int _wordSizeInBytes;

        private int _wordSizeInChars;
        private string _wordSpacingString;
        /// <summary>
        /// Bytes equal to this constant are shown as NonPrintableChar in the text column.
        /// </summary>
        private const byte AsciiBackspace = 0x81;

        private string _wordPrefix;

        public HexFormatter()
        {
            // These go through the property setters so that the derived fields (byte and char
            // sizes, spacing strings) are filled before the first Format call.
            WordSize = HexFormatter.WordSizeType.Size8;
            WordSpacing = 1;
            WordsPerLine = 16;
            ShowAsText = true;
            ColumnSpacing = 3;
            NewLine = Environment.NewLine;
            NonPrintableChar = '.';
        }

        #region Properties

        /// <summary>
        ///     A function that calculates a prefix to apply before every line of output.
        /// </summary>
        /// <remarks>
        ///     While the <see cref="LinePrefix" /> property will work in most cases, the implementation provides for cases when
        ///     each line must have a different prefix.
        /// </remarks>
        public LinePrefixFormatDelegate LinePrefixFunc { get; set; }

        /// <summary>
        ///     The size of each "word" for the Base16 format.
        /// </summary>
        /// <remarks>
        ///     The WordSize is always represented as a 2-char hexadecimal string.  For example, word "10" would be represented as
        ///     "0A" in Base16.
        /// </remarks>
        public HexFormatter.WordSizeType WordSize
        {
            get => _wordSize;
            set
            {
                _wordSize = value;

                // Setting the size also sets the per-word byte and char counts that Format uses to
                // work out the line width and the padding.
                switch (value)
                {
                    case HexFormatter.WordSizeType.Size8:
                        _wordSizeInBytes = 1;
                        _wordSizeInChars = 2;
                        break;

                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        ///     A common prefix for every individual word.
        /// </summary>
        public string WordPrefix
        {
            get => _wordPrefix ?? "";

            // An empty prefix is stored as null. Format reads the field directly, so a null prefix
            // adds nothing and counts as length 0.
            set => _wordPrefix = string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        ///     The spaces between each <see cref="WordSize" />.
        /// </summary>
        public int WordSpacing
        {
            get => _wordSpacing;

            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                _wordSpacing = value;
                // Zero spacing is stored as null, and appending a null string adds nothing between
                // words.
                _wordSpacingString = value == 0 ? null : new string(' ', value);
            }
        }

        /// <summary>
        ///     The number of <see cref="WordSize" /> to write per each line.
        /// </summary>
        /// <remarks>
        ///     Must be at least 1.
        /// </remarks>
        public int WordsPerLine
        {
            get => _wordsPerLine;

            set
            {
                // Zero words per line would never advance the index in Format, so at least 1 is
                // required.
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                _wordsPerLine = value;
            }
        }

        /// <summary>
        ///     Shows the "text" version of each line - for example, not just the raw 0A82DEFF values, but if the corresponding
        ///     ASCII column too.
        /// </summary>
        public bool ShowAsText { get; set; }

        /// <summary>
        ///     The number of spaces between the Hex column and the Ascii column.
        /// </summary>
        public int ColumnSpacing
        {
            get => _columnSpacing;

            set
            {
                // At least one space always separates the hex column from the text column.
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                _columnSpacing = value;
                _columnSpacingString = new string(' ', value);
            }
        }

        /// <summary>
        ///     A common prefix for all lines.  For example, "0x1000"
        /// </summary>
        public string LinePrefix
        {
            get => _linePrefix ?? "";

            set => _linePrefix = string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        ///     What separates lines.  Default is <see cref="Environment.NewLine"/>
        /// </summary>
        public string NewLine
        {
            get => _newLine ?? "";

            // An empty value is stored as null. Format appends the field, so lines would then run
            // together with no separator.
            set => _newLine = string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        ///     When a non-printable char is shown in the <see cref="ShowAsText" /> output, this is the char that shows instead.
        /// </summary>
        public char NonPrintableChar { get; set; }

        #endregion

        /// <summary>
        /// Packs the first hex char into the low 16 bits and the second into the high 16 bits. For
        /// example, 0x0A gives "0A", which is '0' + ('A' &lt;&lt; 16).
        /// </summary>
        private static uint[] CreateFastLookup()
        {
            var arr = new uint[256];

            for (var i = 0; i < 256; i++)
            {
                var format = i.ToString("X2");
                arr[i] = format[0] + ((uint)format[1] << 16);
            }

            return arr;
        }

        /// <summary>
        /// Formats buffer[index .. index+length). If length is 0 the loop never runs, so the result
        /// is an empty string.
        /// </summary>
        public string Format(byte[] buffer, int index, int length)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            // An index equal to buffer.Length is allowed, but only together with a length of 0.
            if (index < 0 || index > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            if (length < 0 || index + length > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }

            var sb = new StringBuilder();
            var textColumn = ShowAsText ? new StringBuilder() : null;

            var endIndex = index + length;

            var totalInputBytesPerLine = _wordSizeInBytes * _wordsPerLine;

            var wordPrefixLength = _wordPrefix?.Length ?? 0;

            // This is the full width of a hex line. With the defaults it is 2*16 + 15*1 = 47
            // chars, and with ShowAsText the column spacing makes it 50.
            var totalCharsPerHexLine = (_wordSizeInChars + wordPrefixLength) * _wordsPerLine + (_wordsPerLine - 1) * _wordSpacing;

            if (ShowAsText)
            {
                totalCharsPerHexLine += _columnSpacing;
            }

            // The delegate is copied to a local so that it is read only once and cannot change
            // partway through a call.
            var linePrefixFunc = LinePrefixFunc;

            while (index < endIndex)
            {
                // The separator goes before each line after the first, so the output has no
                // trailing newline.
                if (sb.Length > 0)
                {
                    sb.Append(_newLine);
                }

                var bytesLeft = endIndex - index;

                var wordsLeft = bytesLeft / _wordSizeInBytes;
                
                var wordsToRead = Math.Min(_wordsPerLine, wordsLeft);

                // If a function is set it takes priority over LinePrefix and receives the absolute
                // buffer offset of the line.
                sb.Append(linePrefixFunc == null ? _linePrefix : linePrefixFunc(index));

                // The prefix is already appended before this point, so only the hex chars count
                // toward the padding width.
                var lengthBeforeCurrentLine = sb.Length;

                FormatLine(sb, textColumn, buffer, index, wordsToRead);

                if (textColumn != null)
                {
                    // On a short final line the hex part is padded so that the text column lines
                    // up with the full lines above it. For example, 5 bytes give 14 hex chars, so
                    // 36 spaces are added to reach 50.
                    if (bytesLeft < totalInputBytesPerLine)
                    {
                        var lengthOfHexLine = (sb.Length - lengthBeforeCurrentLine);
                        var deltaLength = totalCharsPerHexLine - lengthOfHexLine;

                        sb.Append(new string(' ', deltaLength));
                    }
                    else
                    {
                        sb.Append(_columnSpacingString);
                    }

                    sb.Append(textColumn);
                    // The text builder is reused on every line, so it must be emptied after each
                    // one.
                    textColumn.Clear();
                }

                // This step is a whole line's byte count. On the last line it can pass endIndex,
                // which ends the loop.
                index += totalInputBytesPerLine;
            }

            return sb.ToString();
        }

        private void FormatLine(StringBuilder sb, StringBuilder textColumn, byte[] buffer, int index, int elementsCount)
        {
            for (var i = 0; i < elementsCount; i++)
            {
                if (i > 0)
                {
                    sb.Append(_wordSpacingString);
                }

                FormatElement(sb, textColumn, buffer, index, i);
            }
        }

        private void FormatElement(StringBuilder sb, StringBuilder textColumn, byte[] buffer, int index, int elementIndex)
        {
            var inputOffset = index + elementIndex * _wordSizeInBytes;

            switch (_wordSize)
            {
                case HexFormatter.WordSizeType.Size8:
                    var item = buffer[inputOffset];

                    sb.Append(_wordPrefix);

                    var value = FastCharLookup[item];

                    sb.Append((char)value);
                    // Shifts by 16 bits to get the second hex char out of the packed table entry.
                    sb.Append((char)(value >> (sizeof(char) * 8)));

                    // Control bytes below 0x20, 0xFF and AsciiBackspace are replaced. Every other
                    // byte, including the range 0x7F–0xFE, is written as the char with the same
                    // code.
                    textColumn?.Append((char)(item >= 0x20 && item != 0xFF && item != AsciiBackspace ? item : (int)NonPrintableChar));

                    break;

                default:
                    throw new NotSupportedException();
            }
        }
    }
}
