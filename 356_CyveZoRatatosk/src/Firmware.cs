using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Represent a firmware based upon ELF files.
    /// </summary>
    public class Firmware
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("Ratatosk.Firmware");

        /// <summary>
        /// File extensions that will be recognised as firmware files.
        /// </summary>
        public static readonly string[] Extensions = new string[] { ".clf", ".xlf", ".strp", ".elf", ".axf", ".x" };

        private System.Version _elfVersion;
        private int _entryPoint = -1;
        private string _path;
        private bool _isLocalVariablesEnabled;
        private FirmwareParser _firmwareParser;
        private Certificate _certificate;
        private string _name;

        private ReadOnlyDictionary<string, VariableSymbol> osVariables;

        private ReadOnlyDictionary<string, VariableSymbol> variables;

        private ReadOnlyDictionary<string, FunctionSymbol> functions;

        private List<MemoryBlock> _codeAndData;

        /// <summary>
        /// The name of this firmware.
        /// </summary>
        [global::CyveZo.Ratatosk.ConfigurationProperty]
        public virtual string Name
        {
            get
            {
                return _name;
            }

            internal set
            {
                // Checking the level first avoids building the message string when tracing is off.
                if (Logger?.IsTraceEnabled == true)
                {
                    Logger.Trace("Firmware.Name: value: " + value);
                }

                if (value == null)
                {
                    throw new ArgumentNullException(paramName: "Name cannot be null");
                }

                _name = value.Trim();
                this.Path = FirmwarePathFinder.ResolvePathName(_name);
            }
        }

        /// <summary>
        /// The version of this firmware.
        /// </summary>
        public virtual System.Version ElfVersion
        {
            get
            {
                if (this._elfVersion != null)
                {
                    return _elfVersion;
                }

                // This reads the field, not the FirmwareParser property, so asking for the version
                // never creates a parser. ProcessorType and Certificate follow the same rule.
                if (this._firmwareParser == null)
                {
                    return null;
                }

                this._elfVersion = this._firmwareParser.ElfVersion;
                return this._elfVersion;
            }

            internal set
            {
                _elfVersion = value;
            }
        }

        /// <summary>
        /// The absolute file path to this firmware.
        /// </summary>
        public virtual string Path
        {
            get
            {
                return this._path;
            }

            internal set
            {
                if (Logger?.IsTraceEnabled == true)
                {
                    // When called from the constructor Name is still null here, so the trace shows
                    // "[]".
                    Logger.Trace($"Firmware.Path {this.ToShortString()}: value: " + value);
                }

                this._path = value;
                _firmwareParser = FirmwareParser.CreateParser(path: _path, isLocalVariablesEnabled: IsLocalVariablesEnabled);
            }
        }

        private ReadOnlyDictionary<string, VariableSymbol> OsVariables
        {
            set
            {
                this.osVariables = value;
                // Clearing the cache makes the next Variables read merge the new OS set.
                variables = null;
            }
        }

        /// <summary>
        /// The variables that are exported by this firmware.
        /// </summary>
        public virtual ReadOnlyDictionary<string, VariableSymbol> Variables
        {
            get
            {
                if (this.variables != null)
                {
                    return variables;
                }

                var list = new List<VariableSymbol>();
                if (this.osVariables != null)
                {
                    // Local symbols are kept only while IsLocalVariablesEnabled is true. Non-local
                    // symbols are always kept.
                    list = new List<VariableSymbol>(this.osVariables.Values.Where(s => !s.IsLocal || (s.IsLocal && this.IsLocalVariablesEnabled)));
                }

                list.AddRangeWithCheck(this.FirmwareParser.Variables.Where(s => !s.IsLocal || (s.IsLocal && this.IsLocalVariablesEnabled)));
                // Distinct keeps the first item of each equal group. OS variables are added first,
                // so an OS entry wins over a parser entry that VariableSymbolComparer treats as
                // equal.
                IEnumerable<VariableSymbol> itemList = list.Distinct(new VariableSymbolComparer());
                variables = new ReadOnlyDictionary<string, VariableSymbol>(itemList, n => n.Name);
                return variables;
            }

            internal set
            {
                variables = value;
            }
        }

        /// <summary>
        /// The functions that are exported by this firmware.
        /// </summary>
        public virtual ReadOnlyDictionary<string, FunctionSymbol> Functions
        {
            get
            {
                if (this.functions != null)
                {
                    return functions;
                }

                // Functions never include local symbols, whatever IsLocalVariablesEnabled says.
                IEnumerable<FunctionSymbol> itemList = this.FirmwareParser.Functions.Where(s => !s.IsLocal);
                functions = new ReadOnlyDictionary<string, FunctionSymbol>(itemList, n => n.Name);
                return functions;
            }

            internal set
            {
                functions = value;
            }
        }

        internal virtual ReadOnlyCollection<CodeSegment> CodeSegments
        {
            get
            {
                // A new read-only wrapper over the parser's list is made on every call.
                return new ReadOnlyCollection<CodeSegment>(list: FirmwareParser.CodeSegments);
            }
        }

        /// <summary>
        /// Identifier for the processor used when compiling the firmware.
        /// </summary>
        public virtual ProcessorType ProcessorType
        {
            get
            {
                if (this._firmwareParser == null)
                {
                    return ProcessorType.Unknown;
                }

                // Any machine name not listed here maps to Unknown.
                switch (this._firmwareParser.MachineName)
                {
                    case "C4":
                        return ProcessorType.C4;
                    case "C5":
                        return ProcessorType.C5;
                    case "Arm":
                        return ProcessorType.Arm;

                    case "C6":
                        return ProcessorType.C6;
                    case "C7":
                        return ProcessorType.C7;

                    default:
                        return ProcessorType.Unknown;
                }
            }
        }

        /// <summary>
        /// The start address of this firmware. May be -1 (undefined) in the case where there there is no <code>_start</code> function in the firmware.
        /// </summary>
        public virtual int EntryPoint
        {
            get
            {
                // -1 marks "not yet read". If the parser itself reports -1, the value is fetched
                // again on every access.
                if (this._entryPoint != -1)
                {
                    return this._entryPoint;
                }

                this._entryPoint = this.FirmwareParser.EntryPoint;
                return _entryPoint;
            }

            internal set
            {
                this._entryPoint = value;
            }
        }

        /// <summary>
        /// The guid to this firmware.
        /// </summary>
        [global::CyveZo.Ratatosk.ConfigurationProperty]
        public Guid Id { get; internal set; }

        /// <summary>
        /// Indicates whether local (or "hidden") variables should be available for reads and writes.
        /// </summary>
        /// <remarks>
        /// The definition of local variables depends on the underlying compiler, so the actual identification may vary.
        /// In general, any variable that cannot be statically determined to be shared between .c files will be determined to be local.
        /// </remarks>
        public virtual bool IsLocalVariablesEnabled
        {
            get
            {
                return _isLocalVariablesEnabled;
            }

            set
            {
                // Leaving early when the value is unchanged keeps the cached dictionaries.
                if (value == this._isLocalVariablesEnabled)
                {
                    return;
                }

                // Clearing both caches makes the next read filter again with the new flag.
                functions = null;
                variables = null;

                _isLocalVariablesEnabled = value;
                if (this._path != null)
                {
                    this._firmwareParser = FirmwareParser.CreateParser(path: this._path, isLocalVariablesEnabled: value);
                }
            }
        }

        private FirmwareParser FirmwareParser
        {
            get
            {
                // Creates the parser on first use from Path and the current local-variable flag.
                // Variables, Functions, EntryPoint and CodeSegments all go through here.
                return _firmwareParser ?? (_firmwareParser = FirmwareParser.CreateParser(path: this.Path, isLocalVariablesEnabled: this.IsLocalVariablesEnabled));
            }

            set
            {
                this._firmwareParser = value;
            }
        }

        /// <summary>
        /// Plaintext only firmwares don't carry a cert.
        /// </summary>
        public virtual Certificate Certificate
        {
            get
            {
                if (this._certificate != null)
                {
                    return this._certificate;
                }

                // Only the exact ClfParser type carries a certificate, so derived parser types
                // also give null. A null result is not cached.
                if (this._firmwareParser == null || this._firmwareParser.GetType() != typeof(ClfParser))
                {
                    return null;
                }

                this._certificate = ((ClfParser)this._firmwareParser).Certificate;
                return this._certificate;
            }

            internal set
            {
                this._certificate = value;
            }
        }

        /// <summary>
        /// Passing true makes any use of this member a compile error, not just a warning.
        /// </summary>
        [Obsolete("Do not use Version any more", true)]
        public System.Version Version { get; } = new System.Version(0, 0);

        internal Firmware()
        {
        }

        /// <summary>
        /// Initializes a new Firmware instance.
        /// </summary>
        /// <param name="elfFile">The .elf file representing this firmware.</param>
        public Firmware(string elfFile)
            : this(elfFile, enableLocalVariables: false)
        {
        }

        /// <summary>
        /// Initializes a new Firmware instance.
        /// </summary>
        /// <param name="elfFile">The .elf file representing this firmware.</param>
        /// <param name="enableLocalVariables">Whether the ELF file should be parsed for local (or hidden) variable references.</param>
        public Firmware(string elfFile, bool enableLocalVariables)
            : this()
        {
            elfFile = elfFile?.Trim();
            if (string.IsNullOrEmpty(elfFile))
            {
                throw new ArgumentException(paramName: nameof(elfFile), message: Properties.Resources.NonEmptyStringRequired);
            }

            // Set the flag before Path, because the Path setter builds the parser with the current
            // IsLocalVariablesEnabled value.
            this.IsLocalVariablesEnabled = enableLocalVariables;
            this.Path = elfFile;
            // Assigned to the field rather than through Name, since the Name setter would resolve
            // and replace Path again through FirmwarePathFinder.
            this._name = System.IO.Path.GetFileNameWithoutExtension(path: this._path);
        }

        /// <summary>
        /// Write all ELF file sections to channel.
        /// </summary>
        /// <param name="channel">The channel to use for the write operation.</param>
        public virtual void Write(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(paramName: nameof(channel));
            }

            // Segments are written one after another in the parser's order, and no segment is
            // skipped.
            foreach (CodeSegment segment in this.CodeSegments)
            {
                int wordSize = segment.MemorySpace.WordSize;
                // The word size picks the element type of the array that Data must hold. For
                // example, a 3-byte word space is carried in int[] and a 6-byte one in long[]. If
                // Data is not that array type, the cast throws InvalidCastException.
                switch (wordSize)
                {
                    case 1:
                        channel.Write(segment.MemorySpace.Name, segment.StartAddress, (byte[])segment.Data);
                        break;
                    case 2:
                        channel.Write(segment.MemorySpace.Name, segment.StartAddress, (short[])segment.Data);
                        break;
                    case 3:
                    case 4:
                        channel.Write(segment.MemorySpace.Name, segment.StartAddress, (int[])segment.Data);
                        break;
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                        channel.Write(segment.MemorySpace.Name, segment.StartAddress, (long[])segment.Data);
                        break;
                    default:
                        // Segments earlier in the list have already been written when this throws.
                        throw new NotSupportedException(message: "Unsupported word size: " + segment.MemorySpace.WordSize);
                }
            }
        }

        /// <summary>
        /// Gets all <see cref="MemoryBlock"/>s from this firmware.
        /// </summary>
        /// <returns>Returns a collection, that cannot be modified, of <see cref="MemoryBlock"/>s.</returns>
        public IEnumerable<MemoryBlock> GetCodeAndData()
        {
            // After the first call the same list is returned. It keeps one block per code segment,
            // in segment order.
            if (_codeAndData != null)
            {
                return _codeAndData;
            }

            this._codeAndData = new List<MemoryBlock>();
            foreach (CodeSegment segment in this.CodeSegments)
            {
                _codeAndData.Add(MemoryBlock.CreateFromData(
                    memorySpace: segment.MemorySpace,
                    address: segment.StartAddress,
                    array: segment.Data));
            }

            return _codeAndData;
        }

        public static void ClearCache()
        {
        }

        [DebuggerNonUserCode]
        public override string ToString()
        {
            // A null name gives "{  }".
            return "{ " + (this.Name ?? string.Empty) + " }";
        }

        internal string ToShortString()
        {
            return "[" + (this.Name ?? string.Empty) + "]";
        }
    }
}
