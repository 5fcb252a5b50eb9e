/*
 * Rebuilds firmware data from the stripped XML that StripConverter writes. The constructors load
 * the XML from a file, a stream or an element and call Parse, which fills the entry point,
 * version, machine name, symbol lists and code segments. The overridden properties then return
 * those values. Only the parameterless constructor sets Extensions, and it parses nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace CyveZo.Ratatosk
{
    internal class StripParser : FirmwareParser
    {
        private Version _elfVersion;

        private int _entryPoint;

        /// <summary>
        /// Empty until Parse wraps the real lists, so Variables and Functions are never null;
        /// CodeSegments stays null until Parse runs.
        /// </summary>
        private ReadOnlyCollection<VariableSymbol> _readonlyVariables =
            new ReadOnlyCollection<VariableSymbol>(Array.Empty<VariableSymbol>());

        private ReadOnlyCollection<FunctionSymbol> _readonlyFunctions =
            new ReadOnlyCollection<FunctionSymbol>(Array.Empty<FunctionSymbol>());

        /// <summary>
        /// Used when the file carries no ProcessorType attribute.
        /// </summary>
        private string _machineName = "C4";

        private List<VariableSymbol> _variables;
        private List<FunctionSymbol> _functions;
        private List<CodeSegment> _codeSegments;

        public override Version ElfVersion
        {
            get { return this._elfVersion; }
        }

        public override ReadOnlyCollection<FunctionSymbol> Functions
        {
            get { return this._readonlyFunctions; }
        }

        public override ReadOnlyCollection<VariableSymbol> Variables
        {
            get { return this._readonlyVariables; }
        }

        public override List<CodeSegment> CodeSegments
        {
            get { return this._codeSegments; }
        }

        public override int EntryPoint
        {
            get
            {
                return this._entryPoint;
            }
        }

        public override string MachineName
        {
            get
            {
                return _machineName;
            }
        }

        /// <summary>
        /// Builds a parser that only reports its .strp extension; every parsed field keeps its
        /// default.
        /// </summary>
        internal StripParser()
        {
            Extensions = new string[] { ".strp" };
        }

        internal StripParser(string stripFile)
        {
            XElement xmlData = XElement.Load(stripFile);
            this.Parse(xmlData);
        }

        internal StripParser(System.IO.Stream stream)
        {
            XElement xmlData = XElement.Load(stream);
            this.Parse(xmlData);
        }

        internal StripParser(XElement xmlData)
        {
            this.Parse(xmlData);
        }

        protected void Parse(XElement xmlData)
        {
            // EntryPoint and ElfVersion are required: a missing attribute makes Attribute return
            // null, and .Value then throws. Substring(2) drops the 0x prefix, so 0x00a3f gives
            // 0xA3F.
            this._entryPoint = int.Parse(xmlData.Attribute("EntryPoint").Value.Substring(2),
                    NumberStyles.AllowHexSpecifier);

            this._elfVersion = new Version(xmlData.Attribute("ElfVersion").Value);

            var val = xmlData.Attribute("ProcessorType");
            if (val != null)
            {
                // Older stripped files do not contain this field.
                var processorType = (ProcessorType)Enum.Parse(typeof(ProcessorType), val.Value);
                // Enum.Parse has already thrown an ArgumentException for a name outside
                // ProcessorType. A defined value without a case here raises a FirmwareException.
                switch (processorType)
                {
                    case ProcessorType.C3:
                        this._machineName = "C3";
                        break;
                    case ProcessorType.C4:
                        this._machineName = "C4";
                        break;
                    case ProcessorType.C5:
                        this._machineName = "C5";
                        break;
                    case ProcessorType.C6:
                        this._machineName = "C6";
                        break;
                    case ProcessorType.C7:
                        this._machineName = "C7";
                        break;
                    case ProcessorType.Arm:
                        this._machineName = "Arm";
                        break;
                    default:
                        throw new FirmwareException("The processor type is not handled: {0}", processorType);
                }
            }

            var fss = FunctionSymbol.DeSerialize(xmlData.Descendants("FSS"));
            // Variables are resolved against every block except those in the Pram space, while
            // code segments are built from all blocks, Pram included.
            var mbs = MemoryBlock.DeSerialize(xmlData.Element("MemoryBlocks")).ToList();
            var mbs2 = mbs.Where(n =>
                                 {
                                     return n.MemorySpace.Name != "Pram";
                                 });
            var vss = VariableSymbol.DeSerialize(xmlData.Descendants("VSS"), mbs2);

            this._functions = fss.ToList();
            this._variables = vss.ToList();
            // The read-only collections wrap the lists rather than copying them.
            this._readonlyVariables = new ReadOnlyCollection<VariableSymbol>(this._variables);
            this._readonlyFunctions = new ReadOnlyCollection<FunctionSymbol>(this._functions);
            this._codeSegments = mbs.Select(m => new CodeSegment(m)).ToList();
        }
    }
}
