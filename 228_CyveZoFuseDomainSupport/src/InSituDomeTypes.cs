using System.Collections.Generic;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainSupport
{
    /// <summary>
    /// The dome openings a product offers for in-situ audiometry, and the one chosen.
    /// </summary>
    public class InSituDomeTypes : DomainBase
    {
        private InSituDomeTypeValue _Value;

        public InSituDomeTypes()
        {
            Values = new List<InSituDomeTypeValue>();
        }

        public string ID { get; set; }
        public ObjectName Name { get; set; }
        public List<InSituDomeTypeValue> Values { get; set; }

        public InSituDomeTypeValue Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                NotifyChange("Value");
            }
        }
    }
}
