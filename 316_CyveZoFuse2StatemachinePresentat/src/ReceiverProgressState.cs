/*
 * Layout view model for a receiver progress entry: it carries a DeviceError as its warning type
 * and fixes its thumbnail width at construction.
 */
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public class ReceiverProgressState : LayoutViewModel
{
    public DeviceError WarningType { get; set; }

    public ReceiverProgressState(IPresentationFactory presentationFactory) : base(presentationFactory)
    {
        Thumbnail.SetWidth(MaterialAllSizes.Size5);
    }

}
