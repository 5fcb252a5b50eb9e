/*
 * Holds what the listing and map parsers extract from a firmware build and answers lookups against
 * it. Load runs AsmParser on the .as file and MapParser on the .map file, and both fill the tables
 * through the internal Add methods. Afterwards GetAddressInfo, GetFunctionInfo and the call and
 * function tables map a code address to its function, source line and stack frame size, as
 * DspStackParser uses them. Address info is split into two tables: the parsed file chooses which
 * one is filled, and the thread id chooses which one is read.
 */
using System.Collections.Generic;
using System.Text;

namespace CyveZo.OperatingSystem.Dooku3.Controls.Diagnostic {
    public class FirmwareInfo {
        /// <summary>
        /// Keyed by instruction address. calls maps a call instruction to its target, with 0 for an
        /// indirect call. functionAddresses and functionNames hold the same FunctionInfo objects,
        /// by start address and by name.
        /// </summary>
        public Dictionary<uint, string> returnAddresses = new Dictionary<uint, string>();
        public Dictionary<uint, uint> calls = new Dictionary<uint, uint>();
        public Dictionary<uint, FunctionInfo> functionAddresses = new Dictionary<uint, FunctionInfo>();
        public Dictionary<string, FunctionInfo> functionNames = new Dictionary<string, FunctionInfo>();

        private Dictionary<uint, AddressInfo> OsAddressInfo = new Dictionary<uint, AddressInfo>();
        private Dictionary<uint, AddressInfo> AlgoAddressInfo = new Dictionary<uint, AddressInfo>();

        public List<string> OsStateMachines = new List<string>();
        public List<string> AlgoStateMachines = new List<string>();

        public List<string> InterruptFunctions = new List<string>();
        public List<string> BlockingInterruptFunctions = new List<string>();

        public uint ExpectedOsCodeSlotCrc;

        /// <summary>
        /// asm and map are set only in Load, so these properties need Load to have run first.
        /// </summary>
        public string ParserInfo => asm.Info + map.Info;
        public string ParserErrors => asm.Errors + map.Errors;
        public string WarningsAndErrors => asm.WarningsAndErrors + map.WarningsAndErrors;
        public class FunctionInfo {
            public FunctionInfo(string name, int stackFrameSize, uint startAddress, uint endAddress) {
                this.name = name;
                this.stackFrameSize = stackFrameSize;
                this.startAddress = startAddress;
                this.endAddress = endAddress;
            }

            public string name { get; set; }
            public uint startAddress { get; set; }
            public uint endAddress { get; set; }
            public int stackFrameSize { get; set; }
        }

        public class AddressInfo {
            public AddressInfo(string function, string srcFile, int srcLine) {
                this.function = function;
                this.srcFile = srcFile;
                this.srcLine = srcLine;
            }

            public string function { get; set; }
            public string srcFile { get; set; }
            public int srcLine { get; set; }
        }

        /// <summary>
        /// A nonzero thread id looks in the algo table first and falls back to the OS table, while
        /// thread id 0 uses only the OS table. Returns null when no table searched holds the
        /// address.
        /// </summary>
        public AddressInfo GetAddressInfo(uint address, ushort threadId) {
            AddressInfo dummy = null;
            if (threadId != 0 && AlgoAddressInfo.TryGetValue(address, out dummy)) {
                return dummy;
            } else if (OsAddressInfo.TryGetValue(address, out dummy) == false) {
                return null;
            } else {
                return dummy;
            }
        }

        public FunctionInfo GetFunctionInfo(string name) {
            functionNames.TryGetValue(name, out var info);
            return info;
        }

        /// <summary>
        /// Builds name():file:line, for example main():a.c:12. An empty function name drops the
        /// name part, and a line of 0 drops both file and line.
        /// </summary>
        public string GetAddressInfoString(uint address, ushort threadId) {
            var sb = new StringBuilder();
            var info = GetAddressInfo(address, threadId);
            if (info != null) {
                if (info.function != "") {
                    sb.Append(info.function + "()");
                }
                if (info.srcLine != 0) {
                    sb.Append(":" + info.srcFile);
                    sb.Append(":" + info.srcLine.ToString());
                }
            } else {
                sb.Append("Unknown address");
            }
            return sb.ToString();
        }

        private AsmParser asm;
        private MapParser map;

        internal bool Load(string firmwareFile) {
            asm = new AsmParser();
            map = new MapParser();
            var result = false;
            // The map file is parsed even if the listing fails, and the result is true only when
            // both succeed.
            result = asm.ParseFile(firmwareFile + ".as", this);
            result = map.ParseFile(firmwareFile + ".map", this) && result;
            return result;
        }

        internal bool Load(string[] searchDirs, string firmwareFile) {
            // The found path gets .as and .map appended in Load, so the search pattern names the
            // shared base file.
            var file = GlobSearch.FindFile(searchDirs, firmwareFile);
            if (file == "") {
                return false;
            }
            return Load(file);
        }

        internal void AddFunction(string name, int stackFrameSize, uint startAddress, uint endAddress) {
            var info = new FunctionInfo(name, stackFrameSize, startAddress, endAddress);
            // A repeated start address or a repeated name replaces the earlier entry.
            functionAddresses[startAddress] = info;
            functionNames[info.name] = info;
        }

        internal void AddCall(uint address, uint calledAddress) {
            calls[address] = calledAddress;
        }

        internal void AddReturnAddress(uint address, string returnToFunction) {
            // The return address is kept only when a call was recorded one address earlier. With
            // unchecked uint math, address 0 checks 0xFFFFFFFF.
            if (calls.ContainsKey(address - 1)) {
                returnAddresses[address] = returnToFunction;
            }
        }

        internal void AddLineInfo(uint address, string functionName, string fileName, int lineNumber, bool isAlgo) {
            if (isAlgo) {
                AlgoAddressInfo[address] = new AddressInfo(functionName, fileName, lineNumber);
            } else {
                OsAddressInfo[address] = new AddressInfo(functionName, fileName, lineNumber);
            }
        }
    }
}
