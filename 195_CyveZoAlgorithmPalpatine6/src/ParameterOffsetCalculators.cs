/*
 * Turns a short rule text into an object that adjusts a number, and lists the option names that
 * offset conditions may test. GetOffsetCalculator reads text that starts with '*' as a factor for
 * MultiplicationOffsetCalculator, and any other number as an addend for AdditionOffsetCalculator.
 * Each calculator's ToString writes text that GetOffsetCalculator reads back into the same kind
 * and value. OffsetConstants supplies the separators and the fixed set of valid names that callers
 * check conditions against.
 */
using CyveZo.Ratatosk.Product;
using System.Linq;
using System;
using System.Globalization;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// The base calculator returns its input unchanged and has an empty text form.
    /// </summary>
    public class OffsetCalculator
    {

        public virtual double CalculateOffset(double toBeOffset)
        {
            return toBeOffset;
        }

        public override string ToString()
        {
            return "";
        }

        /// <summary>
        /// For example, "*1.5" gives a calculator that turns 4 into 6, and "-3" gives one that
        /// turns 4 into 1. Parsing uses the invariant culture, so the decimal mark is '.'.
        /// NumberStyles.Any also allows surrounding spaces, signs and thousands separators. Text
        /// that cannot be parsed throws ArgumentException.
        /// </summary>
        public static OffsetCalculator GetOffsetCalculator(string equationToApply)
        {
            if (equationToApply.Trim().StartsWith("*"))
            {
                double offsetValue = 1.0;
                // Every '*' is removed, not only the leading one, before the rest is parsed as the
                // factor.
                if (double.TryParse(equationToApply.Replace("*", ""),
                    System.Globalization.NumberStyles.Any,
                    CultureInfo.InvariantCulture,
                    out offsetValue))
                    return new MultiplicationOffsetCalculator(offsetValue);
                else
                    throw new ArgumentException("Offset Rule: " + equationToApply + " cannot be parsed! Check Rule settings");

            }

            double addOffsetValue;
            if (double.TryParse(equationToApply,
                System.Globalization.NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out addOffsetValue))
                return new AdditionOffsetCalculator(addOffsetValue);
            else
                throw new ArgumentException("Offset Rule: " + equationToApply + " can not be parsed! Check Rule settings");
        }
    }


    public class AdditionOffsetCalculator : OffsetCalculator
    {
        private double offsetValue_;

        public AdditionOffsetCalculator(double offsetValue)
        {
            offsetValue_ = offsetValue;
        }

        public override double CalculateOffset(double toBeOffset)
        {
            return toBeOffset + offsetValue_;
        }

        public override string ToString()
        {
            // This is invariant-culture text with no prefix, so GetOffsetCalculator reads it back
            // as an addition.
            return offsetValue_.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class MultiplicationOffsetCalculator : OffsetCalculator
    {
        private double offsetValue_ = 1;

        public MultiplicationOffsetCalculator(double offsetValue)
        {
            offsetValue_ = offsetValue;
        }

        public override double CalculateOffset(double toBeOffset)
        {
            return toBeOffset * offsetValue_;
        }

        public override string ToString()
        {
            // The '*' prefix marks the value as a factor when the text is parsed again.
            return ("*"+offsetValue_.ToString(CultureInfo.InvariantCulture));
        }

    }




    public class OffsetConstants
    {
        public const string OFFSET_OPEN = "Open";
        public const string OFFSET_CLOSED = "Close";
        public const string OFFSET_MUSIC_MODE_ON = "MusicModeOn";
        public const string OFFSET_MUSIC_MODE_OFF = "MusicModeOff";
        public const string OFFSET_AFX_FAST = "AfxFast";
        public const string OFFSET_AFX_MEDIUM = "AfxMedium";
        public const string OFFSET_AFX_SLOW = "AfxSlow";
        public const string OFFSET_INITFREE_ON = "InitFreeOn";
        public const string OFFSET_INITFREE_OFF = "InitFreeOff";
        public const string OFFSET_OMNI = "Omni";
        public const string OFFSET_DUAL = "Dual";

        public const string OFFSET_BTE = "BehindTheEar";
        public const string OFFSET_ITE = "InTheEar";
        public const string OFFSET_MIC = "RemoteMic";

        public const string SEPARATOR_OF_OPTIONS = ":";
        public const string SEPARATOR_OF_VALUES = ",";
        public const string SEPARATOR_OF_OFFSET_TYPE = ";";

        public const string SEPARATOR_OF_AND_CONDITIONS = "&";
        public const string SEPARATOR_OF_OR_CONDITIONS = "|";
        public const string SEPARATOR_OF_NOT_CONDITIONS = "!";

        /// <summary>
        /// There are fourteen names, and each condition term in an offset key must be one of them.
        /// </summary>
        private static string[] VALID_OFFSETS = {
                                             OFFSET_OPEN,
                                             OFFSET_CLOSED,  
                                             OFFSET_MUSIC_MODE_ON, 
                                             OFFSET_MUSIC_MODE_OFF,
                                             OFFSET_AFX_FAST,
                                             OFFSET_AFX_MEDIUM,
                                             OFFSET_AFX_SLOW,
                                             OFFSET_INITFREE_ON,
                                             OFFSET_INITFREE_OFF,
                                             OFFSET_OMNI,
                                             OFFSET_DUAL,
                                             OFFSET_BTE,
                                             OFFSET_ITE,
                                             OFFSET_MIC,
                                             };

        /// <summary>
        /// Performs an exact, case-sensitive match on a single name. Callers trim and split
        /// compound conditions before calling it.
        /// </summary>
        public static bool IsValidOffsetName(string offsetName)
        {
            foreach (string validOffsetName in VALID_OFFSETS)
                if (offsetName == validOffsetName)
                    return true;

            return false;
        }
    }

}
