/*
 * Reads an assembly listing line by line and fills a FirmwareInfo with what it finds. Each
 * instruction line has its address recorded together with the current function and source
 * position, any call it makes, and whether it marks the function as an interrupt or blocking
 * interrupt function. Directive lines only set state for the instruction lines that follow: .label
 * and .function_start name the current function, .src_ref gives the source position, and
 * .return_address marks the next instruction. Timings and counts go to the inherited info text.
 */
using NLog.LayoutRenderers.Wrappers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace CyveZo.OperatingSystem.Dooku3.Controls.Diagnostic {
    public class AsmParser : CompilerOutputParser {
        private readonly Regex asmInstructionLinePattern = new Regex(@"^\s+/\*\s*0x([0-9a-f]+)[^*]*\*/\s*(\w+.*)",
                                                                    RegexOptions.Compiled | RegexOptions.Singleline);
        private readonly int ADDRESS_GROUP = 1;
        private readonly int INSTRUCTION_GROUP = 2;
        /// <summary>
        /// Matched against the instruction text, not the whole line; group 1 is the hex call
        /// target.
        /// </summary>
        private readonly Regex asmCallDirectInstructionPattern = new Regex(@"^call 0x([0-9a-f]+).*",
                                                                RegexOptions.Compiled | RegexOptions.Singleline);
        private readonly int CALL_ADDRESS_GROUP = 1;

        /// <summary>
        /// A call through parentheses shows no target, so it is recorded with target 0.
        /// </summary>
        private readonly Regex asmCallIndirectInstructionPattern = new Regex(@"^.*call \(.*",
                                                        RegexOptions.Compiled | RegexOptions.Singleline);

        private readonly string InterruptFunctionPattern = @"xmem[sp + 0x0] = ccr";
        private readonly string BlockingInterruptFunctionPattern = @"retcc";

        private readonly Regex asmSrcRefLinePattern =
            new Regex(@"^\.src_ref [0-9a-f]+ ""([\w\.\-_]+)""\s+(\d+).*", RegexOptions.Compiled | RegexOptions.Singleline);

        private readonly int FILE_NAME_GROUP = 1;
        private readonly int LINE_NUMBER_GROUP = 2;

        private readonly Regex labelPattern = new Regex(@"^\.label (.+)", RegexOptions.Compiled | RegexOptions.Singleline);
        private readonly Regex functionPattern = new Regex(@"^\.function_start", RegexOptions.Compiled | RegexOptions.Singleline);
        private readonly Regex returnAddressPattern = new Regex(@"^\.return_address", RegexOptions.Compiled | RegexOptions.Singleline);

        private readonly Regex segmentPattern =
            new Regex(@"^\.text_segment PMEM 0x(.+)", RegexOptions.Compiled | RegexOptions.Singleline);

        public bool ParseFile(string file, FirmwareInfo firmwareInfo) {
            // A path containing "App" sets isOs, which is passed as the isAlgo argument of
            // AddLineInfo, so this file's line info goes to the table that is read for nonzero
            // thread ids.
            bool isOs = file.Contains("App");
            Stopwatch sw = new Stopwatch();
            sw.Start();
            var lines = ReadFile(file);
            sw.Stop();
            // ReadFile returns null only on an I/O error; the failure is logged and nothing is
            // parsed.
            if (lines == null) {
                errors.AppendLine(file + " not found");
                return false;
            }
            info.AppendLine($"Loading {file} took {sw.ElapsedMilliseconds,4} ms");
            int instructions = 0;
            int srcRefs = 0;
            int labels = 0;
            int segments = 0;
            int functions = 0;
            int returnAddresses = 0;
            int callAddresses = 0;
            int indirectCallAddresses = 0;
            sw.Restart();
            var currentLabel = "";
            var currentFunction = "";
            var gotReturnAddress = false;
            var isNextLineSrcRef = false;
            var wasLastLineSrcRef = false;
            var instruction = "";
            var srcFile = "";
            uint addr = 0;
            int srcLine = 0;
            string lastSrcFile = "";
            int lastSrcLine = 0;
            var srcRefBlock = new List<(string file,int line)>();
            for (int i = 0; i < lines.Length; i++) {
                // Shifts the flag along so that wasLastLineSrcRef tells whether the previous line
                // was a .src_ref; only a .src_ref line sets the flag again.
                wasLastLineSrcRef = isNextLineSrcRef;
                isNextLineSrcRef = false;
                var line = lines[i];
                if (ParseLine(line, asmInstructionLinePattern, ADDRESS_GROUP, ref addr, INSTRUCTION_GROUP, ref instruction)) {
                    instructions++;
                    // The instruction after a .return_address directive is a return point.
                    // FirmwareInfo keeps it only if a call was recorded at the address one lower,
                    // which came from an earlier line.
                    if (gotReturnAddress) {
                        firmwareInfo.AddReturnAddress(addr, currentFunction);
                        gotReturnAddress = false;
                    }
                    uint callAddr = 0;
                    if (ParseLine(instruction, asmCallDirectInstructionPattern, CALL_ADDRESS_GROUP, ref callAddr)) {
                        callAddresses++;
                        firmwareInfo.AddCall(addr, callAddr);
                    } else if (asmCallIndirectInstructionPattern.Match(instruction).Success) {
                        indirectCallAddresses++;
                        firmwareInfo.AddCall(addr, 0);
                    }
                    (lastSrcFile, lastSrcLine) = srcRefBlock.LastOrDefault();
                    firmwareInfo.AddLineInfo(addr, currentFunction, lastSrcFile, lastSrcLine, isOs);
                    // Because this is else-if, a line containing both strings counts only as an
                    // interrupt. The name is added once for each matching line, so the same name
                    // can appear more than once.
                    if (line.Contains(InterruptFunctionPattern)) {
                        firmwareInfo.InterruptFunctions.Add(currentFunction);
                    } else if (line.Contains(BlockingInterruptFunctionPattern)) {
                        firmwareInfo.BlockingInterruptFunctions.Add(currentFunction);
                    }
                } else if (ParseDecLine(line, asmSrcRefLinePattern, LINE_NUMBER_GROUP, ref srcLine, FILE_NAME_GROUP, ref srcFile)) {
                    srcRefs++;
                    // A .src_ref right after a non-.src_ref line starts a new block, and
                    // consecutive ones append to it.
                    if (!wasLastLineSrcRef) {
                        srcRefBlock.Clear();
                    }
                    srcRefBlock.Add((srcFile, srcLine));
                    isNextLineSrcRef = true;
                } else if (ParseLine(line, returnAddressPattern)) {
                    returnAddresses++;
                    gotReturnAddress = true;
                } else if (ParseLine(line, labelPattern, 1, ref currentLabel)) {
                    labels++;
                } else if (ParseLine(line, functionPattern)) {
                    functions++;
                    currentFunction = currentLabel;
                }
            }
            sw.Stop();
            info.AppendLine($"Parsing {file} took {sw.ElapsedMilliseconds,4} ms");
            info.AppendLine();
            info.AppendLine($"Found {functions,6} functions");
            info.AppendLine($"Found {labels,6} labels");
            info.AppendLine($"Found {instructions,6} instructions");
            info.AppendLine($"Found {srcRefs,6} src_ref lines");
            info.AppendLine($"Found {segments,6} segments");
            info.AppendLine($"Found {returnAddresses,6} return_addresses lines");
            info.AppendLine($"Found {callAddresses,6} direct call instructions");
            info.AppendLine($"Found {indirectCallAddresses,6} indirect call instructions");
            return true;
        }
    }
}
