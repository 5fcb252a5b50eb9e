/*
 * Holds one row of the shifter mode table, linking a master mode name to a shift mode and a
 * bandsplit mode. The row converts to and from the text form MasterMode:ShiftMode;BandsplitMode.
 * The serializer class forwards to Parse and ToString so that the property system can read and
 * write single rows. Equality and hashing use all three strings.
 */
using System;
using CyveZo.Algorithm.Dooku3.TypesAndConverters;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    public class HighFrequencyShifterConfigMode
    {
        public readonly string HighFrequencyShifterShiftMode;
        public readonly string HighFrequencyShifterBandsplitMode;
        public readonly string MasterMode;

        const string FormatError =
            "The format of the HighFrequencyShifterModeConfig is not correct, should be in [MasterMode:HighFrequencyShifterShiftMode;HighFrequencyShifterBandsplitMode]";


        /// <summary>
        /// Leaves all three fields null, while GetHashCode needs all three to be non-null.
        /// </summary>
        public HighFrequencyShifterConfigMode() { }

        public HighFrequencyShifterConfigMode(string shiftMode, string bandsplitMode,
            string masterMode)
        {
            HighFrequencyShifterShiftMode = shiftMode;
            HighFrequencyShifterBandsplitMode = bandsplitMode;
            MasterMode = masterMode;
        }

        public static HighFrequencyShifterConfigMode Parse(string modeString)
        {
            // The text needs exactly one ':' and then exactly one ';'. E.g. "Mild:10 Hz;Mid (1500
            // Hz)" gives master "Mild", shift "10 Hz" and bandsplit "Mid (1500 Hz)".
            var outer = modeString.Split(':');

            if (outer.Length != 2)
            {
                throw (new FormatException(FormatError));
            }

            var inner = outer[1].Split(';');

            if (inner.Length != 2)
            {
                throw (new FormatException(FormatError));
            }

            // Only the master name is trimmed, and the constructor takes the parts in shift,
            // bandsplit, master order, unlike their order in the text.
            return new HighFrequencyShifterConfigMode(inner[0], inner[1], outer[0].Trim());
        }

        public override string ToString()
        {
            return MasterMode + ":" + HighFrequencyShifterShiftMode + ";" + HighFrequencyShifterBandsplitMode;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is HighFrequencyShifterConfigMode)) return false;
            var other = (HighFrequencyShifterConfigMode)obj;
            // This is plain string equality on all three fields, so any difference in case or
            // spacing makes two rows unequal.
            return other.MasterMode == MasterMode && other.HighFrequencyShifterShiftMode == HighFrequencyShifterShiftMode &&
                   other.HighFrequencyShifterBandsplitMode == HighFrequencyShifterBandsplitMode;
        }

        public override int GetHashCode()
        {
            // Equal rows always hash equally, because the hash is built only from the three fields
            // that Equals compares.
            return EqualsHelper.ShiftAndWrap(HighFrequencyShifterShiftMode.GetHashCode(), 4) ^
                EqualsHelper.ShiftAndWrap(HighFrequencyShifterBandsplitMode.GetHashCode(), 2) ^
                MasterMode.GetHashCode();
        }
    }

    public class HighFrequencyShifterConfigSerializer : ValueSerializer, IStringSerializer<HighFrequencyShifterConfigMode>
    {
        public HighFrequencyShifterConfigMode FromString(string text)
        {
            return HighFrequencyShifterConfigMode.Parse(text);
        }

        public string ToString(HighFrequencyShifterConfigMode instance)
        {
            return instance.ToString();
        }

        public override object Deserialize(string text)
        {
            return this.FromString(text);
        }

        public override string Serialize(object value)
        {
            // A value that is not a HighFrequencyShifterConfigMode throws InvalidCastException at
            // the cast.
            return this.ToString((HighFrequencyShifterConfigMode)value);
        }
    }
}
