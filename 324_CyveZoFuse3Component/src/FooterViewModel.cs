/*
 * Keeps two horizontal footer lists, primary and secondary, created through the component factory
 * and hidden at the start. Each add, insert or remove works on the one list chosen by isSecondary.
 * After that it recalculates the list's visibility, shown only while it holds items, and restyles
 * its footer buttons. In the primary list, the button at the final position becomes
 * ContainedPrimary and the others become TextSecondary. Every button in the secondary list is
 * Normal. If the factory is null, both lists stay null and every list operation does nothing,
 * while the two bindable properties still work.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using Prism.Mvvm;

namespace CyveZo.Fuse3.Component
{
    /// <inheritdoc cref="IFooterViewModel"/>
    public class FooterViewModel : BindableBase, IFooterViewModel
    {
        #region Fields

        /// <summary>
        /// These are backing fields for bindable properties. SetProperty raises PropertyChanged
        /// only when the new value differs from the stored one.
        /// </summary>
        private bool _IsBreakPointBasedOnParent;
        private FooterType _FooterType;

        #endregion Fields

        #region Properties

        #region Public

        public IItemsViewModel<IBindableUIElementViewModel> PrimaryFooterItems { get; }
        public IItemsViewModel<IBindableUIElementViewModel> SecondaryFooterItems { get; }

        public bool IsBreakPointBasedOnParent
        {
            get => _IsBreakPointBasedOnParent;
            set => SetProperty(ref _IsBreakPointBasedOnParent, value);
        }

        public FooterType FooterType
        {
            get => _FooterType;
            set => SetProperty(ref _FooterType, value);
        }

        #endregion Public

        #endregion Properties

        #region Constructors

        public FooterViewModel(IComponentFactory componentFactory)
        {
            // Returning here leaves both item lists null. The later methods then skip all their
            // work through null-conditional checks.
            if (componentFactory == null)
                return;
            
            PrimaryFooterItems = componentFactory.CreateItemsViewModel<IBindableUIElementViewModel>();
            
            if (PrimaryFooterItems != null)
            {
                PrimaryFooterItems.Orientation = ItemOrientation.Horizontal;
                PrimaryFooterItems.Spacing = MaterialAllSizes.Large;
                // The list stays hidden until an operation leaves it holding at least one item,
                // and UpdateVisibility recalculates this after each change.
                PrimaryFooterItems.Items.IsVisible = false;
            }

            SecondaryFooterItems = componentFactory.CreateItemsViewModel<IBindableUIElementViewModel>();
            
            if (SecondaryFooterItems != null)
            {
                SecondaryFooterItems.Orientation = ItemOrientation.Horizontal;
                SecondaryFooterItems.Spacing = MaterialAllSizes.Large;
                SecondaryFooterItems.Items.IsVisible = false;
            }
        }

        #endregion Constructors

        #region Methods

        #region Private

        private void UpdateFooterButtonType(IItemsViewModel<IBindableUIElementViewModel> footerItems,
            bool isSecondary = false)
        {
            if (footerItems?.Items?.ItemsSource == null)
                return;

            // The loop walks backwards, and only index Count - 1 counts as last. With buttons [A,
            // B, C], C becomes ContainedPrimary and A and B become TextSecondary. If the final
            // item is not a footer button, no button in the list becomes ContainedPrimary.
            for (var i = footerItems.Items.ItemsSource.Count - 1; i >= 0; i--)
            {
                // Items that are not footer buttons are skipped and keep their state. They still
                // take up positions, which affects which index is last.
                if (footerItems.Items.ItemsSource[i] is IFooterButtonViewModel footerButtonViewModel)
                {
                    if (isSecondary)
                    {
                        footerButtonViewModel.FooterButtonType = FooterButtonType.Normal;
                    }
                    else
                    {
                        footerButtonViewModel.FooterButtonType = i == footerItems.Items.ItemsSource.Count - 1
                            ? FooterButtonType.ContainedPrimary
                            : FooterButtonType.TextSecondary;
                    }
                }
            }
        }

        private void UpdateVisibility(IItemsViewModel<IBindableUIElementViewModel> itemsViewModel)
        {
            if (itemsViewModel?.Items?.ItemsSource == null)
                return;
            
            // Visibility comes only from the current count. Emptying a list through any of these
            // methods hides it again.
            itemsViewModel.Items.IsVisible = itemsViewModel.Items.ItemsSource.Count > 0;
        }

        #endregion Private

        #region Public

        public void AddFooterItem(IBindableUIElementViewModel footerItem, bool isSecondary = false)
        {
            // isSecondary picks the target list, and every later step works on that same list
            // only, so the other list's visibility and styling stay unchanged.
            var items = isSecondary ? SecondaryFooterItems : PrimaryFooterItems;
            items?.AddContent(footerItem);
            UpdateVisibility(items);
            // Styling runs after the change so it reflects the new last position. Adding D to [A,
            // B, C] makes D ContainedPrimary and turns C into TextSecondary.
            UpdateFooterButtonType(items, isSecondary);
        }

        public void AddFooterItems(IEnumerable<IBindableUIElementViewModel> footerItemCollection, bool isSecondary = false)
        {
            var items = isSecondary ? SecondaryFooterItems : PrimaryFooterItems;
            items?.AddContents(footerItemCollection);
            UpdateVisibility(items);
            UpdateFooterButtonType(items, isSecondary);
        }

        /// <summary>
        /// isSecondary comes before the items here because a params array has to be the last
        /// parameter.
        /// </summary>
        public void AddFooterItems(bool isSecondary = false, params IBindableUIElementViewModel[] footerItemCollection)
        {
            var items = isSecondary ? SecondaryFooterItems : PrimaryFooterItems;
            items?.AddContents(footerItemCollection);
            UpdateVisibility(items);
            UpdateFooterButtonType(items, isSecondary);
        }

        public void InsertFooterItem(IBindableUIElementViewModel footerItem, int index, bool isSecondary = false)
        {
            var items = isSecondary ? SecondaryFooterItems : PrimaryFooterItems;
            // The index goes unchanged to InsertContent. Inserting at the end makes the new button
            // primary, while inserting earlier leaves the existing last button primary.
            items?.InsertContent(index, footerItem);
            UpdateVisibility(items);
            UpdateFooterButtonType(items, isSecondary);
        }

        public void InsertFooterItems(IEnumerable<IBindableUIElementViewModel> footerItemCollection, int index,
            bool isSecondary = false)
        {
            var items = isSecondary ? SecondaryFooterItems : PrimaryFooterItems;
            items?.InsertContents(index, footerItemCollection);
            UpdateVisibility(items);
            UpdateFooterButtonType(items, isSecondary);
        }

        public void InsertFooterItems(int index, bool isSecondary = false,
            params IBindableUIElementViewModel[] footerItemCollection)
        {
            var items = isSecondary ? SecondaryFooterItems : PrimaryFooterItems;
            items?.InsertContents(index, footerItemCollection);
            UpdateVisibility(items);
            UpdateFooterButtonType(items, isSecondary);
        }

        public void RemoveFooterItem(string id, bool isSecondary = false)
        {
            var items = isSecondary ? SecondaryFooterItems : PrimaryFooterItems;
            // The item is found by UniqueId in the same list. If no item matches, null is passed
            // to RemoveContent, and visibility and styling are still recalculated.
            items?.RemoveContent(GetFooterItem(id, isSecondary));
            UpdateVisibility(items);
            UpdateFooterButtonType(items, isSecondary);
        }

        /// <summary>
        /// Clears both lists and recalculates each list's visibility from what remains. Button
        /// types are not restyled here.
        /// </summary>
        public void RemoveAll()
        {
            PrimaryFooterItems?.ClearContent();
            UpdateVisibility(PrimaryFooterItems);
            SecondaryFooterItems?.ClearContent();
            UpdateVisibility(SecondaryFooterItems);
        }

        public IBindableUIElementViewModel GetFooterItem(string id, bool isSecondary)
        {
            var footerItems = isSecondary ? SecondaryFooterItems : PrimaryFooterItems;
            // The first item whose UniqueId equals id is returned. With duplicate ids, only the
            // earliest is found, which is also the one RemoveFooterItem removes. If nothing
            // matches, the result is null.
            return footerItems?.Items?.ItemsSource?.FirstOrDefault(x => x?.UniqueId == id);
        }

        #endregion Public

        #endregion Methods
    }
}
