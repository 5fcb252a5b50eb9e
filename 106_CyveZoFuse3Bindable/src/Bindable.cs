/*
 * Feeds a caller-supplied registration callback one interface-to-implementation pair for each view
 * model, tag type, the list-sorting view model and the factory in this library, so a container or
 * similar map can resolve these interfaces to these classes. The pairs are passed in the order
 * written, one callback call per pair, and nothing is returned or stored here. Generic entries are
 * passed as open generic definitions, so the callback must accept unbound types and close them
 * itself. A null callback makes the whole call do nothing.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

using System;

namespace CyveZo.Fuse3.Bindable
{
    /// <summary>
    /// Static and stateless: calling PerformRegistration again repeats every call on the new
    /// callback, and how repeated pairs are handled is left entirely to that callback.
    /// </summary>
    public static class Bindable
    {
        /// <summary>
        /// The callback receives the interface first and the concrete class second. The
        /// implementation classes shown here expose only protected internal constructors, so code
        /// outside this assembly cannot create them with new except from a subclass.
        /// </summary>
        public static void PerformRegistration(Action<Type, Type> registration)
        {
            // A null callback is skipped silently instead of throwing, so the method simply
            // returns with nothing registered.
            if (registration != null)
            {
                // The root view model is passed first, so the callback sees it before any derived
                // type, though nothing in this method depends on that order.
                registration(typeof(IBindableBaseViewModel), typeof(BindableBaseViewModel));
                // typeof with empty angle brackets yields the generic type definition, for example
                // IBindableButtonViewModel<> rather than IBindableButtonViewModel<string>. A
                // request for IBindableButtonViewModel<string> can then be served by
                // BindableButtonViewModel<string> once whatever consumes the pair closes it over
                // string.
                registration(typeof(IBindableButtonViewModel<>), typeof(BindableButtonViewModel<>));
                registration(typeof(IBindableCheckBoxViewModel<>), typeof(BindableCheckBoxViewModel<>));
                registration(typeof(IBindableComboBoxViewModel<>), typeof(BindableComboBoxViewModel<>));
                registration(typeof(IBindableContentControlViewModel<>), typeof(BindableContentControlViewModel<>));
                // The non-generic content control is a separate type from its generic subclass, so
                // it needs its own pair; the same holds for the selection and presenter pairs
                // below.
                registration(typeof(IBindableContentControlViewModel), typeof(BindableContentControlViewModel));
                registration(typeof(IBindableContentControlSelectionViewModel<>), typeof(BindableContentControlSelectionViewModel<>));
                registration(typeof(IBindableContentControlSelectionViewModel), typeof(BindableContentControlSelectionViewModel));
                // The menu interface is mapped to the context-menu class, not to a class whose
                // name matches the interface.
                registration(typeof(IBindableMenuViewModel<>), typeof(BindableContextMenuViewModel<>));
                registration(typeof(IBindableContentElementViewModel), typeof(BindableContentElementViewModel));
                registration(typeof(IBindableContentPresenterViewModel<>), typeof(BindableContentPresenterViewModel<>));
                registration(typeof(IBindableContentPresenterViewModel), typeof(BindableContentPresenterViewModel));
                registration(typeof(IBindableContentPresenterSelectionViewModel<>), typeof(BindableContentPresenterSelectionViewModel<>));
                registration(typeof(IBindableContentPresenterSelectionViewModel), typeof(BindableContentPresenterSelectionViewModel));
                registration(typeof(IBindableControlViewModel), typeof(BindableControlViewModel));
                registration(typeof(IBindableDataGridViewModel<>), typeof(BindableDataGridViewModel<>));
                registration(typeof(IBindableFrameworkContentElementViewModel), typeof(BindableFrameworkContentElementViewModel));
                registration(typeof(IBindableFrameworkContentElementViewModel), typeof(BindableFrameworkContentElementViewModel));
                registration(typeof(IBindableFrameworkElementViewModel), typeof(BindableFrameworkElementViewModel));
                registration(typeof(IBindableGridViewModel), typeof(BindableGridViewModel));
                registration(typeof(IBindableHyperlinkViewModel), typeof(BindableHyperlinkViewModel));
                registration(typeof(IBindableHeaderedItemsControlViewModel<>), typeof(BindableHeaderedItemsControlViewModel<>));
                registration(typeof(IBindableListBoxViewModel<>), typeof(BindableListBoxViewModel<>));
                registration(typeof(IBindableListBoxItemViewModel<>), typeof(BindableListBoxItemViewModel<>));
                registration(typeof(IBindableInlineViewModel), typeof(BindableInlineViewModel));
                registration(typeof(IBindableItemsControlViewModel<>), typeof(BindableItemsControlViewModel<>));
                registration(typeof(IBindableLineViewModel), typeof(BindableLineViewModel));
                registration(typeof(IBindableMediaElementViewModel), typeof(BindableMediaElementViewModel));
                registration(typeof(IBindableMenuBaseViewModel<>), typeof(BindableMenuBaseViewModel<>));
                registration(typeof(IBindableMenuItemViewModel<>), typeof(BindableMenuItemViewModel<>));
                registration(typeof(IBindableMultiSelectorViewModel<>), typeof(BindableMultiSelectorViewModel<>));
                registration(typeof(IBindablePanelViewModel), typeof(BindablePanelViewModel));
                registration(typeof(IBindableProgressBarViewModel), typeof(BindableProgressBarViewModel));
                registration(typeof(IBindableRadioButtonViewModel<>), typeof(BindableRadioButtonViewModel<>));
                registration(typeof(IBindableRangeBaseViewModel), typeof(BindableRangeBaseViewModel));
                registration(typeof(IBindableRunViewModel), typeof(BindableRunViewModel));
                registration(typeof(IBindableScrollViewerViewModel<>), typeof(BindableScrollViewerViewModel<>));
                registration(typeof(IBindableSelectorViewModel<>), typeof(BindableSelectorViewModel<>));
                registration(typeof(IBindableSeparatorViewModel), typeof(BindableSeparatorViewModel));
                registration(typeof(IBindableShapeViewModel), typeof(BindableShapeViewModel));
                registration(typeof(IBindableSliderViewModel), typeof(BindableSliderViewModel));
                registration(typeof(IBindableSpanViewModel), typeof(BindableSpanViewModel));
                registration(typeof(IBindableTextBlockViewModel), typeof(BindableTextBlockViewModel));
                registration(typeof(IBindableTextBoxViewModel), typeof(BindableTextBoxViewModel));
                registration(typeof(IBindableTextElementViewModel), typeof(BindableTextElementViewModel));
                registration(typeof(IBindableToggleButtonViewModel<>), typeof(BindableToggleButtonViewModel<>));
                registration(typeof(IBindableTreeViewModel), typeof(BindableTreeViewModel));
                registration(typeof(IBindableUIElementViewModel), typeof(BindableUIElementViewModel));
                // The Simple variants get their own generic pairs, separate from the full button,
                // check box, combo box, list box, radio button and toggle button pairs above.
                registration(typeof(IBindableSimpleButtonViewModel<>), typeof(BindableSimpleButtonViewModel<>));
                registration(typeof(IBindableSimpleCheckBoxViewModel<>), typeof(BindableSimpleCheckBoxViewModel<>));
                registration(typeof(IBindableSimpleComboBoxViewModel<>), typeof(BindableSimpleComboBoxViewModel<>));
                registration(typeof(IBindableSimpleListBoxViewModel<>), typeof(BindableSimpleListBoxViewModel<>));
                registration(typeof(IBindableSimpleRadioButtonViewModel<>), typeof(BindableSimpleRadioButtonViewModel<>));
                registration(typeof(IBindableSimpleToggleButtonViewModel<>), typeof(BindableSimpleToggleButtonViewModel<>));
                // Tag types are non-generic and are registered the same way as the view models.
                registration(typeof(IComboBoxTag), typeof(ComboBoxTag));
                registration(typeof(IDataGridTag), typeof(DataGridTag));
                registration(typeof(IFrameworkElementTag), typeof(FrameworkElementTag));
                registration(typeof(IItemsControlTag), typeof(ItemsControlTag));
                registration(typeof(IListBoxTag), typeof(ListBoxTag));
                registration(typeof(ITextBlockTag), typeof(TextBlockTag));

                // =============== Added Registrations =============== //

                registration(typeof(IBindableListSortingViewModel), typeof(BindableListSortingViewModel));

                // ================================================== //

                // IBindable Factory	
                registration(typeof(IBindableFactory), typeof(BindableFactory));
            }
        }
    }
}
