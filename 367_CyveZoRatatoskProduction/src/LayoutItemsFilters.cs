/*
 * Parses a comma-separated rule string into two regular expressions and an include flag. Equality
 * compares the pattern text and the flag rather than object identity. The comparer hashes those
 * same three parts, so hashed collections that use it treat rules with identical patterns and flag
 * as one.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CyveZo.Ratatosk.Production
{
    public class LayoutItemFilterRule : IEquatable<LayoutItemFilterRule>
    {

        public bool IsIncludeRule { get; private set; }
        public Regex First { get; private set; }
        public Regex Second { get; private set; }

        /// <summary>
        /// Simple filter rules for filtering hearingprogram.
        /// </summary>
        /// <param name="rule">Comma separated names. (Second part is optional)</param>
        public LayoutItemFilterRule(string rule)
        {
            // Examples: "+Volume, Int.*" gives an include rule with First "Volume" and Second
            // "Int.*", while "Gain" gives an exclude rule with First "Gain" and Second ".*".
            string[] rules = rule.Split(',');
            if (rules.Length == 0)
                throw new LayoutException("Expected comma separated pair");

            string ruleOne = rules[0].Trim();
            // When no second part is given, Second matches anything.
            string ruleTwo = ".*";

            if (rules.Length > 1)
            {
                ruleTwo = rules[1].Trim();
            }

            // A leading "+" marks an include rule and is stripped before the pattern is compiled;
            // without it IsIncludeRule stays false.
            if (ruleOne.StartsWith("+"))
            {
                IsIncludeRule = true;
                ruleOne = ruleOne.Substring(1);
            }

            // A bare "+" or an empty first part becomes ".*", so the rule matches any first value.
            if (String.IsNullOrEmpty(ruleOne))
                ruleOne = ".*";

            First = new Regex(ruleOne);
            Second = new Regex(ruleTwo);
        }

        public override bool Equals(object obj)
        {
            return this.Equals((LayoutItemFilterRule)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool Equals(LayoutItemFilterRule other)
        {
            if (other == null)
                return false;
            
            // Rules are compared by their pattern source text, not by how the compiled regexes
            // behave.
            return First.ToString() == other.First.ToString() &&
                Second.ToString() == other.Second.ToString() &&
                IsIncludeRule == other.IsIncludeRule;
        }
    }

    internal class LayoutItemFilterRuleComparer : IEqualityComparer<LayoutItemFilterRule>
    {
        public bool Equals(LayoutItemFilterRule x, LayoutItemFilterRule y)
        {
            return x.Equals(y);
        }

        public int GetHashCode(LayoutItemFilterRule obj)
        {
            // The hash is built from the same three parts that Equals compares, so equal rules
            // always produce equal hashes.
            return (obj.First.ToString() + obj.Second?.ToString() + obj.IsIncludeRule.ToString()).GetHashCode();
        }
    }
}
