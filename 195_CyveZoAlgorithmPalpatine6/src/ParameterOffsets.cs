/*
 * Keeps a table that maps condition expressions over option names to offset calculators, and
 * applies each matching calculator to a value. The table is filled from text such as
 * "{Open:2;MusicModeOn&!Omni:*0.5}": each ';'-separated entry is a condition, then ':', then a
 * rule read by OffsetCalculator.GetOffsetCalculator. ApplyOffsetTo tests each key against an
 * option string through IsOffsetNeeded and its And, Or and Not helpers. ToString, Equals and the
 * serializer let a table round-trip through text and be compared by content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Palpatine6
{
    public class ParameterOffsets
    {
        /// <summary>
        /// Keys are the condition texts as written, and values are the calculators parsed from the
        /// rule after the ':'.
        /// </summary>
        protected Dictionary<string, OffsetCalculator> offsetInfos_ = new Dictionary<string, OffsetCalculator>();

        public ParameterOffsets()
        {

        }

        public override string ToString()
        {
            if (offsetInfos_.Count == 0)
                return "";

            // Writes "key:rule;" for each entry, for example "Open:2;MusicModeOn:*0.5;", and the
            // next line drops the final ';'. An empty table returns "" before this point, which
            // keeps Remove from receiving a negative index.
            string toBeReturned = offsetInfos_.Keys.Aggregate(new StringBuilder(), (sb, s) => sb.AppendFormat("{0}:{1};", s, offsetInfos_[s].ToString())).ToString();
            return toBeReturned.Remove(toBeReturned.Length - 1);//remove last semicolon
        }

        /// <summary>
        /// Null or empty text yields an empty table. Malformed text throws
        /// PropertyValidationException rather than returning a failure flag.
        /// </summary>
        public static ParameterOffsets TryParse(string text)
        {
            ParameterOffsets toBeReturned = new ParameterOffsets();
            toBeReturned.PopulateOffsetTable(text);
            return toBeReturned;
        }

        private bool IsValidOffsetName(string offsetName)
        {
            // Both '&' and '!' are turned into '|', so every operator becomes a split point. For
            // example, "Open&!MusicModeOn" becomes "Open||MusicModeOn", which splits into "Open",
            // "" and "MusicModeOn". The empty piece is skipped below.
            string[] splittedConditions = offsetName.Replace(OffsetConstants.SEPARATOR_OF_AND_CONDITIONS, OffsetConstants.SEPARATOR_OF_OR_CONDITIONS).Replace(OffsetConstants.SEPARATOR_OF_NOT_CONDITIONS, OffsetConstants.SEPARATOR_OF_OR_CONDITIONS).Split(char.Parse(OffsetConstants.SEPARATOR_OF_OR_CONDITIONS));
            foreach (string c in splittedConditions)
            {
                if (string.IsNullOrEmpty(c) == false && OffsetConstants.IsValidOffsetName(c.Trim()) == false)
                    return false;
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(ParameterOffsets))
                return false;

            // The tables are compared by content: the same keys, with calculators whose text
            // forms match.
            if (((ParameterOffsets)obj).offsetInfos_.Count != this.offsetInfos_.Count)
                return false;

            foreach (string offsetKey in ((ParameterOffsets)obj).offsetInfos_.Keys)
            {
                if (this.offsetInfos_.Keys.Contains(offsetKey) == false)
                    return false;

                // Calculators are matched by their text forms, so an addition of 2 and a
                // multiplication by 2 differ ("2" against "*2").
                if (this.offsetInfos_[offsetKey].ToString() != ((ParameterOffsets)obj).offsetInfos_[offsetKey].ToString())
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // The hash is built from the keys joined in enumeration order; the calculators play no
            // part in it.
            int hashCode = 0;
            string allKeys = "";
            foreach (string offsetKey in offsetInfos_.Keys)
                allKeys += offsetKey;

            hashCode ^= EqualityComparer<string>.Default.GetHashCode(allKeys);
            return hashCode;
        }

        public static bool operator ==(ParameterOffsets a, ParameterOffsets b)
        {
            // The cast to object makes this a reference null check that does not call this
            // operator again.
            if ((object)a == null)
                return (object)b == null;
            return a.Equals(b);
        }

        public static bool operator !=(ParameterOffsets a, ParameterOffsets b)
        {
            return !(a == b);
        }

        private void PopulateOffsetTable(string offsetInfoString)
        {

            if (string.IsNullOrEmpty(offsetInfoString))
                return;

            // Trailing ';' and ',' are trimmed, so "Open:2;" parses the same as "Open:2".
            char[] charsToTrim = { OffsetConstants.SEPARATOR_OF_OFFSET_TYPE.ToCharArray()[0], OffsetConstants.SEPARATOR_OF_VALUES.ToCharArray()[0] };
            offsetInfoString = offsetInfoString.Replace('{', ' ');
            offsetInfoString = offsetInfoString.Replace('}', ' ');

            offsetInfoString = offsetInfoString.Trim();
            offsetInfoString = offsetInfoString.TrimEnd(charsToTrim);

            string[] splittedOffsetInfoStrings = offsetInfoString.Split(OffsetConstants.SEPARATOR_OF_OFFSET_TYPE.ToCharArray());

            if (splittedOffsetInfoStrings.Length == 0)
                return;

            foreach (string offsetInfoStr in splittedOffsetInfoStrings)
            {
                string[] splittedOffsetInfo = offsetInfoStr.Split(OffsetConstants.SEPARATOR_OF_OPTIONS.ToCharArray());

                // A piece without ':' throws. Any text after a second ':' is ignored.
                if (splittedOffsetInfo.Length < 2)
                    throw new PropertyValidationException("The offset should be in name:value format.\n" + offsetInfoString);

                // A rule containing ',' is rejected, so each key holds exactly one value.
                if (splittedOffsetInfo[1].Split(OffsetConstants.SEPARATOR_OF_VALUES.ToCharArray()).Length > 1)
                    throw new PropertyValidationException("The offset should be in name:value format.\n" + offsetInfoString);

                if (IsValidOffsetName(splittedOffsetInfo[0]) == false)
                    throw new PropertyValidationException("The offset name is not valid.\n" + offsetInfoString);
                try
                {
                    OffsetCalculator offsetCalc = OffsetCalculator.GetOffsetCalculator(splittedOffsetInfo[1]);
                    // If a condition appears twice, the later rule replaces the earlier one.
                    offsetInfos_[splittedOffsetInfo[0]] = offsetCalc;
                }
                catch
                {
                    // Parse errors from GetOffsetCalculator are rethrown as
                    // PropertyValidationException together with the whole offset text.
                    throw new PropertyValidationException("The format of value in offset string is not correct.\n" + offsetInfoString);
                }
            }
        }

        /// <summary>
        /// Each matching calculator works on the result of the one before, in key enumeration
        /// order. For example, with only "Open:2", a value of 10 with option "Open" becomes 12.
        /// </summary>
        public double ApplyOffsetTo(double toBeOffseted, string option)
        {
            foreach (string offsetIfNeeded in offsetInfos_.Keys)
            {
                if (IsOffsetNeeded(offsetIfNeeded, option))
                    toBeOffseted = offsetInfos_[offsetIfNeeded].CalculateOffset(toBeOffseted);

            }
            return toBeOffseted;
        }

        /// <summary>
        /// A key containing '&amp;' is treated entirely as an AND of terms, even if it also holds
        /// '|'. Each term matches when option contains it as a substring. For example,
        /// "Open&amp;!MusicModeOn" against "Open AfxSlow" is true.
        /// </summary>
        private bool IsOffsetNeeded(string parameterOffset, string option)
        {
            string[] splittedByAnd = parameterOffset.Split(OffsetConstants.SEPARATOR_OF_AND_CONDITIONS.ToCharArray());
            string[] splittedByOr = parameterOffset.Split(OffsetConstants.SEPARATOR_OF_OR_CONDITIONS.ToCharArray());

            if (splittedByAnd.Length > 1)
                return CheckAndCondition(option, splittedByAnd);
            else
                if (splittedByOr.Length > 1)
                    return CheckOrCondition(option, splittedByOr);
                else
                {
                    if (CheckNotCondition(ref parameterOffset) == true)
                        return !option.Contains(parameterOffset);
                    else
                        return option.Contains(parameterOffset);
                }
        }

        /// <summary>
        /// Returns true on the first term that holds, whether it is a present name or a negated
        /// name that is absent.
        /// </summary>
        private bool CheckOrCondition(string option, string[] conditionsOr)
        {
            foreach (string condition in conditionsOr)
            {
                string conditionString = condition;
                if (CheckNotCondition(ref conditionString) == true)
                {
                    if (option.Contains(conditionString) == false)
                        return true;

                }
                else
                {
                    if (option.Contains(conditionString) == true)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Trims the term, reports whether it began with '!', and removes every '!' from it.
        /// </summary>
        private static bool CheckNotCondition(ref string condition)
        {
            condition = condition.Trim();
            bool startsWithNot = false;
            if (condition.StartsWith("!") == true)
                startsWithNot = true;

            condition = condition.Replace("!", "");

            return startsWithNot;
        }

        /// <summary>
        /// Returns false on the first term that fails, and true only when all terms hold.
        /// </summary>
        private static bool CheckAndCondition(string option, string[] conditionsAnd)
        {
            foreach (string condition in conditionsAnd)
            {
                string conditionString = condition;
                if (CheckNotCondition(ref conditionString) == true)
                {
                    if (option.Contains(conditionString) == true)
                        return false;

                }
                else
                {
                    if (option.Contains(conditionString) == false)
                        return false;
                }
            }
            return true;
        }
    }


    /// <summary>
    /// Adapts ParameterOffsets text to the Ratatosk serializer contracts. Deserializing goes
    /// through TryParse, so bad text throws PropertyValidationException.
    /// </summary>
    public class ParameterOffsetSerializer : ValueSerializer, IStringSerializer<ParameterOffsets>
    {
        public ParameterOffsets FromString(string text)
        {
            return ParameterOffsets.TryParse(text);
        }

        public string ToString(ParameterOffsets instance)
        {
            return instance.ToString();
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            return ToString((ParameterOffsets)value);
        }
    }
}
