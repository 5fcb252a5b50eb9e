/*
 * Defines a single contract for building the view models a state-machine screen is assembled from:
 * layout and text blocks, runs, progress indicators, footer buttons, and input action items such
 * as text boxes, radio buttons, check boxes, combo boxes and segmented controls. Alongside these
 * creation methods it exposes the underlying bindable, presentation, component and controls
 * factories and a string service. The interface defines no shared state and no required call
 * order; any such behaviour belongs to the implementation.
 */
using System.Windows.Input;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
	public interface IStatemachinePresentationFactory
	{
		/// <summary>
		/// The lower-level factories and the string service are exposed as properties, so a caller
		/// can reach them directly when no creation method here fits.
		/// </summary>
		IBindableFactory BindableFactory { get; }
		IPresentationFactory PresentationFactory { get; }
		IComponentFactory ComponentFactory { get; }
		IStringServiceManager StringService { get; }
		IControlsExtendedFactory ControlsExtendedFactory { get; }

		/// <summary>
		/// When isCentered is omitted it is true, so a caller must pass false explicitly to turn it
		/// off.
		/// </summary>
		IBindableContentControlViewModel<T> CreateBindableContentControlViewModel<T>(T content, bool isCentered = true);
		ILayoutViewModel CreateLayoutViewModel(LayoutTypes layoutType);
		ILayoutContentViewModel<T> CreateLayoutContentViewModel<T>(LayoutTypes layoutType);
		ILayoutContentObjectViewModel CreateLayoutContentObjectViewModel(LayoutTypes layoutType);
		/// <summary>
		/// Called with no argument, layoutType is LayoutTypes.Title, and the items view model comes
		/// back wrapped in a bindable content control rather than bare.
		/// </summary>
		IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> CreateLayoutContentObjectItemsContentViewModel(LayoutTypes layoutType = LayoutTypes.Title);
		ITextViewModel CreateTextViewModel(LayoutTypes layoutType);
		/// <summary>
		/// tag defaults to null and automationId to an empty string, the same defaults most
		/// action-item methods below use.
		/// </summary>
		IActionItemViewModel<ITextViewModel> CreateTextViewActionItem(ObjectName title, LayoutTypes layoutTypes, object tag = null, string automationId = "");

		IRunViewModel CreateRunViewModel(LayoutTypes layoutType);
		/// <summary>
		/// Unlike CreateRunViewModel, this method takes no layout type.
		/// </summary>
		IRunViewModel CreateNewLineBindableRunViewModel();
		
		IBindableContentControlViewModel<IProgressViewModel> CreateProgressViewModelContentViewModel();

		/// <summary>
		/// maxLength defaults to int.MaxValue, so input length is unbounded unless a caller passes
		/// a smaller value.
		/// </summary>
		IActionItemViewModel<IBindableTextBoxViewModel> CreateTextBoxActionItem(ObjectName title,
			object tag = null,
			object contentThumbnail = null,
			ObjectName contentThumbnailToolTip = null,
			int maxLength = int.MaxValue);

		/// <summary>
		/// The first six parameters are required; the tooltip, thumbnail and automation arguments
		/// are optional, and isEnabled defaults to true.
		/// </summary>
		IActionItemViewModel<IBindableRadioButtonViewModel<ObjectName>> CreateRadioActionItem(
			ICommand command,
			object optionParameter,
			object defaultOption,
			ObjectName title,
			string groupName,
			object tag,
			ObjectName toolTipString = null,
			bool isEnabled = true,
			object titleThumbnail = null,
			ObjectName titleThumbnailToolTip = null,
			object contentThumbnail = null,
			ObjectName contentThumbnailToolTip = null,
			string automationId = "");

		/// <summary>
		/// commandParameter defaults to null and isChecked to false.
		/// </summary>
		IActionItemViewModel<IBindableCheckBoxViewModel<ObjectName>> CreateCheckBoxActionItem(ICommand command, ObjectName title, object commandParameter = null, bool isChecked = false, string automationId = "");
		IActionItemViewModel<IBindableSimpleComboBoxViewModel<T>> CreateComboBoxActionItem<T>(ObjectName title, object tag = null, string automationId = "");
		/// <summary>
		/// Unlike the other action items, tag is typed as IComboBoxTag rather than object, so
		/// callers cannot pass an arbitrary value here.
		/// </summary>
		IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<PhysicalPropertiesComboBoxItemViewModel>>> CreatePhysicalPropertiesComboBoxActionItem(ObjectName title,
			IComboBoxTag tag = null,
			string automationId = "");
		IBindableContentControlViewModel<T> CreateContent<T>(T content, ObjectName title = null);
		IActionItemViewModel<IObjectSegmentedControlViewModel> CreatePhysicalPropertiesSegmentedControlActionItem(ObjectName title, IBindableFrameworkElementViewModel segmentedToggleTag, string automationId = "");
		/// <summary>
		/// isIndeterminate is required, while maximum defaults to 100.
		/// </summary>
		IProgressViewModel CreateProgressViewModel(ObjectName title,bool isIndeterminate,double maximum=100,string automationId="");
		/// <summary>
		/// footerButtonType defaults to FooterButtonType.Primary; commandParameter and id default
		/// to null.
		/// </summary>
		IBindableUIElementViewModel CreateFooterItem(ICommand command,ObjectName title, object commandParameter= null, string id =null, string automationId="", FooterButtonType footerButtonType = FooterButtonType.Primary);
		IBindableUIElementViewModel CreateInformationFooterItem(ObjectName title,object thumbnail=null,string id=null,string automationId="");
		IHearingInstrumentViewModel CreateHearingInstrumentViewModel();
		IBindableToggleButtonViewModel<T> CreateToggleItem<T>(T content,ICommand command,object commandParameter=null);
		IInteractionContentPerSide CreateInteractionContentsPerSide();
		IAudiogramChartViewModel CreateAudiogramChartViewModel();
		IDetectableReceiverViewModel CreateReceiverViewModel();
		IBindableItemsControlViewModel<T> CreateItemsControlViewModel<T>();
		IObjectItemsViewModel CreateObjectItemsViewModel();
		/// <summary>
		/// Takes the same leading parameters as CreateRadioActionItem but has no thumbnail
		/// arguments, and it returns the radio button itself rather than an action item wrapping
		/// it.
		/// </summary>
		IBindableRadioButtonViewModel<ObjectName> CreateBindableRadioButtonViewModel(ICommand command, object optionParameter, object defaultOption, ObjectName title, string groupName, object tag, ObjectName toolTipString = null, bool isEnabled=true, string automationId = "");

	    IBindableButtonViewModel<T> CreateBindableButtonViewModel<T>(
		    ICommand command,
		    object optionParameter,
		    T content,
		    object tag,
		    ObjectName toolTipString = null,
		    bool isEnabled = true, string automationId="");

	    IActionItemViewModel<IBindableContentControlViewModel<T>> CreateContentControlActionItem<T>(ObjectName title, object tag = null, string automationId = "");

		/// <summary>
		/// This overload takes no LayoutTypes argument and sits beside the overload that does;
		/// CreateRunViewModel below is paired the same way.
		/// </summary>
		ITextViewModel CreateTextViewModel();

		IRunViewModel CreateRunViewModel();

		/// <summary>
		/// width defaults to MaterialAllSizes.L and adjustText to false; the return type is the
		/// same IObjectItemsViewModel that CreateObjectItemsViewModel produces.
		/// </summary>
		IObjectItemsViewModel CreateDeviceIconViewModel(object icon, object text, MaterialAllSizes width = MaterialAllSizes.L,bool adjustText= false);
		/// <summary>
		/// Unlike CreatePhysicalPropertiesComboBoxActionItem, this method takes no title, tag or
		/// automation id.
		/// </summary>
		IActionItemViewModel<IBindableComboBoxViewModel<IBindableContentControlViewModel<AudiogramsComboBoxItemViewModel>>> CreateAudiogramsComboBoxActionItem();
	}
}
