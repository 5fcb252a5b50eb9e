/*
 * Mirrors a bindable ObservableCollection of Inline elements into a Span's Inlines. Each change to
 * the collection rebuilds Inlines in full. Loading, unloading, style changes and DataContext
 * changes attach or detach the collection handler, rebuild or clear the content, and subscribe or
 * unsubscribe a DataContext that implements IBindableSubscription.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Documents;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable.WPF;

public class BindableSpan : Span
{
    /// <summary>
    /// The change callback moves the CollectionChanged handler from the old collection to the new
    /// one.
    /// </summary>
    public static readonly DependencyProperty InlineCollectionProperty =
        DependencyProperty.Register(nameof(InlineCollection), typeof(ObservableCollection<Inline>), typeof(BindableSpan), new PropertyMetadata(null, OnInlineCollectionChanged));

    public ObservableCollection<Inline> InlineCollection
    {
        get => (ObservableCollection<Inline>)GetValue(InlineCollectionProperty);
        set => SetValue(InlineCollectionProperty, value);
    }

    private static void OnInlineCollectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is not BindableSpan bindableSpan)
        {
            return;
        }

        if (e.OldValue is ObservableCollection<Inline> oldValue)
        {
            oldValue.CollectionChanged -= bindableSpan.OnInlineCollectionCollectionChanged;
            // Clears without checking InlineCollection, because by this point it already holds the
            // new value, which may be null; a null-checked clear would leave the old elements
            // showing.
            bindableSpan.OnOldInlineCollectionCollectionChanged();
        }

        if (e.NewValue is ObservableCollection<Inline> newValue)
        {
            newValue.CollectionChanged += bindableSpan.OnInlineCollectionCollectionChanged;
            // A Reset event is synthesized so the new collection's current items appear at once,
            // before any of its own changes occur.
            bindableSpan.OnInlineCollectionCollectionChanged(bindableSpan, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    public BindableSpan()
    {
        Loaded += BindableSpan_Loaded;
        Unloaded += BindableSpan_Unloaded;
        DataContextChanged += BindableSpan_DataContextChanged;
    }

    /// <summary>
    /// Makes style lookup use BindableSpan as the key instead of Span.
    /// </summary>
    static BindableSpan()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableSpan), new FrameworkPropertyMetadata(typeof(BindableSpan)));
    }

    /// <summary>
    /// Rebuilds after a style change so Inlines again matches the current collection.
    /// </summary>
    protected override void OnStyleChanged(Style oldStyle, Style newStyle)
    {
        base.OnStyleChanged(oldStyle, newStyle);
        OnInlineCollectionCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    private void BindableSpan_Loaded(object sender, RoutedEventArgs e)
    {
        if (InlineCollection != null)
        {
            // Removing before adding leaves exactly one handler even though the property callback
            // may already have attached it.
            InlineCollection.CollectionChanged -= OnInlineCollectionCollectionChanged;
            InlineCollection.CollectionChanged += OnInlineCollectionCollectionChanged;
        }

        if (DataContext is IBindableSubscription bindableSubscriptionContext)
        {
            bindableSubscriptionContext.SubscribeToEvents();
        }

        OnInlineCollectionCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    private void BindableSpan_Unloaded(object sender, RoutedEventArgs e)
    {
        if (InlineCollection != null)
        {
            InlineCollection.CollectionChanged -= OnInlineCollectionCollectionChanged;
        }

        if (DataContext is IBindableSubscription bindableSubscription)
        {
            bindableSubscription.UnsubscribeToEvents();
        }

        // Empties Inlines while unloaded; the next Loaded rebuilds it from the collection.
        ClearInlines();
    }

    private void BindableSpan_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is IBindableSubscription oldSubscription)
        {
            oldSubscription.UnsubscribeToEvents();
            ClearInlines();
        }

        if (e.NewValue is IBindableSubscription bindableSubscription)
        {
            bindableSubscription.SubscribeToEvents();
        }

        OnInlineCollectionCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    /// <summary>
    /// Ignores the event's action and copies the whole collection, so adds, removes and moves all
    /// give the same result. A null collection leaves Inlines unchanged.
    /// </summary>
    private void OnInlineCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (InlineCollection == null)
        {
            return;
        }

        Inlines.Clear();
        Inlines.AddRange(InlineCollection);
    }

    /// <summary>
    /// Unlike the unconditional clear, this does nothing when no collection is bound.
    /// </summary>
    private void ClearInlines()
    {
        if (InlineCollection == null)
        {
            return;
        }

        Inlines.Clear();
    }

    private void OnOldInlineCollectionCollectionChanged()
    {
        Inlines.Clear();
    }
}
