/*
 * Abstract factory for bindable view models: fifty-two creation methods, each returning an
 * interface rather than a concrete class. Generic methods take the content or item type T and
 * carry it into the returned interface, while non-generic ones build element types that hold no
 * typed content. Callers that need a graph of view models, such as a data grid with its sorting
 * model or a simple button with its inner content control, obtain each part through these methods.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableFactory
    {
        IBindableButtonViewModel<T> CreateBindableButtonViewModel<T>();
        IBindableCheckBoxViewModel<T> CreateBindableCheckBoxViewModel<T>();
        IBindableComboBoxViewModel<T> CreateBindableComboBoxViewModel<T>();
        IBindableContentControlViewModel<T> CreateBindableContentControlViewModel<T>();
        /// <summary>
        /// Returns the generic selection interface, the one declaring IsSelected on a typed content
        /// control.
        /// </summary>
        IBindableContentControlSelectionViewModel<T> CreateBindableContentControlSelectionViewModel<T>();
        IBindableContextMenuViewModel<T> CreateBindableContextMenuViewModel<T>();
        IBindableContentElementViewModel CreateBindableContentElementViewModel();
        IBindableContentPresenterViewModel<T> CreateBindableContentPresenterViewModel<T>();
        IBindableContentPresenterSelectionViewModel<T> CreateBindableContentPresenterSelectionViewModel<T>();
        IBindableControlViewModel CreateBindableControlViewModel();
        /// <summary>
        /// The returned grid exposes a settable ListSortingViewModel, which
        /// CreateBindableListSortingViewModel can supply.
        /// </summary>
        IBindableDataGridViewModel<T> CreateBindableDataGridViewModel<T>();
        IBindableFrameworkElementViewModel CreateBindableFrameworkElementViewModel();
        IBindableFrameworkContentElementViewModel CreateBindableFrameworkContentElementViewModel();
        IBindableGridViewModel CreateBindableGridViewModel();
        IBindableHeaderedItemsControlViewModel<T> CreateBindableHeaderedItemsControlViewModel<T>();
        IBindableHyperlinkViewModel CreateBindableHyperlinkViewModel();
        IBindableInlineViewModel CreateBindableInlineViewModel();
        IBindableListBoxViewModel<T> CreateBindableListBoxViewModel<T>();
        IBindableListBoxItemViewModel<T> CreateBindableListBoxItemViewModel<T>();
        IBindableMediaElementViewModel CreateBindableMediaElementViewModel();
        IBindableMenuBaseViewModel<T> CreateBindableMenuBaseViewModel<T>();
        IBindableMenuItemViewModel<T> CreateBindableMenuItemViewModel<T>();
        IBindableMenuViewModel<T> CreateBindableMenuViewModel<T>();
        IBindableSeparatorViewModel CreateBindableSeparatorViewModel();
        IBindableMultiSelectorViewModel<T> CreateBindableMultiSelectorViewModel<T>();
        IBindableItemsControlViewModel<T> CreateBindableItemsControlViewModel<T>();
        IBindableLineViewModel CreateBindableLineViewModel();
        IBindablePanelViewModel CreateBindablePanelViewModel();
        IBindableProgressBarViewModel CreateBindableProgressBarViewModel();
        IBindableRadioButtonViewModel<T> CreateBindableRadioButtonViewModel<T>();
        IBindableRangeBaseViewModel CreateBindableRangeBaseViewModel();
        IBindableRunViewModel CreateBindableRunViewModel();
        /// <summary>
        /// Space and new-line variants share IBindableRunViewModel with the plain run, so the
        /// return type alone does not tell them apart.
        /// </summary>
        IBindableRunViewModel CreateBindableSpaceRunViewModel();
        IBindableRunViewModel CreateBindableNewLineRunViewModel();
        IBindableScrollViewerViewModel<T> CreateBindableScrollViewerViewModel<T>();
        /// <summary>
        /// Items control, selector, multi-selector and data grid each extend the one before, so one
        /// T flows from the items source to the selected items.
        /// </summary>
        IBindableSelectorViewModel<T> CreateBindableSelectorViewModel<T>();
        IBindableShapeViewModel CreateBindableShapeViewModel();
        IBindableSliderViewModel CreateBindableSliderViewModel();
        IBindableSpanViewModel CreateBindableSpanViewModel();
        IBindableTextBlockViewModel CreateBindableTextBlockViewModel();
        IBindableTextBoxViewModel CreateBindableTextBoxViewModel();
        IBindableTextElementViewModel CreateBindableTextElementViewModel();
        IBindableToggleButtonViewModel<T> CreateBindableToggleButtonViewModel<T>();
        IBindableTreeViewModel CreateBindableTreeViewModel();
        IBindableUIElementViewModel CreateBindableUIElementViewModel();
        /// <summary>
        /// Simple variants hold an inner IBindableContentControlViewModel&lt;T&gt; as their content
        /// and declare SetContent taking the bare T.
        /// </summary>
        IBindableSimpleButtonViewModel<T> CreateBindableSimpleButtonViewModel<T>();
        IBindableSimpleCheckBoxViewModel<T> CreateBindableSimpleCheckBoxViewModel<T>();
        IBindableSimpleComboBoxViewModel<T> CreateBindableSimpleComboBoxViewModel<T>();
        IBindableSimpleListBoxViewModel<T> CreateBindableSimpleListBoxViewModel<T>();
        IBindableSimpleRadioButtonViewModel<T> CreateBindableSimpleRadioButtonViewModel<T>();
        IBindableSimpleToggleButtonViewModel<T> CreateBindableSimpleToggleButtonViewModel<T>();
        /// <summary>
        /// Returns the direction-and-column-index model that the data grid view model also holds.
        /// </summary>
        IBindableListSortingViewModel CreateBindableListSortingViewModel();
    }
}
