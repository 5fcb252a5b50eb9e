/*
 * Pairs a left-ear value with a right-ear value: one class holds two IFeature references, and the
 * generic class holds two values of any type. The parameterless constructors leave both sides
 * null, or default(T) in the generic form, for example 0 for int.
 */
using CyveZo.Fuse3.DomainSupport.Interfaces;

namespace CyveZo.Fuse2.BeepsVC.ViewModels.Common
{
    public class CombinedFeature
    {
        public IFeature LeftFeature { get; set; }
        public IFeature RightFeature { get; set; }

        public CombinedFeature()
            :this(null, null)
        {}

        public CombinedFeature(IFeature leftFeature, IFeature rightFeature)
        {
            LeftFeature = leftFeature;
            RightFeature = rightFeature;
        }
    }

    public class CombinedFeature<T>
    {
        public T LeftFeature { get; set; }
        public T RightFeature { get; set; }

        public CombinedFeature()
            : this(default(T), default(T))
        { }

        public CombinedFeature(T leftFeature, T rightFeature)
        {
            LeftFeature = leftFeature;
            RightFeature = rightFeature;
        }
    }
}
