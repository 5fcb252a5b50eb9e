namespace CyveZo.Fuse3.Controls.Extended.Interfaces;

/// <summary>
/// Creates the extended control view models; every call returns a new instance.
/// </summary>
public interface IControlsExtendedFactory
{
    IFadingImageViewModel CreateFadingImageViewModel();
    IImageOverlayViewModel CreateImageOverlayViewModel();
    IImageOverlayCalloutViewModel CreateImageOverlayCalloutViewModel();
    IToggleSwitchViewModel<T> CreateToggleSwitchViewModel<T>();
    IObjectToggleSwitchViewModel CreateObjectToggleSwitchViewModel();
    ISegmentedControlViewModel<T> CreateSegmentedControlViewModel<T>();
    ISegmentedItemViewModel<T> CreateSegmentedItemViewModel<T>();
    IObjectSegmentedControlViewModel CreateObjectSegmentedControlViewModel();
    IObjectSegmentedItemViewModel CreateObjectSegmentedItemViewModel();
}
