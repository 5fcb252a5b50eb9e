/*
 * Turns a dump of stack words into a text listing with one line per word and uses FirmwareInfo to
 * label the words after the stack pointer entry as a chain of call frames. Each return address is
 * looked up to find its function and stack frame size, and that many following words are labelled
 * as sp offsets. The word after them is resolved as the next return address. Interrupt functions
 * add a ccr word after their frame, and a blocking interrupt function's callee frame is labelled
 * after that ccr.
 */
using System;
using System.Text;

namespace CyveZo.OperatingSystem.Dooku3.Controls.Diagnostic {
    public class DspStackParser {
        private FirmwareInfo firmware;

        public DspStackParser(FirmwareInfo firmware) {
            this.firmware = firmware;
        }

        /// <summary>
        /// see RH_DSP_PATCH_INIT
        /// </summary>
        public string ToString(uint[] stack, short stackPointerIdx, ushort stackAddress, ushort stackSize, ushort stackPointer, ushort guardValue, ushort threadId) {
            var beginningOfStack = true;
            var followingSp = false;
            uint calledFromAddr = 0;
            uint interruptAddr = 0;
            uint spOffset = 0;
            int interruptMaxSpOffset = -1;
            int blockingInterruptMaxSpOffset = 0;
            bool nextIsCCR = false;
            var sb = new StringBuilder();
            for (var i = 0; i < stack.Length; i++) {
                var word = stack[i];
                // Each word holds 24 bits: D16 is its top 16 bits and A is its top 20; for
                // example, 0x123456 gives D16 0x1234 and A 0x12345.
                var stackUpper16 = word >> 8;
                var stackLower20 = word >> 4;
                string sp = "";
                string addrInfo = "";
                // Index i + stackPointerIdx is placed so that index stackSize - 1 lands on
                // stackAddress. With stackAddress 0x2000 and stackSize 16, index 0 is 0x1FF1 and
                // index 15 is 0x2000, after which the beginning-of-stack separator is printed.
                var address = stackAddress + i + stackPointerIdx - stackSize + 1;
                if (followingSp) {
                    // spOffset is a uint and interruptMaxSpOffset an int, so both widen to long
                    // for the comparison. The starting value -1 makes the first word after the
                    // stack pointer skip this branch and be resolved as a return address.
                    if (spOffset <= interruptMaxSpOffset) {
                        sp = " sp + 0x" + spOffset.ToString("x2");
                        spOffset++;
                    } else if (nextIsCCR) {
                        sp = " ccr";
                        nextIsCCR = false;
                        if (blockingInterruptMaxSpOffset > 0) {
                            var blockingAddressInfo = firmware.GetAddressInfo(interruptAddr, threadId);
                            if (blockingAddressInfo != null) {
                                sp += " PC?=0x" + interruptAddr.ToString("x6") + " " + blockingAddressInfo.function + "[" + blockingInterruptMaxSpOffset.ToString() + "]:" + blockingAddressInfo.srcFile + ":" + blockingAddressInfo.srcLine.ToString();
                            }
                            interruptMaxSpOffset = blockingInterruptMaxSpOffset - 1;
                            spOffset = 0;
                            blockingInterruptMaxSpOffset = 0;
                            interruptAddr = 0;
                        }
                    } else {
                        // Resolves the address saved from the previously resolved word. On success
                        // the next stackFrameSize words get sp offsets; for example, a frame size
                        // of 2 yields sp + 0x00 and sp + 0x01 before the next lookup.
                        var addressInfo = firmware.GetAddressInfo(calledFromAddr, threadId);
                        if (addressInfo != null) {
                            var functionInfo = firmware.GetFunctionInfo(addressInfo.function);
                            if (functionInfo != null) {
                                var maxSpOffset = functionInfo.stackFrameSize;
                                if (firmware.InterruptFunctions.Contains(addressInfo.function)) {
                                    nextIsCCR = true;
                                }
                                interruptMaxSpOffset = maxSpOffset - 1;
                                spOffset = 0;
                                sp = " PC=0x" + calledFromAddr.ToString("x6") + " " + addressInfo.function + "[" + maxSpOffset.ToString() + "]:" + addressInfo.srcFile + ":" + addressInfo.srcLine.ToString();
                                // The call that led here sits one address before this word's
                                // return address, so calls[stackLower20 - 1] gives the start
                                // address of the called function.
                                if (firmware.BlockingInterruptFunctions.Contains(addressInfo.function) &&
                                    firmware.calls.TryGetValue(stackLower20 - 1, out var blockingInterruptAddr) &&
                                    firmware.functionAddresses.TryGetValue(blockingInterruptAddr, out var blockingFunctionInfo)) {
                                    blockingInterruptMaxSpOffset = blockingFunctionInfo.stackFrameSize;
                                    interruptAddr = blockingInterruptAddr;
                                }

                                calledFromAddr = stackLower20;
                            } else {
                                // calledFromAddr is not updated here, so the next word is looked
                                // up with the same address again.
                                sp = " " + addressInfo.function + " Unknown function";
                            }
                        } else {
                            sp = " ???";
                            calledFromAddr = stackLower20;
                        }
                    }
                }
                // The stack pointer entry itself gets no frame label, because the block above runs
                // before followingSp is set; its address starts the chain.
                if (stackPointer == address) {
                    addrInfo += ": <-- SP";
                    followingSp = true;
                    calledFromAddr = stackLower20;
                }
                // Negative indexes fall below the stack area. Guard-value words are marked only
                // while they run unbroken from the start, and the first other word ends that run
                // for good.
                if (i + stackPointerIdx < 0) {
                    addrInfo += ": XXX";
                } else if (beginningOfStack && guardValue == stackUpper16) {
                    addrInfo += ": ~~~";
                } else {
                    beginningOfStack = false;
                }
                sb.AppendLine($"[0x{address:X4}:{(i + stackPointerIdx):D3}]:" + $"A:0x{stackLower20:X5} D16:0x{stackUpper16:X4} D24:0x{word:X6}{addrInfo}{sp}");
                if (i + stackPointerIdx == stackSize - 1) {
                    sb.AppendLine("-----------------  Beginning of stack  -----------------");
                }
            }
            return sb.ToString();
        }


    }
}
