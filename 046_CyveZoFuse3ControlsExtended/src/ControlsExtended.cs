/*
 * Gives a caller-supplied registration callback the interface-to-implementation pairs for these
 * view models and the factory, so a container can map each interface to its concrete type.
 */
using CyveZo.Fuse3.Controls.Extended.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended;

public static class ControlsExtended
{
    public static void PerformRegistration( Action<Type, Type> registration )
    {
        // A null callback makes the call do nothing, with no exception.
        if ( registration != null )
        {
            registration( typeof( IFadingImageViewModel ), typeof( FadingImageViewModel ) );
            registration( typeof( IImageOverlayViewModel ), typeof( ImageOverlayViewModel ) );
            registration( typeof( IImageOverlayCalloutViewModel ), typeof( ImageOverlayCalloutViewModel ) );
            // These two pairs and the next two are not closed over a type argument: the segmented
            // types are passed as open generic definitions, and the callback receives them
            // unbound.
            registration( typeof( ISegmentedControlViewModel<> ), typeof( SegmentedControlViewModel<> ) );
            registration( typeof( ISegmentedItemViewModel<> ), typeof( SegmentedItemViewModel<> ) );
            registration( typeof( IObjectSegmentedControlViewModel ), typeof( ObjectSegmentedControlViewModel ) );
            registration( typeof( IObjectSegmentedItemViewModel ), typeof( ObjectSegmentedItemViewModel ) );

            // Registering the factory lets consumers get the factory itself from the container.
            registration( typeof( IControlsExtendedFactory ), typeof( ControlsExtendedFactory ) );
        }
    }
}
