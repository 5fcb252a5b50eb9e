/*
 * Holds named parameters, one input at Position 0 and any number of outputs, and converts a
 * brace-delimited Mapping string to and from a DataTable with one column per parameter.
 * CreateTable splits the Mapping into one value list per parameter through CreateRowList and
 * ExtractRow, parses each item with its parameter, and turns the lists into table rows.
 * DataTableToString does the reverse for SetMappingFromTable. The Blackboard setter must run
 * before a table is built, because each column's type and default come from the bound property.
 */
namespace CyveZo.Ratatosk.Product.Specialized
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;
	using CyveZo.Ratatosk.NvramLayout;

	/// <summary>
	/// Container of information that the HIT can use to present a specific section of fitting software or guidance
	/// or to provide a uniform way to input data to a third party component within the design information that the Guidance
	/// wants represented in a specific way within the graphical user interface.
	/// </summary>
	[IsDataDriven]
	public class RecipeModelData
	{
		private RecipeModelDataParameter[] parameters;

		[ConfigurationProperty]
		private Guid Id { get; set; }

		[ConfigurationProperty]
		private string Mapping { get; set; }

		[ConfigurationProperty]
		public string Name { get; internal set; }

		[ConfigurationProperty]
		public bool IsForPreset { get; internal set; }

		/// <summary>
		/// Create a data table from this instance without extra processing and correlations.
		/// Use this table to read/write data to this instance.
		/// </summary>
		/// <returns>A table of data</returns>
		public DataTable GetDataTable()
		{
			return this.CreateTable();
		}

		/// <summary>
		/// Accepts a data table built for this model and adopts its data into the internal databinding structure.
		/// </summary>
		/// <param name="table">A filled table of data</param>
		public void SetMappingFromTable(DataTable table)
		{
			// A null table stores "{}"; otherwise the table's columns are serialized in Position
			// order.
			this.Mapping = table == null ? "{}" : this.DataTableToString(table);
		}

		/// <summary>
		/// Gets or sets the underlying parameters of this model.
		/// </summary>
		[ConfigurationProperty]
		public RecipeModelDataParameter[] Parameters
		{
			get
			{
				return this.parameters;
			}

			internal set
			{
				if (value == null)
				{
					throw new ConfigurationException("No parameters for RecipeModelData '{0}' with mapping '{1}'.", this.Name, this.Mapping);
				}

				this.parameters = value;
			}
		}

		internal Blackboard Blackboard
		{
			set
			{
				// Each parameter is looked up by name; the first unknown name throws, leaving
				// parameters checked before it already bound.
				foreach (var p in this.parameters)
				{
					if (value.Properties.Keys.Contains(p.Name))
					{
						p.Property = value.Properties[p.Name];
					}
					else
					{
						throw new BlackboardException("RecipeModelData '{0}' referred to a parameter '{1}' which is unknown.", this.Name, p.Name);
					}
				}
			}
		}

		/// <summary>
		/// Gets the input names of the model parameters.
		/// </summary>
		/// <remarks>The model has one input value</remarks>
		public IEnumerable<string> InputNames
		{
			get
			{
				return this.parameters.Where(p => p.IsInput).Select(p => p.Name);
			}
		}

		/// <summary>
		/// Gets the output names of the model parameters.
		/// </summary>
		/// <remarks>The model has zero or more outputs</remarks>
		public IEnumerable<string> OutputNames
		{
			get
			{
				return this.parameters.Where(p => !p.IsInput).Select(p => p.Name);
			}
		}

		private RecipeModelData()
		{
		}
		internal RecipeModelData(string inputName, IEnumerable<string> outputNames, bool isForPreset)
			: this()
		{
			this.IsForPreset = isForPreset;

			var parmList = new List<RecipeModelDataParameter>();

			// The input name goes first, ahead of the outputs in their given order.
			parmList.Add(new RecipeModelDataParameter { Name = inputName });
			parmList.AddRange(outputNames.Select(v => new RecipeModelDataParameter { Name = v }));

			this.parameters = parmList.ToArray();
		}

		private DataTable CreateTable()
		{
			DataTable retVal = new DataTable();
			// Sorting by Position lines the parameters up with the value lists, which
			// CreateRowList returns in mapping order.
			List<RecipeModelDataParameter> parms = this.parameters.OrderBy(pp => pp.Position).ToList();

			List<List<object>> rowlist = this.CreateRowList(parms);

			// A Mapping of exactly "{{}}" yields no lists and may produce an empty table; any
			// other count mismatch throws.
			if (rowlist.Count != parms.Count && this.Mapping != "{{}}")
			{
				throw new ConfigurationException(
					"Parameter mapping mismatch in RecipeModelData named '{0}'. Mapping uses '{1}' parameters but the number of registered parameters is '{2}'.",
					this.Name,
					rowlist.Count,
					parms.Count);
			}

			// Only array-typed columns accept DBNull; defaults come from the bound blackboard
			// property, so Property must already be set.
			retVal.Columns.AddRange(parms.Select(p => new DataColumn(p.Name, p.Type) { AllowDBNull = p.Type.IsArray, DefaultValue = p.Property.DefaultValue }).ToArray());

			if (rowlist.Count > 0)
			{
				// The row count is the length of the first list; CreateRowList has already made
				// all lists the same length.
				for (int rowIndex = 0; rowIndex < rowlist[0].Count; rowIndex++)
				{
					DataRow row = retVal.NewRow();

					foreach (var p in parms)
					{
						// rowlist is indexed by Position, so the sorted Positions must run 0, 1, 2
						// and so on without gaps.
						row[p.Name] = rowlist[p.Position][rowIndex];
					}

					retVal.Rows.Add(row);
				}
			}

			return retVal;
		}

		private List<List<object>> CreateRowList(List<RecipeModelDataParameter> parms)
		{
			Regex reComma = new Regex(@"\s*,\s*", RegexOptions.Compiled);
			// Strips the outer braces and the whitespace around commas. For example "{{0,
			// 1},{10,20}}" becomes "{0,1},{10,20}", giving the list [0,1] for the Position 0
			// parameter and [10,20] for the next, which CreateTable turns into rows (0,10) and
			// (1,20).
			string mapping = this.Mapping.Remove(this.Mapping.Length - 1, 1).Remove(0, 1).Trim();
			mapping = reComma.Replace(mapping, ",");
			List<List<object>> result = new List<List<object>>();

			// "{}" at this point means the stored Mapping was "{{}}".
			if (parms.Count == 0 || mapping == "{}")
			{
				return result;
			}

			int index = 0;
			ParseResult accumulator;
			// Each pass consumes one braced group and parses it with the parameter at the same
			// index; groups beyond the parameter count are ignored.
			for (accumulator = new ParseResult(null, mapping); !string.IsNullOrEmpty(accumulator.remainingMapping) && index < parms.Count; index++)
			{
				accumulator = this.ExtractRow(accumulator.remainingMapping.Trim());
				var parm = parms[index];

				List<object> row = accumulator.values.Select(item => parm.Parse(item)).ToList();
				result.Add(row);
			}

			List<int> sizes = result.Select(l => l.Count).Distinct().ToList();

			// Lists of different lengths throw, and so does an empty result, since no size is
			// found then.
			if (sizes.Count != 1 && parms.Count > 0)
			{
				throw new ConfigurationException(
					"Error in mapping for '{0}': not all rows had same size. Sizes found were ('{1}').", this.Name, string.Join(", ", sizes.Select(i => i.ToString()).ToArray()));
			}

			return result;
		}

		private ParseResult ExtractRow(string remainingMapping)
		{
			List<string> values = new List<string>();
			// The first character is taken to be the opening brace and is skipped, so counting
			// starts at depth 1.
			int bracecount = 1;
			int index = 1;
			StringBuilder item = new StringBuilder();
			// The loop ends once the group's closing brace brings the depth to 0, leaving index
			// just past that brace.
			while (bracecount != 0 && index < remainingMapping.Length)
			{
				char cur = remainingMapping[index];

				// Braces nested inside the group stay in the item text, so "{{1,2},{3}}" yields
				// the items "{1,2}" and "{3}"; only commas at depth 1 separate items.
				switch (cur)
				{
					case '{':
						++bracecount;

						if (bracecount > 1)
						{
							item.Append(cur);
						}

						break;

					case '}':
						--bracecount;

						if (bracecount > 0)
						{
							item.Append(cur);
						}

						break;

					default:

						if (cur == ',' && bracecount == 1)
						{
							values.Add(item.ToString());
							item.Remove(0, item.Length);
						}
						else
						{
							item.Append(cur);
						}

						break;
				}

				++index;
			}

			string lastitem = item.ToString();
			values.Add(lastitem);

			if (bracecount < 0)
			{
				throw new ConfigurationException("Missing right brace in mapping data.");
			}
			else if (bracecount > 0)
			{
				throw new ConfigurationException("Missing left brace in mapping data.");
			}

			// Returns the text after the comma that must follow the group, or an empty remainder
			// when the group ended the string.
			if (index == remainingMapping.Length)
			{
				return new ParseResult(values, string.Empty);
			}
			else
			{
				if (remainingMapping[index] != ',')
				{
					throw new ConfigurationException("Missing comma in mapping data.");
				}

				return new ParseResult(values, remainingMapping.Substring(index + 1));
			}
		}

		private string DataTableToString(DataTable table)
		{
			// Columns are matched to parameters by index in Position order, so the table must keep
			// the column order CreateTable produced.
			if (table.Columns.Count != this.parameters.Count())
			{
				throw new ArgumentException("Mismatch between number of table columns and parameters. Cannot interpret this table.");
			}

			List<RecipeModelDataParameter> parameterList = this.parameters.OrderBy(pp => pp.Position).ToList();
			string[,] values = new string[table.Columns.Count, table.Rows.Count];

			for (int columnIndex = 0; columnIndex < table.Columns.Count; columnIndex++)
			{
				var property = parameterList[columnIndex].Property;
				Type t = null;

				// For array properties, the runtime type of a "Serializer" property found by
				// reflection is passed to ArrayStringSerializer; if there is none, t stays null.
				if (property.Type.IsArray)
				{
					var serProp = property.GetType().GetProperty("Serializer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

					if (serProp != null)
					{
						var propVal = serProp.GetValue(property, null);
						if (propVal != null)
						{
							t = propVal.GetType();
						}
					}
				}

				for (int rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
				{
					var value = table.Rows[rowIndex][table.Columns[columnIndex]];

					// Null and DBNull cells are written as empty strings.
					if (value == null || value == DBNull.Value)
					{
						values[columnIndex, rowIndex] = string.Empty;
					}
					else
					{
						if (value.GetType().IsArray)
						{
							values[columnIndex, rowIndex] = ArrayStringSerializer.ToString((Array)value, t);
						}
						else
						{
							values[columnIndex, rowIndex] = ValueSerializer.CreateSerializer(value.GetType()).Serialize(value);
						}
					}
				}
			}

			// values is indexed by column first and row second, so each parameter's values are
			// kept together.
			return ArrayStringSerializer<string>.ToString(values);
		}

		/// <summary>
		/// Return type of the <see cref="ExtractRow"/> method
		/// </summary>
		private struct ParseResult
		{
			public readonly List<string> values;
			public readonly string remainingMapping;

			public ParseResult(List<string> values, string remainingMapping)
			{
				this.values = values;
				this.remainingMapping = remainingMapping;
			}
		}
	}
}
