/*
 * Declares six shared blackboard properties with their defaults. A command reads the device's
 * application calibration symbols after the program starts and copies them into those properties.
 * The command does this only for sound processing programs.
 */
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
    [Property("InputCalibrationProductionOffset",
        typeof(double),
        IsShared = true,
        DefaultValue = 0)]

    [Property("OutputCalibrationProductionOffset",
        typeof(double),
        IsShared = true,
        DefaultValue = 0)]

    [Property("ZoomRearFilterCoefficients",
        typeof(FilterCoefficients),
        CustomSerializerType = typeof(FilterCoefficientsSerializer),
        UseEqualForComparison = true,
        IsShared = true,
        DefaultValue = "{1,0,0,0,0,0,0,0,0},{1}")]

    [Property("FrmFilterMode",
        typeof(FrmFilterMode),
        IsShared = true,
        DefaultValue = Dooku2.FrmFilterMode.None)]

    [Property("RieOutputProductionOffset",
        typeof(double),
        IsShared = true,
        DefaultValue = 0)]

    [Property("MieInputProductionOffset",
        typeof(double),
        IsShared = true,
        DefaultValue = 0)]

    public class DeviceSpecificApplicationCalibrationRunTime : BlackboardComponent
    {
        [RunAfter("StartHandler.StartProgram2")]
        [Hidden]
        [SharedCommand]
        public void ReadDeviceSpecificApplicationCalibration(Channel channel, ProgramType programType)
        {
            if (programType != ProgramType.SoundProcessing)
                return;
            // The warp_appcal words follow the order of PrivateAppCalibration.Serialization: 0
            // output offset, 1 input offset, 2 to 10 filter symbols, 11 FRM filter mode.
            var r = Blackboard.Commands.InvokeReadFromDevice(channel, "warpcal_readsymbol_list");
            var warpAppCal = (int[])r["warp_appcal"];

            Blackboard.Properties["ZoomRearFilterCoefficients"].Value = OnePoleFilterFirmware.ConvertFromSymbolValue(
                warpAppCal.SubArray(2, 9));

            // The right shift by 8 undoes the << 8 applied when the offsets were stored, leaving
            // the DSP dB integer for FromDSPdB.
            Blackboard.Properties["InputCalibrationProductionOffset"].Value = ((int)warpAppCal[1] >> 8).FromDSPdB();
            Blackboard.Properties["OutputCalibrationProductionOffset"].Value = ((int)warpAppCal[0] >> 8).FromDSPdB();
            Blackboard.Properties["FrmFilterMode"].Value = (FrmFilterMode)warpAppCal[11];

            // When osIfSmartConnPresent is 0, both RIE and MIE offsets become 0 and their symbols
            // are never read from the result.
            var osIfSmartConnPresent = (short)r["osIfSmartConnPresent"];

            // RIE output and MIE input may be loaded now
            // 0 is given if not
            var rieOutputProductionOffset = osIfSmartConnPresent == 0 ? 0 : ((short)r["osIfRieData.recProductionOffset:4"]).FromDSPdB();
            var mieInputProductionOffset = osIfSmartConnPresent == 0 ? 0 : ((short)r["osIfRieData.micProductionOffset:3"]).FromDSPdB();

            Blackboard.Properties.SetRieOutputProductionOffset(rieOutputProductionOffset);
            Blackboard.Properties.SetMieInputProductionOffset(mieInputProductionOffset);
        }
    }
}
