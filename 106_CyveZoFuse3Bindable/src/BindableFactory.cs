/*
 * Builds the bindable view models and hands each one back through its interface, so callers depend
 * only on the interfaces. Every method constructs a fresh instance with new, with no caching or
 * shared state between calls. The generic methods fix the item type T at the call site. Most
 * concrete types have protected internal constructors, so code outside their assembly creates them
 * through these methods. Two helpers return run view models whose text is already set to a space
 * or a line break.
 */
using System;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    /// <summary>
    /// Has no fields, so one instance can be shared and called any number of times.
    /// </summary>
    public class BindableFactory : IBindableFactory
    {
        #region Public Methods
	
        /// <summary>
        /// Returns a new button view model on each call, so two calls never yield the same object.
        /// </summary>
        public IBindableButtonViewModel<T> CreateBindableButtonViewModel<T>()
        {
            return new BindableButtonViewModel<T>();
        }

        public IBindableCheckBoxViewModel<T> CreateBindableCheckBoxViewModel<T>()
        {
            return new BindableCheckBoxViewModel<T>();
        }
		
        public IBindableComboBoxViewModel<T> CreateBindableComboBoxViewModel<T>()
        {
            return new BindableComboBoxViewModel<T>();
        }
		
        public IBindableContentControlViewModel<T> CreateBindableContentControlViewModel<T>()
        {
            return new BindableContentControlViewModel<T>();
        }
		
		public IBindableContentControlSelectionViewModel<T> CreateBindableContentControlSelectionViewModel<T>()
        {
            return new BindableContentControlSelectionViewModel<T>();
        }

        /// <summary>
        /// The context menu comes back with null commands and parameters, zero offsets and both
        /// flags false, since its own constructor sets none of its fields.
        /// </summary>
        public IBindableContextMenuViewModel<T> CreateBindableContextMenuViewModel<T>()
        {
            return new BindableContextMenuViewModel<T>();
        }

        /// <summary>
        /// The framework content element view model extends this content element type without
        /// adding members.
        /// </summary>
        public IBindableContentElementViewModel CreateBindableContentElementViewModel()
        {
            return new BindableContentElementViewModel();
        }

        public IBindableContentPresenterViewModel<T> CreateBindableContentPresenterViewModel<T>()
        {
            return new BindableContentPresenterViewModel<T>();
        }

        public IBindableContentPresenterSelectionViewModel<T> CreateBindableContentPresenterSelectionViewModel<T>()
        {
            return new BindableContentPresenterSelectionViewModel<T>();
        }

        /// <summary>
        /// The control view model comes back with a null Padding, so assign a thickness before
        /// anything reads it.
        /// </summary>
        public IBindableControlViewModel CreateBindableControlViewModel()
        {
            return new BindableControlViewModel();
        }

        /// <summary>
        /// The grid comes back without a ListSortingViewModel. If sorting is wanted, create one
        /// with CreateBindableListSortingViewModel and assign it.
        /// </summary>
        public IBindableDataGridViewModel<T> CreateBindableDataGridViewModel<T>()
        {
            return new BindableDataGridViewModel<T>();
        }

        /// <summary>
        /// Framework element view models come back with both alignments set to Stretch by their
        /// constructor.
        /// </summary>
        public IBindableFrameworkElementViewModel CreateBindableFrameworkElementViewModel()
        {
            return new BindableFrameworkElementViewModel();
        }

        public IBindableFrameworkContentElementViewModel CreateBindableFrameworkContentElementViewModel()
        {
            return new BindableFrameworkContentElementViewModel();
        }

        /// <summary>
        /// The grid view model extends the panel view model and adds no members, so it carries only
        /// panel state.
        /// </summary>
        public IBindableGridViewModel CreateBindableGridViewModel()
        {
            return new BindableGridViewModel();
        }

        /// <summary>
        /// This type derives from the items-control view model, so it starts with an empty
        /// ItemsSource collection rather than null, and its header starts null.
        /// </summary>
        public IBindableHeaderedItemsControlViewModel<T> CreateBindableHeaderedItemsControlViewModel<T>()
        {
            return new BindableHeaderedItemsControlViewModel<T>();
        }

        /// <summary>
        /// The hyperlink comes back with Command, CommandParameter and NavigateUri all null.
        /// </summary>
        public IBindableHyperlinkViewModel CreateBindableHyperlinkViewModel()
        {
            return new BindableHyperlinkViewModel();
        }

        /// <summary>
        /// Inline view models come back with TextDecorations null, meaning no decoration value has
        /// been chosen yet.
        /// </summary>
        public IBindableInlineViewModel CreateBindableInlineViewModel()
        {
            return new BindableInlineViewModel();
        }

        public IBindableListBoxViewModel<T> CreateBindableListBoxViewModel<T>()
        {
            return new BindableListBoxViewModel<T>();
        }

        public IBindableListBoxItemViewModel<T> CreateBindableListBoxItemViewModel<T>()
        {
            return new BindableListBoxItemViewModel<T>();
        }

        public IBindableMediaElementViewModel CreateBindableMediaElementViewModel()
        {
            return new BindableMediaElementViewModel();
        }

        public IBindableMenuBaseViewModel<T> CreateBindableMenuBaseViewModel<T>()
        {
            return new BindableMenuBaseViewModel<T>();
        }

        public IBindableMenuItemViewModel<T> CreateBindableMenuItemViewModel<T>()
        {
            return new BindableMenuItemViewModel<T>();
        }

        public IBindableMenuViewModel<T> CreateBindableMenuViewModel<T>()
        {
            return new BindableMenuViewModel<T>();
        }

        public IBindableSeparatorViewModel CreateBindableSeparatorViewModel()
        {
            return new BindableSeparatorViewModel();
        }

        /// <summary>
        /// The multi-selector is the base that the data grid view model extends.
        /// </summary>
        public IBindableMultiSelectorViewModel<T> CreateBindableMultiSelectorViewModel<T>()
        {
            return new BindableMultiSelectorViewModel<T>();
        }

        /// <summary>
        /// ItemsSource starts as an empty ObservableCollection&lt;T&gt;, so AddItem and the other
        /// list helpers work straight away.
        /// </summary>
        public IBindableItemsControlViewModel<T> CreateBindableItemsControlViewModel<T>()
        {
            return new BindableItemsControlViewModel<T>();
        }

        public IBindableLineViewModel CreateBindableLineViewModel()
        {
            return new BindableLineViewModel();
        }

        public IBindablePanelViewModel CreateBindablePanelViewModel()
        {
            return new BindablePanelViewModel();
        }

        public IBindableProgressBarViewModel CreateBindableProgressBarViewModel()
        {
            return new BindableProgressBarViewModel();
        }

        public IBindableRadioButtonViewModel<T> CreateBindableRadioButtonViewModel<T>()
        {
            return new BindableRadioButtonViewModel<T>();
        }

        public IBindableRangeBaseViewModel CreateBindableRangeBaseViewModel()
        {
            return new BindableRangeBaseViewModel();
        }

        /// <summary>
        /// A plain run with no preset text. The two helpers below differ from it only in the Text
        /// they assign.
        /// </summary>
        public IBindableRunViewModel CreateBindableRunViewModel()
        {
            return new BindableRunViewModel();
        }


        /// <summary>
        /// Sets Text through the interface to a single space before returning. Each call yields a
        /// new run, so two insertions never share one object.
        /// </summary>
        public IBindableRunViewModel CreateBindableSpaceRunViewModel()
        {
            IBindableRunViewModel bindableRunViewModel = new BindableRunViewModel();
            bindableRunViewModel.Text = " ";
            return bindableRunViewModel;
        }

        /// <summary>
        /// Same as the space helper, except that the text is Environment.NewLine, whose value
        /// depends on the platform the program runs on.
        /// </summary>
        public IBindableRunViewModel CreateBindableNewLineRunViewModel()
        {
            IBindableRunViewModel bindableRunViewModel = new BindableRunViewModel();
            bindableRunViewModel.Text = Environment.NewLine;
            return bindableRunViewModel;
        }

        public IBindableScrollViewerViewModel<T> CreateBindableScrollViewerViewModel<T>()
        {
            return new BindableScrollViewerViewModel<T>();
        }

        public IBindableSelectorViewModel<T> CreateBindableSelectorViewModel<T>()
        {
            return new BindableSelectorViewModel<T>();
        }

        public IBindableShapeViewModel CreateBindableShapeViewModel()
        {
            return new BindableShapeViewModel();
        }

        public IBindableSliderViewModel CreateBindableSliderViewModel()
        {
            return new BindableSliderViewModel();
        }

        public IBindableSpanViewModel CreateBindableSpanViewModel()
        {
            return new BindableSpanViewModel();
        }

        public IBindableTextBlockViewModel CreateBindableTextBlockViewModel()
        {
            return new BindableTextBlockViewModel();
        }

        public IBindableTextBoxViewModel CreateBindableTextBoxViewModel()
        {
            return new BindableTextBoxViewModel();
        }

        public IBindableTextElementViewModel CreateBindableTextElementViewModel()
        {
            return new BindableTextElementViewModel();
        }

        public IBindableToggleButtonViewModel<T> CreateBindableToggleButtonViewModel<T>()
        {
            return new BindableToggleButtonViewModel<T>();
        }

        public IBindableTreeViewModel CreateBindableTreeViewModel()
        {
            return new BindableTreeViewModel();
        }

        public IBindableUIElementViewModel CreateBindableUIElementViewModel()
        {
            return new BindableUIElementViewModel();
        }

        /// <summary>
        /// The simple variants are separate types from their full counterparts above, and each call
        /// still returns a new instance.
        /// </summary>
        public IBindableSimpleButtonViewModel<T> CreateBindableSimpleButtonViewModel<T>()
        {
            return new BindableSimpleButtonViewModel<T>();
        }

        public IBindableSimpleCheckBoxViewModel<T> CreateBindableSimpleCheckBoxViewModel<T>()
        {
            return new BindableSimpleCheckBoxViewModel<T>();
        }
		
        public IBindableSimpleComboBoxViewModel<T> CreateBindableSimpleComboBoxViewModel<T>()
        {
            return new BindableSimpleComboBoxViewModel<T>();
        }

        public IBindableSimpleListBoxViewModel<T> CreateBindableSimpleListBoxViewModel<T>()
        {
            return new BindableSimpleListBoxViewModel<T>();
        }
		
        public IBindableSimpleRadioButtonViewModel<T> CreateBindableSimpleRadioButtonViewModel<T>()
        {
            return new BindableSimpleRadioButtonViewModel<T>();
        }
		
        public IBindableSimpleToggleButtonViewModel<T> CreateBindableSimpleToggleButtonViewModel<T>()
        {
            return new BindableSimpleToggleButtonViewModel<T>();
        }

        /// <summary>
        /// A standalone sorting view model that can be assigned to a data grid's
        /// ListSortingViewModel, which the grid factory leaves null.
        /// </summary>
        public IBindableListSortingViewModel CreateBindableListSortingViewModel()
        {
            return new BindableListSortingViewModel();
        }

    #endregion
    }
}
