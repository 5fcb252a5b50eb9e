/*
 * Picks a correction curve for a device calibration setup by taking the setup's first
 * configuration name that contains "711" and reading that name's curve from a second dictionary.
 * If either lookup throws, the curve stored under "None" is returned instead.
 */
using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using System.Linq;

namespace CyveZo.Algorithm.Palpatine6
{
    [Property("CorfigCurveCollection", typeof(Curve), IsShared = true)]
    public class CorfigCollection : BlackboardComponent
    {
        public static void CopyCorfigCollection(
            string deviceCalibrationSetup,
            Dictionary<string, List<string>> uIInformation_DeviceCalibrationSetupCorfigConfigurationDictionary,
            Dictionary<string, Curve> uIInformation_CorfigConfigurationCorfigCorrectionCurveCollection,
            out Curve corfigCurveCollection)
        {
            // Any lookup failure is caught here: a missing setup key, no matching name (null key
            // throws), or a missing configuration key.
            try
            {
                // Get CorfigConfigurationName
                string corfigConfigurationName = uIInformation_DeviceCalibrationSetupCorfigConfigurationDictionary[deviceCalibrationSetup].FirstOrDefault(s => s.Contains("711"));
                // Get CorfigCollection
                corfigCurveCollection = uIInformation_CorfigConfigurationCorfigCorrectionCurveCollection[corfigConfigurationName];
            }
            catch
            {
                // If "None" is also absent, this lookup throws and the exception leaves the
                // method.
                corfigCurveCollection = uIInformation_CorfigConfigurationCorfigCorrectionCurveCollection["None"];
            }
        }
    }
}
