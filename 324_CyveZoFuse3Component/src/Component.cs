/*
 * Lists interface-to-implementation pairs for the component view models and hands each pair to a
 * caller-supplied callback, so the caller decides how and where a pair is registered. Generic
 * views such as ILayoutContentViewModel<> are passed as open generic type definitions, so the
 * callback must accept unbound types. The factory itself is registered last, after the view models
 * it creates.
 */
using System;
using CyveZo.Fuse3.Component.Interfaces;

namespace CyveZo.Fuse3.Component
{
    public static class Component
    {
        public static void PerformRegistration(Action<Type, Type> registration)
        {
            // A null callback means nothing is registered and no exception is raised.
            if (registration == null)
                return;
            registration.Invoke(typeof (ILayoutViewModel), typeof (LayoutViewModel));
            registration.Invoke(typeof (ILayoutContentViewModel), typeof (LayoutContentViewModel));
            // Both arguments are open generic definitions. The callback receives typeof(X<>)
            // rather than a closed type, so it must map generic type definitions and not concrete
            // ones.
            registration.Invoke(typeof (ILayoutContentViewModel<>), typeof (LayoutContentViewModel<>));
            registration.Invoke(typeof (ILayoutHyperlinkViewModel), typeof (LayoutHyperlinkViewModel));
            registration.Invoke(typeof (ILayoutContentObjectViewModel), typeof (LayoutContentObjectViewModel));
            registration.Invoke(typeof (ILayoutContentObjectItemsViewModel), typeof (LayoutContentObjectItemsViewModel));
            registration.Invoke(typeof (ILayoutContentItemsViewModel<>), typeof (LayoutContentItemsViewModel<>));
            // Each pair is passed to the callback exactly as listed, one call per line, in this
            // order.
            registration.Invoke(typeof (ILayoutContentObjectItemsViewModel),
                typeof (LayoutContentObjectItemsViewModel));
            registration.Invoke(typeof (IFooterViewModel), typeof (FooterViewModel));
            registration.Invoke(typeof (IFullScreenLayout), typeof (FullScreenLayout));
            registration.Invoke(typeof (IFullScreenViewModel), typeof (FullScreenViewModel));
            registration.Invoke(typeof (IActionItemViewModel), typeof (ActionItemViewModel));
            registration.Invoke(typeof (IActionItemViewModel<>), typeof (ActionItemViewModel<>));
            registration.Invoke(typeof (IProgressViewModel), typeof (ProgressViewModel));
            registration.Invoke(typeof (IItemsViewModel<>), typeof (ItemsViewModel<>));
            registration.Invoke(typeof (IObjectItemsViewModel), typeof (ObjectItemsViewModel));
            registration.Invoke(typeof (IDetectableReceiverViewModel), typeof (DetectableReceiverViewModel));
            registration.Invoke(typeof (IDetectableReceiverInformationViewModel),
                typeof (DetectableReceiverInformationViewModel));
            // The factory interface maps to ComponentFactory, whose constructors are the
            // parameterless one and the seven-dependency one.
            registration.Invoke(typeof (IComponentFactory), typeof (ComponentFactory));
        }
    }
}
