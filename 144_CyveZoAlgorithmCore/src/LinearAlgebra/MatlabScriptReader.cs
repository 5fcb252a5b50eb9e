/*
 * Reads variables back out of a MATLAB-style script made of assignments. Both constructors load
 * every line, then AnalyzeMatlabFile rewrites the lines in place: it cuts off '%' comments and
 * joins lines continued with '...' into one statement. Each Read method then finds one assignment
 * line through FindVariable and passes the text right of the '=' to MathNet's MATLAB string
 * parsers or to double.Parse. A variable that is not found gives an empty result, 0.0 or a null
 * message rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Permissions;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Core.LinearAlgebra
{
    /// <summary>
    /// Asserts the file permission that SpecialFolderIoPermissionAttribute creates for the
    /// documents folder.
    /// </summary>
    [SpecialFolderIoPermission(SecurityAction.Assert, Folder = Environment.SpecialFolder.MyDocuments)]
    public class MatlabScriptReader
    {
        private readonly List<string> _lines;

        public MatlabScriptReader(Stream stream)
        {
            using (var sr = new StreamReader(stream))
            {
                var buf = sr.ReadToEnd();
                // Blank lines are dropped here; the file constructor keeps them as empty entries.
                _lines = buf.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            AnalyzeMatlabFile();
        }

        public MatlabScriptReader(string fileName)
        {
            _lines = File.ReadAllLines(fileName).ToList();
            AnalyzeMatlabFile();
        }

        private void AnalyzeMatlabFile()
        {
            var oldLines = new List<string>();
            _lines.ForEach(s =>
                {
                    // Everything from the first '%' on is dropped, even inside quotes, so "x = 5;
                    // % gain" becomes "x = 5;".
                    var colonIndex = s.IndexOf('%');
                    oldLines.Add(colonIndex == -1 ? s.Trim() : s.Substring(0, colonIndex).Trim());
                });

            var conLine = new System.Text.StringBuilder();

            _lines.Clear();
            foreach (var l in oldLines)
            {
                // A line containing "..." adds its text before the marker, plus a space, to the
                // buffer. The next line without the marker completes the statement, so "a = [1 2
                // ..." and "3 4];" become "a = [1 2 3 4];".
                var continueIndex = l.IndexOf("...", StringComparison.Ordinal);
               if (continueIndex == -1)
               {
                   conLine.Append(l);
                   _lines.Add(conLine.ToString());
                   conLine.Clear();
               }
               else
               {
                   conLine.Append(l.Substring(0, continueIndex).Trim());
                   conLine.Append(' ');
               }
            }

        }

        /// <summary>
        /// Matches any line that assigns the whole name, also inside a logged string line such as
        /// "if (...),s.msg={'a'};...". If several lines match, the first whose left side of '=' has
        /// the name's length is taken, otherwise the first match. Looking up "g" in "gain = 3;"
        /// alone finds nothing. Returns null when nothing matches.
        /// </summary>
        private string FindVariable(string variable)
        {
            var assignment = new Regex(@"(^|[^\w.])" + Regex.Escape(variable.Trim()) + @"\s*=");
            var lines = from s in _lines where assignment.IsMatch(s) select s;
            // The matches are built once, so the Any, ElementAt and length query below do not run
            // the regex again.
            var linesList = lines as IList<string> ?? lines.ToList();

            #region Get all lines where the expression/variable is in the start

            var query = from str in linesList
                let vars = str.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries)
                where vars[0].Trim().Length == variable.Trim().Length
                select str;

            #endregion

            if (!linesList.Any())
            {
                return null;
            }

            var result = linesList.ElementAt(0);

            // A single match is returned without the length test; the lazy query only runs when
            // several lines match.
            if (linesList.Count <= 1)
            {
                return result;
            }

            foreach (var item in query)
            {
                result = item;
                break;
            }

            return result;
        }

        /// <summary>
        /// Returns the text between the first '=' and the first ';' after the last ']', or the end
        /// of the line. "a = [1;2];" gives " [1;2]".
        /// </summary>
        private static string RemoveMatlabSyntax(string line)
        {
            var startIndex = line.IndexOf('=') + 1;
            // Searching for ';' only after the last ']' skips the row separators inside brackets.
            // With no ']' the search starts at 0, and "b = 2.5;" gives " 2.5".
            var stopIndex = line.IndexOf(';', line.LastIndexOf(']') + 1);
            if (stopIndex == -1)
            {
                stopIndex = line.Length;
            }
            return line.Substring(startIndex, stopIndex - startIndex);
        }

        /// <summary>
        /// A matrix as the writer writes it, "name=[1 2;3 4];": its rows run to the closing
        /// bracket. A missing variable gives an empty matrix.
        /// </summary>
        public Matrix ReadMatrix(string variable)
        {
            var line = FindVariable(variable);
            if (line == null)
            {
                return new Matrix();
            }
            var startIndex = line.IndexOf('=') + 1;
            // Takes the text from just after the first '=' through the last ']', so "m=[1 2;3 4];"
            // gives "[1 2;3 4]".
            return Matrix.ParseMatlabString(line.Substring(startIndex, line.LastIndexOf(']') + 1 - startIndex));
        }

        public Vector ReadArray(string variable)
        {
            var line = FindVariable(variable);
            return line == null ? new Vector(0) : Vector.ParseMatlabString(RemoveMatlabSyntax(line));
        }

        public ComplexVector ReadComplexArray(string variable)
        {
            var line = FindVariable(variable);
            return line == null ? new ComplexVector(0) : ComplexVector.ParseMatlabString(RemoveMatlabSyntax(line));
        }

        public void Read(string variable, out string message)
        {
            var line = FindVariable(variable);
            if (line == null)
            {
                message = null;
                return;
            }
            // The message sits between "={'" and the next "'}", so "s.msg={'done'};" gives "done".
            var startIndex = line.IndexOf("={'", StringComparison.Ordinal) + 3;
            var stopIndex = line.IndexOf("'}", StringComparison.Ordinal);
            message = line.Substring(startIndex, stopIndex - startIndex);
        }

        public double Read(string variable)
        {
            var line = FindVariable(variable);
            // double.Parse accepts the spaces that RemoveMatlabSyntax leaves around the number.
            return line == null ? 0.0 : double.Parse(RemoveMatlabSyntax(line), CultureInfo.InvariantCulture);
        }

        public bool Exists(string variable)
        {
            return FindVariable(variable) != null;
        }
    }
}
