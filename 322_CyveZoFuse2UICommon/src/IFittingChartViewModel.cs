/*
 * Nine visibility flags, one for each pairing of target, response or satisfy curves with soft,
 * medium or loud input, so any mix of them can be shown.
 */
namespace CyveZo.Fuse2.UICommon
{
    public interface IFittingChartViewModel : IChartViewModel
    {
        bool IsResponseLoudCurveVisible { get; set; }

        bool IsResponseMediumCurveVisible { get; set; }

        bool IsResponseSoftCurveVisible { get; set; }

        bool IsSatisfyLoudCurveVisible { get; set; }

        bool IsSatisfyMediumCurveVisible { get; set; }

        bool IsSatisfySoftCurveVisible { get; set; }

        bool IsTargetLoudCurveVisible { get; set; }

        bool IsTargetMediumCurveVisible { get; set; }

        bool IsTargetSoftCurveVisible { get; set; }
    }
}
