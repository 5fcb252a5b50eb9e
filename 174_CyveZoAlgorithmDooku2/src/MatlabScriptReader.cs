using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Finder variabel i Matlab filen
    /// </summary>
    // Hvis det ønskes at læse variabler og kommentarer samlet bør kommentarer læses ind med den
    // samme algoritme, som bruges til læsning af variabler
    [SpecialFolderIOPermission(SecurityAction.Assert, Folder = Environment.SpecialFolder.MyDocuments)]
    public class MatlabScriptReader
    {
        private readonly List<string> _lines;

        /// <summary>
        /// Constructs a MATLAB Script reader, which is used to parse a MATLAB *.m script
        /// and return the variables defined in the script
        /// </summary>
        /// <param name="stream">Stream containing script</param>
        public MatlabScriptReader(Stream stream)
        {
            // Disposing the reader also disposes the caller's stream, so the stream cannot be
            // reused after construction.
            using (var sr = new StreamReader(stream))
            {
                string fileContent = sr.ReadToEnd();
                // Blank lines are dropped here but kept by the file-name constructor;
                // AnalyzeMatlabFile handles both because empty lines simply flush an empty
                // command.
                _lines = fileContent.Split(new[] {"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            AnalyzeMatlabFile();
        }


        public MatlabScriptReader(string fileName)
        {
            _lines = File.ReadAllLines(fileName).ToList();
            AnalyzeMatlabFile();            
        }


        #region Søgemetode

        /// <summary>
        /// Strips everything from the first '%' and joins lines continued with "..." into one
        /// command, so each entry in _lines is one full MATLAB statement.
        /// </summary>
        private void AnalyzeMatlabFile()
        {
            var newList = new List<string>();
            // Behold den rå streng uden beskrivelse
            _lines.ForEach(s =>
            {
                // A '%' inside a quoted string is also treated as a comment start and cuts the
                // line there.
                int commentString = s.IndexOf('%');
                newList.Add(commentString == -1 ? s.Trim() : s.Substring(0, commentString).Trim());
            });

            var command = new StringBuilder();
            _lines.Clear();

            foreach (var s in newList)
            {
                int indexOfTripleDot = s.IndexOf("...", StringComparison.Ordinal);
                if (indexOfTripleDot == -1)
                {
                    command.Append(s);
                    _lines.Add(command.ToString());
                    command.Clear();
                } else
                {
                    // The text before "..." is kept and a space is appended, so "a = [1 2 ..."
                    // followed by "3];" becomes "a = [1 2 3];".
                    command.Append(s.Substring(0, indexOfTripleDot).Trim());
                    command.Append(" ");
                }
            }
        }

        /// <summary>
        /// Returns the first line that assigns the whole name, also inside a logged string line
        /// such as "if (...),s.msg={'a'};...", so "gain" never matches a line that only defines
        /// "gainMax".
        /// </summary>
        private string FindVariable(string variable)
        {
            var assignment = new Regex(@"(^|[^\w.])" + Regex.Escape(variable.Trim()) + @"\s*=");
            var variableExpr = _lines.Where(s => assignment.IsMatch(s));

            IList<string> variables = variableExpr as IList<string> ?? variableExpr.ToList();

            if (!variables.Any())
            {
                return null;
            }

            string result = variables.ElementAt(0);
            if (variables.Count() <= 1)
            {
                return result;
            }

            var variableStrings = variables.Select(str => new { str, vars = str.Split(new[] {'='}, StringSplitOptions.RemoveEmptyEntries) });
            // A line that starts with '=' would leave vars[0] as the right-hand side, so only the
            // length of the first '='-separated piece is compared.
            string variableString = variableStrings.Where(a => a.vars[0].Trim().Length == variable.Trim().Length).Select(a => a.str).FirstOrDefault();

            if (variableString != null)
            {
                result = variableString;
            }

            return result;            
        }

        /// <summary>
        /// Returnerer teksten efter = til ;
        /// </summary>
        private static string RemoveMatlabSyntax(string line)
        {                                       
            // With no '=', IndexOf returns -1 and firstIndex becomes 0, so the whole line up to the
            // first ';' after the last ']' is returned.
            var firstIndex = line.IndexOf('=') + 1;
            var lastIndex = line.IndexOf(';', line.LastIndexOf(']') + 1);
            if (lastIndex == -1)
            {
                lastIndex = line.Length;
            }

            return line.Substring(firstIndex, lastIndex - firstIndex);
        }

        #endregion

        #region API

        public Vector ReadArray(string variable)
        {
            string line = FindVariable(variable);
            if (line == null)
            {
                // A missing variable gives an empty vector rather than an error; callers cannot
                // tell missing from empty.
                return new Vector(0);
            }

            return Vector.ParseMatlabString(RemoveMatlabSyntax(line));
        }

        public ComplexVector ReadComplexArray(string variable)
        {
            string line = FindVariable(variable);
            if (line == null)
            {
                return new ComplexVector(0);
            }

            return ComplexVector.ParseMatlabString(RemoveMatlabSyntax(line));
        }


        public void Read(string variable, out string message)
        {
            string line = FindVariable(variable);
            if (line == null)
            {
                message = null;
                return;
            }

            // Expects the form name={'text'}; the text between the first "={'" and the first "'}"
            // is returned.
            int firsIndex = line.IndexOf("={'", StringComparison.Ordinal) + 3;
            int lastIndex = line.IndexOf("'}", StringComparison.Ordinal);

            message = line.Substring(firsIndex, lastIndex - firsIndex);
        }

        /// <summary>
        /// Finder en variabel i Matlab scriptet
        /// </summary>
        /// <param name="variable">Variabel navn uden '='</param>
        /// <returns>Værdien af variablen</returns>
        public double Read (string variable)
        {
            string line = FindVariable(variable);
            if (line == null)
            {
                // A missing variable reads as 0, indistinguishable from a variable set to 0; use
                // Exists to tell them apart.
                return 0;
            }

            return double.Parse(RemoveMatlabSyntax(line), CultureInfo.InvariantCulture);
        }

        #endregion

        /// <summary>
        /// Determines whether this signal exists in the MATLAB code, otherwise return false
        /// </summary>
        public bool Exists(string variable)
        {
            return FindVariable(variable)!=null;
        }
    }
}
