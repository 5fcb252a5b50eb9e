using System.Collections.Generic;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Component.Interfaces
{
    /// <summary>
    /// Picture of an instrument built from its shell, tube and attachment images, with its receiver
    /// status and button callouts.
    /// </summary>
    public interface IHearingInstrumentViewModel : IBaseViewModel
    {
        IFadingImageViewModel ShellViewModel { get; }
        IFadingImageViewModel HookTubeViewModel { get; }
        IFadingImageViewModel TubeViewModel { get; }
        IFadingImageViewModel TubeSideViewModel { get; }
        IFadingImageViewModel AttachmentViewModel { get; }
        IImageOverlayViewModel ReceiverStatusViewModel { get; }
        IBindableItemsControlViewModel<IImageOverlayCalloutViewModel> ButtonCalloutItemsViewModel { get; }
        ITextViewModel CrosTextViewModel { get; }
        bool IsCrosOverlayVisible { get; set; }
        CallanoTypes CallanoType { get; set; }
        string CallanoDeviceName { get; set; }
        EarSide Side { get; set; }
        void SetScale(EarSide side);
        void AddButtonOverlay(double startX, double startY, double endX, double endY);
        void SetCache(bool isCached);
        void SetCallanoDevice(CallanoTypes callanoType, string callanoDeviceName);
        void SetDecodePixelDimensions(int decodePixelWidth = 0, int decodePixelHeight = 0);
        void SetDecodePixelHeight(int decodePixelHeight);
        void SetDecodePixelWidth(int decodePixelWidth);
        void Clear();
        void SetHearingInstrumentViewModel(IUIDeviceImagePaths uiDeviceImagePaths, IReceiverDetailsPosition receiverDetailsPosition = null, IList<IButtonPositions> buttonPositionCollection = null, EarSide side = EarSide.Both, bool isCrosOverlayVisible = false, CallanoTypes callanoType = CallanoTypes.Undefined, string callanoDeviceName = "");
    }
}
