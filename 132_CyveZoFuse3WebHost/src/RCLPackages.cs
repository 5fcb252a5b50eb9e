/*
 * Chooses which component library assemblies the web host loads. The IsStandAlone flag, set before
 * GetPackagesAssemblies is called, selects either one stand-alone assembly or four main-process
 * assemblies.
 */
using System.Collections.Generic;
using System.Reflection;

namespace CyveZo.Fuse3.WebHost
{
    public static class RCLPackages
    {
        public static bool IsStandAlone { get; set; }

        public static IEnumerable<Assembly> GetPackagesAssemblies()
        {
            // The flag is read when this method is called, not when the returned sequence is
            // enumerated.
            if (!IsStandAlone) return MainProcessAssemblies();
            else return StandAloneAssemblies();
        }

        private static IEnumerable<Assembly> MainProcessAssemblies()
        {
            yield return typeof(DRANOZA.Fitting.LaunchPad._Imports).Assembly;
            yield return typeof(DRANOZA.Fitting.Connection._Imports).Assembly;
            yield return typeof(DRANOZA.Web.FirmwareUpdate._Imports).Assembly;
            yield return typeof(DRANOZA.Web.AccessoryUpdater._Imports).Assembly;
        }

        private static IEnumerable<Assembly> StandAloneAssemblies()
        {
            yield return typeof(DRANOZA.Web.PatientManager._Imports).Assembly;
        }
    }
}
