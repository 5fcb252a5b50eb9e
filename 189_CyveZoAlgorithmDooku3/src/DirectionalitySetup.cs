/*
 * Holds one directionality configuration in public mutable fields that only the constructor sets:
 * whether it overrules, the fixed pattern and other-side state, bilateral and autosteering
 * settings, the HASS and AABB mix modes, the bass versions it applies to, and a description.
 * FittingModeSetups and TestModeSetups build their tables from it.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public class DirectionalitySetup
    {
        public bool Overrule;

        public FixedPatternType FixedPattern;

        public OtherSideStateType OtherSideState;

        public bool BilateralEnable;

        public AutoSteeringActiveModeType AutoSteeringActiveMode;

        public BilateralMixModeType HassMode;

        public BilateralMixModeType AabbMode;

        /// <summary>
        /// The array is stored as passed, not copied, so later changes to the caller's array show
        /// here. TestModeSetups.GetTestModesFromBassVersion searches it with Contains.
        /// </summary>
        public BassVersionType[] AllowedBassVersions;

        public string Description;

        public DirectionalitySetup(
            bool overrule,
            FixedPatternType fixedPattern,
            OtherSideStateType otherSideState,
            bool bilateralEnable,
            AutoSteeringActiveModeType autoSteeringActiveMode,
            BilateralMixModeType hassMode,
            BilateralMixModeType aabbMode,
            BassVersionType[] allowedBassVersions,
            string description)
        {
            this.Overrule = overrule;
            this.FixedPattern = fixedPattern;
            this.OtherSideState = otherSideState;
            this.BilateralEnable = bilateralEnable;
            this.AutoSteeringActiveMode = autoSteeringActiveMode;
            this.HassMode = hassMode;
            this.AabbMode = aabbMode;
            this.AllowedBassVersions = allowedBassVersions;
            this.Description = description;
        }
    }
}
