/*
 * Picks a correction curve for a device calibration setup. It takes the first configuration name
 * for that setup that contains "711" and returns that configuration's curve. If any lookup fails,
 * it returns the "None" curve instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Algorithm.Dooku1
{
    [Property("CorfigCurveCollection", typeof(Curve), IsShared = true)]
    public class CorfigCollection : BlackboardComponent
    {
        public static void CopyCorfigCollection(string deviceCalibrationSetup, Dictionary<string, List<string>> uIInformation_DeviceCalibrationSetupCorfigConfigurationDictionary, Dictionary<string, Curve> uIInformation_CorfigConfigurationCorfigCorrectionCurveCollection, out Curve corfigCurveCollection)
        {
            try {
                // FirstOrDefault yields null when no name contains "711". The next line then
                // throws on the null key, which sends control to the fallback.
                string corfigConfiguration = uIInformation_DeviceCalibrationSetupCorfigConfigurationDictionary[deviceCalibrationSetup].FirstOrDefault(s => s.Contains("711"));
                corfigCurveCollection = uIInformation_CorfigConfigurationCorfigCorrectionCurveCollection[corfigConfiguration];
            } catch {
                // This lookup sits outside the try, so a missing "None" entry throws out of the
                // method.
                corfigCurveCollection = uIInformation_CorfigConfigurationCorfigCorrectionCurveCollection["None"];
            }
        }
    }
}
