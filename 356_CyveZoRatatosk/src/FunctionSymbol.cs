/*
 * Describes one firmware function by name, decorated name, address and section, and can run it on
 * a target through a Channel. Symbols round-trip through XML: Serialize writes an FSS element of
 * FS children, and DeSerialize rebuilds them, deriving the plain name from the stored decorated
 * name. CreateFromOther and Clone copy a symbol field by field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk
{
    public class FunctionSymbol : ICloneable
    {
        /// <summary>
        /// Used only by CreateFromOther, so copies skip the argument checks of the other
        /// constructor.
        /// </summary>
        private FunctionSymbol() { }

        internal bool IsLocal { get; set; }
        /// <summary>
        /// Rejects a null or empty name, a null or empty decorated name, a negative address and a
        /// null section; an empty section name is accepted. IsLocal is not set here and stays false
        /// unless assigned afterwards.
        /// </summary>
        internal FunctionSymbol(string name, string decoratedName, int address, string sectionName)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.NonEmptyStringRequired);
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
            if (sectionName == null)
            {
                throw new ArgumentNullException("sectionName");
            }

            Name = name;
            DecoratedName = decoratedName;
            Address = address;
            SectionName = sectionName;
        }

        internal static FunctionSymbol CreateFromOther(FunctionSymbol other)
        {
            return new FunctionSymbol
            {
                 Name=other.Name,
                 DecoratedName=other.DecoratedName,
                 Address = other.Address,
                 SectionName = other.SectionName,
                 IsLocal = other.IsLocal
            };
        }

        public int Address { get; private set; }
        public string Name { get; private set; }
        public string DecoratedName { get; private set; }
        public string SectionName { get; private set; }


        /// <summary>
        /// Executes the function using a CommunicationsChannel
        /// </summary>
        /// <param name="channel">The communication channel</param>
        public void Execute(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            channel.ExecuteFromAddress(Address);
        }

        [DebuggerNonUserCode]
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("Name = " + Name);
            builder.Append(" DecoratedName = " + DecoratedName);
            builder.Append(" Address = 0x" + Address.ToString("X8", CultureInfo.InvariantCulture));
            builder.Append(" SectionName= " + SectionName);
            return builder.ToString();
        }

        /// <summary>
        /// Builds a fixed-width row: Name and DecoratedName are each padded or cut to half the
        /// width, so width 20 gives two 10-character columns and an odd width such as 21 also gives
        /// 10. The address follows as at least four lowercase hex digits.
        /// </summary>
        public string ToString(int variableNameWidth)
        {
            var builder = new StringBuilder();
            builder.Append(Name.PadRight(variableNameWidth / 2).Substring(0, variableNameWidth / 2) + " ");
            builder.Append(DecoratedName.PadRight(variableNameWidth / 2).Substring(0, variableNameWidth / 2) + " ");
            builder.Append("0x" + Address.ToString("x4", CultureInfo.CurrentCulture) + " ");

            return builder.ToString();
        }

        public static XElement Serialize(IEnumerable<FunctionSymbol> symbols)
        {
            return new XElement("FSS", symbols.Select(symbol => Serialize(symbol)));
        }

        private static XElement Serialize(FunctionSymbol symbol)
        {
            // Only the decorated name is stored, and the plain name is rebuilt on reading. The
            // address is written as 0x plus at least five lowercase hex digits, e.g. 0x00a3f, and
            // IsLocal as T or F.
            return new XElement("FS",
                new XAttribute("N", symbol.DecoratedName),
                new XAttribute("A",
                    
                    "0x" + symbol.Address.ToString("x5", CultureInfo.InvariantCulture)),
                new XAttribute("S", symbol.SectionName),
                new XAttribute("L", symbol.IsLocal?"T":"F")
                    );
        }

        public static IEnumerable<FunctionSymbol> DeSerialize(IEnumerable<XElement> xElement)
        {
            // Collects FS elements at any depth under each given element, so callers pass the FSS
            // containers. The list is built at once, so parse errors surface here rather than
            // later.
            return xElement.Descendants("FS").Select(DeSerialize2).ToList();
        }

        private static FunctionSymbol DeSerialize2(XElement xElement)
        {
            // Substring(2) drops the 0x prefix written by Serialize before the hex parse.
            var address = int.Parse(xElement.Attribute("A").Value.Substring(2), NumberStyles.AllowHexSpecifier);
            var name = xElement.Attribute("N").Value;
            var lable = xElement.Attribute("S").Value;
            var islocal = xElement.Attribute("L").Value == "T";

            // The plain name is the decorated name without a leading X_, so X_main becomes main,
            // and a name without the prefix is kept as it is.
            string s = name;
            if (s.StartsWith("X_"))
            {
                s = s.Substring(2);
            }
            return new FunctionSymbol(s, name, address, lable) { IsLocal = islocal };
        }

        public object Clone()
        {
            return CreateFromOther(this);
        }
    }
}
