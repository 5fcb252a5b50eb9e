/*
 * Maps a brand to a Type. The parameterless overload passes a null Brand? to the extension
 * overload. That overload returns whatever BrandExtensions.ToBrandNamespace gives back for the
 * value.
 */
using CyveZo.Fuse3.Theme.JALLERIX.Extensions;
using CyveZo.XPlatform.Common;
using System;
using static System.Reflection.IntrospectionExtensions;
using System.Reflection;

namespace CyveZo.Fuse3.Theme.JALLERIX
{
    public static class BrandNamespace
    {
        public static Type ToBrandNamespace()
        {
            return ToBrandNamespace(default(Brand?));
        }

        public static Type ToBrandNamespace(this Brand? brand)
        {
            return BrandExtensions.ToBrandNamespace(brand);
        }
    }
}
