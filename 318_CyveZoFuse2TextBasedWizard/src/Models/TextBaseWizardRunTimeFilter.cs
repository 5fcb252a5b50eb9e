namespace CyveZo.Fuse2.TextBasedWizard.Models
{
    /// <summary>
    /// Base class for the RunTimeFilter
    /// </summary>
    public class TextBaseWizardRunTimeFilter
    {
        /// <summary>
        /// Holds a bit set of TBWRunTimeFilter flags, so one choice can carry both exclusions at
        /// once, e.g. 3 = 1 | 2 excludes it from linear and pediatric mode. Zero means None and
        /// clears both flags.
        /// </summary>
        private int _RunTimeFilter;

        /// <summary>
        /// Gets and sets the filer value.
        /// Valid values can be found in the TBWRunTimeFilter class
        /// </summary>
        public int RunTimeFilter { 
            get { return _RunTimeFilter; }
            // No check is made here, so bits beyond 1 and 2 are stored but ignored by both Is...
            // properties.
            set { _RunTimeFilter = value; }
        }

        /// <summary>
        /// gets a Boolean value  from the RunTimeFilter() property indicating if a choise should be excluded from a set when a linearMode flag is set 
        /// </summary>
        public bool IsExcludedFromLinearMode => (RunTimeFilter & TBWRunTimeFilter.ExcludedFromLinearMode) > 0;

        /// <summary>
        /// gets a Boolean value  from the RunTimeFilter() property indicating if a choise should be excluded from a set when a pediatric mode flag is set 
        /// </summary>
        public bool IsExcludedFromPediatricMode => (RunTimeFilter & TBWRunTimeFilter.ExcludedFromPediatricMode) > 0;
    }
}
