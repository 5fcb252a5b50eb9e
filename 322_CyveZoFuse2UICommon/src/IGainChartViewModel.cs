/*
 * Extends the fitting chart with visibility flags and tooltip strings for further curves, plus
 * update methods for the frequency lowering tooltip, which takes a level string, and for the step
 * size.
 */
namespace CyveZo.Fuse2.UICommon
{
    public interface IGainChartViewModel : IFittingChartViewModel
    {
        string FrequencyLoweringToolTip { get; set; }

        bool IsAppGainVisible { get; set; }

        bool IsFrequencyLoweringVisible { get; set; }

        bool IsMSGClampingVisible { get; set; }

        bool IsMSGVisible { get; set; }

        string MPOToolTip { get; set; }

        string MSGClampingToolTip { get; set; }

        string MSGToolTip { get; set; }

        void UpdateFrequencyLoweringToolTip(string level);

        void UpdateStepSizeToDFS();
    }
}
