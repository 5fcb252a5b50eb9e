/*
 * Prism event whose payload is a ChartContext holding an ear side and frequencies.
 */
using Prism.Events;
using CyveZo.Fuse2.GainAdjustment.ViewModels;

namespace CyveZo.Fuse2.FittingInfrastructure
{
    public class FrequenciesHighlightRequestEvent :PubSubEvent<ChartContext>
    {
    }
}
