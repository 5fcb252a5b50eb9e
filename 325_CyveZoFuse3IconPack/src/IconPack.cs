/*
 * Passes one interface-to-implementation pair to a caller-supplied registration callback, skipping
 * a null callback.
 */
using System;

namespace CyveZo.Fuse3.IconPack
{
    public static class IconPack
    {
        public static void PerformRegistration(Action<Type, Type> registration)
        {
            registration?.Invoke(typeof(IIconViewModel), typeof(IconViewModel));
        }
    }
}
