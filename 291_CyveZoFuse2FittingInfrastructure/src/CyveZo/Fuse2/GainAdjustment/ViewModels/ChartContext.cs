/*
 * Pairs an ear side with a list of integer frequencies. FrequenciesHighlightRequestEvent sends it
 * as its payload.
 */
using System.Collections.Generic;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels
{
    public class ChartContext
    {
        public EarSide Side { get; set; }

        public List<int> Frequencies { get; set; }
    }
}
