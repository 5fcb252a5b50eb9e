/*
 * Numbers the commands exchanged with the module. Every value is set explicitly and the values are
 * not contiguous, so a member's number comes from its initializer and not from its position.
 */
namespace Privevex.IMC2.DataDefinitions
{
    public enum IMCCommandEnum : int
    {
        oc_SetProtocolNo            = 1,
        oc_ShowModule               = 2,
        ic_GetCSignals              = 17,
        /// <summary>
        /// ic_GetCCouplerCodes and ic_GetCSCCodes share the value 20, so a received 20 cannot tell
        /// them apart, and ToString on it may return either name.
        /// </summary>
        ic_GetCCouplerCodes         = 20,
        ic_GetCSCCodes              = 20,
        ic_GetCMeasTypes            = 21,
        ic_GetUnAverageData         = 22,
        ic_GetTargetCurve           = 23,
        ic_SetMaxSoundLevel         = 32,
        ic_SetMeasurementConditions = 33,
        ic_SetTargetCurve           = 38,
        ic_ClrCurve                 = 39,
        ic_ShowSide                 = 40,
        ic_ProbeCalibration         = 48,
        ic_StartMeasurement         = 49,
        ic_StopMeasurement          = 50,
        ic_StoreData                = 51,
        ic_Comment                  = 60,
        ic_MeasurementMode          = 61,
        ic_PerformInSituCalibration = 62,
        ic_SuppressInSituCalibration= 63,
        ic_PrepareSystem            = 64,
        ic_CustomCommand            = 70,
        ic_Reserved                 = 255
    }
}
