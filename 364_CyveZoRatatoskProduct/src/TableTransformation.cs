using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Presents a table valued function (table based lookup) as a transformation.
    /// </summary>
    public class TableTransformation : BlackboardTransformation
    {
        /// <summary>
        /// The backing table.
        /// </summary>
        public DataTable Table { get; private set; }

        /// <summary>
        /// Both lists keep the caller's order; lookup compares inputs in this order and returns
        /// outputs in this order.
        /// </summary>
        private readonly List<string> inputNames = new List<string>();
        private readonly List<string> outputNames = new List<string>();

        private TableTransformation() :
            base("TableTransformation")
        { }

        private TableTransformation(string name) :
            base(name)
        { }

        /// <summary>Initializes an instance of the <see cref="TableTransformation"/> class.</summary>
        /// <param name="name">Name of the transformation.</param>
        /// <param name="table">Backing table to use for lookups.</param>
        /// <param name="inputs">Enumeration of inputs.</param>
        /// <param name="outputs">Enumeration of outputs.</param>
        /// <exception cref="ArgumentException">If there are less than one input or output, if any parameter is both input and output, 
        /// or if the number of input and output parameters do not match the number of columns in the supplied table.</exception>
        public TableTransformation(string name, DataTable table, IEnumerable<string> inputs, IEnumerable<string> outputs)
            : this(name)
        {
            // The argument checks run before anything is stored, so a null argument leaves no
            // partial state behind.
            if (table == null) { throw new ArgumentNullException("table"); }
            if (inputs == null) { throw new ArgumentNullException("inputs"); }
            if (outputs == null) { throw new ArgumentNullException("outputs"); }

            Table = table;

            // Keep a copy of the two collections for later which input(s) and which output(s).
            inputNames.AddRange(inputs);
            // The sequences are enumerated again below, so a one-shot enumerable would register no
            // inputs or outputs; copying into these lists first keeps the checks working on the
            // copied names.
            outputNames.AddRange(outputs);

            // Add parameters.
            foreach (var input in inputs)
            {
                AddInput(input);
            }

            // Create the transformation outputs.
            foreach (var output in outputs)
            {
                AddOutput(output);
            }

            // Check the table.

            if (inputNames.Count == 0 && table.Columns.Count > 0)
                throw new ArgumentException("Transformation must specify at least one input parameter.");

            // With an empty table, zero inputs and zero outputs pass these checks; with one column
            // and no outputs, the first check still throws because an input must be named.
            if (outputNames.Count == 0 && table.Columns.Count > 1)
                throw new ArgumentException("Transformation must specify at least one output parameter.");

            // Check that the same name is not specified as both input and output.
            var inAndOutput = inputNames.Where(input => outputNames.Contains(input));
            // A duplicate name would also make the column count check below fail, but this gives a
            // clearer message.
            if (inAndOutput.Count() > 0)
                throw new ArgumentException("Parameters cannot be both input and output: " + string.Join(";", inAndOutput.ToArray()));

            // Counting alone lets a name listed twice cover a missing column; the name check below
            // catches columns that neither list names.
            if (table.Columns.Count != inputNames.Count + outputNames.Count) // Only input and output columns are allowed.
                throw new ArgumentException("Table schema does not match lists of inputs/outputs.");

            var extraColumns = from DataColumn col in table.Columns
                               where !inputNames.Contains(col.ColumnName) && !outputNames.Contains(col.ColumnName)
                               select col.ColumnName;
            if (extraColumns.Count() > 0)
                throw new ArgumentException("Table columns do not match input/output names: " + string.Join(";", extraColumns.ToArray()));
        }

        /// <summary>
        /// Returns an empty dictionary for an empty table. Otherwise every input must be present on
        /// the blackboard, or the indexer throws before any row is matched.
        /// </summary>
        protected override Dictionary<string, object> DoInvoke(Blackboard blackboard)
        {
            var outputs = new Dictionary<string, object>();

            // If the table is empty, there is nothing to do.
            if (Table.Rows.Count == 0)
                return outputs;

            // Search for the first row that matches the input values.
            foreach (DataRow row in Table.Rows)
            {
                bool matching = true;
                foreach (string inputName in inputNames)
                {
                    // Matching uses object Equals, so the boxed types must agree. An int 3 in the
                    // table does not match a long 3 on the blackboard, and DBNull never matches a
                    // null value.
                    matching &= row[inputName].Equals(blackboard.Properties[inputName].Value);
                }

                if (matching)
                {
                    // The row is matching. Retrieve values from the output columns and return.
                    foreach (string outputName in outputNames)
                    {
                        // Only the first matching row counts; later duplicate rows are never read.
                        outputs.Add(outputName, row[outputName]);
                    }

                    return outputs;
                }
            }

            // If this point is reached, no matching row could be found. Construct an error message by adding the inputs and the values.
            var e = new StringBuilder();
            e.AppendFormat("Invoking the table based transformation {0} with the input values ", Name);
            // A null input value here would throw NullReferenceException instead of the
            // BlackboardException below.
            var parameters = from input in inputNames
                             select input + "=" + blackboard.Properties[input].Value.ToString();
            e.Append(string.Join(", ", parameters.ToArray()));
            e.AppendFormat(" failed: Combination of input values not found in table.");
            throw new BlackboardException(e.ToString());
        }
    }
}
