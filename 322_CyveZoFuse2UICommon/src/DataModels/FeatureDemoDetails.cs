using System;
using System.Collections.Generic;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.UICommon.DataModels
{
    /// <summary>
    /// One feature demo the counseling and feature screens show: the feature's name and
    /// explanation, its video, and whether the demo player offers it.
    /// </summary>
    public class FeatureDemoDetails
    {
        /// <summary>
        /// The counseling presenters' file, in the program's data folder.
        /// </summary>
        public const string COUNSELING_FILE = "Counseling.xml";

        public ObjectName FeatureName { get; set; }

        public ObjectName FeatureExplanation { get; set; }

        public Uri VideoSource { get; set; }

        public bool CanShowMore { get; set; }
    }

    /// <summary>
    /// What a screen hands the feature demo player: the demos and the one to start with.
    /// </summary>
    public class FeatureDemoDetailsContext
    {
        public IEnumerable<FeatureDemoDetails> Items { get; set; }

        public FeatureDemoDetails SelectedItem { get; set; }
    }
}
