/*
 * Merges several firmware images into one Firmware view. The constructor sorts the parts by name,
 * unions their variable and function symbols, and concatenates their code segments. It then
 * requires an appMain function and a single shared processor type. Symbol conflicts raise
 * DuplicateSymbolException. Name and Path are the parts' values joined with ";". Properties with
 * no combined meaning throw whether read or set. Write sends each part to the channel in sorted
 * order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Ratatosk
{
	public class CompositeFirmware : Firmware
	{
		private readonly string _name;
		private readonly string _path;
		private readonly ICollection<Firmware> _firmwares;
		private readonly ReadOnlyDictionary<string, VariableSymbol> _variables;
		private readonly ReadOnlyDictionary<string, FunctionSymbol> _functions;
		private readonly ReadOnlyCollection<CodeSegment> _codeSegments;
		private readonly ProcessorType _processorType;
		private readonly int _entryPoint;

		internal const string EntryPointFunctionName = "appMain";

		public override string Name
		{
			get
			{
				return _name;
			}

			internal set
			{
				throw new System.InvalidOperationException("Setting Name is not allowed on CompositeFirmware");
			}
		}

		public override string Path
		{
			get
			{
				return _path;
			}

			internal set
			{
				throw new System.InvalidOperationException("Setting Path is not allowed on CompositeFirmware");
			}
		}

		public override System.Version ElfVersion
		{
			get
			{
				throw new System.NotSupportedException("ElfVersion is not supported on CompositeFirmware");
			}

			internal set
			{
				throw new System.InvalidOperationException("Setting ElfVersion is not allowed on CompositeFirmware");
			}
		}

		public IEnumerable<Firmware> Firmwares => _firmwares;

		public Firmware EntryPointFirmware { get; }

		public override ReadOnlyDictionary<string, VariableSymbol> Variables => _variables;

		public override ReadOnlyDictionary<string, FunctionSymbol> Functions => _functions;

		internal override ReadOnlyCollection<CodeSegment> CodeSegments => _codeSegments;

		public override ProcessorType ProcessorType => _processorType;

		public override int EntryPoint => _entryPoint;

		public override bool IsLocalVariablesEnabled
		{
			get
			{
				throw new System.NotSupportedException("IsLocalVariablesEnabled is not supported on CompositeFirmware");
			}

			set
			{
				throw new System.InvalidOperationException("Setting IsLocalVariablesEnabled is not supported on CompositeFirmware");
			}
		}

		public override Certificate Certificate
		{
			get
			{
				throw new System.NotSupportedException("Certificate is not supported on CompositeFirmware");
			}

			internal set
			{
				throw new System.InvalidOperationException("Setting Certificate is not supported on CompositeFirmware");
			}
		}

		public CompositeFirmware(IEnumerable<Firmware> firmwares)
		{
			// Sorting by name fixes one order for everything that follows: Name, Path, which
			// symbol wins among duplicates, which part is the entry-point firmware, and the Write
			// order.
			_firmwares = firmwares.OrderBy(f => f.Name).ToList();
			_variables = CombineVariableSymbols();
			_functions = CombineFunctionSymbols();
			_codeSegments = CombineCodeSegments();
			// Get the entry point and ensure at least one of the firmwares in this
			// composite contains the definition of the entry-point function appMain.
			if (_functions.Keys.All(f => f != EntryPointFunctionName))
			{
				// An empty firmware list also ends here, because it yields no functions. It never
				// reaches the processor-type check.
				throw new MissingFirmwareEntryPointException("None of firmwares for the CompositeFirmware specified the entry point function appMain.");
			}
			// Picks the first part, in name order, that defines appMain. If several parts define
			// it, CombineFunctionSymbols has already required their addresses to agree.
			EntryPointFirmware = _firmwares.FirstOrDefault(f => f.Functions.ContainsKey(EntryPointFunctionName));
			_entryPoint = _functions[EntryPointFunctionName].Address;
			// For parts named "b" and "a", this yields "a;b".
			_name = string.Join(";", _firmwares.Select(f => f.Name));
			_path = string.Join(";", _firmwares.Select(f => f.Path));
			var processorTypes = _firmwares.Select(f => f.ProcessorType).Distinct().ToList();
			// Both zero distinct types and several distinct types fail here; only exactly one is
			// accepted.
			if (processorTypes.Count != 1)
			{
				throw new System.InvalidOperationException("All firmwares must have the same processor type");
			}
			_processorType = processorTypes.Single();
		}

		private ReadOnlyDictionary<string, VariableSymbol> CombineVariableSymbols()
		{
			// Groups every variable from all parts by name. A name that appears in only one part
			// forms a group of one.
			var allDuplicateVariables = _firmwares
				.SelectMany(f => f.Variables.Values)
				.GroupBy(v => v.Name)
				.ToList();

			// Require that all duplicate variables really refer to the same memory
			foreach (var variableGrp in allDuplicateVariables.Where(v => v.Count() > 1))
			{
				var firstVar = variableGrp.First();
				// A duplicate is allowed only when address, word count and word size all match, as
				// with the same shared variable present in two images.
				if (!variableGrp.All(x => x.Address == firstVar.Address && x.WordCount == firstVar.WordCount && x.WordSize == firstVar.WordSize))
				{
					throw new DuplicateSymbolException($"Duplicate variable symbols are not permitted. Found multiple instances of {firstVar.Name} with differing address/word count/word size");
				}
			}
			
			
			// Each name keeps the instance from the first part in name order.
			var allVariables = allDuplicateVariables
				.ToDictionary(k => k.Key, v => v.First());
			return new ReadOnlyDictionary<string, VariableSymbol>(allVariables);
		}

		private ReadOnlyDictionary<string, FunctionSymbol> CombineFunctionSymbols()
		{
			var allDuplicateFunctionSymbols = _firmwares
				.SelectMany(f => f.Functions.Values)
				.GroupBy(v => v.Name)
				.ToList();

			// Require that all duplicate functions really refer to the same address
			foreach (var functionGrp in allDuplicateFunctionSymbols.Where(v => v.Count() > 1))
			{
				var firstFunc = functionGrp.First();
				// Functions are compared by address only.
				if (functionGrp.Any(x => x.Address != firstFunc.Address))
				{
					throw new DuplicateSymbolException($"Duplicate function symbols are not permitted. Found multiple instance of {firstFunc.Name} with differing addresses.");
				}
			}

			var allFunctions = allDuplicateFunctionSymbols
				.ToDictionary(k => k.Key, v => v.First());
			return new ReadOnlyDictionary<string, FunctionSymbol>(allFunctions);
		}
	
		private ReadOnlyCollection<CodeSegment> CombineCodeSegments()
		{
			// Concatenates segments in part order. The segments are the parts' own objects, not
			// copies.
			var allCodeSegments = _firmwares
				.SelectMany(f => f.CodeSegments).ToList();
			return new ReadOnlyCollection<CodeSegment>(allCodeSegments);
		}

		public override void Write(Channel channel)
		{
			foreach (var fw in _firmwares)
			{
				fw.Write(channel);
			}
		}
	}
}
