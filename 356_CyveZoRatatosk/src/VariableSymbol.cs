/*
 * Holds one firmware variable, meaning its memory space, word address, word size, word count,
 * symbol type and current value, and moves that value between a device channel, memory blocks and
 * an XML description. Read and Write go through a Channel, while ToMemoryBlock and
 * SetFromMemoryBlock(s) convert to and from MemoryBlock data arrays. The value is held as a whole
 * array when Type is an ArraySymbolType and as a single element otherwise, and every path keeps
 * that shape. Serialize writes only location metadata. DeSerialize rebuilds symbols from it and
 * then fills their values from supplied blocks, joining an X and a Y block for memory spaces named
 * "Xyram…".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using CyveZo.Ratatosk.FirmwareHelpers;
using CyveZo.Ratatosk.Properties;
using NLog;

namespace CyveZo.Ratatosk
{
    /// <summary>
    ///     Represents a symbole from the firmware elf.
    ///     VariableSymbole represents a firmware section with a name and the
    ///     address to the beginning of the section.
    /// </summary>
    public class VariableSymbol : IEquatable<VariableSymbol>, ICloneable
    {
        /// <summary>
        /// Only the Value setter writes to this logger, and only when trace level is enabled.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Firmware");
        /// <summary>
        /// Either an Array (for ArraySymbolType) or one boxed element. The constructors, Read and
        /// the SetFromMemoryBlock paths assign it directly, which skips the type check in the Value
        /// setter.
        /// </summary>
        private object _value;

        /// <summary>
        ///     Initializes a new instance of the <see cref="VariableSymbol" /> class.
        /// </summary>
        protected internal VariableSymbol()
        {
        }

        /// <summary>
        ///     Indicate if this is a local variables from the program
        /// </summary>
        public bool IsLocal { get; internal set; }

        internal static VariableSymbol CreateFromOther(VariableSymbol other)
        {
            // WordSize is taken again from the memory space rather than from other.WordSize, so
            // the copy always matches its memory space.
            var variableSymbol = new VariableSymbol
            {
                Name = other.Name,
                DecoratedName = other.DecoratedName,
                MemorySpace = other.MemorySpace,
                Address = other.Address,
                Type = other.Type,
                WordCount = other.WordCount,
                WordSize = other.MemorySpace.WordSize,
                FirmwareVariableType = other.FirmwareVariableType
            };
            // Array values go into the array returned by MemorySpace.CreateArray, so the copy does
            // not hold a reference to other's array object. Exactly WordCount elements are copied,
            // so Array.Copy throws if other's array is shorter.
            if (other.Type is ArraySymbolType)
            {
                var value = other.MemorySpace.CreateArray(other.WordCount);
                Array.Copy((Array) other._value, value, other.WordCount);
                variableSymbol._value = value;
            }
            else
            {
                // Scalar values are boxed elements and are assigned as the same object reference.
                variableSymbol._value = other._value;
            }
            variableSymbol.IsLocal = other.IsLocal;
            return variableSymbol;
        }

        internal VariableSymbol(string name, string decoratedName, MemorySpace memorySpace, int address, SymbolType type,
            object value, int wordCount)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.NonEmptyStringRequired, "name");
            }
            if (decoratedName == null)
            {
                throw new ArgumentNullException("decoratedName");
            }
            if (decoratedName.Length == 0)
            {
                throw new ArgumentException(Resources.NonEmptyStringRequired, "decoratedName");
            }
            if (memorySpace == null)
            {
                throw new ArgumentNullException("memorySpace");
            }
            if (address < 0)
            {
                throw new ArgumentOutOfRangeException("address", address, Resources.NonNegativeNumberRequired);
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // The runtime type of value must fit the symbol type. For example, if ManagedType is
            // an int array, a single boxed int is rejected here. wordCount is not checked.
            if (!type.ManagedType.IsAssignableFrom(value.GetType()))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidValueType,
                    type.ManagedType.FullName), "value");
            }
            Name = name;
            DecoratedName = decoratedName;
            MemorySpace = memorySpace;
            Address = address;
            // Type must be set before the assignment to Value below, because the setter reads
            // Type.ManagedType.
            Type = type;
            WordCount = wordCount;
            WordSize = memorySpace.WordSize;
            // This assigns through the Value setter, so the null and type checks run again and the
            // value is trace-logged.
            Value = value;
        }

        /// <summary>
        ///     This ctor is for supporting dynamic symbols. The value is allocated but not filled
        /// </summary>
        /// <param name="name"></param>
        /// <param name="decoratedName"></param>
        /// <param name="address"></param>
        /// <param name="memorySpace"></param>
        /// <param name="size"></param>
        /// <param name="variableTypeName"></param>
        internal VariableSymbol(string name, string decoratedName, int address, MemorySpace memorySpace, int size,
            string variableTypeName)
        {
            // Here the value is not supplied. Its type is derived from the memory space and word
            // count, and it starts as that type's default.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.NonEmptyStringRequired, "name");
            }
            if (decoratedName == null)
            {
                throw new ArgumentNullException("decoratedName");
            }
            if (decoratedName.Length == 0)
            {
                throw new ArgumentException(Resources.NonEmptyStringRequired, "decoratedName");
            }
            if (address < 0)
            {
                throw new ArgumentOutOfRangeException("address", address, Resources.NonNegativeNumberRequired);
            }
            if (memorySpace == null)
            {
                throw new ArgumentNullException("memorySpace");
            }
            Name = name;
            DecoratedName = decoratedName;
            Address = address;
            // Type has to exist before _value, since the starting value is Type.DefaultValue.
            // DeSerialize and CombineSymbols reach this constructor, so FirmwareVariableType may
            // be null.
            Type = SymbolType.CreateSymbolType(memorySpace, size);
            _value = Type.DefaultValue;
            MemorySpace = memorySpace;
            WordSize = memorySpace.WordSize;
            WordCount = size;
            FirmwareVariableType = variableTypeName;
        }



        /// <summary>
        ///     Gets the address.
        /// </summary>
        /// <value>The address.</value>
        public int Address { get; protected set; }

        /// <summary>
        ///     Gets the size.
        /// </summary>
        /// <value>the size from the symbol</value>
        protected internal int WordSize { get; set; }

        /// <summary>
        ///     Gets the Memory space that this variable belong to.
        /// </summary>
        /// <value>The name of the memory space</value>
        public MemorySpace MemorySpace { get; internal set; }

        /// <summary>
        ///     Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; protected set; }

        /// <summary>
        ///     Gets the decorated name.
        /// </summary>
        /// <value>name already decorated with the satellite info</value>
        public string DecoratedName { get; protected set; }

        /// <summary>
        ///     Gets a value describing the type of the firmware variable.
        /// </summary>
        public SymbolType Type { get; internal set; }

        /// <summary>
        ///     Gets a string representation of the variable value.
        /// </summary>
        /// <value>The string presentation of the value.</value>
        public string StringValue => Type.GetStringValue(_value);

        /// <summary>
        ///     Gets the variable type.
        /// </summary>
        public string FirmwareVariableType { get; private set; }

        /// <summary>
        ///     Gets or sets the variable value.
        /// </summary>
        public object Value
        {
            get => _value;

            set
            {
                // Logging happens before validation, so rejected values also appear in the trace.
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace($"{nameof(VariableSymbol)}.{nameof(Value)} {ToShortString()}: value: {value}");
                }
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // The check is against the current Type. Replacing an array value therefore needs
                // an array of the same managed type, and a scalar symbol rejects arrays.
                if (!Type.ManagedType.IsAssignableFrom(value.GetType()))
                {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidValueType,
                        Type.ManagedType.FullName), "value");
                }
                _value = value;
            }
        }


        /// <summary>
        /// Number of words the variable covers. The ToMemoryBlock methods treat a count of 1 as a
        /// scalar Value and any other count as an array Value.
        /// </summary>
        public int WordCount { get; internal set; }

        /// <summary>
        ///     Read and laod the variable value
        /// </summary>
        /// <param name="channel"></param>
        public virtual void Read(Channel channel)
        {
            if (channel is null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // The block spans WordCount words starting at Address in this symbol's memory space.
            // It is filled by the channel read on the next line.
            var mb = MemoryBlock.CreateMemoryBlock(MemorySpace, Address, WordCount);

            mb.Read(channel);

            var data = mb.Data;

            // Array symbols keep the whole data array; scalar symbols keep only element 0.
            if (Type is ArraySymbolType) { _value = data; } else { _value = data.GetValue(0); }

        }
       
        /// <summary>
        ///     Writes the variable value.
        /// </summary>
        public virtual void Write(Channel channel)
        {
            if (channel is null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            Array inputValue;
            // A scalar is wrapped in a one-element array of the memory space's element type, so
            // the channel always receives an array.
            if (Type is ArraySymbolType) { inputValue = _value as Array; } else { inputValue = MemorySpace.CreateArray(1); inputValue.SetValue(_value, 0); }

            // An array-typed symbol whose _value is not an Array ends up with a null inputValue,
            // so the pattern fails and a FirmwareException is thrown.
            if (!(inputValue is Array data))
            {
                throw new FirmwareException(Resources.VariableSymbolInvalidValueType);
            }

            // The word size selects the array type given to the channel: 3-byte words are sent as
            // int[] and 5- or 6-byte words as long[]. If the array's element type differs from the
            // cast, an InvalidCastException is thrown. Any other word size throws
            // InvalidOperationException.
            switch (WordSize)
            {
                case 1:
                    channel.Write(MemorySpace.Name, Address, (byte[])data);
                    break;

                case 2:
                    channel.Write(MemorySpace.Name, Address, (short[])data);
                    break;

                case 3:
                case 4:
                    channel.Write(MemorySpace.Name, Address, (int[])data);
                    break;

                case 5:
                case 6:
                    channel.Write(MemorySpace.Name, Address, (long[])data);
                    break;

                default:
                    throw new InvalidOperationException();
            }
        }


        /// <summary>
        ///     Returns a string representation of the firmware variable
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Uses the invariant culture. The address shows at least five lowercase hex digits, so
            // address 298 prints as 0x0012a.
            return string.Format(CultureInfo.InvariantCulture,
                "MemorySpaceName = '{0}' WordSize = {1} Name = '{2}' DecoratedName = '{3}' Address = 0x{4:x5} SymbolType = {5} Value = {6} WordCount = {7}",
                MemorySpace.Name, WordSize, Name, DecoratedName, Address, Type.Name, StringValue, WordCount);
        }

        /// <summary>
        /// Short bracketed form used in trace messages, for example "[gain]".
        /// </summary>
        internal string ToShortString()
        {
            return "[" + Name + "]";
        }

        /// <summary>
        ///     Returns a string representation used for the display windows
        /// </summary>
        /// <param name="variableNameWidth"></param>
        /// <returns></returns>
        public string ToString(int variableNameWidth)
        {
            // Fixed-width row. Name and DecoratedName each take half of variableNameWidth, padded
            // or cut to fit. With width 20, "gain" becomes "gain" plus six spaces, and a
            // 15-character name is cut to 10. An odd width loses one column to integer division.
            var stringBuilder = new StringBuilder();
            stringBuilder.Append($"{Name.PadRight(variableNameWidth / 2).Substring(0, variableNameWidth / 2)} ");
            stringBuilder.Append(
                $"{DecoratedName.PadRight(variableNameWidth / 2).Substring(0, variableNameWidth / 2)} ");
            // The memory space name is always exactly five characters, padded or truncated.
            stringBuilder.Append($"{MemorySpace.Name.PadRight(5).Substring(0, 5)} ");
            stringBuilder.Append(
                $"{"0x" + Address.ToString("x4", CultureInfo.CurrentCulture)} ");
            stringBuilder.Append($"{"(" + WordCount.ToString(CultureInfo.CurrentCulture)}" + ")");
            return stringBuilder.ToString();
        }

        /// <summary>
        ///     Creates a <see cref="MemoryBlock" /> representation of this variable symbol. The variable symbol may contain an
        ///     array
        ///     which is carried over to the memory block.
        /// </summary>
        public MemoryBlock ToMemoryBlock()
        {
            // The word size picks the MemoryBlock subclass, and word sizes 3 and 4 both use int
            // data. With WordCount 1 the boxed scalar is unboxed and wrapped in a one-element
            // array; otherwise Value must already be the matching array. The unboxing casts need
            // the exact stored type, so a boxed int on a word size of 1 throws
            // InvalidCastException. Word sizes other than 1, 2, 3, 4 and 6 throw
            // InvalidOperationException.
            var wordSize = WordSize;
            switch (wordSize)
            {
                case 1:
                    var byteData = WordCount == 1 ? new[] { (byte)Value } : (byte[])Value;
                    return new MemoryBlock8(MemorySpace, Address, byteData);
                case 2:
                    var ushortData = WordCount == 1 ? new[] { (short)Value } : (short[])Value;
                    return new MemoryBlock16(MemorySpace, Address, ushortData);
                case 3:
                    var intData = WordCount == 1 ? new[] { (int)Value } : (int[])Value;
                    return new MemoryBlock24(MemorySpace, Address, intData);
                case 4:
                    var uintData = WordCount == 1 ? new[] { (int)Value } : (int[])Value;
                    return new MemoryBlock32(MemorySpace, Address, uintData);
                case 6:
                    var longData = WordCount == 1 ? new[] { (long)Value } : (long[])Value;
                    return new MemoryBlock48(MemorySpace, Address, longData);
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        ///     Create a memory block with values extrapolated from the variables
        ///     ProcessorType used to convert a value for 32bit symbols. 
        ///     This can not be avoided with the way it's done in the methods above in case the word count is 1.
        /// </summary>
        /// <param name="processorType"></param>
        public MemoryBlock ToMemoryBlock(ProcessorType processorType)
        {
            // Same mapping as ToMemoryBlock(). The only difference is that 32-bit words have their
            // 16-bit halves swapped when the processor type is EnduroX20.
            var wordSize = WordSize;
            switch (wordSize)
            {
                case 1:
                    var byteData = WordCount == 1 ? new[] { (byte)Value } : (byte[])Value;
                    return new MemoryBlock8(MemorySpace, Address, byteData);
                case 2:
                    var shortData = WordCount == 1 ? new[] { (short)Value } : (short[])Value;
                    return new MemoryBlock16(MemorySpace, Address, shortData);
                case 3:
                    var intData = WordCount == 1 ? new[] { (int)Value } : (int[])Value;
                    return new MemoryBlock24(MemorySpace, Address, intData);
                case 4:
                    var intData32 = WordCount == 1 ? new[] { (int)Value } : (int[])Value;
                    if (processorType == ProcessorType.EnduroX20)
                    {
                        // Select builds a new array, so the swapped words go only into the memory
                        // block and the symbol's own array is left as it was.
                        intData32 = intData32.Select(d => ExConversions.SwapUpperAndLower16Bits(d)).ToArray();
                    }
                    return new MemoryBlock32(MemorySpace, Address, intData32);
                case 6:
                    var longData = WordCount == 1 ? new[] { (long)Value } : (long[])Value;
                    return new MemoryBlock48(MemorySpace, Address, longData);
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        ///     Sets the value of this variable symbol given a readily populated memory block object.
        /// </summary>
        /// <param name="mb">the populated memory block</param>
        public void SetFromMemoryBlock(MemoryBlock mb)
        {
            // Simple check to make sure that the given block is actually the block the symbol is supposed to belong to
            if (mb.MemorySpace != MemorySpace)
            {
                // A block from a different memory space is rejected before any data is read.
                throw new ArgumentException(
                    $"Variable symbol's memory space [{MemorySpace}] does not match the given memory block's memory space[{mb.MemorySpace}].");
            }

            // Make sure that the given memory block provides values for the symbol in the appropriate memory address(es)
            if (Address < mb.Address || Address > mb.Address + mb.Data.Length)
            {
                throw new ArgumentException("the address is not within the given memory block");
            }

            // The word at the symbol's address is found at index Address - mb.Address. For
            // example, a block at 0x100 and a symbol at 0x104 with WordCount 3 copy elements 4, 5
            // and 6. The range check above tests only the start address, so a block that ends
            // before the last word makes GetValue throw.
            var data = MemorySpace.CreateArray(WordCount);
            var offset = Address - mb.Address;

            for (var i = 0; i < WordCount; i++)
            {
                data.SetValue(mb.Data.GetValue(i + offset), i);
            }

            // The same array-or-scalar rule as Read.
            if (Type is ArraySymbolType) { _value = data; } else { _value = data.GetValue(0); }
        }

        /// <summary>
        ///     Sets the value of this variable symbol by looking for appropriate memory block amongst the given memories. Returns
        ///     true if the symbol is updated
        ///     otherwise false.
        /// </summary>
        /// <param name="memories">the memories to look for memory block from</param>
        /// <returns></returns>
        public bool SetFromMemoryBlocks(Dictionary<string, List<MemoryBlock>> memories)
        {
            if (memories == null)
            {
                throw new ArgumentNullException("Given memories is null");
            }
            // Return false immediately if the given memory blocks dictionary is empty
            if (!memories.Any())
            {
                // An empty dictionary leaves the value unchanged and reports false.
                return false;
            }

            // Determine if we are looking for double width variable or not
            var isDoubleWidth = MemorySpace.Name.StartsWith("Xyram");

            MemoryBlock blockX;
            MemoryBlock blockY = null;

            // If double width, we need 2 values
            if (isDoubleWidth)
            {
                // A double-width space stores two half words, so half its word size names the X
                // and Y spaces. A word size of 4 gives half size 2, which maps to "Xram"/"Yram". A
                // word size of 6 gives half size 3, which maps to "Xram24"/"Yram24".
                var memoryWordSize = MemorySpace.WordSize / 2;
                var postFix = memoryWordSize == 2 ? "" : (memoryWordSize * 8).ToString();
                var memorySpaceXName = "Xram" + postFix;
                var memorySpaceYName = "Yram" + postFix;

                // If the needed memory spaces are not present amongst the given memories then return false
                if (!memories.ContainsKey(memorySpaceXName) || memories[memorySpaceXName] == null ||
                    !memories.ContainsKey(memorySpaceYName) || memories[memorySpaceYName] == null)
                {
                    // Both halves are required. If either list is missing or null, nothing is
                    // changed.
                    return false;
                }

                // Attempt to find a memory block that contain the needed data in the given memory
                blockX =
                    memories[memorySpaceXName].FirstOrDefault(
                        b => Address >= b.Address && Address + WordCount <= b.Address + b.Data.Length);
                blockY =
                    memories[memorySpaceYName].FirstOrDefault(
                        b => Address >= b.Address && Address + WordCount <= b.Address + b.Data.Length);
            }
            // If single width, we need 1 value
            else
            {
                // If the needed memory space is not present amongst the given memories then return false
                if (!memories.ContainsKey(MemorySpace.Name) || memories[MemorySpace.Name] == null)
                {
                    return false;
                }

                // Attempt to find a memory block that contain the needed data in the given memory
                blockX = memories[MemorySpace.Name].FirstOrDefault(b =>
                    Address >= b.Address && Address + WordCount <= b.Address + b.Data.Length);
            }


            // If no covering block is found, the method returns false and the value is not
            // touched.
            if (blockX == null)
            {
                return false;
            }
            if (isDoubleWidth && blockY == null)
            {
                return false;
            }

            if (WordCount != 1)
            {
                // Multi-word values are written into the existing array in place, so Value must
                // already be an array of at least WordCount elements, such as the
                // Type.DefaultValue set by the dynamic constructor. Any caller holding that array
                // sees the new data.
                var data = (Array)Value;
                for (var i = 0; i < WordCount; i++)
                {
                    data.SetValue(PickSingleValue(blockX, blockY, Address + i, isDoubleWidth), i);
                }
            }
            else
            {
                // A single word goes through the Value setter, so the picked value's type must
                // match Type.ManagedType or an ArgumentException is thrown.
                Value = PickSingleValue(blockX, blockY, Address, isDoubleWidth);
            }

            return true;
        }

        /// <summary>
        ///     method meant for SetFromMemoryBlocks, it picks and converts the value
        /// </summary>
        /// <param name="block"></param>
        /// <param name="block2"></param>
        /// <param name="offset"></param>
        /// <param name="isDoubleWidth"></param>
        /// <returns></returns>
        private object PickSingleValue(MemoryBlock block, MemoryBlock block2, int offset, bool isDoubleWidth)
        {
            // offset is an absolute word address, and each block is indexed at offset minus that
            // block's start. Only the first block's memory space sets the word size. That size
            // must be 1, 2 or 3, so a double-width value is rebuilt from its two halves here.
            var memorySize = block.MemorySpace.WordSize;
            if (memorySize < 1 || memorySize > 3) { throw new NotSupportedException($"Word sizes must be 1, 2 or 3. CurrentValue: {memorySize}"); }
            // Process 8 bit data
            if (memorySize == 1)
            {
                return (byte)block.Data.GetValue(offset - block.Address);
            }

            // Process 16 bit data
            if (memorySize == 2)
            {
                var val16 = (short)block.Data.GetValue(offset - block.Address);
                if (isDoubleWidth)
                {
                    // The Y half goes in the low 16 bits and the X half in the high 16. The ushort
                    // cast stops sign extension: X 0x1234 with Y -2 gives 0x1234FFFE, not
                    // 0xFFFFFFFE. The result is a boxed int, not a short.
                    return (ushort)(short)block2.Data.GetValue(offset - block2.Address) | (val16 << 16);
                }
                return val16;
            }

            // Process 24 bit data if we get here, memory size will always be 3
            var val = (int)block.Data.GetValue(offset - block.Address);
            if (isDoubleWidth)
            {
                var val2 = (int)block2.Data.GetValue(offset - block2.Address);
                // The X and Y 24-bit words are passed in that order to
                // BitManipulations.ConcatInt32 together with the word size 3.
                return BitManipulations.ConcatInt32(val, val2, memorySize);
            }
            return val;
        }

        /// <summary>
        /// Wraps one "VS" element per symbol in a "VSS" root. The query runs when the XElement is
        /// constructed.
        /// </summary>
        public static XElement Serialize(IEnumerable<VariableSymbol> symbols)
        {
            return new XElement("VSS",
                from symbol in symbols
                select Serialize(symbol));
        }

        /// <summary>
        /// Attribute S keeps only what ParseMemorySpace needs to rebuild the space name: "Xy" for
        /// any name starting with "Xy", otherwise the first letter. For example, "Yram24" becomes
        /// "Y" and "Xyram48" becomes "Xy".
        /// </summary>
        private static XElement Serialize(VariableSymbol symbol)
        {
            // Not serializing the Value of the symbol, as defining files do not have variable values in them.
            return new XElement("VS",
                new XAttribute("N", symbol.DecoratedName),
                new XAttribute("A", "0x" + symbol.Address.ToString("x5", CultureInfo.InvariantCulture)),
                new XAttribute("S", symbol.MemorySpace.Name.StartsWith("Xy") ? "Xy" : symbol.MemorySpace.Name.Substring(0, 1)),
                new XAttribute("WS", symbol.WordSize.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("WC", symbol.WordCount.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("L", symbol.IsLocal ? "T" : "F"));
        }

        public static IEnumerable<VariableSymbol> DeSerialize(IEnumerable<XElement> xElement, IEnumerable<MemoryBlock> memory)
        {
            // Only these six memory space names are indexed. Blocks with any other space name are
            // never used to fill values.
            var memories = new Dictionary<string, List<MemoryBlock>>
            {
                { "Xram", new List<MemoryBlock>() },
                { "Yram", new List<MemoryBlock>() },
                { "Xram24", new List<MemoryBlock>() },
                { "Yram24", new List<MemoryBlock>() },
                { "Xyram", new List<MemoryBlock>() },
                { "Xyram48", new List<MemoryBlock>() }
            };
            foreach (var name in memories.Keys)
            {
                memories[name].AddRange(memory.Where(m => m.MemorySpace.Name == name));
            }
            // Descendants finds "VS" elements at any depth. ToList builds and fills every symbol
            // once, right away, instead of on each enumeration.
            return xElement.Descendants("VS").Select(item => InnerDeserialization(item, memories)).ToList();
        }

        private static VariableSymbol InnerDeserialization(XElement xElement, Dictionary<string, List<MemoryBlock>> memories)
        {
            // Drops the two-character "0x" prefix written by Serialize and parses the rest as hex.
            // A missing attribute throws a NullReferenceException.
            var address = int.Parse(xElement.Attribute("A").Value.Substring(2), NumberStyles.AllowHexSpecifier);
            var name = xElement.Attribute("N").Value;
            var sectionName = xElement.Attribute("S").Value;
            var isLocal = xElement.Attribute("L").Value == "T";
            var wordSize = int.Parse(xElement.Attribute("WS").Value);
            var memorySpace = ParseMemorySpace(sectionName, wordSize);
            var wordCount = int.Parse(xElement.Attribute("WC").Value);
            var localizedName = name;
            // Name loses a leading "X_" while DecoratedName keeps the full text. For example,
            // "X_gain" gives Name "gain".
            if (localizedName.StartsWith("X_")) { localizedName = localizedName.Substring(2); }

            // Not deserializing the Value of the symbol, as defining files do not have variable values in them.
            var symbol = new VariableSymbol(localizedName, name, address, memorySpace, wordCount, null)
            {
                IsLocal = isLocal
            };
            // The result is ignored. If no block covers the symbol, it keeps its type's default
            // value.
            symbol.SetFromMemoryBlocks(memories);
            return symbol;
        }

        private static MemorySpace ParseMemorySpace(string sectionName, int wordSize)
        {
            // Rebuilds the name from the S and WS attributes: "X" with 2 gives "Xram", "Y" with 3
            // gives "Yram24", and "Xy" with 6 gives "Xyram48". Word sizes other than 3 and 6 get
            // no suffix, so "Xy" with 4 gives "Xyram". Each call creates a new MemorySpace.
            var name = sectionName + "ram";
            switch (wordSize)
            {
                case 3:
                    name += "24";
                    break;
                case 6:
                    name += "48";
                    break;
            }

            return new MemorySpace(name, wordSize);
        }



        internal static VariableSymbol CombineSymbols(VariableSymbol xSymbol, VariableSymbol ySymbol)
        {
            // The double-width space has twice the X word size. Size 2 becomes "Xyram" with 4, and
            // any other size becomes "Xyram48", so 3 gives 6.
            var xyMemorySpace = new MemorySpace(xSymbol.WordSize == 2 ? "Xyram" : "Xyram48", xSymbol.WordSize * 2);

            // All metadata comes from xSymbol. The value starts as the type default and is not
            // joined from X and Y values; SetFromMemoryBlocks fills it later from Xram/Yram
            // blocks.
            var symbol = new VariableSymbol(xSymbol.Name, xSymbol.DecoratedName, xSymbol.Address, xyMemorySpace, xSymbol.WordCount, xSymbol.FirmwareVariableType)
            {
                IsLocal = xSymbol.IsLocal
            };
            return symbol;
        }

        public bool Equals(VariableSymbol other)
        {

            // Equality uses address, memory space, name and word count only. DecoratedName, Type
            // and Value are ignored.
            return Address.Equals(other.Address) && MemorySpace.Equals(other.MemorySpace) && Name.Equals(other.Name) &&
                   WordCount.Equals(other.WordCount);
        }

        public object Clone()
        {
            // Returns a copy made by CreateFromOther, which gives array values their own copied
            // elements.
            return CreateFromOther(this);
        }
    }
}
