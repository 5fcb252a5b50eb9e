/*
 * Passes this library's interface and implementation type pairs, one call per pair, to a
 * caller-supplied registration callback so that a container or other consumer can map each
 * interface to its concrete class.
 */
using System;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Collections;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse3.Presentation
{
    public static class Presentation
    {
        public static void PerformRegistration(Action<Type, Type> registration)
        {
            // A null callback registers nothing and does not throw.
            if (registration != null)
            {
                registration.Invoke(typeof(IStringServiceViewModel), typeof(StringServiceViewModel));
                registration.Invoke(typeof(IRunViewModel), typeof(RunViewModel));
                registration.Invoke(typeof(ISeparatorViewModel), typeof(SeparatorViewModel));
                registration.Invoke(typeof(ISpanViewModel), typeof(SpanViewModel));
                registration.Invoke(typeof(ITextViewModel), typeof(TextViewModel));
                registration.Invoke(typeof(IFooterButtonViewModel), typeof(FooterButtonViewModel));
                // Open generic types are passed so the receiver can map IFooterButtonViewModel<T>
                // to FooterButtonViewModel<T> for any T.
                registration.Invoke(typeof(IFooterButtonViewModel<>), typeof(FooterButtonViewModel<>));
                // Only the factory type is given, so the receiver decides which of its two
                // constructors to use.
                registration.Invoke(typeof(IPresentationFactory), typeof(PresentationFactory));
            }
        }
    }
}
