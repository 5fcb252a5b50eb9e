/*
 * Turns the opened, closed and drag-and-drop notifications of a WPF context menu into ICommand
 * calls, so a view model can react through bindings instead of code-behind. Each notification has
 * a command dependency property and a companion parameter property, and all of them default to
 * null. Opened and Closed pass the bound parameter as it is. The drag handlers wrap three things
 * in a DragDropCommandParameter: the event source, any DragDropData stored under the
 * "DRAG_AND_DROP_DATA" format, and the bound parameter. Every override runs the base handler
 * before its command; only Drop sets Handled, and it skips drops that arrive within two seconds of
 * the last drop it accepted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable.WPF;

public class BindableContextMenu : ContextMenu
{
    /// <summary>
    /// Time of the last drop that passed the two-second gate in OnDrop. It starts as
    /// DateTime.MinValue, so the first drop always passes: now minus MinValue is far more than two
    /// seconds.
    /// </summary>
    private DateTime _LastDrop;
    /// <summary>
    /// Every command and parameter is registered with a null default, so an unbound event does
    /// nothing because each call goes through the null-conditional operator. The registered names
    /// must match the CLR wrappers below for XAML bindings to resolve.
    /// </summary>
    public static readonly DependencyProperty OpenedCommandProperty = DependencyProperty.Register("OpenedCommand", typeof(ICommand), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty OpenedCommandParameterProperty = DependencyProperty.Register("OpenedCommandParameter", typeof(object), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty ClosedCommandProperty = DependencyProperty.Register("ClosedCommand", typeof(ICommand), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty ClosedCommandParameterProperty = DependencyProperty.Register("ClosedCommandParameter", typeof(object), typeof(BindableContextMenu), new PropertyMetadata(null));
    /// <summary>
    /// The Preview commands run from the tunneling Preview class handlers, which WPF raises before
    /// the bubbling DragEnter, DragLeave, DragOver and Drop handlers that drive the commands
    /// registered from DragEnterCommand on.
    /// </summary>
    public static readonly DependencyProperty PreviewDragEnterCommandProperty = DependencyProperty.Register("PreviewDragEnterCommand", typeof(ICommand), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty PreviewDragEnterCommandParameterProperty = DependencyProperty.Register("PreviewDragEnterCommandParameter", typeof(object), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty PreviewDragLeaveCommandProperty = DependencyProperty.Register("PreviewDragLeaveCommand", typeof(ICommand), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty PreviewDragLeaveCommandParameterProperty = DependencyProperty.Register("PreviewDragLeaveCommandParameter", typeof(object), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty PreviewDragOverCommandProperty = DependencyProperty.Register("PreviewDragOverCommand", typeof(ICommand), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty PreviewDragOverCommandParameterProperty = DependencyProperty.Register("PreviewDragOverCommandParameter", typeof(object), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty PreviewDropCommandProperty = DependencyProperty.Register("PreviewDropCommand", typeof(ICommand), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty PreviewDropCommandParameterProperty = DependencyProperty.Register("PreviewDropCommandParameter", typeof(object), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty DragEnterCommandProperty = DependencyProperty.Register("DragEnterCommand", typeof(ICommand), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty DragEnterCommandParameterProperty = DependencyProperty.Register("DragEnterCommandParameter", typeof(object), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty DragLeaveCommandProperty = DependencyProperty.Register("DragLeaveCommand", typeof(ICommand), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty DragLeaveCommandParameterProperty = DependencyProperty.Register("DragLeaveCommandParameter", typeof(object), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty DragOverCommandProperty = DependencyProperty.Register("DragOverCommand", typeof(ICommand), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty DragOverCommandParameterProperty = DependencyProperty.Register("DragOverCommandParameter", typeof(object), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty DropCommandProperty = DependencyProperty.Register("DropCommand", typeof(ICommand), typeof(BindableContextMenu), new PropertyMetadata(null));
    public static readonly DependencyProperty DropCommandParameterProperty = DependencyProperty.Register("DropCommandParameter", typeof(object), typeof(BindableContextMenu), new PropertyMetadata(null));
    /// <summary>
    /// The wrappers only forward to GetValue and SetValue. WPF bindings set dependency properties
    /// directly and skip these accessors, so logic added here would not run for bound values.
    /// </summary>
    public ICommand OpenedCommand
    {
        get
        {
            return (ICommand)GetValue(OpenedCommandProperty);
        }
        set
        {
            SetValue(OpenedCommandProperty, value);
        }
    }

    /// <summary>
    /// Typed as object and handed unchanged to the opened command. It is not wrapped like the drag
    /// parameters.
    /// </summary>
    public object OpenedCommandParameter
    {
        get
        {
            return GetValue(OpenedCommandParameterProperty);
        }
        set
        {
            SetValue(OpenedCommandParameterProperty, value);
        }
    }

    public ICommand ClosedCommand
    {
        get
        {
            return (ICommand)GetValue(ClosedCommandProperty);
        }
        set
        {
            SetValue(ClosedCommandProperty, value);
        }
    }

    public object ClosedCommandParameter
    {
        get
        {
            return GetValue(ClosedCommandParameterProperty);
        }
        set
        {
            SetValue(ClosedCommandParameterProperty, value);
        }
    }

    /// <summary>
    /// Receives a DragDropCommandParameter built in OnPreviewDragEnter, not
    /// PreviewDragEnterCommandParameter alone. The same holds for every drag and drop command
    /// below.
    /// </summary>
    public ICommand PreviewDragEnterCommand
    {
        get
        {
            return (ICommand)GetValue(PreviewDragEnterCommandProperty);
        }
        set
        {
            SetValue(PreviewDragEnterCommandProperty, value);
        }
    }

    public object PreviewDragEnterCommandParameter
    {
        get
        {
            return GetValue(PreviewDragEnterCommandParameterProperty);
        }
        set
        {
            SetValue(PreviewDragEnterCommandParameterProperty, value);
        }
    }

    public ICommand PreviewDragLeaveCommand
    {
        get
        {
            return (ICommand)GetValue(PreviewDragLeaveCommandProperty);
        }
        set
        {
            SetValue(PreviewDragLeaveCommandProperty, value);
        }
    }

    public object PreviewDragLeaveCommandParameter
    {
        get
        {
            return GetValue(PreviewDragLeaveCommandParameterProperty);
        }
        set
        {
            SetValue(PreviewDragLeaveCommandParameterProperty, value);
        }
    }

    public ICommand PreviewDragOverCommand
    {
        get
        {
            return (ICommand)GetValue(PreviewDragOverCommandProperty);
        }
        set
        {
            SetValue(PreviewDragOverCommandProperty, value);
        }
    }

    public object PreviewDragOverCommandParameter
    {
        get
        {
            return GetValue(PreviewDragOverCommandParameterProperty);
        }
        set
        {
            SetValue(PreviewDragOverCommandParameterProperty, value);
        }
    }

    public ICommand PreviewDropCommand
    {
        get
        {
            return (ICommand)GetValue(PreviewDropCommandProperty);
        }
        set
        {
            SetValue(PreviewDropCommandProperty, value);
        }
    }

    public object PreviewDropCommandParameter
    {
        get
        {
            return GetValue(PreviewDropCommandParameterProperty);
        }
        set
        {
            SetValue(PreviewDropCommandParameterProperty, value);
        }
    }

    public ICommand DragEnterCommand
    {
        get
        {
            return (ICommand)GetValue(DragEnterCommandProperty);
        }
        set
        {
            SetValue(DragEnterCommandProperty, value);
        }
    }

    public object DragEnterCommandParameter
    {
        get
        {
            return GetValue(DragEnterCommandParameterProperty);
        }
        set
        {
            SetValue(DragEnterCommandParameterProperty, value);
        }
    }

    public ICommand DragLeaveCommand
    {
        get
        {
            return (ICommand)GetValue(DragLeaveCommandProperty);
        }
        set
        {
            SetValue(DragLeaveCommandProperty, value);
        }
    }

    public object DragLeaveCommandParameter
    {
        get
        {
            return GetValue(DragLeaveCommandParameterProperty);
        }
        set
        {
            SetValue(DragLeaveCommandParameterProperty, value);
        }
    }

    public ICommand DragOverCommand
    {
        get
        {
            return (ICommand)GetValue(DragOverCommandProperty);
        }
        set
        {
            SetValue(DragOverCommandProperty, value);
        }
    }

    public object DragOverCommandParameter
    {
        get
        {
            return GetValue(DragOverCommandParameterProperty);
        }
        set
        {
            SetValue(DragOverCommandParameterProperty, value);
        }
    }

    /// <summary>
    /// The only command whose result feeds back into the event. Its execution outcome becomes
    /// DragEventArgs.Handled in OnDrop.
    /// </summary>
    public ICommand DropCommand
    {
        get
        {
            return (ICommand)GetValue(DropCommandProperty);
        }
        set
        {
            SetValue(DropCommandProperty, value);
        }
    }

    public object DropCommandParameter
    {
        get
        {
            return GetValue(DropCommandParameterProperty);
        }
        set
        {
            SetValue(DropCommandParameterProperty, value);
        }
    }

    /// <summary>
    /// Overrides the default style key so WPF looks up a default style keyed on BindableContextMenu
    /// rather than reusing the one for ContextMenu.
    /// </summary>
    static BindableContextMenu()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableContextMenu), new FrameworkPropertyMetadata(typeof(BindableContextMenu)));
    }

    /// <summary>
    /// The base call raises the Opened event first, so XAML handlers on Opened run before the bound
    /// command.
    /// </summary>
    protected override void OnOpened(RoutedEventArgs e)
    {
        base.OnOpened(e);
        OpenedCommand?.ExecuteIfCanExecute(OpenedCommandParameter);
    }

    /// <summary>
    /// Mirrors OnOpened: the Closed event is raised by the base call, then the closed command runs
    /// with its own parameter.
    /// </summary>
    protected override void OnClosed(RoutedEventArgs e)
    {
        base.OnClosed(e);
        ClosedCommand?.ExecuteIfCanExecute(ClosedCommandParameter);
    }

    /// <summary>
    /// Every drag handler skips its command when the event args are null. The payload is re-read
    /// from e.Data on every call, so a command never sees a cached value.
    /// </summary>
    protected override void OnPreviewDragEnter(DragEventArgs e)
    {
        base.OnPreviewDragEnter(e);
        if (e != null)
        {
            // For a drag carrying a DragDropData under "DRAG_AND_DROP_DATA", the command gets that
            // object together with e.Source and the bound parameter. For a drag of plain text, the
            // data slot is null.
            PreviewDragEnterCommand?.ExecuteIfCanExecute(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), PreviewDragEnterCommandParameter));
        }
    }

    /// <summary>
    /// Unlike the Preview variant, this runs while the event bubbles, so handlers on inner elements
    /// have already seen it.
    /// </summary>
    protected override void OnDragEnter(DragEventArgs e)
    {
        base.OnDragEnter(e);
        if (e != null)
        {
            DragEnterCommand?.ExecuteIfCanExecute(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), DragEnterCommandParameter));
        }
    }

    protected override void OnPreviewDragLeave(DragEventArgs e)
    {
        base.OnPreviewDragLeave(e);
        if (e != null)
        {
            PreviewDragLeaveCommand?.ExecuteIfCanExecute(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), PreviewDragLeaveCommandParameter));
        }
    }

    protected override void OnDragLeave(DragEventArgs e)
    {
        base.OnDragLeave(e);
        if (e != null)
        {
            DragLeaveCommand?.ExecuteIfCanExecute(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), DragLeaveCommandParameter));
        }
    }

    /// <summary>
    /// Drag-over fires repeatedly while the pointer moves, so this command and GetDataObject run
    /// many times per drag.
    /// </summary>
    protected override void OnPreviewDragOver(DragEventArgs e)
    {
        base.OnPreviewDragOver(e);
        if (e != null)
        {
            PreviewDragOverCommand?.ExecuteIfCanExecute(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), PreviewDragOverCommandParameter));
        }
    }

    protected override void OnDragOver(DragEventArgs e)
    {
        base.OnDragOver(e);
        if (e != null)
        {
            DragOverCommand?.ExecuteIfCanExecute(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), DragOverCommandParameter));
        }
    }

    protected override void OnPreviewDrop(DragEventArgs e)
    {
        base.OnPreviewDrop(e);
        if (e != null)
        {
            PreviewDropCommand?.ExecuteIfCanExecute(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), PreviewDropCommandParameter));
        }
    }

    /// <summary>
    /// The timestamp is taken before base.OnDrop, so time spent in the base handler does not
    /// lengthen the gap. For example, after an accepted drop at 10:00:00.0, a drop at 10:00:01.5
    /// gives 1.5 s and is skipped. One at exactly 10:00:02.0 is also skipped because the test is
    /// strictly greater. One at 10:00:02.1 runs the command.
    /// </summary>
    protected override void OnDrop(DragEventArgs e)
    {
        DateTime now = DateTime.Now;
        base.OnDrop(e);
        // A skipped drop leaves Handled as the base handler left it and does not move _LastDrop,
        // so the window is always measured from the last accepted drop.
        if (e != null && now.Subtract(_LastDrop) > TimeSpan.FromSeconds(2.0))
        {
            // ExecuteIfCanExecuteIsExecuted decides Handled. When DropCommand is null, the ??
            // yields false. The assignment replaces whatever value Handled held before.
            e.Handled = DropCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), DropCommandParameter)) ?? false;
            // Updated whether or not the command ran, so a drop the command declines still starts
            // a new two-second window.
            _LastDrop = now;
        }
    }

    /// <summary>
    /// Reads one format from the drag data and keeps it only if it is a DragDropData. It returns
    /// null when dataObject is null, when GetData returns null or another type, or when GetData
    /// throws, because the empty catch swallows every exception. Commands must therefore accept a
    /// null data member.
    /// </summary>
    private DragDropData GetDataObject(IDataObject dataObject, string format)
    {
        DragDropData result = null;
        try
        {
            result = dataObject?.GetData(format) as DragDropData;
        }
        catch
        {
        }

        return result;
    }
}
