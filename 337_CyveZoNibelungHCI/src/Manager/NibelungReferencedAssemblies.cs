using System.Reflection;
using NLog;

namespace CyveZo.Nibelung.HCI.Manager
{
    /// <summary>
    /// This part ensures that the right version of assemblies are loaded - and not just any version minimum this
    /// </summary>
    internal static class NibelungReferencedAssemblies
    {
        //These methods has to be called at least once in order to import the assembly
        public static Assembly GetNLogReference() => typeof(Logger).Assembly;   
    }
}
