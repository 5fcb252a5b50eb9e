/*
 * Converts strings to the algorithm's enum types with case-insensitive Enum.TryParse, and throws
 * when parsing fails instead of returning a default. Input-mode, autosteering and other-side
 * conversions throw ArgumentException; test-mode, bass-version and fixed-pattern conversions throw
 * AlgorithmException. TestModeSetups converts test mode names here before its table lookup.
 */
namespace CyveZo.Algorithm.Dooku3
{
    using System;

    using CyveZo.Algorithm.Core;

    /// <summary>
    /// Provides run-time safe conversion of string 'valid' InputModeType to proper InputModeType
    /// value that is used internally by the BassImplementation.
    /// </summary>
    public static class InputModeTypeConverter
    {
        public static InputModeType ConvertToInputMode(string inputMode)
        {
            InputModeType convInputMode;
            // TryParse also accepts numeric strings and comma-separated names, so "8" gives Omni
            // and an undefined number such as "99" parses to an unnamed value without an error.
            // Null or empty input fails and so throws.
            if (!Enum.TryParse(inputMode, true, out convInputMode))
            {
                throw new ArgumentException("The value '" + inputMode + "' was not recognized as a valid input mode.", nameof(inputMode));
            }

            return convInputMode;
        }

        /// <summary>
        /// Throws AlgorithmException, not ArgumentException, so a caller that catches only one of
        /// these types misses failures from the other conversions.
        /// </summary>
        public static TestModeType ConvertToTestMode(string testMode)
        {
            TestModeType convTestMode;
            if (!Enum.TryParse(testMode, true, out convTestMode))
            {
                throw new AlgorithmException("Failed converting the TestMode '" + testMode + "' string value to proper type value.");
            }

            return convTestMode;
        }

        public static BassVersionType ConvertToBassVersion(string bassVersion)
        {
            BassVersionType convBassVersion;
            if (!Enum.TryParse(bassVersion, true, out convBassVersion))
            {
                throw new AlgorithmException("Failed converting the BassVersion '" + bassVersion + "' string value to proper type value.");
            }

            return convBassVersion;
        }

        public static AutoSteeringActiveModeType ConvertToAutoSteeringActiveModeType(string autoSteeringActiveMode)
        {
            AutoSteeringActiveModeType convAutoSteeringActiveMode;
            if (!Enum.TryParse(autoSteeringActiveMode, true, out convAutoSteeringActiveMode))
            {
                throw new ArgumentException("The value '" + autoSteeringActiveMode + "' was not recognized as a valid AutoSteeringActiveModeType.");
            }

            return convAutoSteeringActiveMode;
        }

        /// <summary>
        /// FixedPatternType has None = -1, so both "None" and "-1" parse.
        /// </summary>
        public static FixedPatternType ConvertToFixedPatternType(string fixedPattern)
        {
            FixedPatternType convFixedPattern;
            if (!Enum.TryParse(fixedPattern, true, out convFixedPattern))
            {
                throw new AlgorithmException("Failed converting the FixedPatternType string '" + fixedPattern + "' value to proper type value.");
            }

            return convFixedPattern;
        }

        /// <summary>
        /// Parsing by name ignores declaration order: "5" gives DirEta even though DirEta is
        /// declared before Dir.
        /// </summary>
        public static OtherSideStateType ConvertToOtherSideStateType(string otherSideState)
        {
            OtherSideStateType convOtherSideState;
            if (!Enum.TryParse(otherSideState, true, out convOtherSideState))
            {
                throw new ArgumentException("The value '" + otherSideState + "' was not recognized as a valid OtherSideStateType.", nameof(otherSideState));
            }

            return convOtherSideState;
        }
    }
}
