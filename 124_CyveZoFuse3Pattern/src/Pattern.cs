/*
 * Hands each pattern interface and its concrete type to a caller-supplied registration callback; a
 * null callback registers nothing.
 */
using System;

namespace CyveZo.Fuse3.Pattern
{
    public static class Pattern
    {
        public static void PerformRegistration(Action<Type, Type> registration)
        {
            registration?.Invoke(typeof(Interfaces.IInstrumentHeaderViewModel), typeof(InstrumentHeaderViewModel));
            registration?.Invoke(typeof(Interfaces.IPatternFactory), typeof(PatternFactory));
        }
    }
}
