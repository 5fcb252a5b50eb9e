using System;
using System.IO;
using System.Xml.Serialization;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.SyneNia
{
    /// <summary>Helper class for loading the navigation configuration.</summary>
    public class ConfigurationHelper
    {
        /// <summary>
        /// Gets the CyveZo Navigation items
        /// </summary>
        /// <param name="fileName">Full path of the file</param>
        /// <returns>Navigation Object</returns>
        public NavigationConfiguration GetSyneNiaConfiguration(string fileName)
        {
            return this.Deserialize<NavigationConfiguration>(fileName);
        }

        /// <summary>
        /// Method to deserialize the XML file.
        /// </summary>
        /// <typeparam name="T">Object specified</typeparam>
        /// <param name="filename">Full path of the file to be read</param>
        /// <returns>The object from the read file.</returns>
        private T Deserialize<T>(string filename)
            where T : new()
        {
            // Stays at default(T), null for a class, when the file is missing or the XML is
            // invalid.
            var result = default(T);
            var xmlSerializer = new XmlSerializer(typeof(T));

            try
            {
                using (
                        var myFileStream = new FileStream(
                            filename,
                            FileMode.Open,
                            FileAccess.Read))
                {
                    // The using block disposes the stream even when Deserialize throws; the Close
                    // call adds nothing to that.
                    result = (T)xmlSerializer.Deserialize(myFileStream);
                    myFileStream.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers must handle a null result.
                CyveZoLogger.Instance.LogException(ex);
            }

            return result;
        }
    }
}
