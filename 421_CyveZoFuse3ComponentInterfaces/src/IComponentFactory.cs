using CyveZo.Fuse3.Material;

namespace CyveZo.Fuse3.Component.Interfaces
{
    /// <summary>
    /// Creates the component view models.
    /// </summary>
    public interface IComponentFactory
    {
        IFooterViewModel CreateFooterViewModel();
        IFullScreenLayout CreateFullScreenLayout(IMaterialHeaderViewModel headerViewModel, IFooterViewModel footerViewModel);
        IFullScreenViewModel CreateFullScreenViewModel(IFullScreenLayout screenLayout);
        IActionItemViewModel CreateActionItemViewModel();
        IActionItemViewModel<T> CreateActionItemViewModel<T>();
        IObjectActionItemViewModel CreateObjectActionItemViewModel();
        IItemsViewModel<T> CreateItemsViewModel<T>();
        IObjectItemsViewModel CreateObjectItemsViewModel();
        ILayoutViewModel CreateLayoutViewModel();
        ILayoutContentViewModel<T> CreateLayoutContentViewModel<T>();
        ILayoutHyperlinkViewModel CreateLayoutHyperlinkViewModel();
        ILayoutContentObjectViewModel CreateLayoutContentObjectViewModel();
        ILayoutContentItemsViewModel<T> CreateLayoutContentItemsViewModel<T>();
        ILayoutContentObjectItemsViewModel CreateLayoutContentObjectItemsViewModel();
        IProgressViewModel CreateProgressViewModel();
        IFullNameViewModel CreateFullNameViewModel();
        ISerialNumberViewModel CreateSerialNumberViewModel();
        IFirmwareVersionViewModel CreateFirmwareVersionViewModel();
        IDetectableReceiverViewModel CreateDetectableReceiverViewModel();
        IDetectableReceiverInformationViewModel CreateDetectableReceiverInformationViewModel();
        IHearingInstrumentViewModel CreateHearingInstrumentViewModel();
        IHeadlineFeaturesViewModel CreateHeadlineFeaturesViewModel();
    }
}
