using System.Collections.Generic;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingDataSerializable.Feature;
using CyveZo.XPlatform.FittingDataSerializable.Feature.Interfaces;
using CyveZo.XPlatform.FittingDataSerializable.Filter;

namespace CyveZo.XPlatform.FittingDataSerializable.Interfaces
{
    /// <summary>
    /// A class that contains the information set that is to be sent 
    /// as a program to the Connectivity SDK.
    /// </summary>
    public interface IProgramSerializable
    {
        /// <summary>
        /// Data parameters related to detectable receivers and an error that occurred.
        /// </summary>
        public DetectableReceiverLoggingDataSerializable DetectableReceiverLoggingData { get; set; }

        /// <summary>
        /// An abbreviated display string to represent the program.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// A string to indicate the corresponding environment bassed on 3DSP.
        /// </summary>
        public short EnvironmentId { get; set; }

        /// <summary>
        /// List of features available for the program
        /// </summary>
        public List<FeatureSerializable> Features { get; set; }

        /// <summary>
        /// Whether the program supports automatic switching among other applicable programs.
        /// </summary>
        public bool IsAutorelated { get; set; }

        /// <summary>
        /// Whether a generated or saved target is the gain target as opposed to the MPO.
        /// </summary>
        public bool IsTargetFittedToGain { get; set; }

        /// <summary>
        /// A numeric representation of the order that the program should show in the CDI file.
        /// </summary>
        public int ProgramIndex { get; set; }

        /// <summary>
        /// The value of the colloquial gain target for different input levels as settable by individual sessions.
        /// </summary>
        public List<SoundInputLevelSerializable> SavedGains { get; set; }

        /// <summary>
        /// The value of the colloquial MPO target for different input levels as settable by individual sessions.
        /// </summary>
        public SoundInputLevelSerializable SavedMPO { get; set; }

        /// <summary>
        /// The values of the satisfy targets.
        /// </summary>
        public List<SoundInputLevelSerializable> SavedSatisfyGains { get; set; }

        /// <summary>
        /// The hearing device side.
        /// </summary>
        public EarSide Side { get; set; }
    }
}
