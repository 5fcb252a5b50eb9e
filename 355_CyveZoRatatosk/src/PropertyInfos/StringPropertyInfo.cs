/*
 * Describes a string property restricted to a list of allowed values: parsing returns the text
 * unchanged, and validation checks membership in the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk.Core.Properties;

namespace CyveZo.Ratatosk.PropertyInfos
{
    internal class StringPropertyInfo : FeaturePropertyInfo<string>
    {
        private readonly List<string> values = new List<string>();

        public StringPropertyInfo()
        {
            // Values is a read-only view over the same list, so entries added by the other
            // constructor appear in it.
            Values = new ReadOnlyCollection<string>(this.values);
        }

        internal StringPropertyInfo(IEnumerable<string> values)
            : this()
        {
            if (values != null)
            {
                this.values.AddRange(values);
            }
        }

        public ReadOnlyCollection<string> Values { get; private set; }

        protected override string ValidateValue(string value)
        {
            // Membership uses ordinal, case-sensitive equality. Because the list always exists, an
            // empty list rejects every value, including null.
            if (this.values != null && !this.values.Contains(value))
            {
                throw new ArgumentOutOfRangeException(string.Format(Resources.InvalidStringValue, value));
            }
            return value;
        }

        internal override string TypedParse(string value)
        {
            return value;
        }
    }
}
