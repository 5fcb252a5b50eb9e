using System.Collections.Generic;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Component.Interfaces
{
    /// <summary>
    /// Footer with a primary and a secondary list of items, found by their ids.
    /// </summary>
    public interface IFooterViewModel
    {
        IItemsViewModel<IBindableUIElementViewModel> PrimaryFooterItems { get; }
        IItemsViewModel<IBindableUIElementViewModel> SecondaryFooterItems { get; }
        bool IsBreakPointBasedOnParent { get; set; }
        FooterType FooterType { get; set; }
        void AddFooterItem(IBindableUIElementViewModel footerItem, bool isSecondary = false);
        void AddFooterItems(IEnumerable<IBindableUIElementViewModel> footerItemCollection, bool isSecondary = false);
        void AddFooterItems(bool isSecondary = false, params IBindableUIElementViewModel[] footerItemCollection);
        void InsertFooterItem(IBindableUIElementViewModel footerItem, int index, bool isSecondary = false);
        void InsertFooterItems(IEnumerable<IBindableUIElementViewModel> footerItemCollection, int index, bool isSecondary = false);
        void InsertFooterItems(int index, bool isSecondary = false, params IBindableUIElementViewModel[] footerItemCollection);
        void RemoveFooterItem(string id, bool isSecondary = false);
        void RemoveAll();
        IBindableUIElementViewModel GetFooterItem(string id, bool isSecondary);
    }
}
