using System;
using System.Collections.Generic;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Component.Interfaces
{
    public interface IItemsViewModel<T> : IItemsViewModel
    {
        IBindableItemsControlViewModel<T> Items { get; }
        void AddContent(T content);
        void AddContents(IEnumerable<T> contents);
        void AddContents(params T[] contents);
        void RemoveContent(T content);
        void RemoveAtContent(int index);
        void ClearContent();
        void InsertContent(int index, T content);
        void InsertContents(int index, IEnumerable<T> contents);
        void InsertContents(int index, T[] contents);
        bool HasContent();
        T GetSingleActionItem();
        T GetSingleActionItem(Func<T, bool> predicate);
    }
}
