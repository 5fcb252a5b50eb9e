/*
 * Registers type pairs through a callback supplied by the caller: first the shared Bindable
 * registrations, then IBindableKeyBoard mapped to BindableKeyBoard. A null callback registers
 * nothing.
 */
using System;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable.WPF
{
    public static class BindableWPF
    {
        public static void PerformRegistration(Action<Type, Type> registration)
        {
            if (registration == null)
            {
                return;
            }
            CyveZo.Fuse3.Bindable.Bindable.PerformRegistration(registration);

            registration(typeof(IBindableKeyBoard), typeof(BindableKeyBoard));
        }
    }
}
