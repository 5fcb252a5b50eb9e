/*
 * Reshapes a parameter's data points according to its classifier handle type.
 * ConvertADLParameterData returns the same instance when the parameter's ID is not one of the
 * classifier-affected IDs, or when its type is Undefined or ClassifierHandle77. For
 * ClassifierHandle75 it hands off to Convert75, which works on a clone and folds seven points into
 * five. Any other enum value throws ArgumentException.
 */
using System;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.ADL
{
    /// <summary>
    /// All classifier conversion methods are placed in this static class.
    /// </summary>
    public static class ADLClassifierConverters
    {
        /// <summary>
        /// Converts instance of type ADLParameter to its correct format using its ClassifierHandleType property
        /// </summary>
        /// <param name="parameter">instance of the ADLParameter </param>
        /// <param name="iStringServiceManager">string Resource</param>
        /// <returns>ADLParameter</returns>
        public static ADLParameter ConvertADLParameterData(ADLParameter parameter, IStringServiceManager iStringServiceManager)
        {
            // The check repeats the ID switch in HasClassifierHandlesAffectedID, so callers that
            // skip their own check still get unrelated parameters back untouched.
            if (!parameter.HasClassifierHandlesAffectedID)
            {
                return parameter;
            }
            switch (parameter.ClassifierHandleType)
            {
                case Common.ClassifierHandleTypes.Undefined:
                case Common.ClassifierHandleTypes.ClassifierHandle77:
                    return parameter;
                case Common.ClassifierHandleTypes.ClassifierHandle75:
                    return Convert75(parameter, iStringServiceManager);
            }
            // Reached only for a ClassifierHandleTypes value that no case lists.
            throw new ArgumentException("Unknown Classifier Enum Value");
        }

        private static ADLParameter Convert75(ADLParameter parameter, IStringServiceManager strSvcMgr)
        {
            // All later edits go to the object returned by Clone, and that object is what this
            // method returns.
            ADLParameter outParameter = parameter.Clone();
            // Only an exact count of seven is converted; any other count returns the clone with
            // its points as they were.
            if (outParameter.ADLDataPoints.Count == 7)
            {
                // Mapping for seven points: index 0 is kept with its own ID, 1+2 become D1, 3+4
                // become D2, 5 becomes D3 and 6 becomes D4, giving five points.
                ADLDataPoint newP1 = ADLDataPoint.Copy(outParameter.ADLDataPoints[0]);
                ADLDataPoint newP2 = ADLDataPoint.Combine(outParameter.ADLDataPoints[1],outParameter.ADLDataPoints[2]);
                newP2.ID = "D1";
                // Only the combined points get new names from the string service; D3 and D4 keep
                // the names they had before.
                newP2.Name = strSvcMgr.GetString("5640"); // D1
                ADLDataPoint newP3 = ADLDataPoint.Combine(outParameter.ADLDataPoints[3], outParameter.ADLDataPoints[4]);
                newP3.ID = "D2";
                newP3.Name = strSvcMgr.GetString("5641"); // D2
                ADLDataPoint newP4 = ADLDataPoint.Copy(outParameter.ADLDataPoints[5]);
                newP4.ID = "D3";
                ADLDataPoint newP5 = ADLDataPoint.Copy(outParameter.ADLDataPoints[6]);
                newP5.ID = "D4";
                // Every source point is read by index above before the list is cleared, so the
                // order of these steps matters.
                outParameter.ADLDataPoints.Clear();
                outParameter.ADLDataPoints.Add(newP1);
                outParameter.ADLDataPoints.Add(newP2);
                outParameter.ADLDataPoints.Add(newP3);
                outParameter.ADLDataPoints.Add(newP4);
                outParameter.ADLDataPoints.Add(newP5);
            }
            return outParameter;
        }
    }
}
