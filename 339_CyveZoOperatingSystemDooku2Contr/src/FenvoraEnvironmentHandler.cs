using System;
using NLog;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    internal sealed class FenvoraEnvironmentHandler : EnvironmentIdMappingHandler
    {
        internal FenvoraEnvironmentHandler(string platformName) : base(platformName)
        {
            Brand = "Fenvora";
            SetMapping();
        }

        /// <summary>
        /// If no Fenvora entry is configured, this falls back to the CyveZo mapping.
        /// </summary>
        protected override void SetMapping()
        {
            try
            {
                // Only ArgumentException from a missing key is caught here. Parse errors still
                // propagate.
                base.SetMapping();
            }
            catch (ArgumentException)
            {
                Logger.Trace("I Couldn't find mapping for Fenvora. Will try using CyveZo instead.");
                Brand = "CyveZo";
                base.SetMapping();
            }
            finally
            {
                // Brand is restored even when the fallback was used, so later error messages name
                // Fenvora.
                Brand = "Fenvora";
            }
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("Ratatosk.EnvironmentIdMappingHandler");
    }
}
