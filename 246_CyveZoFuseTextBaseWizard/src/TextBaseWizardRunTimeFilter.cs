/*
 * Stores an integer bit mask and exposes two of its bits as exclusion flags, which categories,
 * problems and solutions inherit.
 */
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.TextBaseWizard {
    public class TextBaseWizardRunTimeFilter : DomainBase
    {
        private int _RunTimeFilter;

        /// <summary>
        /// Flag indication run time values
        /// </summary>
        public int RunTimeFilter
        {
            get { return _RunTimeFilter; }
            set { _RunTimeFilter = value; }
        }

        public bool IsExcludedFromLinearMode 
        {
            // Only bit 0 is tested here, so a filter of 3 excludes from both modes and a filter of
            // 2 only from pediatric mode.
            get {return ((RunTimeFilter & 0x01)>0)?true:false; }
 
        }

        public bool IsExcludedFromPediatricMode
        {
            get { return ((RunTimeFilter & 0x02) > 0) ? true : false; }

        }

    }
}
