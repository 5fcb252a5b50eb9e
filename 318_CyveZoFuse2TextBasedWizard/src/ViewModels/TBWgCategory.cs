/*
 * Wraps a domain TBWCategory for display and keeps its problems in an observable dictionary keyed
 * by long. The constructor creates that dictionary empty, so Problems is non-null unless the
 * setter replaces it with null.
 */
using CyveZo.Fuse2.TextBasedWizard.Models.Support;
using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.TextBasedWizard.ViewModels
{
    /// <summary>
    /// This is the graphics representation of the Domain object - TBWCategory
    /// </summary>
    public class TBWgCategory : TBWgBase
    {
        public TBWgCategory() : base()
        {
            _Problems = new ObservableDictionary<long, TBWgProblem>();
        }

        private ObservableDictionary<long, TBWgProblem> _Problems;
        public ObservableDictionary<long, TBWgProblem> Problems
        {
            get { return _Problems; }
            set { _Problems = value; }
        }

        public TBWCategory FuseCategory { get; set; }

    }
}
