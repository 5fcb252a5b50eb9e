// Stand-in for WinForms' RichTextBox (see Application.cs): only its text and RTF, converted as the control converts
// them: plain text written as RTF (one \par a line, RTF's special characters escaped, other characters as \u), and
// RTF read back as its plain text (destinations such as the font and colour tables skipped).
using System;
using System.Text;

namespace System.Windows.Forms
{
    public class Control : IDisposable
    {
        public virtual string Text { get; set; } = string.Empty;

        public void Dispose()
        {
        }
    }

    public class RichTextBox : Control
    {

        public string Rtf
        {
            get
            {
                var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0\fnil Microsoft Sans Serif;}}\viewkind4\uc1\pard\f0\fs17 ");
                foreach (char c in Text.Replace("\r\n", "\n"))
                {
                    if (c == '\\' || c == '{' || c == '}') rtf.Append('\\').Append(c);
                    else if (c == '\n') rtf.Append("\\par\r\n");
                    else if (c > 127) rtf.Append("\\u").Append((short)c).Append('?');
                    else rtf.Append(c);
                }
                return rtf.Append("\\par\r\n}\r\n").ToString();
            }
            set
            {
                var text = new StringBuilder();
                int depth = 0, skipDepth = int.MaxValue, skipChars = 0;
                for (int i = 0; i < value.Length; i++)
                {
                    char c = value[i];
                    if (c == '{') { depth++; continue; }
                    if (c == '}') { if (depth-- <= skipDepth) skipDepth = int.MaxValue; continue; }
                    if (c == '\r' || c == '\n') continue;
                    if (c != '\\')
                    {
                        if (depth < skipDepth && skipChars-- <= 0) text.Append(c);
                        continue;
                    }
                    char next = i + 1 < value.Length ? value[i + 1] : ' ';
                    if (next == '\\' || next == '{' || next == '}') { if (depth < skipDepth) text.Append(next); i++; continue; }
                    if (next == '*') { skipDepth = Math.Min(skipDepth, depth); i++; continue; }
                    if (next == '\'') { if (depth < skipDepth) text.Append((char)Convert.ToByte(value.Substring(i + 2, 2), 16)); i += 3; continue; }
                    int start = ++i;
                    while (i < value.Length && char.IsLetter(value[i])) i++;
                    string word = value.Substring(start, i - start);
                    int argStart = i;
                    while (i < value.Length && (char.IsDigit(value[i]) || (i == argStart && value[i] == '-'))) i++;
                    string arg = value.Substring(argStart, i - argStart);
                    if (i < value.Length && value[i] != ' ') i--;
                    if (depth >= skipDepth) continue;
                    if (word == "fonttbl" || word == "colortbl" || word == "stylesheet" || word == "info") skipDepth = depth;
                    else if (word == "par" || word == "line") text.Append('\n');
                    else if (word == "tab") text.Append('\t');
                    else if (word == "u") { text.Append((char)short.Parse(arg)); skipChars = 1; }
                }
                Text = text.ToString().TrimEnd('\n');
            }
        }
    }
}
