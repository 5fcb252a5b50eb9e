using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.Support
{
    /// <summary>
    /// The input levels a brand's response charts draw as soft, medium and loud, and the names of
    /// their response, target and Satisfy current response series.
    /// </summary>
    public class ChartBrandCustomization
    {
        public InputLevels SoftLevel { get; set; }
        public InputLevels MediumLevel { get; set; }
        public InputLevels LoudLevel { get; set; }

        public string SoftResponseString { get; set; }
        public string MediumResponseString { get; set; }
        public string LoudResponseString { get; set; }

        public string SoftTargetString { get; set; }
        public string MediumTargetString { get; set; }
        public string LoudTargetString { get; set; }

        public string SoftSatisfyCurrentResponseString { get; set; }
        public string MediumSatisfyCurrentResponseString { get; set; }
        public string LoudSatisfyCurrentResponseString { get; set; }
    }
}
