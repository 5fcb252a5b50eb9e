/*
 * Adds two fitting-range lists, closed and open, to a chart view model; each list is read through
 * its property and paired with an Update method that takes a new list of values.
 */
namespace CyveZo.Fuse2.UICommon
{
    using System.Collections.Generic;
    using CyveZo.Fuse3.DomainSupport;

    public interface IAudiogramChartViewModel : IChartViewModel
    {
        List<FittingRangeValue> ClosedFittingRange { get; }

        List<FittingRangeValue> OpenFittingRange { get; }

        void UpdateClosedFittingRange(List<FittingRangeValue> fittingRangeValues);

        void UpdateOpenFittingRange(List<FittingRangeValue> fittingRangeValues);
    }
}
