/*
 * Event data naming an ear side, a feature and an optional feature value ID.
 */
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.TSG.ViewModels
{
    public class SyncEventArgs : EventArgs
    {
        /// <summary>
        /// Defaults to EarSide.None with empty strings, while the two-argument constructor leaves
        /// FeatureValueId null.
        /// </summary>
        public SyncEventArgs() : this(EarSide.None, string.Empty, string.Empty) { }
        public SyncEventArgs(EarSide primaryEarSide, string feature)
        {
            EarSide = primaryEarSide;
            Feature = feature;
        }
        public SyncEventArgs(EarSide primaryEarSide, string feature, string fvID)
        {
            EarSide = primaryEarSide;
            Feature = feature;
            FeatureValueId = fvID;
        }

        public EarSide EarSide { get; set; }
        public string Feature { get; set; }
        public string FeatureValueId { get; set; }
    }
}
