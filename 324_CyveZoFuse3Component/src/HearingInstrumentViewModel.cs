/*
 * Drives a hearing-instrument picture built from five stacked fading image layers (shell, hook
 * tube, tube, tube side, attachment), plus a receiver-status overlay, a list of button callouts
 * and a "CROS" text label. The constructor builds all of these from whichever factories are
 * supplied. SetHearingInstrumentViewModel is the main entry point. It assigns image paths and
 * converts receiver and button positions from a 2403×1983 layout into a 1000×825 one. It then sets
 * the CROS flag and callano device, mirrors everything for a right ear, and finally records the
 * side. Clear empties only the image sources and overlay content.
 */
namespace CyveZo.Fuse3.Component
{
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using CyveZo.XPlatform.Logging.Interfaces;
    using CyveZo.Fuse3.Bindable.Interfaces;
    using CyveZo.Fuse3.Component.Interfaces;
    using CyveZo.Fuse3.Controls.Extended.Interfaces;
    using CyveZo.Fuse3.DomainSupport.Interfaces;
    using CyveZo.Fuse3.Presentation;
    using CyveZo.Fuse3.Presentation.Interfaces;
    using CyveZo.Fuse3.Shared.Common;
    using CyveZo.XPlatform.Common;
    using System.Collections.Generic;

    /// <remarks>
    /// <see cref="IHearingInstrumentViewModel"/>
    /// </remarks>
    [ExcludeFromCodeCoverage]
    public class HearingInstrumentViewModel
        : BaseViewModel,
          IHearingInstrumentViewModel
    {
        #region fields

        /// <summary>
        /// Source layout size; positions given against it are rescaled to the NEW_ size. Both scale
        /// factors are nearly equal (1000/2403 ≈ 0.4161, 825/1983 ≈ 0.4160), so shapes keep their
        /// proportions.
        /// </summary>
        private const double OLD_WIDTH = 2403;
        private const double OLD_HEIGHT = 1983;
        private const double NEW_WIDTH = 1000;
        private const double NEW_HEIGHT = 825;

        private readonly IBindableFactory _BindableFactory;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        private readonly IPresentationFactory _PresentationFactory;

        /// <summary>
        /// Backing fields for the bindable properties below; each setter goes through SetProperty,
        /// which keeps change notification in one place.
        /// </summary>
        private bool _IsCrosOverlayVisible;
        private CallanoTypes _CallanoType;
        private string _CallanoDeviceName;
        private EarSide _Side;

        #endregion fields

        #region properties

        public IFadingImageViewModel ShellViewModel { get; }
        public IFadingImageViewModel HookTubeViewModel { get; }
        public IFadingImageViewModel TubeViewModel { get; }
        public IFadingImageViewModel TubeSideViewModel { get; }
        public IFadingImageViewModel AttachmentViewModel { get; }
        /// <summary>
        /// The nullable members are left null when their factory was not supplied; the five image
        /// layers are likewise only assigned when the controls-extended factory exists.
        /// </summary>
        public IImageOverlayViewModel? ReceiverStatusViewModel { get; }

        public IBindableItemsControlViewModel<IImageOverlayCalloutViewModel>? ButtonCalloutItemsViewModel { get; }
        public ITextViewModel? CrosTextViewModel { get; }

        public bool IsCrosOverlayVisible
        {
            get { return _IsCrosOverlayVisible; }
            set { SetProperty(ref _IsCrosOverlayVisible, value); }
        }

        public CallanoTypes CallanoType
        {
            get { return _CallanoType; }
            set { SetProperty(ref _CallanoType, value); }
        }

        public string CallanoDeviceName
        {
            get { return _CallanoDeviceName; }
            set { SetProperty(ref _CallanoDeviceName, value); }
        }

        public EarSide Side
        {
            get { return _Side; }
            set { SetProperty(ref _Side, value); }
        }
        #endregion properties

        #region ctor

        /// <summary>
        /// Each factory is optional and only gates the members it creates. SetScale, SetCache,
        /// Clear and the decode setters dereference the image layers directly, so they need the
        /// controls-extended factory to have been non-null here.
        /// </summary>
        protected internal HearingInstrumentViewModel(
            IBindableFactory? bindableFactory,
            IControlsExtendedFactory? controlsExtendedFactory,
            IPresentationFactory? presentationFactory,
            ILogger? logger)
        {
            _BindableFactory = bindableFactory;
            _ControlsExtendedFactory = controlsExtendedFactory;
            _PresentationFactory = presentationFactory;

            if (_ControlsExtendedFactory is not null)
            {
                ShellViewModel = _ControlsExtendedFactory.CreateFadingImageViewModel();
                ShellViewModel.Logger = logger;
                // Only the shell layer ends the loading state: when its image loads, both
                // IsLoading and IsLoadingAsync are cleared, whatever the other layers are doing.
                ShellViewModel.LoadedAction = () =>
                {
                    IsLoading = IsLoadingAsync = false;
                };

                HookTubeViewModel = _ControlsExtendedFactory.CreateFadingImageViewModel();
                HookTubeViewModel.Logger = logger;

                TubeViewModel = _ControlsExtendedFactory.CreateFadingImageViewModel();
                TubeViewModel.Logger = logger;

                TubeSideViewModel = _ControlsExtendedFactory.CreateFadingImageViewModel();
                TubeSideViewModel.Logger = logger;

                AttachmentViewModel = _ControlsExtendedFactory.CreateFadingImageViewModel();
                AttachmentViewModel.Logger = logger;
                ReceiverStatusViewModel = _ControlsExtendedFactory.CreateImageOverlayViewModel();


                // Must run after all five layers exist, because both calls write to every layer.
                // They apply caching and a decode width of 0 with a height of 400 to all five.
                SetCache(true);
                SetDecodePixelDimensions(0, 400);
            }

            if (_PresentationFactory != null)
            {
                CrosTextViewModel = _PresentationFactory.CreateTextViewModel();
                CrosTextViewModel.FontSize = FontSize.Medium;
                CrosTextViewModel.Text = "CROS";
                CrosTextViewModel.HorizontalAlignment = HorizontalAlignment.Center;
                CrosTextViewModel.VerticalAlignment = VerticalAlignment.Top;
                CrosTextViewModel.TextAlignment = TextAlignment.Center;
                CrosTextViewModel.TextTrimming = TextTrimming.CharacterEllipsis;
            }


            // Null-conditional, so the callout list stays null without a bindable factory.
            ButtonCalloutItemsViewModel = _BindableFactory?.CreateBindableItemsControlViewModel<IImageOverlayCalloutViewModel>();
            IsCrosOverlayVisible = false;
            // Starts the callano state at Undefined with an empty name rather than a null name,
            // raising notifications through the properties.
            SetCallanoDevice(CallanoTypes.Undefined, string.Empty);
        }

        #endregion ctor

       
        /// <summary>
        /// Only Right gives xScale = -1 (horizontal mirror); Left and Both keep 1, and yScale is 1
        /// in every case. The scale reaches the five layers, the receiver overlay and each non-null
        /// callout present at call time.
        /// </summary>
        public void SetScale(EarSide side)
        {
            int xScale = 1, yScale = 1;

            if (side == EarSide.Right)
            {
                xScale = -1;
            }

            ShellViewModel.ScaleX = HookTubeViewModel.ScaleX = TubeViewModel.ScaleX = TubeSideViewModel.ScaleX = AttachmentViewModel.ScaleX = xScale;
            ShellViewModel.ScaleY = HookTubeViewModel.ScaleY = TubeViewModel.ScaleY = TubeSideViewModel.ScaleY = AttachmentViewModel.ScaleY = yScale;

            // Assumes the receiver overlay was created by the controls-extended factory.
            ReceiverStatusViewModel!.ScaleX = xScale;
            ReceiverStatusViewModel.ScaleY = yScale;

            if (ButtonCalloutItemsViewModel?.ItemsSource is not null)
            {
                for (int i = 0; i < ButtonCalloutItemsViewModel.ItemsSource.Count; ++i)
                {
                    IImageOverlayCalloutViewModel? item = ButtonCalloutItemsViewModel.ItemsSource[i];

                    if (item is not null)
                    {
                        item.ScaleX = xScale;
                        item.ScaleY = yScale;
                    }
                }
            }
        }

        /// <summary>
        /// Coordinates are used as given, so callers must convert them first. The new callout gets
        /// no scale here; it only picks one up on the next SetScale call.
        /// </summary>
        public void AddButtonOverlay(double startX, double startY, double endX, double endY)
        {
            var viewModel = _ControlsExtendedFactory!.CreateImageOverlayCalloutViewModel();
            viewModel.TranslationX1 = startX;
            viewModel.TranslationY1 = startY;
            viewModel.TranslationX2 = endX;
            viewModel.TranslationY2 = endY;

            ButtonCalloutItemsViewModel!.AddItem(viewModel);
        }
        /// <summary>
        /// Affects the five image layers only, not the receiver overlay or the callouts.
        /// </summary>
        public void SetCache(bool isCached)
        {
            ShellViewModel.IsCached = isCached;
            HookTubeViewModel.IsCached = isCached;
            TubeViewModel.IsCached = isCached;
            TubeSideViewModel.IsCached = isCached;
            AttachmentViewModel.IsCached = isCached;
        }

        public void SetCallanoDevice(CallanoTypes callanoType, string callanoDeviceName)
        {
            // Assigned through the properties so each change raises a notification.
            CallanoType = callanoType;
            CallanoDeviceName = callanoDeviceName;
        }

        /// <summary>
        /// Omitted arguments default to 0 for that dimension.
        /// </summary>
        public void SetDecodePixelDimensions(int decodePixelWidth = 0, int decodePixelHeight = 0)
        {
            SetDecodePixelWidth(decodePixelWidth);
            SetDecodePixelHeight(decodePixelHeight);
        }

        public void SetDecodePixelHeight(int decodePixelHeight)
        {
            ShellViewModel.DecodePixelHeight = decodePixelHeight;
            HookTubeViewModel.DecodePixelHeight = decodePixelHeight;
            TubeViewModel.DecodePixelHeight = decodePixelHeight;
            TubeSideViewModel.DecodePixelHeight = decodePixelHeight;
            AttachmentViewModel.DecodePixelHeight = decodePixelHeight;
        }

        public void SetDecodePixelWidth(int decodePixelWidth)
        {
            ShellViewModel.DecodePixelWidth = decodePixelWidth;
            HookTubeViewModel.DecodePixelWidth = decodePixelWidth;
            TubeViewModel.DecodePixelWidth = decodePixelWidth;
            TubeSideViewModel.DecodePixelWidth = decodePixelWidth;
            AttachmentViewModel.DecodePixelWidth = decodePixelWidth;
        }

        /// <summary>
        /// Only the image sources and overlay content are reset; scale, side, CROS flag and
        /// callano device keep their values.
        /// </summary>
        public void Clear()
        {
            ShellViewModel.SourcePath = null;
            HookTubeViewModel.SourcePath = null;
            TubeViewModel.SourcePath = null;
            TubeSideViewModel.SourcePath = null;
            AttachmentViewModel.SourcePath = null;

            this.ReceiverStatusViewModel!.Content = null;

            // Requires the bindable factory to have been supplied, unlike the guarded path in
            // SetHearingInstrumentViewModel.
            ButtonCalloutItemsViewModel!.Clear();
        }

        /// <summary>
        /// Null arguments leave earlier state alone: null image paths keep the current sources, a
        /// null receiver position keeps its translation, and a null button list keeps the existing
        /// callouts. The CROS flag, callano device and side are always overwritten, with the
        /// defaults (false, Undefined, "", Both) applied when omitted.
        /// </summary>
        public void SetHearingInstrumentViewModel(
            IUIDeviceImagePaths uiDeviceImagePaths,
            IReceiverDetailsPosition? receiverDetailsPosition = null,
            IList<IButtonPositions>? buttonPositionCollection = null,
            EarSide side = EarSide.Both,
            bool isCrosOverlayVisible = false,
            CallanoTypes callanoType = CallanoTypes.Undefined,
            string callanoDeviceName = "")
        {
            if (uiDeviceImagePaths is not null)
            {
                ShellViewModel.SourcePath = uiDeviceImagePaths.ShellPath;
                HookTubeViewModel.SourcePath = uiDeviceImagePaths.HookTubePath;
                TubeViewModel.SourcePath = uiDeviceImagePaths.TubePath;
                TubeSideViewModel.SourcePath = uiDeviceImagePaths.TubeSidePath;
                AttachmentViewModel.SourcePath = uiDeviceImagePaths.AttachmentPath;
            }

            // The trailing null-forgiving operators are redundant here because this condition
            // already checks the overlay.
            if (receiverDetailsPosition is not null && this.ReceiverStatusViewModel is not null)
            {
                this.ReceiverStatusViewModel!.TranslationX = ConvertToNewXLocation(receiverDetailsPosition.X);
                this.ReceiverStatusViewModel!.TranslationY = ConvertToNewYLocation(receiverDetailsPosition.Y);
            }

            // An empty list still clears the callouts and adds none; the old callouts are only
            // replaced when a list is given.
            if (buttonPositionCollection != null && this.ButtonCalloutItemsViewModel is not null)
            {
                ButtonCalloutItemsViewModel!.Clear();

                // Each position is rescaled before being added; for example, a start of (2403,
                // 1983) becomes (1000, 825).
                for (int i = 0; i < buttonPositionCollection.Count; ++i)
                {
                    IButtonPositions buttonPositions = buttonPositionCollection[i];

                    AddButtonOverlay(
                        ConvertToNewXLocation(buttonPositions.StartX),
                        ConvertToNewYLocation(buttonPositions.StartY),
                        ConvertToNewXLocation(buttonPositions.EndX),
                        ConvertToNewYLocation(buttonPositions.EndY));
                }
            }

            IsCrosOverlayVisible = isCrosOverlayVisible;
            SetCallanoDevice(callanoType, callanoDeviceName);

            // Called after the callouts are rebuilt so that the newly added ones are mirrored too;
            // calling it earlier would leave them unscaled.
            SetScale(side);

            // Side is set last, so anything observing its change sees the scale already applied.
            Side = side;
        }

        private double ConvertToNewXLocation(double oldXLocation)
        {
            // Linear rescale of the X axis: 1201.5 in the old layout becomes (1000 / 2403) ×
            // 1201.5 = 500.
            return (NEW_WIDTH / OLD_WIDTH) * oldXLocation;
        }

        private double ConvertToNewYLocation(double oldYLocation)
        {
            // The same for Y: 991.5 becomes (825 / 1983) × 991.5 = 412.5.
            return (NEW_HEIGHT / OLD_HEIGHT) * oldYLocation;
        }
    }
}
