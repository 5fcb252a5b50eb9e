/*
 * Picks the correction curve for a calibration setup by mapping the setup to its configuration
 * names, then the chosen name to a curve, and falls back to the "None" entry when no usable name
 * is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
    [Property("CorfigCurveCollection", typeof(Curve), IsShared = true)]
    public class CorfigCollection : BlackboardComponent
    {
        public static void CopyCorfigCollection(string deviceCalibrationSetup, Dictionary<string, List<string>> uIInformation_DeviceCalibrationSetupCorfigConfigurationDictionary, Dictionary<string, Curve> uIInformation_CorfigConfigurationCorfigCorrectionCurveCollection, out Curve corfigCurveCollection)
        {
            // Throws KeyNotFoundException when the setup is not a key; a null name list, or no
            // name containing "711", yields "None".
            String originalCorfigConfigurationName = uIInformation_DeviceCalibrationSetupCorfigConfigurationDictionary[deviceCalibrationSetup]?.FirstOrDefault(s => s.Contains("711")) ?? "None";
            String corfigConfigurationName = uIInformation_CorfigConfigurationCorfigCorrectionCurveCollection.ContainsKey(originalCorfigConfigurationName) ? originalCorfigConfigurationName : "None";
            // The name is either a known key or "None", so this indexer throws only when "None"
            // itself is not a key.
            corfigCurveCollection = uIInformation_CorfigConfigurationCorfigCorrectionCurveCollection[corfigConfigurationName];
        }
    }
}
