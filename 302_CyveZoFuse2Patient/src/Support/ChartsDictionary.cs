/*
 * Dictionary keyed by ADL chart kind, holding that kind's chart model.
 */
using System.Collections.Generic;

namespace CyveZo.Fuse2.Patient.Support
{
    public class ChartsDictionary : Dictionary<ADLChart, Models.BaseChartModel>
    {
    }
}
