/*
 * Reads a MATLAB-style script once and looks up scalar, real-array, complex-array and
 * quoted-string assignments by variable name. The constructor cuts each line at its first '%',
 * trims it, and joins lines ending in '...' into one logical line stored in _lines. Each Read
 * method finds the assignment line with FindVariable, takes the text right of '=' and passes it to
 * a parser. A missing variable yields an empty vector, 0 or a null message rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using MathNet.Numerics.LinearAlgebra;
using JetBrains.Annotations;

namespace CyveZo.Algorithm.Dooku1
{
    [SpecialFolderIOPermission(SecurityAction.Assert, Folder = Environment.SpecialFolder.MyDocuments)]
    public class MatlabScriptReader
    {
        private readonly List<string> _lines;

        public MatlabScriptReader(string fileName)
        {
            {
                _lines = File.ReadAllLines(fileName).ToList();
                var newList = new List<string>();
                _lines.ForEach(s =>
                {
                    // Cuts at the first '%' anywhere on the line, including inside quoted text.
                    var index = s.IndexOf('%');
                    newList.Add(index == -1 ? s.Trim() : s.Substring(0, index).Trim());
                });
                var sb = new StringBuilder();
                _lines.Clear();
                foreach (var s in newList)
                {
                    // A line containing '...' is buffered up to that point with a trailing space,
                    // and the next line without '...' completes it. So 'a = [1 ...' followed by
                    // '2];' becomes 'a = [1 2];'. Buffered text is dropped if the file ends before
                    // such a closing line.
                    int index = s.IndexOf("...", StringComparison.Ordinal);
                    if (index == -1)
                    {
                        sb.Append(s);
                        _lines.Add(sb.ToString());
                        sb.Clear();
                    }
                    else
                    {
                        sb.Append(s.Substring(0, index).Trim());
                        sb.Append(" ");
                    }
                }
            }
        }

        private string FindVariable(string variable)
        {
            // Matches lines that assign the whole name, also inside a logged string line such as
            // "if (...),s.msg={'a'};..."; the exact-length test below only narrows the results when
            // there are several hits.
            var assignment = new Regex(@"(^|[^\w.])" + Regex.Escape(variable.Trim()) + @"\s*=");
            var res = _lines.Where(s => assignment.IsMatch(s));
            // Materializes the matches once, so Any, Count and ElementAt do not run the regex over
            // all lines again.
            var ie = res as IList<string> ?? res.ToList();
            if (!ie.Any())
            {
                return null;
            }
            var singleOrDefault = ie.ElementAt(0);
            if (ie.Count() <= 1)
            {
                return singleOrDefault;
            }


            // For 'gain', the lines 'if (x),gain=3;' and 'gain = 2;' both match. Their names
            // before '=' trim to 'if (x),gain' and 'gain', so only the second passes the length
            // test.
            var select = ie.Select(str => new {str, vars = str.Split(new[] {'='}, StringSplitOptions.RemoveEmptyEntries)});
            // Prefers the line whose name before '=' has the same length as the requested name. If
            // none does, the first hit is kept.
            var where = select.Where(a => a.vars[0].Trim().Length == variable.Trim().Length);
            var strings = where.Select(a => a.str);
            foreach (var s in strings)
            {
                singleOrDefault = s;
                break;
            }

            return singleOrDefault;
        }

        [NotNull]
        private static string RemoveMatlabSyntax(string line)
        {
            int start = line.IndexOf('=') + 1;
            // Starting the search after the last ']' skips the semicolons that separate matrix
            // rows, so 'm = [1 2; 3 4];' gives ' [1 2; 3 4]'. With no ']', the search starts at
            // index 0.
            int end = line.IndexOf(';', line.LastIndexOf(']') + 1);
            if (end == -1) end = line.Length;
            // Returns the text between the first '=' and the first ';' after the last ']'. A line without '=' starts
            // from index 0.
            return line.Substring(start, end - start);
        }

        [ItemNotNull]
        public Vector ReadArray(string variable)
        {
            var line = FindVariable(variable);
            // A missing variable gives a zero-length vector, not null.
            if (line == null) return new Vector(0);
            return Vector.ParseMatlabString(RemoveMatlabSyntax(line));
        }

        public ComplexVector ReadComplexArray(string variable)
        {
            var line = FindVariable(variable);
            if (line == null) return new ComplexVector(0);
            return ComplexVector.ParseMatlabString(RemoveMatlabSyntax(line));
        }

        public void Read(string variable, out string message)
        {
            var line = FindVariable(variable);
            if (line == null)
            {
                message = null;
                return;
            }
            // Takes the text between the first "={'" and the first "'}", so for s.msg={'ok'}; the
            // message is ok. The line must contain both markers in that order.
            int start = line.IndexOf("={'", StringComparison.Ordinal) + 3;
            int end = line.IndexOf("'}", StringComparison.Ordinal);
            message = line.Substring(start, end - start);
        }

        public double Read(string variable)
        {
            var found = FindVariable(variable);
            if (found == null) return 0;
            // The invariant culture makes '.' the decimal separator. Anything other than a plain
            // number after '=' makes double.Parse throw.
            return double.Parse(RemoveMatlabSyntax(found), CultureInfo.InvariantCulture);
        }

        [Pure]
        public bool Exists(string variable)
        {
            return FindVariable(variable) != null;
        }
    }
}
