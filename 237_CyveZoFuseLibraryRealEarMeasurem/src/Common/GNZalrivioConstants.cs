/*
 * Holds constants shared with the measurement host: device name strings, a process name, the
 * numeric IMC command codes and, for each command, enums of its parameter values and return codes.
 * Many enum members are unnumbered and count up by one from the previous value, so inserting or
 * reordering a member shifts every later value. RemImcCommandCode mirrors these command numbers.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.Common
{
    public static class GNZalrivioConstants
    {
        public const string FreefitUsb = "SoundHub";
        public const string AuricalPlusUsb = "Aurical USB";

        public const string ZalriVioProcessName = "GARNOTIA4OMS";

        /// <summary>
        /// Implicit members continue from the last explicit value. From ic_GetCSignalLevel = 17,
        /// ic_GetCSignalName is 22; from ic_SetSignalLevel = 33, ic_ShowSide is 40; and from
        /// ic_Calibration = 48, ic_EnabledMultipleCurves is 52.
        /// </summary>
        public enum IMCCommands
        {
            oc_SetProtocolNo = 1,
            oc_ShowModule = 2
            ,
            ic_GetCSignalLevel = 17,
            ic_GetCSignalTypes,
            ic_GetCSignalFreqRange,
            ic_GetCCouplerCodes,
            ic_GetCMeasurementTypes,
            ic_GetCSignalName,
            ic_SetSignalLevel = 33,
            ic_SetSignalType,
            ic_SetFreqRange,
            ic_SetCouplerCode,
            ic_SetMeasurement,
            ic_SetTargetCurve,
            ic_ClrCurve,
            ic_ShowSide,
            ic_Calibration = 48,
            ic_StartMeas,
            ic_StopMeas,
            ic_StoreData,
            ic_EnabledMultipleCurves,
            ic_Reserved = 255,
            ic_OpenRem = 256
        }

        /// <summary>
        /// Two members mean success: ocer_OK = 1 and ocer_OK_New = 0. The per-command return enums
        /// below reuse 3 for a running measurement and 5 for a connection failure.
        /// </summary>
        public enum ocerValues
        {
            ocer_OK = 1,
            ocer_OK_New = 0,
            ocer_Running = 3,
            ocer_NotSupport = 4,
            ocer_Communication = 5,
            ocer_Other = 6
        }

        // oc_SetProtocolNo	#Params
        public enum oc_SetProtocolNo_ParamValues
        {
            OnlyProtocol = 1
        }

        //IC_ClrCurve #ReturnValues
        public enum ic_ClrCurve_ReturnValues
        {
            CurveTypeValidAndCurveDeleted = 1,
            CurveTypeNotValid = 4,
            MeasurementRunning = 3
        }

        //IC_GetCCouplerCodes #Params
        public enum ic_GetCCouplerCodes_TIGCouplerCode
        {
            icc_RealEar = 1,
            icc_IEC711,
            icc_20cc,
            icc_FreibKK,
            icc_FreibKKK,
            icc_User1,
            icc_User2,
            icc_User3,
            icc_User4,
            icc_User5
        }

        //IC_GetCMeasurementTypes #ReturnValues
        public enum ic_GetCMeasurementTypes_MeasurementBitLocations
        {
            /// <summary>
            /// Each location n pairs with the mask 1 &lt;&lt; n in
            /// ic_GetCMeasurementTypes_MeasurementBitMasks. For example, REUR at bit 1 is 0x02,
            /// RECD at bit 6 is 0x40, and bit 12 is 0x1000.
            /// </summary>
            REUR = 1,
            REAR,
            REIR,
            REOR,
            RESR,
            RECD,
            ConcurrentBinauralSupport = 12
        }

        //IC_GetCMeasurementTypes #ReturnValues
        public enum ic_GetCMeasurementTypes_MeasurementBitMasks
        {
            /// <summary>
            /// Test a measurement-types reply with (value &amp; mask) != 0; bit 0 has no type.
            /// </summary>
            REUR = 0x02,
            REAR = 0x04,
            REIR = 0x08,
            REOR = 0x10,
            RESR = 0x20,
            RECD = 0x40,
            ConcurrentBinauralSupport = 0x1000
        }

        //IC_GetCSignalTypes #ReturnValues
        public enum ic_GetCSignalTypes_SignalNoBitLocations
        {
            /// <summary>
            /// Locations 1 to 8 are built-in signal types and 17 to 31 are OEM slots. Counting up
            /// from 17 puts ist_OEM15 at 31, and locations 9 to 16 are unassigned.
            /// </summary>
            ist_Tone = 1,
            ist_Warble,
            ist_NarrNoise,
            ist_TwoTone,
            ist_WhiteNoise,
            ist_PinkNoise,
            ist_SpeechNoise,
            ist_Patient,
            ist_OEM1 = 17,
            ist_OEM2,
            ist_OEM3,
            ist_OEM4,
            ist_OEM5,
            ist_OEM6,
            ist_OEM7,
            ist_OEM8,
            ist_OEM9,
            ist_OEM10,
            ist_OEM11,
            ist_OEM12,
            ist_OEM13,
            ist_OEM14,
            ist_OEM15
        }

        //IC_OpenRem #Params
        public enum ic_OpenRem_Params
        {
            /// <summary>
            /// Neither member is numbered, so Disable is 0 and Enable is 1.
            /// </summary>
            DisableOpenRemMeasurements,
            EnableOpenRemMeasurements
        }

        //IC_OpenRem #ReturnValues
        public enum ic_OpenRem_ReturnValues
        {
            CommandSucceeded = 1,
            MeasurementRunning = 3
        }

        //IC_SetSignalLevel #ValidLevels
        public enum ic_SetSignalLevel_ValidLevels
        {
            /// <summary>
            /// Only 45 to 90 dB in 5 dB steps are listed, and each member's value is its level in
            /// dB.
            /// </summary>
            dB45 = 45,
            dB50 = 50,
            dB55 = 55,
            dB60 = 60,
            dB65 = 65,
            dB70 = 70,
            dB75 = 75,
            dB80 = 80,
            dB85 = 85,
            dB90 = 90
        }

        //IC_SetTargetCurve #ReturnValues
        public enum ic_SetTargetCurve_ReturnValues
        {
            /// <summary>
            /// Implicitly 0 for not shown and 1 for shown.
            /// </summary>
            TargetCurveNotShown,
            TargetCurveShown
        }

        //IC_ShowSide #ParamValues
        public enum ic_ShowSide_ParamValues
        {
            /// <summary>
            /// Left is 0 and right is 1.
            /// </summary>
            ShowLeftSide,
            ShowRightSide
        }

        //IC_Calibration #ReturnValues
        public enum ic_Calibration_ReturnValues
        {
            TubeCalibrationStarted = 1,
            MeasurementAlreadyRunning = 3,
            CouldNotConnectToFreeFit = 5
        }

        //IC_StartMeas #ReturnValues
        public enum ic_StartMeas_ReturnValues
        {
            MeasurementStarted = 1,
            MeasurementAlreadyRunning = 3,
            CouldNotConnectToFreeFit = 5
        }

        //IC_StopMeas #Params
        public enum ic_StopMeas_Params
        {
            /// <summary>
            /// Waiting is 0 and stopping immediately is 1.
            /// </summary>
            WaitForCurrentMeasurementToStop,
            StopMeasurementImmediately
        }

        //IC_StoreData #ReturnValues
        public enum ic_StoreData_ReturnValues
        {
            MeasurementDataStored = 1,
            MeasurementRunning = 3,
            CouldNotConnectToFreeFit = 5,
            /// <summary>
            /// Unnumbered, so it follows 5 and equals 6, the same value as ocer_Other.
            /// </summary>
            OtherError
        }

        /// <summary>
        /// IMC Command Parameters for OC_ShowModule
        /// </summary>
        public static class oc_ShowModuleOptions
        {
            public const int osc_HideControls = 1;


            public const int ShowGraphInRect = 4;

            /// <summary>
            /// The options combine as bits. ShowGraphInRect 4 plus osc_ShowControls 8 gives 12, and
            /// adding 2 gives the start-minimized forms 6 and 14.
            /// </summary>
            public const int ShowGraphAndControlPanelInRect = 12;

            public const int ShowGraphInRectStartMinimized = 6;

            public const int ShowGraphAndControlpanelInRectStartMinimized = 14;

            public const int osc_ShowControls = 8;
        }

        /// <summary>
        /// Codes 1 to 10 alternate left then right, with odd values on the left, e.g. itc_Target_L
        /// 7 and itc_Target_R 8. The block starting at 256 holds the _SPL and _B codes, ending with
        /// itc_REIR_B_U at 262.
        /// </summary>
        public enum TIGCurveTypeCode
        {
            itc_REUR_L = 1,
            itc_REUR_R,
            itc_REAR_L,
            itc_REAR_R,
            itc_REIR_L_C,
            itc_REIR_R_C,
            itc_Target_L,
            itc_Target_R,
            itc_REIR_L_U,
            itc_REIR_R_U,
            itc_REAR_L_SPL = 256,
            itc_REAR_R_SPL,
            itc_REAR_B_SPL,
            itc_REUR_B,
            itc_REAR_B,
            itc_REIR_B_C,
            itc_REIR_B_U,
            // The start-measurement results 242's Noah 4 host accepts.
            TIGCurveType_CouplerPeak_Left,
            TIGCurveType_RealearPeak_Left,
            TIGCurveType_RECDUForUP_Left,
            TIGCurveType_MCLGain_RightEar,
            TIGCurveType_MCLGain_LeftEar,
        }
    }
}
