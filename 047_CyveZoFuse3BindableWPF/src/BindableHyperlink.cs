/*
 * Mirrors a bindable ObservableCollection of Inline elements into the hyperlink's own Inlines, so
 * inline content can come from a binding. A change to the collection, the property, the style,
 * loading or the data context rebuilds Inlines by clearing them and adding the whole collection.
 * When the data context implements IBindableSubscription, it is told to subscribe on load or when
 * it becomes the data context, and to unsubscribe on unload or when it is replaced.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable.WPF;

public class BindableHyperlink : Hyperlink
{
    /// <summary>
    /// The default is null, so nothing is mirrored until a collection is set.
    /// </summary>
    public static readonly DependencyProperty InlineCollectionProperty = DependencyProperty.Register("InlineCollection", typeof(ObservableCollection<Inline>), typeof(BindableHyperlink), new PropertyMetadata(null, OnInlineCollectionChanged));

    public ObservableCollection<Inline> InlineCollection
    {
        get { return (ObservableCollection<Inline>)GetValue(InlineCollectionProperty); }
        set { SetValue(InlineCollectionProperty, value); }
    }

    /// <summary>
    /// Moves the change subscription from the old collection to the new one. Inlines are cleared
    /// first and then filled from the new collection by a Reset rebuild.
    /// </summary>
    private static void OnInlineCollectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is BindableHyperlink hyperlink)
        {
            if (e.OldValue is ObservableCollection<Inline> oldCollection)
            {
                oldCollection.CollectionChanged -= hyperlink.OnInlineCollectionCollectionChanged;
                // This clears unconditionally because InlineCollection already returns the new
                // value here. ClearInlines would skip clearing when the new value is null.
                hyperlink.OnOldInlineCollectionCollectionChanged();
            }

            if (e.NewValue is ObservableCollection<Inline> newCollection)
            {
                newCollection.CollectionChanged += hyperlink.OnInlineCollectionCollectionChanged;
                hyperlink.OnInlineCollectionCollectionChanged(hyperlink, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }

    static BindableHyperlink()
    {
        // Makes theme style lookup use this type as the key rather than Hyperlink's.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableHyperlink), new FrameworkPropertyMetadata(typeof(BindableHyperlink)));
    }

    protected override void OnStyleChanged(Style oldStyle, Style newStyle)
    {
        base.OnStyleChanged(oldStyle, newStyle);
        OnInlineCollectionCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public BindableHyperlink()
    {
        Loaded += BindableHyperlink_Loaded;
        Unloaded += BindableHyperlink_Unloaded;
        DataContextChanged += BindableHyperlink_DataContextChanged;
    }

    private void BindableHyperlink_Loaded(object sender, RoutedEventArgs e)
    {
        if (InlineCollection != null)
        {
            // Removing before adding keeps exactly one subscription if Loaded fires again without
            // Unloaded, and it reattaches the one that Unloaded removed.
            InlineCollection.CollectionChanged -= OnInlineCollectionCollectionChanged;
            InlineCollection.CollectionChanged += OnInlineCollectionCollectionChanged;
        }

        if (DataContext is IBindableSubscription bindableSubscription)
        {
            bindableSubscription.SubscribeToEvents();
        }

        OnInlineCollectionCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    /// <summary>
    /// Reverses Loaded: it detaches from the collection, unsubscribes the data context and empties
    /// Inlines, which a later Loaded refills.
    /// </summary>
    private void BindableHyperlink_Unloaded(object sender, RoutedEventArgs e)
    {
        if (InlineCollection != null)
        {
            InlineCollection.CollectionChanged -= OnInlineCollectionCollectionChanged;
        }

        if (DataContext is IBindableSubscription bindableSubscription)
        {
            bindableSubscription.UnsubscribeToEvents();
        }

        ClearInlines();
    }


    private void BindableHyperlink_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is IBindableSubscription oldBs)
        {
            oldBs.UnsubscribeToEvents();
            ClearInlines();
        }

        if (e.NewValue is IBindableSubscription newBs)
        {
            newBs.SubscribeToEvents();
        }

        OnInlineCollectionCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    /// <summary>
    /// Ignores the event details and rebuilds from scratch, so a single Add to a three-item
    /// collection clears and re-adds all three. With no collection set, Inlines are left as they
    /// are.
    /// </summary>
    private void OnInlineCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (InlineCollection != null)
        {
            Inlines.Clear();
            Inlines.AddRange(InlineCollection);
        }
    }

    private void ClearInlines()
    {
        if (InlineCollection != null)
        {
            Inlines.Clear();
        }
    }

    private void OnOldInlineCollectionCollectionChanged()
    {
        Inlines.Clear();
    }
}
