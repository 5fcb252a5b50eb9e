namespace CyveZo.Fuse3.Component;

using Interfaces;
using Presentation.Interfaces;
using Bindable;
using Bindable.Interfaces;
using DomainSupport.Interfaces;
using XPlatform.Common;
using DomainSupport;
using Material;
using IconPack;
using System.Collections.ObjectModel;
using XPlatform.HardwareExtensions;

/// <summary>
/// Defines the <see cref="FullNameViewModel"/> class.
/// </summary>
public class FullNameViewModel : ObjectItemsViewModel, IFullNameViewModel
{
    /// <summary>
    /// Defines the LeftParenthesis
    /// </summary>
    private const char LeftParenthesis = '(';

    /// <summary>
    /// Defines the RightParenthesis
    /// </summary>
    private const char RightParenthesis = ')';

    /// <summary>
    /// Defines the _componentFactory
    /// </summary>
    private IComponentFactory _ComponentFactory;

    /// <summary>
    /// Defines the _presentationFactory
    /// </summary>
    private IPresentationFactory _PresentationFactory;

    /// <summary>
    /// Gets the Family
    /// </summary>
    public IRunViewModel Family { get; private set; }

    /// <summary>
    /// Gets the Model
    /// </summary>
    public IRunViewModel Model { get; private set; }

    /// <summary>
    /// Gets the FormFactor
    /// </summary>
    public IRunViewModel FormFactor { get; private set; }

    /// <summary>
    /// Gets the Configuration
    /// </summary>
    public ITextViewModel Configuration { get; private set; }

    /// <summary>
    /// Gets the Tube
    /// </summary>
    public IRunViewModel Tube { get; private set; }

    /// <summary>
    /// Gets the DeviceConfiguration
    /// </summary>
    public IRunViewModel DeviceConfiguration { get; private set; }

    /// <summary>
    /// Gets the IconWithDescription
    /// </summary>
    public IObjectItemsViewModel IconWithDescription { get; private set; }

    /// <summary>
    /// Gets the Icon
    /// </summary>
    public MaterialItem Icon { get; private set; }

    /// <summary>
    /// Gets the IconDescription
    /// </summary>
    public ITextViewModel IconDescription { get; private set; }

    /// <summary>
    /// Gets the DetectableReceiverViewModel
    /// </summary>
    public IDetectableReceiverViewModel DetectableReceiverViewModel { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="FullNameViewModel"/> class.
    /// </summary>
    /// <param name="componentFactory">The componentFactory<see cref="IComponentFactory"/></param>
    /// <param name="presentationFactory">The presentationFactory<see cref="IPresentationFactory"/></param>
    /// <param name="bindableFactory">The bindableFactory<see cref="IBindableFactory"/></param>
    public FullNameViewModel(IComponentFactory componentFactory, IPresentationFactory presentationFactory, IBindableFactory bindableFactory)
        : base(bindableFactory)
    {
        _ComponentFactory = componentFactory;
        _PresentationFactory = presentationFactory;

        Orientation = ItemOrientation.Columns;
        Spacing = MaterialAllSizes.Small;
        if (_PresentationFactory != null)
        {
            // Creation order is display order: each group is appended with AddContent, so the
            // column reads family, icon row, model with form factor, configuration, then detected
            // receiver.
            CreateFamilyGroup();
            CreateIconWithDescriptionGroup();
            CreateModelGroup();
            CreateConfigurationGroup();
            CreateDetectableReceiverGroup();
        }
    }

    /// <summary>
    /// The RefreshInlines
    /// </summary>
    public void RefreshInlines()
    {
        // Only direct ITextViewModel children are refreshed; the icon row is an items container,
        // so its description text is not refreshed here.
        if (Items?.ItemsSource != null)
        {
            foreach (var item in Items.ItemsSource)
            {
                if (item is ITextViewModel title)
                {
                    title.RefreshInlines();
                }
            }
        }

        // The receiver view model is not a text view model, so the loop above skips it and it is
        // refreshed separately.
        this.DetectableReceiverViewModel?.RefreshInlines();
    }

    /// <summary>
    /// The SetIconVisibility
    /// </summary>
    /// <param name="isVisible">The isVisible<see cref="bool"/></param>
    public void SetIconVisibility(bool isVisible)
    {
        if (IconWithDescription != null)
        {
            IconWithDescription.IsVisible = isVisible;
        }
    }

    /// <summary>
    /// The SetHasConfiguration
    /// </summary>
    /// <param name="hasConfiguration">The hasConfiguration<see cref="bool"/></param>
    public void SetHasConfiguration(bool hasConfiguration)
    {
        // Configuration and the detected receiver are mutually exclusive: exactly one of them is
        // shown. Both must exist, since neither is null-checked here.
        Configuration.IsVisible = hasConfiguration;
        DetectableReceiverViewModel.IsVisible = !hasConfiguration;
    }

    /// <summary>
    /// The ClearConfigurationData
    /// </summary>
    public void ClearConfigurationData()
    {
        // The inline list is emptied and the blanked Tube and DeviceConfiguration runs are added
        // back, so the Initialize methods can fill them again.
        Configuration?.InlineCollection?.Clear();
        if (Configuration?.InlineCollection != null)
        {
            Tube.Text = null;
            DeviceConfiguration.Text = null;
            Configuration.InlineCollection.Add(Tube);
            Configuration.InlineCollection.Add(DeviceConfiguration);
            Configuration.RefreshInlines();
            Configuration.InsertSpacesBetweenInlines();
        }
    }

    /// <summary>
    /// The InitializeFromProductAndDeviceCalibration
    /// </summary>
    /// <param name="product">The product<see cref="IProduct"/></param>
    /// <param name="deviceCalibration">The deviceCalibration<see cref="IDeviceCalibration"/></param>
    /// <param name="hasConfiguration">The hasConfiguration<see cref="bool"/></param>
    /// <param name="tubeLength">The tubeLength<see cref="ObjectName"/></param>
    /// <param name="side">The side<see cref="EarSide"/></param>
    /// <param name="isFlexDevice">The isFlexDevice<see cref="bool"/></param>
    public void InitializeFromProductAndDeviceCalibration(IProduct product, IDeviceCalibration deviceCalibration, bool hasConfiguration = false, ObjectName? tubeLength = null, EarSide side = EarSide.None, bool isFlexDevice = false)
    {
        if (product != null)
        {
            Family.Text = product.FamilyName;
            // Icon precedence is fixed: bimodal, then flex, then CROS, then OTC. A product that
            // matches several shows only the first icon.
            if (product.IsBimodalDedicatedProduct())
            {
                AddBimodalIcon();
            }
            else if (isFlexDevice)
            {
                AddFlexIcon(side, isFlexDevice);
            }
            else if (product.IsCrosTxSupported)
            {
                AddCROSIcon(side);
            }
            else if (product.IsOTCDevice())
            {
                AddOTCIcon(side);
            }
            else
            {
                // Hiding explicitly matters because the view model can be reused, and an icon
                // shown for an earlier product would otherwise stay visible.
                this.SetIconVisibility(false);
            }

            Model.Text = product.ModelName;
            // The form factor is always wrapped in parentheses, for example "Mini" becomes
            // "(Mini)"; a null name still yields "()".
            FormFactor.Text = $"{LeftParenthesis}{product.FormFactorName}{RightParenthesis}";
            DeviceConfiguration.Text = deviceCalibration?.DeviceConfigName;
            Tube.Text = tubeLength;

            // Receiver data from an earlier device is cleared before the inlines are refreshed, so
            // the refresh does not show stale receiver text.
            this.DetectableReceiverViewModel.ClearData();
            RefreshInlines();
            SetHasConfiguration(hasConfiguration: hasConfiguration);
        }
    }

    /// <summary>
    /// The InitializeForSimulatedDetectableReceiver
    /// </summary>
    /// <param name="product">The product<see cref="IProduct"/></param>
    /// <param name="hasConfiguration">The hasConfiguration<see cref="bool"/></param>
    /// <param name="tubeLength">The tubeLength<see cref="ObjectName"/></param>
    public void InitializeForSimulatedDetectableReceiver(IProduct product, bool hasConfiguration, ObjectName? tubeLength)
    {
        // Nothing changes unless the product supports a detectable receiver, and the icon is not
        // updated on this path.
        if (product != null && product.IsDetectableReceiverSupported)
        {
            Family.Text = product.FamilyName;
            Model.Text = product.ModelName;
            FormFactor.Text = $"{LeftParenthesis}{product.FormFactorName}{RightParenthesis}";
            // The receiver type text is only used when it is an ObjectName; any other value, or a
            // missing receiver view model, leaves the device configuration null.
            DeviceConfiguration.Text = this.DetectableReceiverViewModel?.Type.Text as ObjectName;
            Tube.Text = tubeLength;

            RefreshInlines();
            this.SetHasConfiguration(hasConfiguration: hasConfiguration);
        }
    }

    /// <summary>
    /// The SetDetectableReceiverData
    /// </summary>
    /// <param name="receiverData">The receiverData<see cref="ReceiverData"/></param>
    public void SetDetectableReceiverData(ReceiverData? receiverData)
    {
        this.DetectableReceiverViewModel?.SetReceiverData(receiverData);

        var hasConfiguration = receiverData is not null;
        // The flag is inverted on purpose: when receiver data is present the receiver is shown and
        // the configuration line is hidden; when it is null the configuration line comes back.
        SetHasConfiguration(hasConfiguration: !hasConfiguration);
    }

    /// <summary>
    /// The SetSimulatedDetectableReceiver
    /// </summary>
    /// <param name="product">The product<see cref="IProduct"/></param>
    /// <param name="side">The side<see cref="EarSide"/></param>
    /// <param name="currentTube">The currentTube<see cref="TubeFeatureValue"/></param>
    public void SetSimulatedDetectableReceiver(IProduct product, EarSide side, TubeFeatureValue currentTube)
    {
        this.DetectableReceiverViewModel?.SetSimulatedReceiverDataFromProduct(product: product, side: side, currentTube: currentTube);
        // A simulated receiver always takes the place of the configuration line.
        SetHasConfiguration(hasConfiguration: false);
    }

    /// <summary>
    /// The ToString
    /// </summary>
    /// <returns>The <see cref="string"/></returns>
    public override string ToString()
    {
        // Gives four lines: family, model with form factor, tube, then the configuration text.
        return $"{Family.Text}\n{Model.Text} {FormFactor.Text}\n{Tube.Text}\n{Configuration.Text}";
    }

    /// <summary>
    /// The CreateDetectableReceiverGroup
    /// </summary>
    private void CreateDetectableReceiverGroup()
    {
        // Without a component factory there is no receiver view model, and SetHasConfiguration and
        // InitializeFromProductAndDeviceCalibration will then throw.
        if (_ComponentFactory != null)
        {
            DetectableReceiverViewModel = _ComponentFactory.CreateDetectableReceiverViewModel();
            DetectableReceiverViewModel.IsVisible = false;
            AddContent(DetectableReceiverViewModel);
        }
    }

    /// <summary>
    /// The CreateIconWithDescriptionGroup
    /// </summary>
    private void CreateIconWithDescriptionGroup()
    {
        // Add CROS/Flex/Bimodal icon group
        IconWithDescription = _ComponentFactory.CreateObjectItemsViewModel();
        // The component factory is used without a null check here, unlike in
        // CreateDetectableReceiverGroup.
        IconWithDescription.Orientation = ItemOrientation.Rows;
        IconWithDescription.Spacing = MaterialAllSizes.Small;
        IconWithDescription.Background = PresentationBrush.Transparent;
        IconWithDescription.Items.HorizontalAlignment = HorizontalAlignment.Left;
        IconWithDescription.Items.CornerRadius = new BindableCornerRadius(8);
        // The blank strings on either side of the icon and description act as padding items inside
        // the rounded row.
        IconWithDescription.AddContent(" ");
        Icon = new MaterialItem(true);
        Icon.SetWidth(MaterialAllSizes.Small);
        IconWithDescription.AddContent(Icon);

        IconDescription = _PresentationFactory.CreateTextViewModel();
        IconDescription.TextWrapping = TextWrapping.NoWrap;
        IconDescription.TextTrimming = TextTrimming.CharacterEllipsis;
        IconDescription.IsTextBoundToToolTip = true;
        IconDescription.FontWeight = FontWeight.Bold;
        IconDescription.FontSize = FontSize.Smallest;
        IconWithDescription.AddContent(IconDescription);
        IconWithDescription.AddContent(" ");
        // The row stays hidden until one of the Add icon methods makes it visible.
        IconWithDescription.IsVisible = false;
        AddContent(IconWithDescription);
    }

    /// <summary>
    /// The CreateFamilyGroup
    /// </summary>
    private void CreateFamilyGroup()
    {
        var familyDetailsViewModel = _PresentationFactory.CreateTextViewModel();
        familyDetailsViewModel.TextWrapping = TextWrapping.NoWrap;
        familyDetailsViewModel.TextTrimming = TextTrimming.CharacterEllipsis;
        familyDetailsViewModel.InlineCollection = new ObservableCollection<IBindableInlineViewModel>();

        Family = _PresentationFactory.CreateRunViewModel();
        Family.FontWeight = FontWeight.Bold;
        familyDetailsViewModel.InlineCollection.Add(Family);
        // Inlines are refreshed before spaces are inserted between them; with a single run there
        // is nothing to separate.
        familyDetailsViewModel.RefreshInlines();
        familyDetailsViewModel.InsertSpacesBetweenInlines();
        AddContent(familyDetailsViewModel);
    }

    /// <summary>
    /// The CreateModelGroup
    /// </summary>
    private void CreateModelGroup()
    {
        // Add Model group
        var modelDetailsViewModel = _PresentationFactory.CreateTextViewModel();
        modelDetailsViewModel.TextWrapping = TextWrapping.NoWrap;
        modelDetailsViewModel.TextTrimming = TextTrimming.CharacterEllipsis;
        modelDetailsViewModel.InlineCollection = new ObservableCollection<IBindableInlineViewModel>();

        Model = _PresentationFactory.CreateRunViewModel();
        modelDetailsViewModel.InlineCollection.Add(Model);
        FormFactor = _PresentationFactory.CreateRunViewModel();
        modelDetailsViewModel.InlineCollection.Add(FormFactor);

        modelDetailsViewModel.RefreshInlines();
        // This puts a space between the model and the parenthesised form factor, for example
        // "Model (Mini)".
        modelDetailsViewModel.InsertSpacesBetweenInlines();
        AddContent(modelDetailsViewModel);
    }

    /// <summary>
    /// The CreateConfigurationGroup
    /// </summary>
    private void CreateConfigurationGroup()
    {
        // Add the tube and device configuration group
        Configuration = _PresentationFactory.CreateTextViewModel();
        Configuration.TextWrapping = TextWrapping.NoWrap;
        Configuration.TextTrimming = TextTrimming.CharacterEllipsis;
        Configuration.InlineCollection = new ObservableCollection<IBindableInlineViewModel>();

        Tube = _PresentationFactory.CreateRunViewModel();
        Configuration.InlineCollection.Add(Tube);
        DeviceConfiguration = _PresentationFactory.CreateRunViewModel();
        Configuration.InlineCollection.Add(DeviceConfiguration);
        Configuration.RefreshInlines();
        Configuration.InsertSpacesBetweenInlines();
        AddContent(Configuration);
    }

    /// <summary>
    /// The AddBimodalIcon
    /// </summary>
    private void AddBimodalIcon()
    {
        var bimodalType = BimodalType.BIMODAL;
        // The enum name is used as the label, so renaming the member changes the text shown.
        this.IconDescription.Text = bimodalType.ToString();
        Icon.Content = IconTypes.HiFamily;
        this.SetIconVisibility(isVisible: true);
    }

    /// <summary>
    /// The AddCROSIcon
    /// </summary>
    /// <param name="side">The side<see cref="EarSide"/></param>
    private void AddCROSIcon(EarSide side)
    {
        this.IconDescription.Text = "CROS";
        // Only Right and Left set an icon; any other side keeps whatever icon was set before while
        // the row is still shown.
        if (side == EarSide.Right)
        {
            Icon.Content = IconTypes.CrosBiCrosRightIconPerson;
        }
        else if (side == EarSide.Left)
        {
            Icon.Content = IconTypes.CrosBiCrosLeftIconPerson;
        }

        this.SetIconVisibility(isVisible: true);
    }

    /// <summary>
    /// The AddOTCIcon
    /// </summary>
    /// <param name="side">The side<see cref="EarSide"/></param>
    private void AddOTCIcon(EarSide side)
    {
        this.IconDescription.Text = "OTC";
        if (side == EarSide.Right)
        {
            Icon.Content = IconTypes.HiOTCRight;
        }
        else if (side == EarSide.Left)
        {
            Icon.Content = IconTypes.HiOTCLeft;
        }

        this.SetIconVisibility(isVisible: true);
    }

    /// <summary>
    /// The AddFlexIcon
    /// </summary>
    /// <param name="side">The side<see cref="EarSide"/></param>
    /// <param name="isFlexDevice">The isFlexDevice<see cref="bool"/></param>
    private void AddFlexIcon(EarSide side, bool isFlexDevice)
    {
        this.IconDescription.Text = "FLEX";
        if (side == EarSide.Right)
        {
            Icon.Content = IconTypes.HiRieFlexRight;
        }
        else if (side == EarSide.Left)
        {
            Icon.Content = IconTypes.HiRieFlexLeft;
        }

        // Flex is shown only for a monaural side; for any other side the row is hidden even though
        // the text was set.
        this.SetIconVisibility(isVisible: side.IsMonaural() && isFlexDevice);
    }

    /// <summary>
    /// Defines the BimodalType
    /// </summary>
    private enum BimodalType
    {
        /// <summary>
        /// Defines the BIMODAL
        /// </summary>
        BIMODAL = 0,

        /// <summary>
        /// Defines the CALLANO
        /// </summary>
        CALLANO = 1,

        /// <summary>
        /// Defines the BAHA
        /// </summary>
        BAHA = 2,
    }
}
