using System;
using System.Linq;
using Microsoft.Win32;

namespace CyveZo.Fuse.Common
{
    public class WindowsRegistryUtility
    {
        #region Public Methods
        /// <summary>
        /// Read a value from from 64 bit operating system regkey and if needed from 32 regkey
        /// </summary>
        /// <param name="regkeyPath">Path below HKLM, starting with SOFTWARE\\...</param>
        /// <param name="regkeyName">Name of the value to read</param>
        /// <returns>Read value or empty string</returns>
        public static string ReadValueDataFromLocalMachineRegkey(string regkeyPath, string regkeyName)
        {
            string retVal = string.Empty;
            if (!string.IsNullOrEmpty(regkeyPath) && !string.IsNullOrEmpty(regkeyName))
            {
                retVal = GetValueDataFromLocalMachineRegPath(regkeyPath, regkeyName);

                // failed read: if not 64 OS can skip and just return and empty string
                if (string.IsNullOrEmpty(retVal) && Environment.Is64BitOperatingSystem)
                {
                    // the key path starts with SOFTWARE, the rest is kept
                    if (regkeyPath.Length > 8)
                    {
                        //cut off the SOFTWARE part of the key
                        regkeyPath = regkeyPath.Substring(8);

                        // insert the sub directory for the key in which the 32 bit reg keys are stored
                        regkeyPath = @"SOFTWARE\Wow6432Node" + regkeyPath;

                        // 32 bit value failed as well, should return nice empty string
                        retVal = GetValueDataFromLocalMachineRegPath(regkeyPath, regkeyName);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Get stored information from the local machine HKLM Registry
        /// </summary>
        /// <param name="regkey">regkey path below HKLM.</param>
        /// <param name="valueName">Name of the value to read</param>
        /// <returns>returns empty string if not found. Does not return NULL.</returns>
        public static string GetValueDataFromLocalMachineRegPath(string regkey, string valueName)
        {
            object valueData = null;

            // OpenSubKey returns null for a missing key, which is treated the same as a missing
            // value.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regkey))
            {
                if (key != null)
                {
                    valueData = key.GetValue(valueName);
                }
            }

            // Any stored type is turned into text with ToString, so DWORD values come back as
            // decimal digits.
            return valueData == null ? string.Empty : valueData.ToString();
        }

        /// <summary>
        /// Returns false ins CanRun is set to CannotRun otherwise true
        /// </summary>
        /// <returns>true if the Data service can be set to start in the future</returns>
        public static bool IsDataServiceCanRunFlagTrueOrUndefined()
        {
            // A missing registry value counts as allowed here.
            ServiceRunningStates canRun = GetDataServiceCanRunState();
            return (canRun == ServiceRunningStates.CanRun || canRun == ServiceRunningStates.Undefined);
        }

        /// <summary>
        /// Returns true is the data service is Undefined
        /// </summary>
        /// <returns>true if the CanRun flag is undefined</returns>
        public static bool IsDataServiceCanRunFlagUndefined()
        {
            return (GetDataServiceCanRunState() == ServiceRunningStates.Undefined);
        }
        #endregion

        #region Private Methods
        private static ServiceRunningStates GetDataServiceCanRunState()
        {
            // Starts as Undefined; TryParse overwrites the out value even on failure, so
            // unparsable text ends as the enum default.
            ServiceRunningStates result = ServiceRunningStates.Undefined;

            string regkeyPath = @"SOFTWARE\GN CyveZo\Data Analytics";
            string regkeyName = "CanRunService";

            string svalueData = ReadValueDataFromLocalMachineRegkey(regkeyPath, regkeyName);
            // An empty or absent value keeps Undefined.
            if (!string.IsNullOrEmpty(svalueData))
            {
                Enum.TryParse<ServiceRunningStates>(svalueData, out result);
            }   

            return result;
        }
        #endregion
    }
}
