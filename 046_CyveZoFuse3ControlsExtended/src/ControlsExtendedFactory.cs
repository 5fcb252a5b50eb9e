/*
 * Creates view models behind their interfaces. Each method returns a new object per call, and
 * nothing is cached or shared. The view model constructors are internal protected, so outside code
 * obtains the objects through this class, which PerformRegistration maps to
 * IControlsExtendedFactory.
 */
namespace CyveZo.Fuse3.Controls.Extended
{
    public class ControlsExtendedFactory : Interfaces.IControlsExtendedFactory
    {
        public Interfaces.IFadingImageViewModel CreateFadingImageViewModel() => new FadingImageViewModel();

        public Interfaces.IImageOverlayViewModel CreateImageOverlayViewModel() => new ImageOverlayViewModel();

        public Interfaces.IImageOverlayCalloutViewModel CreateImageOverlayCalloutViewModel() => new ImageOverlayCalloutViewModel();

        /// <summary>
        /// The generic methods close over the caller's T at the call. The Object variants are the
        /// same classes with T fixed to object.
        /// </summary>
        public Interfaces.IToggleSwitchViewModel<T> CreateToggleSwitchViewModel<T>() => new ToggleSwitchViewModel<T>();

        public Interfaces.IObjectToggleSwitchViewModel CreateObjectToggleSwitchViewModel() => new ObjectToggleSwitchViewModel();

        public Interfaces.ISegmentedControlViewModel<T> CreateSegmentedControlViewModel<T>() => new SegmentedControlViewModel<T>();

        public Interfaces.ISegmentedItemViewModel<T> CreateSegmentedItemViewModel<T>() => new SegmentedItemViewModel<T>();

        public Interfaces.IObjectSegmentedControlViewModel CreateObjectSegmentedControlViewModel() => new ObjectSegmentedControlViewModel();

        public Interfaces.IObjectSegmentedItemViewModel CreateObjectSegmentedItemViewModel() => new ObjectSegmentedItemViewModel();
    }
}
