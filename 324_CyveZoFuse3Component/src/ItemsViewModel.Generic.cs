namespace CyveZo.Fuse3.Component;

using Bindable.Interfaces;
using Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Defines the <see cref="ItemsViewModel{T}"/> class.
/// </summary>
/// <typeparam name="T"></typeparam>
public class ItemsViewModel<T> : ItemsViewModel, IItemsViewModel<T>
{
    /// <summary>
    /// Defines the _items
    /// </summary>
    private IBindableItemsControlViewModel<T> _Items;

    /// <summary>
    /// Gets the Items
    /// </summary>
    public IBindableItemsControlViewModel<T> Items
    {
        get => _Items;
        private set => SetProperty(ref _Items, value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemsViewModel{T}"/> class.
    /// </summary>
    /// <param name="bindableFactory">The bindableFactory<see cref="IBindableFactory"/></param>
    protected internal ItemsViewModel(IBindableFactory bindableFactory)
    {
        // With a null factory Items is null and every content method below does nothing silently.
        Items = bindableFactory?.CreateBindableItemsControlViewModel<T>();
        // Containers are visible by default, unlike the false left by the base constructor.
        IsVisible = true;
    }

    /// <summary>
    /// The AddContent
    /// </summary>
    /// <param name="content">The content<see cref="T"/></param>
    public void AddContent(T content)
    {
        Items?.AddItem(content);
    }

    /// <summary>
    /// The AddContents
    /// </summary>
    /// <param name="contents">The contents<see cref="IEnumerable{T}"/></param>
    public void AddContents(IEnumerable<T> contents)
    {
        Items?.AddItems(contents);
    }

    /// <summary>
    /// The AddContents
    /// </summary>
    /// <param name="contents">The contents<see cref="T[]"/></param>
    public void AddContents(params T[] contents)
    {
        Items?.AddItems(contents);
    }

    /// <summary>
    /// The RemoveContent
    /// </summary>
    /// <param name="content">The content<see cref="T"/></param>
    public void RemoveContent(T content)
    {
        Items?.RemoveItem(content);
    }

    /// <summary>
    /// The RemoveAtContent
    /// </summary>
    /// <param name="index">The index<see cref="int"/></param>
    public void RemoveAtContent(int index)
    {
        Items?.RemoveAtItem(index);
    }

    /// <summary>
    /// The ClearContent
    /// </summary>
    public void ClearContent()
    {
        Items?.Clear();
    }

    /// <summary>
    /// The InsertContent
    /// </summary>
    /// <param name="index">The index<see cref="int"/></param>
    /// <param name="content">The content<see cref="T"/></param>
    public void InsertContent(int index, T content)
    {
        Items?.InsertItem(index, content);
    }

    /// <summary>
    /// The InsertContents
    /// </summary>
    /// <param name="index">The index<see cref="int"/></param>
    /// <param name="contents">The contents<see cref="IEnumerable{T}"/></param>
    public void InsertContents(int index, IEnumerable<T> contents)
    {
        Items?.InsertItems(index, contents);
    }

    /// <summary>
    /// The InsertContents
    /// </summary>
    /// <param name="index">The index<see cref="int"/></param>
    /// <param name="contents">The contents<see cref="T[]"/></param>
    public void InsertContents(int index, T[] contents)
    {
        Items?.InsertItems(index, contents);
    }

    /// <summary>
    /// The HasContent
    /// </summary>
    /// <returns>The <see cref="bool"/></returns>
    public bool HasContent()
    {
        return Items?.HasItems() ?? false;
    }

    /// <summary>
    /// The GetSingleActionItem
    /// </summary>
    /// <returns>The <see cref="T"/></returns>
    public T GetSingleActionItem()
    {
        // SingleOrDefault returns default for zero matches and throws if there is more than one
        // item of type T.
        return Items?.ItemsSource == null ? default : Items.ItemsSource.OfType<T>().SingleOrDefault();
    }

    /// <summary>
    /// The GetSingleActionItem
    /// </summary>
    /// <param name="predicate">The predicate<see cref="Func{T, bool}"/></param>
    /// <returns>The <see cref="T"/></returns>
    public T GetSingleActionItem(Func<T, bool> predicate)
    {
        // With a predicate the first match is taken, so duplicates do not throw, unlike the
        // overload above.
        return Items?.ItemsSource == null ? default : Items.ItemsSource.OfType<T>().FirstOrDefault(predicate);
    }
}
