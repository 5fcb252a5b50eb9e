using System;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse3.Logging
{
    public static class Logging
    {
        /// <summary>
        /// Registers the program's one logger as ICyveZoLogger and as the shared ILogger; a null
        /// callback registers nothing.
        /// </summary>
        public static void PerformRegistration(Action<Type, object> registration)
        {
            if (registration != null)
            {
                registration(typeof(ICyveZoLogger), CyveZoLogger.Instance);
                registration(typeof(ILogger), CyveZoLogger.Instance);
            }
        }
    }
}
