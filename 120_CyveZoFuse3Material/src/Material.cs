using System;

using Prism.Mvvm;

namespace CyveZo.Fuse3.Material
{
    /// <summary>
    /// Define a convenience class for registering material type to view mappings.
    /// </summary>
    public static class Material
    {
        /// <summary>
        /// Registers the interface to type mappings that are accessible.
        /// </summary>
        /// <param name="registration"></param>
        public static void PerformRegistration(Action<System.Type, System.Type> registration)
        {
            // A null callback is ignored, so nothing is registered and no exception is raised.
            if (registration is not null)
            {
                registration(typeof(IMaterialHeaderViewModel), typeof(MaterialHeaderViewModel));
                registration(typeof(IMaterialItem), typeof(MaterialItem));
                registration(typeof(ISectionedLayout), typeof(SectionedLayout));
                registration(typeof(ISectionItem), typeof(SectionItem));
            }
        }
    }
}
