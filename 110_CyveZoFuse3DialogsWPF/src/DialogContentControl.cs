/*
 * Keeps its own record of handlers for four direct routed events, so it can detach them when the
 * control unloads and reattach them when it loads again, and raises those events down the visual
 * tree. The event accessors write to both the record and WPF's handler store. The Loaded and
 * Unloaded hooks set in the constructor rebuild the store from the record. Each Raise method
 * builds one set of event args and walks the subtree from this control, raising the event on every
 * DialogContentControl it finds. Dispose detaches everything and drops the record.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CyveZo.Fuse3.Dialogs.WPF;

public class DialogContentControl : ContentControl, IDisposable
{
    /// <summary>
    /// Direct routing means each event runs only the handlers attached to the control it is raised
    /// on, which is why RaiseEvents visits every nested control itself.
    /// </summary>
    public static readonly RoutedEvent ActuallyLoadingEvent = EventManager.RegisterRoutedEvent(nameof(ActuallyLoading), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DialogContentControl));
    public static readonly RoutedEvent ActuallyLoadedEvent = EventManager.RegisterRoutedEvent(nameof(ActuallyLoaded), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DialogContentControl));
    public static readonly RoutedEvent ActuallyUnloadingEvent = EventManager.RegisterRoutedEvent(nameof(ActuallyUnloading), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DialogContentControl));
    public static readonly RoutedEvent ActuallyUnloadedEvent = EventManager.RegisterRoutedEvent(nameof(ActuallyUnloaded), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DialogContentControl));

    /// <summary>
    /// Mirrors every handler added through the four event accessors, with one list per event. A
    /// handler added twice appears twice, and each remove takes out one entry.
    /// </summary>
    private readonly IDictionary<RoutedEvent, IList<RoutedEventHandler>> _EventHandlers;
    private bool _IsDisposed;

    public event RoutedEventHandler ActuallyLoading
    {
        add
        {
            _EventHandlers[ActuallyLoadingEvent].Add(value);
            AddHandler(ActuallyLoadingEvent, value);
        }
        remove
        {
            // The check lets removal still work after Dispose has cleared the dictionary.
            if (_EventHandlers.ContainsKey(ActuallyLoadingEvent))
                _EventHandlers[ActuallyLoadingEvent].Remove(value);
            RemoveHandler(ActuallyLoadingEvent, value);
        }
    }

    public event RoutedEventHandler ActuallyLoaded
    {
        add
        {
            _EventHandlers[ActuallyLoadedEvent].Add(value);
            AddHandler(ActuallyLoadedEvent, value);
        }
        remove
        {
            if (_EventHandlers.ContainsKey(ActuallyLoadedEvent))
                _EventHandlers[ActuallyLoadedEvent].Remove(value);
            RemoveHandler(ActuallyLoadedEvent, value);
        }
    }

    public event RoutedEventHandler ActuallyUnloading
    {
        add
        {
            _EventHandlers[ActuallyUnloadingEvent].Add(value);
            AddHandler(ActuallyUnloadingEvent, value);
        }
        remove
        {
            if (_EventHandlers.ContainsKey(ActuallyUnloadingEvent))
                _EventHandlers[ActuallyUnloadingEvent].Remove(value);
            RemoveHandler(ActuallyUnloadingEvent, value);
        }
    }

    public event RoutedEventHandler ActuallyUnloaded
    {
        add
        {
            _EventHandlers[ActuallyUnloadedEvent].Add(value);
            AddHandler(ActuallyUnloadedEvent, value);
        }
        remove
        {
            if (_EventHandlers.ContainsKey(ActuallyUnloadedEvent))
                _EventHandlers[ActuallyUnloadedEvent].Remove(value);
            RemoveHandler(ActuallyUnloadedEvent, value);
        }
    }

    public DialogContentControl()
    {
        _EventHandlers = new Dictionary<RoutedEvent, IList<RoutedEventHandler>>
        {
            {
                ActuallyLoadingEvent,
                new List<RoutedEventHandler>()
            },
            {
                ActuallyLoadedEvent,
                new List<RoutedEventHandler>()
            },
            {
                ActuallyUnloadingEvent,
                new List<RoutedEventHandler>()
            },
            {
                ActuallyUnloadedEvent,
                new List<RoutedEventHandler>()
            }
        };

        // These hooks keep WPF's handler store in step with _EventHandlers across unload and
        // reload.
        Loaded += DialogContentControl_Loaded;
        Unloaded += DialogContentControl_Unloaded;
    }

    public void RaiseActuallyLoadingEvent(object sender)
    {
        // A null sender makes this control the event source.
        var eventArgs = new RoutedEventArgs(ActuallyLoadingEvent, sender ?? this);
        RaiseEvents<DialogContentControl>(this, eventArgs);
    }

    public void RaiseActuallyLoadedEvent(object sender)
    {
        var eventArgs = new RoutedEventArgs(ActuallyLoadedEvent, sender ?? this);
        RaiseEvents<DialogContentControl>(this, eventArgs);
    }

    public void RaiseActuallyUnloadingEvent(object sender)
    {
        var eventArgs = new RoutedEventArgs(ActuallyUnloadingEvent, sender ?? this);
        RaiseEvents<DialogContentControl>(this, eventArgs);
    }

    public void RaiseActuallyUnloadedEvent(object sender)
    {
        var eventArgs = new RoutedEventArgs(ActuallyUnloadedEvent, sender ?? this);
        RaiseEvents<DialogContentControl>(this, eventArgs);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_IsDisposed)
        {
            if (disposing)
            {
                // Handlers are removed from WPF before the lists are cleared, because
                // RemoveHandlers reads those lists; clearing first would leave the handlers
                // attached.
                RemoveHandlers();
                _EventHandlers.Clear();

                // Unhooking stops a later Loaded from reattaching anything.
                Loaded -= DialogContentControl_Loaded;
                Unloaded -= DialogContentControl_Unloaded;
            }

            _IsDisposed = true;
        }
    }

    private void DialogContentControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Removing first means a handler that is already attached, for example by its add accessor
        // before the first load, is not attached a second time. Each RemoveHandler call drops one
        // matching entry, so two adds of the same handler give two removes and then two adds.
        RemoveHandlers();
        AddHandlers();
    }

    private void DialogContentControl_Unloaded(object sender, RoutedEventArgs e)
    {
        // The record is kept, so the handlers come back on the next Loaded. Until then, raising an
        // event on this control reaches none of them.
        RemoveHandlers();
    }

    private void AddHandlers()
    {
        foreach (KeyValuePair<RoutedEvent, IList<RoutedEventHandler>> handlerKeyValuePair in _EventHandlers)
        {
            foreach (RoutedEventHandler eventHandler in handlerKeyValuePair.Value)
            {
                AddHandler(handlerKeyValuePair.Key, eventHandler);
            }
        }
    }

    private void RemoveHandlers()
    {
        foreach (KeyValuePair<RoutedEvent, IList<RoutedEventHandler>> handlerKeyValuePair in _EventHandlers)
        {
            foreach (RoutedEventHandler eventHandler in handlerKeyValuePair.Value)
            {
                RemoveHandler(handlerKeyValuePair.Key, eventHandler);
            }
        }
    }

    /// <summary>
    /// Walks depth-first from dependencyObject: the node gets the event if it is a
    /// DialogContentControl, then each visual child is visited in index order. The same eventArgs
    /// object goes to every control, so any state a handler sets on it, such as Handled, is seen by
    /// the controls visited later.
    /// </summary>
    private void RaiseEvents<T>(DependencyObject dependencyObject, RoutedEventArgs eventArgs) where T : DependencyObject
    {
        if (dependencyObject != null)
        {
            if (dependencyObject is DialogContentControl dialogContentControl)
            {
                dialogContentControl.RaiseEvent(eventArgs);
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                var childDependencyObject = VisualTreeHelper.GetChild(dependencyObject, i);
                RaiseEvents<T>(childDependencyObject, eventArgs);
            }
        }
    }
}
