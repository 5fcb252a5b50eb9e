namespace CyveZo.Fuse3.Component;

using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

/// <inheritdoc cref="IDetectableReceiverViewModel"/>
public class DetectableReceiverViewModel : TextViewModel, IDetectableReceiverViewModel
{
    private readonly IPresentationFactory _PresentationFactory;
    private string? _SerialNumber;

    /// <summary>
    /// This maps the power level to a string identifier, i.e. HP, render using the respective <see cref="RunTimeStringIDs"/> constant.
    /// </summary>
    private readonly Dictionary<PowerLevel, string> _ReceiverPowerLevelMap = new Dictionary<PowerLevel, string>()
    {
        [CyveZo.XPlatform.HardwareExtensions.PowerLevel.Normal] = RunTimeStringIDs.MP,
        [CyveZo.XPlatform.HardwareExtensions.PowerLevel.Ultra] = RunTimeStringIDs.UP,
        [CyveZo.XPlatform.HardwareExtensions.PowerLevel.High] = RunTimeStringIDs.HP,
        [CyveZo.XPlatform.HardwareExtensions.PowerLevel.Low] = RunTimeStringIDs.LP,
    };

    /// <summary>
    /// This maps the power level to a string identifier, i.e. HP, render using the respective <see cref="RunTimeStringIDs"/> constant for MaRIE devices.
    /// </summary>
    private readonly Dictionary<PowerLevel, string> _MaRIEReceiverPowerLevelMap = new Dictionary<PowerLevel, string>()
    {
        [CyveZo.XPlatform.HardwareExtensions.PowerLevel.Normal] = RunTimeStringIDs.MM,
    };

    /// <summary>
    /// Initializes a new instance of the <see cref="DetectableReceiverViewModel"/> class.
    /// </summary>
    /// <remarks>This must be declared internal, so the <see cref="IContainerRegistry"/> cannot resolve it. This forces you to use the <see cref="IComponentFactory"/>.</remarks>
    /// <param name="stringServiceManager">The strings service manager dependency.</param>
    /// <param name="presentationFactory">The <see cref="IPresentationFactory"/> dependency.</param>
    /// <param name="componentFactory">The <see cref="IComponentFactory"/> dependency.</param>
    protected internal DetectableReceiverViewModel(IStringServiceManager stringServiceManager, IPresentationFactory presentationFactory, IComponentFactory componentFactory)
    {
        StringServiceManager = stringServiceManager;
        _PresentationFactory = presentationFactory;

        // Keeps the receiver text on one line and cuts long text with an ellipsis.
        TextWrapping = TextWrapping.NoWrap;
        TextTrimming = TextTrimming.CharacterEllipsis;
        // The tooltip is null when no component factory is given, and so is ToolTipViewModel.
        ToolTip = componentFactory?.CreateDetectableReceiverInformationViewModel();

        if (this.ToolTipViewModel != null)
        {
            this.ToolTipViewModel.FontForeground = PresentationBrush.ColorBrush;
        }

        // Without a presentation factory none of the runs are created, and Type, Size, PowerLevel,
        // SizeAndPowerLevel and Suffix stay null.
        if (_PresentationFactory != null)
        {
            // Negate the base implementation.
            this.InlineCollection = new ObservableCollection<IBindableInlineViewModel>();

            // Initialize the inlines.
            this.Type = _PresentationFactory.CreateRunViewModel();
            // One run instance serves as the separator everywhere in the span, so changing its
            // text changes every gap at once.
            IRunViewModel spaceForType = _PresentationFactory.CreateRunViewModel();
            spaceForType.Text = " ";
            this.SizeAndPowerLevel = _PresentationFactory.CreateSpanViewModel();
            this.SizeAndPowerLevel.FontForeground = PresentationBrush.ColorBrush;
            this.SizeAndPowerLevel.InlineCollection = new ObservableCollection<IBindableInlineViewModel>() { spaceForType };
            this.Size = _PresentationFactory.CreateRunViewModel();
            this.SizeAndPowerLevel.InlineCollection.Add(this.Size);
            // The span ends up reading " Size PowerLevel ". Leading and trailing spaces come from
            // the same shared run added before Size and after PowerLevel.
            this.SizeAndPowerLevel.InlineCollection.Add(spaceForType);
            this.PowerLevel = _PresentationFactory.CreateRunViewModel();
            this.SizeAndPowerLevel.InlineCollection.Add(this.PowerLevel);
            this.SizeAndPowerLevel.InlineCollection.Add(spaceForType);
            // The inline collection is filled after the span was created, so the span must refresh
            // to show it.
            this.SizeAndPowerLevel.RefreshInlines();

            this.Suffix = _PresentationFactory.CreateRunViewModel();
            // The suffix is translated once here and not refreshed when receiver data changes.
            this.Suffix.Text = StringServiceManager?.GetString(RunTimeStringIDs.Receiver);

            // Default visibility.
            this.IsVisible = true;
        }
    }

    /// <inheritdoc/>
    public IStringServiceManager? StringServiceManager { get; }

    /// <inheritdoc/>
    public IDetectableReceiverInformationViewModel? ToolTipViewModel => this.ToolTip as IDetectableReceiverInformationViewModel;

    /// <inheritdoc/>
    public IRunViewModel Type { get; }

    /// <inheritdoc/>
    public IRunViewModel Size { get; }

    /// <inheritdoc/>
    public IRunViewModel PowerLevel { get; }

    /// <inheritdoc/>
    public ISpanViewModel SizeAndPowerLevel { get; }

    /// <inheritdoc/>
    public IRunViewModel Suffix { get; }

    /// <inheritdoc/>
    public bool IsFrom { get; set; }

    /// <inheritdoc/>
    public bool IsChanged { get; set; }

    /// <inheritdoc/>
    public ObjectName? ReceiverPowerLevelTranslated { get; private set; }

    /// <inheritdoc/>
    public ObjectName? FullName { get; private set; }

    /// <inheritdoc cref="IDetectableReceiverViewModel.SerialNumber" />
    public string? SerialNumber
    {
        get => _SerialNumber;
        set => SetProperty(ref _SerialNumber, value);
    }

    /// <inheritdoc/>
    public void ClearData()
    {
        IsVisible = false;
        // Emptying the inlines lets InitializeData add them again without duplicates. Every Set
        // method therefore calls ClearData first.
        InlineCollection.Clear();

        // Derived names are dropped too, so a later call with null data cannot show values from
        // the previous receiver.
        FullName = this.ReceiverPowerLevelTranslated = null;

        SerialNumber = null;

        // Runs
        this.Type.Text = ToolTipViewModel.Type.Text = null;
        this.Size.Text = ToolTipViewModel.Size.Text = null;
        this.PowerLevel.Text = ToolTipViewModel.PowerLevel.Text = null;
    }

    /// <inheritdoc/>
    public void InitializeData()
    {
        IsVisible = true;

        // A new space run is made on each call, because the old one was removed by ClearData.
        IBindableRunViewModel spaceForSizeView = _PresentationFactory?.CreateSpaceBindableRunViewModel();

        InlineCollection.Add(SizeAndPowerLevel);
        InlineCollection.Add(spaceForSizeView);
        InlineCollection.Add(Suffix);

        RefreshInlines();

        // This overrides the visibility set above. The control shows only if the size or the power
        // level run is visible.
        this.IsVisible = this.Size.IsVisible || this.PowerLevel.IsVisible;
    }

    /// <inheritdoc/>
    public void UpdateReceiverPowerLevelTranslated()
    {
        // An empty identifier is passed when the power level matches no case below.
        string? translationStringId = string.Empty;
        // Only ObjectName text yields a code. Any other text type counts as null and matches no
        // case.
        string? receiverPowerLevelText = this.PowerLevel?.Text is not ObjectName receiverPowerLevelName ? null : receiverPowerLevelName.StringValue;

        switch (receiverPowerLevelText)
        {
            case "HP":
                // These identifiers have the same values as RunTimeStringIDs.High, Ultra, Normal
                // and Low.
                translationStringId = "248"; // High
                break;
            case "UP":
                translationStringId = "10593"; // Ultra
                break;
            case "MM":
            case "MP":
            case "NP":
                translationStringId = "2242"; // Normal
                break;
            case "LP":
            case "BR":
                translationStringId = "246"; // Low
                break;
        }

        // This runs even when no code matched, so the translated name is always replaced and never
        // keeps an old value.
        this.ReceiverPowerLevelTranslated = StringServiceManager?.GetString(translationStringId);
    }

    /// <inheritdoc/>
    public void UpdateReceiverFullName()
    {
        // The full name joins size, power level, a space and the translated "receiver" word, for
        // example "2 HP Receiver".
        this.FullName = StringServiceManager?.GetString(this.Size.Text, this.PowerLevel.Text, " ", StringServiceManager.GetString(RunTimeStringIDs.Receiver));
    }

    /// <inheritdoc/>
    public ObjectName? GetMaRIEMarketingName()
    {
        // An id of -1 marks a name built from text rather than from a string identifier.
        return new ObjectName(-1, StringServiceManager?.GetString(RunTimeStringIDs.MaRIEName)?.StringValue);
    }

    /// <inheritdoc/>
    public void SetAllFontSizes(FontSize fontSize)
    {
        this.FontSize = fontSize;
    }

    /// <inheritdoc/>
    public void SetReceiverData(ReceiverData? receiverData)
    {
        ClearData();

        if (receiverData != null)
        {
            // Side
            if (receiverData.Side == TransducerSide.Right)
            {
                // Right is shown in purple and left in pink, in both the inline span and the
                // tooltip.
                this.SizeAndPowerLevel.FontBackground = ToolTipViewModel.FontBackground = PresentationBrush.ChartPurple;
            }
            else if (receiverData.Side == TransducerSide.Left)
            {
                this.SizeAndPowerLevel.FontBackground = ToolTipViewModel.FontBackground = PresentationBrush.ChartPink;
            }

            // Form factor
            this.Type.Text = ToolTipViewModel.Type.Text = receiverData.ReceiverType == ReceiverType.MaRIE ? GetMaRIEMarketingName() : new ObjectName(-1, Enum.GetName(typeof(ReceiverType), receiverData.ReceiverType));

            // Power level
            Dictionary<PowerLevel, string> powerLevelMap = receiverData.ReceiverType == ReceiverType.MaRIE ? _MaRIEReceiverPowerLevelMap : _ReceiverPowerLevelMap;
            // The MaRIE map only knows MP. Any other power level on a MaRIE receiver leaves the
            // power level text null.
            this.PowerLevel.Text = powerLevelMap.ContainsKey(receiverData.PowerLevel) ? StringServiceManager.GetString(powerLevelMap[receiverData.PowerLevel]) : null;

            // Power level(Translated)
            this.UpdateReceiverPowerLevelTranslated();

            ToolTipViewModel.PowerLevel.Text = this.PowerLevel.Text;

            // Size
            this.Size.Text = ToolTipViewModel.Size.Text = new ObjectName(-1, receiverData.TubeLength.ToString(CultureInfo.InvariantCulture));

            // Setting the serial number goes through SetProperty, so bindings are notified.
            this.SerialNumber = receiverData.SerialNumber.ToString();
        }

        // This repeats the update so the null-data path also gets translated and full names, both
        // built from the cleared runs.
        this.UpdateReceiverPowerLevelTranslated();
        this.UpdateReceiverFullName();

        // InitializeData must come last so visibility reflects the runs filled above.
        this.InitializeData();
    }

    /// <inheritdoc/>
    public void SetSimulatedReceiverDataFromProduct(IProduct? product, EarSide side = EarSide.None, TubeFeatureValue? currentTube = null)
    {
        this.ClearData();

        // Side
        if (side == EarSide.Right)
        {
            SizeAndPowerLevel.FontBackground = ToolTipViewModel.FontBackground = PresentationBrush.ChartPurple;
        }
        else if (side == EarSide.Left)
        {
            SizeAndPowerLevel.FontBackground = ToolTipViewModel.FontBackground = PresentationBrush.ChartPink;
        }

        if (product != null)
        {
            // Power level
            this.PowerLevel.Text = product.CurrentDeviceCalibration?.DeviceConfigShortName;

            // Power level(Translated)
            this.UpdateReceiverPowerLevelTranslated();

            // Form factor
            this.Type.Text = ToolTipViewModel.Type.Text = this.IsMaRIEReceiver(product) ? GetMaRIEMarketingName() : product.FormFactorName;
        }

        // A blank tube string id leaves Size null, which can hide the control in InitializeData.
        if (!string.IsNullOrWhiteSpace(currentTube?.FeatureValueStringId))
        {
            // Size
            this.Size.Text = this.StringServiceManager.GetString(currentTube.FeatureValueStringId);
        }

        this.UpdateReceiverFullName();
        this.InitializeData();
    }

    /// <inheritdoc/>
    public ObjectName? GetReceiverWarningToolTip(ReceiverMismatchState receiverMismatchState)
    {
        ObjectName? toolTip = null;

        if (this.StringServiceManager != null)
        {
            switch (receiverMismatchState)
            {
                // Each mismatch state maps to one warning string. States not listed here, and a
                // missing string service, give null.
                case ReceiverMismatchState.OneReceiverMissingOnePresent:
                    toolTip = this.StringServiceManager.GetString("10477");
                    break;
                case ReceiverMismatchState.TypeMismatch:
                    toolTip = this.StringServiceManager.GetString("10455");
                    break;
                case ReceiverMismatchState.SizeMismatch:
                // Size, power level and combined mismatches all share one warning text.
                case ReceiverMismatchState.PowerMismatch:
                case ReceiverMismatchState.SizeAndPowerLevelMismatch:
                    toolTip = this.StringServiceManager.GetString("10474");
                    break;
                case ReceiverMismatchState.BothReceiversMissing:
                    toolTip = this.StringServiceManager.GetString("10482");
                    break;
            }
        }

        return toolTip;
    }

    /// <inheritdoc/>
    public bool IsMaRIEReceiver(IProduct? product)
    {
        // Any short name containing "MM" in upper case counts as MaRIE. A null product or null
        // calibration gives false.
        return product?.CurrentDeviceCalibration?.DeviceConfigShortName?.ToString().Contains("MM") == true;
    }

    /// <summary>
    /// Contains constants of string identifiers that are handled differently in order to do proper translations.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:Element should begin with upper-case letter", Justification = "Exempt from rule.")]
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:Field names should not contain underscore", Justification = "Statements are  a string and the string identifier.")]
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1311:Static readonly fields should begin with upper-case letter", Justification = "Exempt from rule.")]
    public static class RunTimeStringIDs
    {
        /// <summary>
        /// String ID representing high power level.
        /// </summary>
        public const string HP = "9101";

        /// <summary>
        /// String ID representing ultra power level.
        /// </summary>
        public const string UP = "9102";

        /// <summary>
        /// String ID representing normal power level.
        /// </summary>
        public const string NP = "9103";

        /// <summary>
        /// String ID representing low power level.
        /// </summary>
        public const string LP = "9104";

        /// <summary>
        /// String ID representing mid power level.
        /// </summary>
        public const string MP = "9107";

        /// <summary>
        /// String ID representing mid power level on MaRIE devices.
        /// </summary>
        public const string MM = "10450";

        /// <summary>
        /// String ID representing Normal power level.
        /// </summary>
        public const string Normal = "2242";

        /// <summary>
        /// String ID representing Ultra power level.
        /// </summary>
        public const string Ultra = "10593";

        /// <summary>
        /// String ID representing high power level.
        /// </summary>
        public const string High = "248";

        /// <summary>
        /// String ID representing low power level.
        /// </summary>
        public const string Low = "246";

        /// <summary>
        /// String ID representing the receiver.
        /// </summary>
        public const string Receiver = "10345";

        /// <summary>
        /// String ID representing the MaRIE name.
        /// </summary>
        public const string MaRIEName = "10586";

        /// <summary>
        /// String ID representing to be replaced receiver.
        /// </summary>
        public const string BR = "10693";

        /// <summary>
        /// String ID representing RIE devices.
        /// </summary>
        public const string RIE = "7876";
    }
}
