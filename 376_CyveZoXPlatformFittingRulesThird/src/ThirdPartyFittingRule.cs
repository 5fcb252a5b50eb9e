/*
 * Holds the patient and fitting options a third-party rule works from, as plain settable
 * properties with no validation, alongside the audiogram and frequency set the FittingRule base
 * receives. Only derived classes can construct it, and each of its three constructors applies the
 * same four defaults, leaving every other option at its type default until a caller sets it.
 */
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.FittingRules.ThirdParty.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    public class ThirdPartyFittingRule : FittingRule, IThirdPartyFittingRule
    { 
        /// <summary>
        /// Backing field for ClientType; the property reads and writes it with no checks.
        /// </summary>
        private AdultChild _ClientType;
        public AdultChild ClientType
        {
            get { return this._ClientType; }
            set { this._ClientType = value; }
        }
        /// <summary>
        /// No range check; stays 0 unless a caller sets it.
        /// </summary>
        public int Channels { set; get; }
        public DomainCurve CurvenHLToeHL { get; set; }
        public FittingDepth Depth{ get; set; }
        public NAL_Gender Gender { set; get; }
        public CompressionSpeed CompressionSpeed { set; get; }
        public NAL_Language LanguageOption { set; get; }
        public Limits Limiting { get; set; }
        public MicPositions MicPosition { get; set; }
        public Orientations Orientation { get; set; }
        public RealEarMeasurementData RECD { set; get; }
        public RealEarMeasurementData REUG { set; get; }

        public Tubings Tubing { get; set; }

        public Vents VentType { get; set; }

        public override void Process()
        {
            
        }
        /// <summary>
        /// The Gender, Depth, LanguageOption and CompressionSpeed defaults are repeated in all
        /// three constructors, so a changed default must be edited in each.
        /// </summary>
        protected ThirdPartyFittingRule()
        {
            Gender = NAL_Gender.Female;
            Depth = FittingDepth.FullyOpen;
            LanguageOption = NAL_Language.Language50to86;
            CompressionSpeed = CompressionSpeed.Middle;
        }
        protected ThirdPartyFittingRule(Audiogram source, FrequencySet frequencySet) : base(source, frequencySet)
        {
            Gender = NAL_Gender.Female;
            Depth = FittingDepth.FullyOpen;
            LanguageOption = NAL_Language.Language50to86;
            CompressionSpeed = CompressionSpeed.Middle;
        }
        protected ThirdPartyFittingRule(Audiogram source, Audiogram otherSideSource, FrequencySet frequencySet) : base(source, otherSideSource, frequencySet)
        {
            Gender = NAL_Gender.Female;
            Depth = FittingDepth.FullyOpen;
            LanguageOption = NAL_Language.Language50to86;
            CompressionSpeed = CompressionSpeed.Middle;
        }
    }

}
