/*
 * Domain value holding a minimum and a maximum for one frequency. Setting MinValue or MaxValue
 * raises a change notification through NotifyChange, but setting Frequency raises none.
 */
using CyveZo.Fuse.Common;
namespace CyveZo.Fuse.DomainSupport
{
    public class FittingRangeValue : DomainBase
    {
        private long minValue;
        private long maxValue;

        public long MinValue
        {
            get { return minValue; }
            set
            {
                minValue = value;
                NotifyChange("MinValue");
            }
        }
        public long MaxValue
        {
            get { return maxValue; }
            set
            {
                maxValue = value;
                NotifyChange("MaxValue");
            }
        }
        public long Frequency { get; set; }
    }
}
