/*
 * Range feature that shows two chosen values as localized labels: a Value equal to OffValue or
 * OnValue is looked up by OffId or OnId, and other integers are shown as raw text. Both
 * constructors take the string service from the ConfigMan singleton rather than copying it from
 * the source feature.
 */
using System;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DomainFeatures
{
    public class OnOffRangeFeature: RangeValueFeature
    {
        #region Private fields

        private readonly IStringServiceManager _StringServiceManager;

        #endregion

        #region Properties

        public int OffValue { get; set; }

        public int OnValue { get; set; }

        public string OnId { get; set; }

        public string OffId { get; set; }

        public override object DisplayValue
        {
            get
            {
                // Only a boxed int or double is accepted; any other type is reported, and an empty
                // name with id -1 is returned.
                if (this.Value.GetType() != typeof(int) && this.Value.GetType() != typeof(double))
                {
                    ExceptionHandler.HandleException(new ArgumentException("OnOffRangeFeature value of undefined type"));

                    return new ObjectName(-1, string.Empty);
                }

                ObjectName displayValue = new ObjectName();
                int currentValue;

                // Parsing the text form lets a double with no fraction count as an integer: 3.0
                // prints as "3" and parses to 3, while 2.5 prints as "2.5", fails to parse and
                // falls through to the empty name.
                if (int.TryParse(this.Value.ToString(), out currentValue))
                {
                    // OffValue is tested first, so if both values are equal, the Off label is
                    // shown.
                    if (currentValue == this.OffValue)
                    {
                        displayValue = this._StringServiceManager.GetString(this.OffId);
                    }
                    else if (currentValue == this.OnValue)
                    {
                        displayValue = this._StringServiceManager.GetString(this.OnId);
                    }
                    else
                    {
                        // An unmatched value is shown as its own text with id -1; for example,
                        // with Off 0 and On 1, a Value of 7 gives "7".
                        displayValue = new ObjectName(-1, this.Value.ToString());

                    }

                    return displayValue;
                }

                return new ObjectName(-1, string.Empty);
            }
        }

        #endregion

        public OnOffRangeFeature()
        {
            this._StringServiceManager = ConfigMan.Instance.StrServiceManager;
        }

        public OnOffRangeFeature(OnOffRangeFeature feature)
            : base(feature)
        {
            this.OnValue = feature.OnValue;
            this.OffValue = feature.OffValue;
            this.OnId = feature.OnId;
            this.OffId = feature.OffId;
            // The string service is fetched again from ConfigMan, not taken from the source
            // feature.
            this._StringServiceManager = ConfigMan.Instance.StrServiceManager;
        }

        public override object Clone()
        {
            return new OnOffRangeFeature(this);
        }
    }
}
