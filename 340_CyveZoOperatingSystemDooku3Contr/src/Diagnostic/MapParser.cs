/*
 * Reads the map file and records each function's address range, name and stack frame size in
 * FirmwareInfo, along with the names of data placed in the two state-machine segments.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace CyveZo.OperatingSystem.Dooku3.Controls.Diagnostic {
    public class MapParser : CompilerOutputParser {
        /// <summary>
        /// Group 1 is the start address and group 2 the end address, both in hex; group 3 is the
        /// function name and group 4 the decimal stack frame size. Example: "  0x10..0x1f text:
        /// x::foo (Function, y (stack frame size = 3)" gives 0x10, 0x1f, foo and 3.
        /// </summary>
        private readonly Regex functionPattern = new Regex(@"^\s*0x([0-9a-f]+)\.\.0x([0-9a-f]+)[^:]+:[^:]+::(\w+)\s*\(Function, [^(]+\(stack frame size = (\d+).*", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Tried only when the first pattern fails; it allows a parenthesised part, which may
        /// contain colons, between the first colon and the ::.
        /// </summary>
        private readonly Regex functionPattern2 = new Regex(@"^\s*0x([0-9a-f]+)\.\.0x([0-9a-f]+)[^:]+:[^(]+\([^(]+\)[^:]*::(\w+)\s*\(Function, [^(]+\(stack frame size = (\d+).*", RegexOptions.Compiled | RegexOptions.Singleline);
        private readonly Regex OsStateMachinePattern = new Regex(@"^\s*0x([0-9a-f]+)\.\.0x([0-9a-f]+)[^:]+:[^:]+::(\w+)\s*\(Data, [^(]+\(segment = SEGMENT_STATE_MACHINE\)", RegexOptions.Compiled | RegexOptions.Singleline);
        private readonly Regex AlgoStateMachinePattern = new Regex(@"^\s*0x([0-9a-f]+)\.\.0x([0-9a-f]+)[^:]+:[^:]+::(\w+)\s*\(Data, [^(]+\(segment = SEGMENT_ALGO_STATE_MACHINE\)", RegexOptions.Compiled | RegexOptions.Singleline);

        public bool ParseFile(string file, FirmwareInfo firmwareInfo) {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            var lines = ReadFile(file);
            sw.Stop();
            if (lines == null) {
                errors.AppendLine(file + " not found");
                return false;
            }
            info.AppendLine($"Loading {file} took {sw.ElapsedMilliseconds,4} ms");
            int functions = 0;
            sw.Restart();
            for (int i = 0; i < lines.Length; i++) {
                var line = lines[i];
                var m = functionPattern.Match(line);
                if (!m.Success) {
                    m = functionPattern2.Match(line);
                }
                if (m.Success) {
                    functions++;
                    // The patterns leave the 0x outside the groups, which suits GetAddress's
                    // bare-hex parsing.
                    uint startAddress = GetAddress(m, 1);
                    uint endAddress = GetAddress(m, 2);
                    string name = m.Groups[3].Value;
                    int stackFrameSize = int.Parse(m.Groups[4].Value);
                    firmwareInfo.AddFunction(name, stackFrameSize, startAddress, endAddress);
                } else {
                    // State-machine lines are tested only when the line is not a function, and
                    // group 3 is the data name.
                    var om = OsStateMachinePattern.Match(line);
                    if (om.Success) {
                        firmwareInfo.OsStateMachines.Add(om.Groups[3].Value);
                    } else {
                        var am = AlgoStateMachinePattern.Match(line);
                        if (am.Success) {
                            firmwareInfo.AlgoStateMachines.Add(am.Groups[3].Value);
                        }
                    }
                }
            }
            sw.Stop();
            info.AppendLine($"Parsing {file} took {sw.ElapsedMilliseconds,4} ms");
            info.AppendLine();
            // Only functions are counted; state-machine entries are added without a count.
            info.AppendLine($"Found {functions,6} functions");
            return true;
        }
    }
}
