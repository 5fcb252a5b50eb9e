namespace CyveZo.Fuse.Library.RealEarMeasurement.AuricalPlusImpl
{
    /// <summary>
    /// Auricle Plus version of constants.
    /// </summary>
    public class AuricalPlusConstants
    {
        /// <summary>
        /// Remote Outputs.
        /// </summary>
        public enum TRemOutput : int
        {
            /// <summary>
            /// no output
            /// </summary>
            ro_NoOutput = -1,

            /// <summary>
            /// Line out Left
            /// </summary>
            ro_LeftLineOutput = 2,

            /// <summary>
            /// Line out Right
            /// </summary>
            ro_RightLineOutput = 3,
            
            /// <summary>
            /// BTE. AC-Adapter or 9V external power pack
            /// </summary>
            ro_PowerAmpBuildIn = 5,

            /// <summary>
            /// Reference Speaker
            /// </summary>
            ro_PowerAmpFreeField = 6,

            /// <summary>
            /// ITE, BTE, Custom Remote Shell, External Power Supply
            /// </summary>
            ro_PowerAmpExternal = 7,

            /// <summary>
            /// BTE, AC-Adaptor or 9V battery
            /// </summary>
            ro_TeleCoilBuildIn = 8,

            /// <summary>
            /// ITE, BTE, Custom Remote Shell, External Power Supply
            /// </summary>
            ro_TeleCoilExternal = 9,
            /// <summary>
            /// bone vibrator
            /// </summary>
            ro_Bone = 20,

            /// <summary>
            /// Monopol Phone  
            /// </summary>
            ro_PhoneLeft = 21,

            /// <summary>
            /// Monopol Phone
            /// </summary>
            ro_PhoneRight = 22,

            /// <summary>
            /// Intelligent Phone  
            /// </summary>
            ro_EARinsertLeft = 23,

            /// <summary>
            /// Intelligent Phone
            /// </summary>
            ro_EARinsertRight = 24,

            /// <summary>
            /// Simplyfied Phone
            /// </summary>
            ro_MEinsertLeft = 25,

            /// <summary>
            /// Simplyfied Phone
            /// </summary>
            ro_MEinsertRight = 26,
        }
    }
}
