/*
 * Middle level between category and solution. It wraps a domain TBWProblem and holds its solutions
 * in an observable long-keyed dictionary that starts empty, so items can be added straight away.
 */
using CyveZo.Fuse2.TextBasedWizard.Models.Support;
using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.TextBasedWizard.ViewModels
{
    public class TBWgProblem : TBWgBase
    {
        public TBWgProblem() : base()
        {
            _Solutions = new ObservableDictionary<long, TBWgSolution>();
        }

        private ObservableDictionary<long, TBWgSolution> _Solutions;
        public ObservableDictionary<long, TBWgSolution> Solutions
        {
            get { return _Solutions; }
            set { _Solutions = value; }
        }

        public TBWProblem FuseProblem { get; set; }
    }
}
