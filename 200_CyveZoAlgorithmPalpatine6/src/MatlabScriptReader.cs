/*
 * Loads the lines of a MATLAB-style script once and answers lookups of named assignments in it.
 * Each public lookup asks FindVariable for one assigning line, then cuts out the value. Numbers
 * and arrays take the text between the first '=' and the first ';'. Messages take the text between
 * ={' and '}. A name with no assigning line gives an empty vector, 0, a null message or false
 * instead of an error.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Permissions;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Palpatine6
{
    [SpecialFolderIOPermission(SecurityAction.Assert, Folder = Environment.SpecialFolder.MyDocuments)]
    public class MatlabScriptReader
    {
        /// <summary>
        /// Filled once in the constructor and never reread, so changes to the file after
        /// construction are not seen by later lookups.
        /// </summary>
        private readonly string[] Lines;

        public MatlabScriptReader(string fileName)
        {
            Lines = File.ReadAllLines(fileName);
        }

        /// <summary>
        /// Matches lines that assign the whole name, also inside a logged string line such as
        /// "if (...),s.msg={'a'};...", so "gain" does not hit "gainMax". With several hits, the first
        /// line whose text before '=' has the same trimmed length as the name wins; otherwise the
        /// first hit is kept. Returns null when no line assigns the name.
        /// </summary>
        private string FindVariable(string variable)
        {
            // The leading group needs the start of the line or a character that is neither a word
            // character nor '.', so "gain" matches neither "s.gain" nor "again". Regex.Escape
            // keeps any special characters in the name literal.
            var assignment = new Regex(@"(^|[^\w.])" + Regex.Escape(variable.Trim()) + @"\s*=");
            var varLines = Lines.Where(s => assignment.IsMatch(s)).ToList();
            if (varLines.Count() == 0)
                return null;
            string varLine = varLines.ElementAt(0);
            if (varLines.Count() > 1)
            {
                foreach (var line in varLines)
                {
                    // Example: for "gain", the lines "x=1, gain=2" and "gain = 3" both match. The
                    // first gives "x" (length 1) before '=', and the second gives "gain" (length
                    // 4), so the second line wins.
                    if (line.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries)[0].Trim().Length == variable.Trim().Length)
                    {
                        varLine = line;
                        break;
                    }
                }
            }
            return varLine;
        }

        private static string RemoveMatlabSyntax(string line)
        {
            // FindVariable returns only lines holding '=', so the start lands just past the first
            // '='. For example, "k = 2.5;" yields " 2.5".
            int equalCharIx = line.IndexOf('=') + 1;
            int commaCharIx = line.IndexOf(';');
            if (commaCharIx == -1)
                commaCharIx = line.Length;
            return line.Substring(equalCharIx, commaCharIx - equalCharIx);
        }

        public Vector ReadArray(string variable)
        {
            var varLine = FindVariable(variable);
            if (varLine == null)
                return new Vector(0);
            return Vector.ParseMatlabString(RemoveMatlabSyntax(varLine));
        }

        public void Read(string variable, out string message)
        {
            var varLine = FindVariable(variable);
            if (varLine == null)
            {
                message = null;
                return;
            }
            // Adding 3 skips the characters ={' so the message begins at its own first character.
            int quoteStartIx = varLine.IndexOf("={\'", StringComparison.Ordinal)+3;
            int quoteEndIx = varLine.IndexOf("\'}", StringComparison.Ordinal);
            message = varLine.Substring(quoteStartIx, quoteEndIx- quoteStartIx);
        }

        public double Read(string variable)
        {
            var varLine = FindVariable(variable);
            if (varLine == null)
                return 0;
            // The invariant culture makes '.' the decimal separator whatever the machine locale
            // is. The default number style accepts the spaces left around the value.
            return double.Parse(RemoveMatlabSyntax(varLine), CultureInfo.InvariantCulture);
        }

        public bool Exists(string variable)
        {
            var varLine = FindVariable(variable);
            if (varLine == null)
                return false;
            return true;
        }
    }
}
