/*
 * Builds the view models for state-machine screens by asking the injected presentation, component,
 * bindable and extended-controls factories for bare instances and then setting layout, font,
 * alignment, command, tag and automation properties on them. Most public methods wrap a content
 * control in an action item whose title wraps and trims at word boundaries. Text styling goes
 * through SetTextViewModel and SetRunViewModel, keyed by LayoutTypes. SetLayoutViewModel applies
 * that title styling and then sets a thumbnail width. Automation ids are copied only when they are
 * not blank, so the empty default leaves the created model's own id unchanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Automation.Connection;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Material.WPF;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.Fuse2.UICommon;

#pragma warning disable CS0067
#pragma warning disable CS1591
#pragma warning disable CS1573
#pragma warning disable CS8618

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

/// <summary>
/// Keeps no state of its own besides the five collaborators assigned in the constructor, so its
/// methods can be called in any order.
/// </summary>
public class StatemachinePresentationFactory : IStatemachinePresentationFactory
{
    #region FACTORY PROPERTIES

    public IBindableFactory BindableFactory { get; }
    public IPresentationFactory PresentationFactory { get; }
    public IComponentFactory ComponentFactory { get; }
    public IStringServiceManager StringService { get; }
    public IControlsExtendedFactory ControlsExtendedFactory { get; }

    #endregion

    /// <summary>
    /// Only stores the collaborators and checks none of them for null. Methods that reach
    /// PresentationFactory or ComponentFactory through ?. return null when that factory is missing,
    /// while the others dereference it directly.
    /// </summary>
    public StatemachinePresentationFactory(IStringServiceManager stringService, IPresentationFactory presentationFactory,
        IComponentFactory componentFactory, IBindableFactory bindableFactory, IControlsExtendedFactory controlsExtendedFactory)
    {
        this.PresentationFactory = presentationFactory;
        this.ComponentFactory = componentFactory;
        this.BindableFactory = bindableFactory;
        this.ControlsExtendedFactory = controlsExtendedFactory;
        this.StringService = stringService;
    }

    /// <summary>
    /// Wraps the content through CreateContent, which leaves DisplayContent null. With isCentered
    /// false, the alignments stay at whatever the bindable factory gave the control.
    /// </summary>
    public IBindableContentControlViewModel<T> CreateBindableContentControlViewModel<T>(T content, bool isCentered = true)
    {
        IBindableContentControlViewModel<T> contentControlViewModel = this.CreateContent(content);
        if (isCentered)
        {
            contentControlViewModel.HorizontalAlignment = HorizontalAlignment.Center;
            contentControlViewModel.VerticalAlignment = VerticalAlignment.Center;
        }

        return contentControlViewModel;
    }

    public ILayoutViewModel CreateLayoutViewModel(LayoutTypes layoutType)
    {
        // The layout type drives both the title font and the thumbnail width. For example,
        // EmphasisedTitle gives a bold, normal-size title and a Size7 thumbnail.
        ILayoutViewModel layoutViewModel = ComponentFactory.CreateLayoutViewModel();

        this.SetLayoutViewModel(layoutViewModel, layoutType);

        return layoutViewModel;
    }

    public ILayoutContentViewModel<T> CreateLayoutContentViewModel<T>(LayoutTypes layoutType)
    {
        // This type is passed to SetLayoutViewModel, so it is a layout view model too and gets the
        // same title and thumbnail styling as CreateLayoutViewModel.
        ILayoutContentViewModel<T> layoutContentViewModel = ComponentFactory.CreateLayoutContentViewModel<T>();

        this.SetLayoutViewModel(layoutContentViewModel, layoutType);

        return layoutContentViewModel;
    }

    public ILayoutContentObjectViewModel CreateLayoutContentObjectViewModel(LayoutTypes layoutType)
    {
        // Same styling path as the generic variant above, applied to the object-content layout.
        ILayoutContentObjectViewModel layoutContentObjectViewModel = ComponentFactory.CreateLayoutContentObjectViewModel();

        this.SetLayoutViewModel(layoutContentObjectViewModel, layoutType);

        return layoutContentObjectViewModel;
    }

    public ITextViewModel CreateTextViewModel(LayoutTypes layoutType)
    {
        // Unlike the parameterless overload, this one calls PresentationFactory without a null
        // check. It then applies wrapping, character-ellipsis trimming and the layout font. For
        // SubTitle or Information, only the wrapping and trimming change.
        ITextViewModel textViewModel = this.PresentationFactory.CreateTextViewModel();

        this.SetTextViewModel(textViewModel, layoutType);

        return textViewModel;
    }

    public IActionItemViewModel<ITextViewModel> CreateTextViewActionItem(ObjectName title, LayoutTypes layoutType, object tag = null, string automationId = "")
    {
        // The content is a text view styled by layout type, while the action item's own title gets
        // word wrapping and word-ellipsis trimming instead.
        ITextViewModel textViewModel = this.CreateTextViewModel(layoutType);

        IActionItemViewModel<ITextViewModel> actionItemViewModel = this.ComponentFactory.CreateActionItemViewModel<ITextViewModel>();
        actionItemViewModel.Title.Text = title;
        actionItemViewModel.Title.TextWrapping = TextWrapping.Wrap;
        actionItemViewModel.Title.TextTrimming = TextTrimming.WordEllipsis;
        actionItemViewModel.Content = textViewModel;
        // The tag is stored on the content text view, not on the action item.
        actionItemViewModel.Content.Tag = tag;

        return actionItemViewModel;
    }

    public IRunViewModel CreateRunViewModel(LayoutTypes layoutType)
    {
        // The result is passed on even when it is null. SetRunViewModel ignores a null run, so the
        // caller then simply receives null.
        var runViewModel = PresentationFactory?.CreateRunViewModel();

        this.SetRunViewModel(runViewModel, layoutType);

        return runViewModel;
    }

    public IRunViewModel CreateNewLineBindableRunViewModel()
    {
        // Returns null without touching anything when no presentation factory was supplied.
        return PresentationFactory?.CreateNewLineBindableRunViewModel();
    }

    public IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> CreateLayoutContentObjectItemsContentViewModel(
        LayoutTypes layoutType = LayoutTypes.Title)
    {
        // Builds a vertical item list with Size2 spacing through the private helper, then centres
        // its wrapper both ways. Title is the default layout type.
        var layoutContentObjectsViewModel = this.CreateLayoutContentObjectItemsViewModel(layoutType);
        var contentControlViewModel = this.CreateContent(layoutContentObjectsViewModel);
        contentControlViewModel.HorizontalAlignment = HorizontalAlignment.Center;
        contentControlViewModel.VerticalAlignment = VerticalAlignment.Center;
        return contentControlViewModel;
    }

    public IBindableContentControlViewModel<IProgressViewModel> CreateProgressViewModelContentViewModel()
    {
        var progressViewModel = ComponentFactory.CreateProgressViewModel();
        var contentControlViewModel = this.CreateContent(progressViewModel);
        // Only the vertical alignment is set; the horizontal alignment keeps the bindable
        // factory's default.
        contentControlViewModel.VerticalAlignment = VerticalAlignment.Center;

        return contentControlViewModel;
    }

    public IActionItemViewModel<IBindableRadioButtonViewModel<ObjectName>> CreateRadioActionItem(ICommand command, object optionParameter,
        object defaultOption, ObjectName title, string groupName, object tag, ObjectName toolTipString = null, bool isEnabled = true,
        object titleThumbnail = null, ObjectName titleThumbnailToolTip = null, object contentThumbnail = null,
        ObjectName contentThumbnailToolTip = null, string automationId = "")
    {
        IActionItemViewModel<IBindableRadioButtonViewModel<ObjectName>> actionItem = ComponentFactory.CreateActionItemViewModel<IBindableRadioButtonViewModel<ObjectName>>();
        // The radio button carries the title as its own content, so the action item's Title is
        // left untouched. Both thumbnails and their tooltips may stay null.
        actionItem.Content = this.CreateBindableRadioButtonViewModel(command, optionParameter, defaultOption, title, groupName, tag, toolTipString, isEnabled, automationId);
        actionItem.TitleThumbnail.Content = titleThumbnail;
        actionItem.TitleThumbnail.ToolTip = titleThumbnailToolTip;
        actionItem.ContentThumbnail.Content = contentThumbnail;
        actionItem.ContentThumbnail.ToolTip = contentThumbnailToolTip;

        return actionItem;
    }

    public IActionItemViewModel<IBindableSimpleComboBoxViewModel<T>> CreateComboBoxActionItem<T>(ObjectName title, object tag = default, string automationId = "")
    {
        IActionItemViewModel<IBindableSimpleComboBoxViewModel<T>> actionItem = ComponentFactory.CreateActionItemViewModel<IBindableSimpleComboBoxViewModel<T>>();
        actionItem.Title.Text = title;
        actionItem.Title.TextWrapping = TextWrapping.Wrap;
        actionItem.Title.TextTrimming = TextTrimming.WordEllipsis;
        // The combo box starts with no items; the caller fills it. The tag goes on the combo box
        // so that handlers can identify it.
        actionItem.Content = BindableFactory.CreateBindableSimpleComboBoxViewModel<T>();
        actionItem.Content.Tag = tag;

        if (!string.IsNullOrWhiteSpace(automationId))
        {
            actionItem.Content.AutomationId = automationId;
        }

        return actionItem;
    }

    public IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>>>
        CreatePhysicalPropertiesComboBoxActionItem(ObjectName title, IComboBoxTag tag = default, string automationId = "")
    {
        // The combo items are content controls wrapping PhysicalPropertiesComboBoxItemViewModel,
        // and the typed IComboBoxTag is set on the combo box content.
        IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>>> actionItem =
            ComponentFactory
                .CreateActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>>>();
        actionItem.Title.Text = title;
        actionItem.Title.TextWrapping = TextWrapping.Wrap;
        actionItem.Title.TextTrimming = TextTrimming.WordEllipsis;
        actionItem.Content = BindableFactory.CreateBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>>();
        actionItem.Content.Tag = tag;

        if (!string.IsNullOrWhiteSpace(automationId))
        {
            actionItem.Content.AutomationId = automationId;
        }

        return actionItem;
    }

    public IActionItemViewModel<IObjectSegmentedControlViewModel> CreatePhysicalPropertiesSegmentedControlActionItem(ObjectName title,
        IBindableFrameworkElementViewModel segmentedToggleTag, string automationId = "")
    {
        IActionItemViewModel<IObjectSegmentedControlViewModel> actionItem = ComponentFactory.CreateActionItemViewModel<IObjectSegmentedControlViewModel>();
        actionItem.Title.Text = title;
        actionItem.Title.TextWrapping = TextWrapping.Wrap;
        actionItem.Title.TextTrimming = TextTrimming.WordEllipsis;
        // The segmented control comes from the extended-controls factory, and its tag is itself a
        // framework element view model supplied by the caller.
        actionItem.Content = ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();
        actionItem.Content.Tag = segmentedToggleTag;

        if (!string.IsNullOrWhiteSpace(automationId))
        {
            actionItem.Content.AutomationId = automationId;
        }

        return actionItem;
    }

    public IProgressViewModel CreateProgressViewModel(ObjectName title, bool isIndeterminate, double maximum = 100, string automationId = "")
    {
        // The maximum defaults to 100, so a determinate bar's value reads as a percentage unless
        // another maximum is given.
        IProgressViewModel progressViewModel = ComponentFactory.CreateProgressViewModel();
        progressViewModel.Title.Text = title;
        progressViewModel.Title.HorizontalAlignment = HorizontalAlignment.Center;
        progressViewModel.ProgressBar.IsVisible = true;
        progressViewModel.ProgressBar.IsIndeterminate = isIndeterminate;
        progressViewModel.ProgressBar.Maximum = maximum;

        if (isIndeterminate)
        {
            // The indeterminate height needs to be increased according to requirements.
            progressViewModel.MaterialItem.SetHeight(MaterialAllSizes.Size10);
        }
        else
        {
            // A determinate bar gets a fixed Size1 width and a Size6 height, whereas the
            // indeterminate branch sets only a height.
            progressViewModel.MaterialItem.SetWidthAndHeight(MaterialAllSizes.Size1, MaterialAllSizes.Size6);
        }

        if (!string.IsNullOrWhiteSpace(automationId))
        {
            // The automation id goes on the inner progress bar, not on the outer progress view
            // model.
            progressViewModel.ProgressBar.AutomationId = automationId;
        }

        return progressViewModel;
    }

    public IActionItemViewModel<IBindableCheckBoxViewModel<ObjectName>> CreateCheckBoxActionItem(ICommand command, ObjectName title,
        object commandParameter = null, bool isChecked = false, string automationId = "")
    {
        IActionItemViewModel<IBindableCheckBoxViewModel<ObjectName>> actionItem = ComponentFactory.CreateActionItemViewModel<IBindableCheckBoxViewModel<ObjectName>>();
        // The title becomes the check box's content, and the action item's Title is left empty.
        // Toggling runs the given command with commandParameter.
        actionItem.Content = BindableFactory.CreateBindableCheckBoxViewModel<ObjectName>();
        actionItem.Content.ToggleCommand = command;
        actionItem.Content.ToggleCommandParameter = commandParameter;
        actionItem.Content.Content = title;
        actionItem.Content.IsChecked = isChecked;

        if (!string.IsNullOrWhiteSpace(automationId))
        {
            actionItem.Content.AutomationId = automationId;
        }

        return actionItem;
    }

    public IActionItemViewModel<IBindableTextBoxViewModel> CreateTextBoxActionItem(ObjectName title, object tag = default, object contentThumbnail = default,
        ObjectName contentThumbnailToolTip = default, int maxLength = int.MaxValue)
    {
        IBindableTextBoxViewModel textBox = BindableFactory.CreateBindableTextBoxViewModel();
        textBox.MaxLength = 5;
        textBox.AutomationId = ConnectionAutomationIds.PINCodeInputBox;
        textBox.Tag = tag;

        // The text box is built first and then placed as the action item's content. The thumbnail
        // content and its tooltip go on ContentThumbnail beside it.
        IActionItemViewModel<IBindableTextBoxViewModel> actionItem = ComponentFactory.CreateActionItemViewModel<IBindableTextBoxViewModel>();
        actionItem.Title.Text = title;
        actionItem.Title.TextWrapping = TextWrapping.Wrap;
        actionItem.Title.TextTrimming = TextTrimming.WordEllipsis;
        actionItem.Content = textBox;
        actionItem.ContentThumbnail.Content = contentThumbnail;
        actionItem.ContentThumbnail.ToolTip = contentThumbnailToolTip;

        return actionItem;
    }

    public IActionItemViewModel<IBindableContentControlViewModel<T>> CreateContentControlActionItem<T>(ObjectName title, object tag = default, string automationId = "")
    {
        IActionItemViewModel<IBindableContentControlViewModel<T>> actionItem = ComponentFactory.CreateActionItemViewModel<IBindableContentControlViewModel<T>>();
        actionItem.Title.Text = title;
        actionItem.Title.TextWrapping = TextWrapping.Wrap;
        actionItem.Title.TextTrimming = TextTrimming.WordEllipsis;
        // The content control is centred in both directions, and the tag sits on the content
        // control so callers can find it later.
        actionItem.Content = BindableFactory.CreateBindableContentControlViewModel<T>();
        actionItem.Content.HorizontalAlignment = HorizontalAlignment.Center;
        actionItem.Content.VerticalAlignment = VerticalAlignment.Center;
        actionItem.Content.Tag = tag;

        if (!string.IsNullOrWhiteSpace(automationId))
        {
            actionItem.Content.AutomationId = automationId;
        }

        return actionItem;
    }

    public IBindableContentControlViewModel<T> CreateContent<T>(T content, ObjectName title = null)
    {
        // Core wrapper used by most methods here. When title is omitted, DisplayContent is null
        // and only Content is shown.
        IBindableContentControlViewModel<T> contentControl = BindableFactory.CreateBindableContentControlViewModel<T>();
        contentControl.Content = content;
        contentControl.DisplayContent = title;

        return contentControl;
    }

    public IBindableUIElementViewModel CreateFooterItem(ICommand command, ObjectName title, object commandParameter = null, string id = default, string automationId = "", FooterButtonType footerButtonType = FooterButtonType.Primary)
    {
        // The title is applied through SetContent rather than a property. The button is Primary
        // unless another type is given.
        IFooterButtonViewModel footerButton = PresentationFactory.CreateFooterButtonViewModel();
        footerButton.Command = command;
        footerButton.CommandParameter = commandParameter;
        footerButton.SetContent(title);
        // UniqueId defaults to null when no id is passed.
        footerButton.UniqueId = id;

        if (!string.IsNullOrWhiteSpace(automationId))
        {
            footerButton.AutomationId = automationId;
        }

        footerButton.FooterButtonType = footerButtonType;

        return footerButton;
    }

    public IBindableUIElementViewModel CreateInformationFooterItem(ObjectName title, object thumbnail = default, string id = default, string automationId = "")
    {
        ILayoutViewModel layoutViewModel = this.ComponentFactory.CreateLayoutViewModel();
        // SubTitle styling leaves the title at its default font apart from wrapping and trimming,
        // and sets the thumbnail width to Size6.
        this.SetLayoutViewModel(layoutViewModel, LayoutTypes.SubTitle);
        layoutViewModel.Thumbnail.Content = thumbnail;
        layoutViewModel.Title.Text = title;
        // Assigned after the layout styling so that the Body brush is the final foreground.
        layoutViewModel.Title.FontForeground = PresentationBrush.Body;

        // Unlike CreateFooterItem, this footer entry has no command. It is a passive layout inside
        // a content control, and it carries the id and automation id.
        IBindableContentControlViewModel<ILayoutViewModel> contentControlViewModel = this.CreateContent(layoutViewModel);

        if (!string.IsNullOrWhiteSpace(automationId))
        {
            contentControlViewModel.AutomationId = automationId;
        }

        contentControlViewModel.UniqueId = id;

        return contentControlViewModel;
    }

    public IHearingInstrumentViewModel CreateHearingInstrumentViewModel()
    {
        // Resolved from Prism's global container rather than from the injected factories. Whether
        // a fresh instance comes back depends on how IHearingInstrumentViewModel is registered
        // there.
        return Prism.Ioc.IContainerProviderExtensions.Resolve<IHearingInstrumentViewModel>(Prism.Ioc.ContainerLocator.Container);
    }

    public IDetectableReceiverViewModel CreateReceiverViewModel()
    {
        // Returns null when no component factory was supplied.
        return ComponentFactory?.CreateDetectableReceiverViewModel();
    }

    public IBindableToggleButtonViewModel<T> CreateToggleItem<T>(T content, ICommand command, object commandParameter = null)
    {
        IBindableToggleButtonViewModel<T> toggleItem = this.BindableFactory.CreateBindableToggleButtonViewModel<T>();
        toggleItem.Content = content;
        toggleItem.Command = command;
        toggleItem.CommandParameter = commandParameter;

        return toggleItem;
    }

    public IInteractionContentPerSide CreateInteractionContentsPerSide()
    {
        // Constructed directly, so each call yields a new, vertically centred instance.
        return new ItemsViewModelPerSide { IsVerticallyCentered = true };
    }

    public IAudiogramChartViewModel CreateAudiogramChartViewModel()
    {
        // Constructed directly and handed the shared string service.
        return new StateMachineAudiogramChartViewModel(StringService);
    }

    public IBindableItemsControlViewModel<T> CreateItemsControlViewModel<T>()
    {
        return this.BindableFactory.CreateBindableItemsControlViewModel<T>();
    }

    public IObjectItemsViewModel CreateObjectItemsViewModel()
    {
        return ComponentFactory.CreateObjectItemsViewModel();
    }

    public IBindableRadioButtonViewModel<ObjectName> CreateBindableRadioButtonViewModel(ICommand command, object optionParameter,
        object defaultOption, ObjectName title, string groupName, object tag, ObjectName toolTipString = null, bool isEnabled = true, string automationId = "")
    {
        // The title becomes the radio button's content, and optionParameter is both the command
        // parameter and the value compared with the default option.
        IBindableRadioButtonViewModel<ObjectName> bindableRadioButton = BindableFactory.CreateBindableRadioButtonViewModel<ObjectName>();
        bindableRadioButton.Content = title;
        bindableRadioButton.CommandParameter = optionParameter;
        bindableRadioButton.Command = command;
        bindableRadioButton.Tag = tag;
        // IsChecked is null when optionParameter is null. Otherwise it is the result of Equals.
        // For example, boxed 2 against boxed 2 gives true, and boxed 2 against boxed 3 gives
        // false, so only the default option starts checked within the group.
        bindableRadioButton.IsChecked = optionParameter?.Equals(defaultOption);
        bindableRadioButton.GroupName = groupName;
        bindableRadioButton.ToolTip = toolTipString;
        bindableRadioButton.IsEnabled = isEnabled;
        // Tooltips also show while the button is disabled, so isEnabled false still explains
        // itself.
        bindableRadioButton.ToolTipServiceShowOnDisabled = true;

        if (!string.IsNullOrWhiteSpace(automationId))
        {
            bindableRadioButton.AutomationId = automationId;
        }

        return bindableRadioButton;
    }

    public IBindableButtonViewModel<T> CreateBindableButtonViewModel<T>(ICommand command, object optionParameter,
        T content, object tag, ObjectName toolTipString = null, bool isEnabled = true, string automationId = "")
    {
        // Same setup as the radio button, but without a group name or checked state.
        IBindableButtonViewModel<T> bindableButtonViewModel = BindableFactory.CreateBindableButtonViewModel<T>();
        bindableButtonViewModel.Content = content;
        bindableButtonViewModel.CommandParameter = optionParameter;
        bindableButtonViewModel.Command = command;
        bindableButtonViewModel.Tag = tag;
        bindableButtonViewModel.ToolTip = toolTipString;
        bindableButtonViewModel.IsEnabled = isEnabled;
        bindableButtonViewModel.ToolTipServiceShowOnDisabled = true;

        if (!string.IsNullOrWhiteSpace(automationId))
        {
            bindableButtonViewModel.AutomationId = automationId;
        }

        return bindableButtonViewModel;
    }

    public ITextViewModel CreateTextViewModel()
    {
        // Returns an unstyled text view, or null when no presentation factory was supplied.
        return PresentationFactory?.CreateTextViewModel();
    }

    public IRunViewModel CreateRunViewModel()
    {
        // Returns an unstyled run, or null when no presentation factory was supplied.
        return PresentationFactory?.CreateRunViewModel();
    }

    public IObjectItemsViewModel CreateDeviceIconViewModel(object icon, object text, MaterialAllSizes width = MaterialAllSizes.Size6, bool adjustText = false)
    {
        // Builds a horizontal row with Size2 spacing, content background and 8-unit rounded
        // corners. Its items are a blank string, the icon, the text and another blank string, in
        // that order.
        var stackPanelObject = ComponentFactory.CreateObjectItemsViewModel();
        stackPanelObject.Orientation = ItemOrientation.Horizontal;
        stackPanelObject.Spacing = MaterialAllSizes.Size2;
        stackPanelObject.Background = PresentationBrush.ContentBackground;
        stackPanelObject.Items.HorizontalAlignment = HorizontalAlignment.Left;
        stackPanelObject.Items.CornerRadius = new BindableCornerRadius(8);
        stackPanelObject.AddContent(" ");

        // The icon is wrapped in a MaterialItem so its width can be fixed. It is Size6 by default.
        var materialItem = new MaterialItem(true);
        materialItem.Content = icon;
        materialItem.SetWidth(width);

        stackPanelObject.AddContent(materialItem);
        // Here text is a single object, so the private params overload receives a one-element
        // array. It sets Text directly and binds the tooltip to it.
        var textObject = this.CreateTextViewModel(text);
        // With adjustText, the label is shown bold at Xl size; otherwise it keeps the default
        // font.
        if (adjustText)
        {
            textObject.FontWeight = FontWeight.Bold;
            textObject.FontSize = FontSize.Xl;
        }

        stackPanelObject.AddContent(textObject);

        stackPanelObject.AddContent(" ");

        return stackPanelObject;
    }

    public IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<AudiogramsComboBoxItemViewModel>>> CreateAudiogramsComboBoxActionItem()
    {
        // The combo box content is created, but Title.Text is not set, so the caller supplies the
        // title.
        IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<AudiogramsComboBoxItemViewModel>>> actionItem =
            ComponentFactory.CreateActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<AudiogramsComboBoxItemViewModel>>>();
        actionItem.Title.TextWrapping = TextWrapping.Wrap;
        actionItem.Title.TextTrimming = TextTrimming.WordEllipsis;
        actionItem.Content = BindableFactory.CreateBindableComboBoxViewModel<IBindableContentControlViewModel<AudiogramsComboBoxItemViewModel>>();

        return actionItem;
    }
    
    /// <summary>
    /// Creates the text view model.
    /// An array of items that will be printed out one after the other. If more than one element is included in the array, we will add spaces in between.
    /// </summary>
    /// <param name="items">An array with objects that needs to be printed.</param>
    private ITextViewModel CreateTextViewModel(params object[] items)
    {
        // When no presentation factory was supplied, this returns null and nothing else runs.
        ITextViewModel textViewModel = this.PresentationFactory?.CreateTextViewModel();
        if (textViewModel != null)
        {
            textViewModel.TextWrapping = TextWrapping.Wrap;
            textViewModel.TextTrimming = TextTrimming.CharacterEllipsis;

            if (items != null)
            {
                // A single item is assigned straight to Text. For example,
                // CreateTextViewModel("Left") yields one plain text with a matching tooltip.
                if (items.Length == 1)
                {
                    textViewModel.Text = items[0];
                    textViewModel.IsTextBoundToToolTip = true;
                }
                else
                {
                    // An empty array also lands here and produces an empty inline collection.
                    textViewModel.InlineCollection = new ObservableCollection<IBindableInlineViewModel>();
                    // This is the number of Runs that we need to add.
                    for (int i = 0; i < items.Length; i++)
                    {
                        var inlineObject = items[i];
                        // Null entries are skipped. For example, {"A", null, "B"} produces two
                        // runs, not three.
                        if (inlineObject != null)
                        {
                            var run = this.PresentationFactory.CreateRunViewModel();
                            run.Text = inlineObject;
                            textViewModel.InlineCollection.Add(run);
                        }
                    }

                    // Refreshing and spacing happen once, after every run has been added.
                    textViewModel.RefreshInlines();
                    textViewModel.InsertSpacesBetweenInlines();
                    textViewModel.IsTextBoundToToolTip = true;
                }
            }
        }

        return textViewModel;
    }

    private ILayoutContentObjectItemsViewModel CreateLayoutContentObjectItemsViewModel(LayoutTypes layoutType)
    {
        // The layout is styled before its content is checked for null.
        ILayoutContentObjectItemsViewModel layoutViewModel = this.ComponentFactory.CreateLayoutContentObjectItemsViewModel();
        this.SetLayoutViewModel(layoutViewModel, layoutType);
        if (layoutViewModel?.Content != null)
        {
            // Items are stacked vertically with Size2 spacing.
            layoutViewModel.Content.Orientation = ItemOrientation.Vertical;
            layoutViewModel.Content.Spacing = MaterialAllSizes.Size2;
        }

        return layoutViewModel;
    }

    private void SetLayoutViewModel(ILayoutViewModel layoutViewModel, LayoutTypes layoutType)
    {
        // The title gets the same font rules as SetTextViewModel before the thumbnail width is
        // chosen.
        this.SetTextViewModel(layoutViewModel.Title, layoutType);

        // Title, SubTitle and Footnote give a Size6 thumbnail, EmphasisedTitle gives Size7, and
        // ImportantInformation and Information give Size8. Any other layout type keeps the
        // thumbnail's existing width.
        switch (layoutType)
        {
            case LayoutTypes.Title:
                layoutViewModel.Thumbnail.SetWidth(MaterialAllSizes.Size6);
                break;
            case LayoutTypes.EmphasisedTitle:
                layoutViewModel.Thumbnail.SetWidth(MaterialAllSizes.Size7);
                break;
            case LayoutTypes.SubTitle:
                layoutViewModel.Thumbnail.SetWidth(MaterialAllSizes.Size6);
                break;
            case LayoutTypes.ImportantInformation:
                layoutViewModel.Thumbnail.SetWidth(MaterialAllSizes.Size8);
                break;
            case LayoutTypes.Information:
                layoutViewModel.Thumbnail.SetWidth(MaterialAllSizes.Size8);
                break;
            case LayoutTypes.Footnote:
                layoutViewModel.Thumbnail.SetWidth(MaterialAllSizes.Size6);
                break;
        }
    }

    /// <summary>
    /// A null text view is ignored. Wrapping and character-ellipsis trimming are always applied to
    /// a non-null text view before the font is chosen.
    /// </summary>
    public void SetTextViewModel(ITextViewModel textViewModel, LayoutTypes layoutType)
    {
        if (textViewModel != null)
        {
            textViewModel.TextWrapping = TextWrapping.Wrap;
            textViewModel.TextTrimming = TextTrimming.CharacterEllipsis;
            // Title, EmphasisedTitle and ImportantInformation all give normal-size bold text, and
            // Footnote gives footnote-size bold italic. Other types leave the font untouched, so a
            // reused text view keeps its earlier font.
            switch (layoutType)
            {
                case LayoutTypes.Title:
                    textViewModel.FontSize = FontSize.Normal;
                    textViewModel.FontWeight = FontWeight.Bold;
                    break;
                case LayoutTypes.EmphasisedTitle:
                    textViewModel.FontSize = FontSize.Normal;
                    textViewModel.FontWeight = FontWeight.Bold;
                    break;
                case LayoutTypes.ImportantInformation:
                    textViewModel.FontSize = FontSize.Normal;
                    textViewModel.FontWeight = FontWeight.Bold;
                    break;
                case LayoutTypes.Footnote:
                    textViewModel.FontSize = FontSize.Footnote;
                    textViewModel.FontWeight = FontWeight.Bold;
                    textViewModel.FontStyle = FontStyle.Italic;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Uses the same font mapping as SetTextViewModel but leaves wrapping and trimming alone. A
    /// null run is ignored.
    /// </summary>
    public void SetRunViewModel(IRunViewModel runViewModel, LayoutTypes layoutType)
    {
        if (runViewModel != null)
        {
            switch (layoutType)
            {
                case LayoutTypes.Title:
                    runViewModel.FontSize = FontSize.Normal;
                    runViewModel.FontWeight = FontWeight.Bold;
                    break;
                case LayoutTypes.EmphasisedTitle:
                    runViewModel.FontSize = FontSize.Normal;
                    runViewModel.FontWeight = FontWeight.Bold;
                    break;
                case LayoutTypes.ImportantInformation:
                    runViewModel.FontSize = FontSize.Normal;
                    runViewModel.FontWeight = FontWeight.Bold;
                    break;
                case LayoutTypes.Footnote:
                    runViewModel.FontSize = FontSize.Footnote;
                    runViewModel.FontWeight = FontWeight.Bold;
                    runViewModel.FontStyle = FontStyle.Italic;
                    break;
                default:
                    break;
            }
        }
    }
}
