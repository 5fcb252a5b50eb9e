/*
 * Hosts a CefSharp browser page for a tele-audiology session. It also offers a grid whose mouse
 * and key commands reach that browser, and it shows snackbar messages. The constructor builds the
 * grid and hides the start view's button. OnNavigatedTo reads the patient picture from the
 * navigation context. InitializeWebBrowser then takes the OpenTok wrapper from the same context
 * parameters and hands it the browser. The grid's commands can run only once that wrapper's
 * browser reports it is initialized. Each Show call replaces the single MaterialSnackbarItem, so a
 * new message takes the place of the one shown before it.
 */
using System.Threading.Tasks;
using CefSharp;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public class CefSharpBaseViewModel : BaseTeleAudiologyViewModel, ICefSharpBaseExViewModel
    {
        private MaterialSnackbarItem _MaterialSnackbarItem;
        public IComponentFactory ComponentFactory { get; }
        public IPresentationFactory PresentationFactory { get; }
        public IBindableFactory BindableFactory { get; }
        public IBindableKeyBoard BindableKeyBoard { get; }
        public IBindableGridViewModel GridViewModel { get; }
        public IStartViewModel StartViewModel { get; }
        public IOpenTokJSWrapperViewModel OpenTokJSWrapperViewModel { get; private set; }

        public MaterialSnackbarItem MaterialSnackbarItem
        {
            get => _MaterialSnackbarItem;
            set => SetProperty(ref _MaterialSnackbarItem, value);
        }

        private bool _IsFallbackViewVisible;

        public bool IsFallbackViewVisible
        {
            get => _IsFallbackViewVisible;
            set => SetProperty(ref _IsFallbackViewVisible, value);
        }

        private byte[] _ProfilePicture;
        /// <summary>
        /// Exposed as object for binding, but the backing field and setter hold a byte array, so
        /// any value assigned through the private setter must be a byte[] or the cast throws.
        /// </summary>
        public object ProfilePicture
        {
            get => _ProfilePicture;
            private set => SetProperty(ref _ProfilePicture, (byte[])value);
        }

        public CefSharpBaseViewModel(
            IStringServiceViewModel stringServiceViewModel,
            ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator,
            IComponentFactory componentFactory,
            IPresentationFactory presentationFactory,
            IBindableFactory bindableFactory,
            IBindableKeyBoard bindableKeyBoard,
            IStartViewModel startViewModel)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator)
        {
            ComponentFactory = componentFactory;
            PresentationFactory = presentationFactory;
            BindableFactory = bindableFactory;
            BindableKeyBoard = bindableKeyBoard;
            // The start button is hidden here, before the start view is exposed through
            // StartViewModel, so any view bound to it never sees the button visible.
            startViewModel.StartButton.IsVisible = false;
            StartViewModel = startViewModel;
            // Must run after BindableFactory is assigned above, because CreateGridViewModel
            // creates the grid through that factory.
            GridViewModel = CreateGridViewModel();
        }

        public override void OnNavigatedTo(Prism.Regions.NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // A missing "PatientPicture" parameter leaves ProfilePicture null through the
            // null-conditional call instead of throwing.
            ProfilePicture = Context.Parameters["PatientPicture"]?.GetValueAs<byte[]>();
        }

        public virtual Task InitializeWebBrowser(IWebBrowser webBrowser)
        {
            // The wrapper is taken from the navigation context on each call, so
            // InitializeWebBrowser relies on OnNavigatedTo having already supplied a context that
            // carries this parameter.
            OpenTokJSWrapperViewModel = Context.Parameters["OpenTokJSWrapperViewModel"]?.GetValueAs<IOpenTokJSWrapperViewModel>();
            return OpenTokJSWrapperViewModel.InitializeWebBrowser(webBrowser);
        }

        public void ShowMaterialSnackbarItem(object text, Material.SnackbarTypes snackbarType, bool isDocked)
        {
            var textViewModel = PresentationFactory.CreateTextViewModel();
            textViewModel.Text = text;
            textViewModel.FontForeground = PresentationBrush.Body;
            textViewModel.TextWrapping = TextWrapping.NoWrap;
            textViewModel.TextTrimming = TextTrimming.CharacterEllipsis;
            textViewModel.TextAlignment = TextAlignment.Center;
            // Docked snackbars use the Body font size and floating ones use Element.
            textViewModel.FontSize = isDocked ? FontSize.Body : FontSize.Element;

            MaterialSnackbarItem = new MaterialSnackbarItem(textViewModel, snackbarType);
        }

        public void ShowMaterialSnackbarItemWithIcon(object text, Material.SnackbarTypes snackbarType, bool isDocked, IconPack.IconTypes thumbnail, object thumbnailToolTip)
        {
            var layoutViewModel = ComponentFactory.CreateLayoutViewModel();
            layoutViewModel.Title.Text = text;
            layoutViewModel.Title.FontForeground = PresentationBrush.Body;
            layoutViewModel.Title.TextWrapping = TextWrapping.NoWrap;
            layoutViewModel.Title.TextTrimming = TextTrimming.CharacterEllipsis;
            layoutViewModel.Title.TextAlignment = TextAlignment.Center;
            layoutViewModel.Title.FontSize = isDocked ? FontSize.Body : FontSize.Element;

            layoutViewModel.Thumbnail.Content = thumbnail;
            // The icon is sized to match the text: XSmall when docked and Small otherwise.
            layoutViewModel.Thumbnail.SetHeight(isDocked ? MaterialAllSizes.XSmall : MaterialAllSizes.Small);
            layoutViewModel.Thumbnail.ToolTip = thumbnailToolTip;

            MaterialSnackbarItem = new MaterialSnackbarItem(layoutViewModel, snackbarType);
        }

        /// <summary>
        /// Overridable hook that does nothing here; derived view models add behaviour behind the
        /// grid's right-click command.
        /// </summary>
        public virtual void OnMouseRightButtonDown(MouseCommandParameter parameter) { }

        public virtual void OnKeyDownCommand(KeyCommandParameter parameter)
        {
            if (parameter is not null && parameter.ModifierKeys.HasFlag(ModifierKeys.Control) && parameter.ModifierKeys.HasFlag(ModifierKeys.Shift) && parameter.Key == Key.I)
            {
                OpenTokJSWrapperViewModel.WebBrowser.ShowDevTools();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            MaterialSnackbarItem = MaterialSnackbarItem.ClearMaterialSnackbarItems();
        }

        /// <summary>
        /// True only when the wrapper exists, its browser exists and CefSharp reports that browser
        /// as initialized, so both grid commands stay disabled before InitializeWebBrowser has
        /// completed.
        /// </summary>
        private bool CanCallJavaScript(object obj) => OpenTokJSWrapperViewModel?.WebBrowser?.IsBrowserInitialized == true;

        private IBindableGridViewModel CreateGridViewModel()
        {
            var gridViewModel = BindableFactory.CreateBindableGridViewModel();
            gridViewModel.MouseRightButtonDownCommand = new DelegateCommand<MouseCommandParameter>(OnMouseRightButtonDown, CanCallJavaScript);
            gridViewModel.KeyDownCommand = new DelegateCommand<KeyCommandParameter>(OnKeyDownCommand, CanCallJavaScript);
            return gridViewModel;
        }
    }
}
