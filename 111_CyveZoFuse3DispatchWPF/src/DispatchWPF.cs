/*
 * Registers the shared ApplicationDispatcher as the IDispatcher service through a caller-supplied
 * callback; a null callback does nothing.
 */
using CyveZo.Fuse3.Dispatch.Interfaces;
using System;

namespace CyveZo.Fuse3.Dispatch.WPF
{
    public static class DispatchWPF
    {
        public static void PerformRegistration(Action<Type, Object> registration)
        {
            if (registration != null)
            {
                // Reading Instance runs the static constructor, so a WPF Application must already
                // exist.
                registration(typeof(IDispatcher), ApplicationDispatcher.Instance);
            }
        }
    }
}
