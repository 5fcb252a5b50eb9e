/*
 * Turns the WPF drag-and-drop events raised on a Menu into bindable ICommand properties. Each of
 * the eight event overrides calls the base handler first. It then builds a
 * DragDropCommandParameter from the event source, the payload pulled out by GetDataObject, and the
 * matching parameter property, and hands it to the matching command through
 * ExecuteIfCanExecuteIsExecuted. The value returned becomes the event's Handled flag. Only the
 * drop path keeps state: _LastDrop makes OnDrop ignore any drop that comes within two seconds of
 * the last one it processed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable.WPF;

public class BindableMenu : Menu
{
  #region variables and constructors

  /// <summary>
  /// Time of the last drop that passed the two-second check in OnDrop. It starts at
  /// DateTime.MinValue, so the first drop always passes.
  /// </summary>
  private DateTime _LastDrop;

  static BindableMenu()
  {
    // Points the default style key at BindableMenu, so theme lookup searches for a style for this
    // type rather than reusing the key of Menu.
    FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableMenu), new FrameworkPropertyMetadata(typeof(BindableMenu)));
  }

  #region properties

  /// <summary>
  /// Each drag event gets one command property and one parameter property, both registered with a
  /// null default. The parameter value is passed unchanged as the third argument of
  /// DragDropCommandParameter.
  /// </summary>
  public static readonly DependencyProperty PreviewDragEnterCommandProperty = DependencyProperty.Register("PreviewDragEnterCommand", typeof(ICommand), typeof(BindableMenu), new PropertyMetadata(null));

  public ICommand PreviewDragEnterCommand
  {
    get
    {
      return (ICommand)GetValue(PreviewDragEnterCommandProperty);
    }
    set
    {
      SetValue(PreviewDragEnterCommandProperty,  value);
    }
  }

  public static readonly DependencyProperty PreviewDragEnterCommandParameterProperty = DependencyProperty.Register("PreviewDragEnterCommandParameter", typeof(object), typeof(BindableMenu), new PropertyMetadata(null));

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

  public static readonly DependencyProperty PreviewDragLeaveCommandProperty = DependencyProperty.Register("PreviewDragLeaveCommand", typeof(ICommand), typeof(BindableMenu), new PropertyMetadata(null));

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

  public static readonly DependencyProperty PreviewDragLeaveCommandParameterProperty = DependencyProperty.Register("PreviewDragLeaveCommandParameter", typeof(object), typeof(BindableMenu), new PropertyMetadata(null));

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

  public static readonly DependencyProperty PreviewDragOverCommandProperty = DependencyProperty.Register("PreviewDragOverCommand", typeof(ICommand), typeof(BindableMenu), new PropertyMetadata(null));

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

  public static readonly DependencyProperty PreviewDragOverCommandParameterProperty = DependencyProperty.Register("PreviewDragOverCommandParameter", typeof(object), typeof(BindableMenu), new PropertyMetadata(null));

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

  /// <summary>
  /// The Preview properties are used by the tunnelling handlers, which WPF raises before the
  /// bubbling events whose properties follow.
  /// </summary>
  public static readonly DependencyProperty PreviewDropCommandProperty = DependencyProperty.Register("PreviewDropCommand", typeof(ICommand), typeof(BindableMenu), new PropertyMetadata(null));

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

  public static readonly DependencyProperty PreviewDropCommandParameterProperty = DependencyProperty.Register("PreviewDropCommandParameter", typeof(object), typeof(BindableMenu), new PropertyMetadata(null));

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

  /// <summary>
  /// Properties from here on serve the bubbling events, which are raised after their Preview
  /// counterparts.
  /// </summary>
  public static readonly DependencyProperty DragEnterCommandProperty = DependencyProperty.Register("DragEnterCommand", typeof(ICommand), typeof(BindableMenu), new PropertyMetadata(null));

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

  public static readonly DependencyProperty DragEnterCommandParameterProperty = DependencyProperty.Register("DragEnterCommandParameter", typeof(object), typeof(BindableMenu), new PropertyMetadata(null));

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

  public static readonly DependencyProperty DragLeaveCommandProperty = DependencyProperty.Register("DragLeaveCommand", typeof(ICommand), typeof(BindableMenu), new PropertyMetadata(null));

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

  public static readonly DependencyProperty DragLeaveCommandParameterProperty = DependencyProperty.Register("DragLeaveCommandParameter", typeof(object), typeof(BindableMenu), new PropertyMetadata(null));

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

  public static readonly DependencyProperty DragOverCommandProperty = DependencyProperty.Register("DragOverCommand", typeof(ICommand), typeof(BindableMenu), new PropertyMetadata(null));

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

  public static readonly DependencyProperty DragOverCommandParameterProperty = DependencyProperty.Register("DragOverCommandParameter", typeof(object), typeof(BindableMenu), new PropertyMetadata(null));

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
  /// DropCommand is only consulted for drops that get past the throttle in OnDrop.
  /// </summary>
  public static readonly DependencyProperty DropCommandProperty = DependencyProperty.Register("DropCommand", typeof(ICommand), typeof(BindableMenu), new PropertyMetadata(null));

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

  public static readonly DependencyProperty DropCommandParameterProperty = DependencyProperty.Register("DropCommandParameter", typeof(object), typeof(BindableMenu), new PropertyMetadata(null));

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
  #endregion

  #endregion

  #region methods

  /// <summary>
  /// The base handler runs first, then the command result overwrites e.Handled. With no command
  /// bound, the null-conditional yields null and the coalesce turns it into false. This resets
  /// Handled to false even if the base call had set it.
  /// </summary>
  protected override void OnPreviewDragEnter(DragEventArgs e)
  {
    base.OnPreviewDragEnter(e);

    // The payload is read under the "DRAG_AND_DROP_DATA" format. If that format is missing or
    // holds another type, the parameter still goes to the command, carrying null data.
    if (e != null)
      e.Handled = PreviewDragEnterCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), PreviewDragEnterCommandParameter)) ?? false;
  }
    
  /// <summary>
  /// Bubbling counterpart of OnPreviewDragEnter, with the same overwrite of Handled.
  /// </summary>
  protected override void OnDragEnter(DragEventArgs e)
  {
    base.OnDragEnter(e);

    if (e != null)
      e.Handled = DragEnterCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), DragEnterCommandParameter)) ?? false;
  }

  /// <summary>
  /// Same pattern as the enter handlers, for the tunnelling leave event.
  /// </summary>
  protected override void OnPreviewDragLeave(DragEventArgs e)
  {
    base.OnPreviewDragLeave(e);

    if (e != null)
      e.Handled = PreviewDragLeaveCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), PreviewDragLeaveCommandParameter)) ?? false;
  }

  /// <summary>
  /// Same pattern for the bubbling leave event.
  /// </summary>
  protected override void OnDragLeave(DragEventArgs e)
  {
    base.OnDragLeave(e);

    if (e != null)
      e.Handled = DragLeaveCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), DragLeaveCommandParameter)) ?? false;
  }

  /// <summary>
  /// Raised repeatedly while the pointer moves over the menu, so the bound command runs on every
  /// move and its data is read each time.
  /// </summary>
  protected override void OnPreviewDragOver(DragEventArgs e)
  {
    base.OnPreviewDragOver(e);

    if (e != null)
      e.Handled = PreviewDragOverCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), PreviewDragOverCommandParameter)) ?? false;
  }

  /// <summary>
  /// Bubbling counterpart of OnPreviewDragOver, repeated on each move as well.
  /// </summary>
  protected override void OnDragOver(DragEventArgs e)
  {
    base.OnDragOver(e);

    if (e != null)
      e.Handled = DragOverCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), DragOverCommandParameter)) ?? false;
  }
    
  /// <summary>
  /// Unlike OnDrop, the preview drop is not throttled, so PreviewDropCommand runs on every drop.
  /// </summary>
  protected override void OnPreviewDrop(DragEventArgs e)
  {
    base.OnPreviewDrop(e);

    if (e != null)
      e.Handled = PreviewDropCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), PreviewDropCommandParameter)) ?? false;
  }

  /// <summary>
  /// Throttles the bubbling drop. The command runs only if more than two seconds have passed since
  /// the last drop that got through. Drops that are skipped leave e.Handled as the base handler set
  /// it.
  /// </summary>
  protected override void OnDrop(DragEventArgs e)
  {
    // The time is taken before base.OnDrop, so time spent in the base handlers does not count
    // toward the gap.
    DateTime stamp = DateTime.Now;
    base.OnDrop(e);
    // The comparison is strict, so a drop exactly two seconds later is skipped. For example, with
    // the last processed drop at t = 10.0 s, a drop at t = 11.5 s has a 1.5 s gap and is ignored.
    // _LastDrop stays at 10.0, so a drop at t = 12.5 s (gap 2.5 s) runs the command.
    if(e != null && stamp.Subtract(_LastDrop)>TimeSpan.FromSeconds(2))
    {
      e.Handled = DropCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), DropCommandParameter)) ?? false;
      // This is updated even when DropCommand is null or returns false, so any drop reaching this
      // point opens a new two-second window.
      _LastDrop = stamp;
    }
  }

  /// <summary>
  /// Returns the payload stored under the given format as DragDropData. It returns null when the
  /// data object is null, when the stored value has another type, or when reading it throws.
  /// </summary>
  private DragDropData GetDataObject(IDataObject dataObject, string format)
  {
    DragDropData dataDragDropData = null;

    // Any exception from GetData is swallowed and yields null, so a failed read cannot escape from
    // the drag event handler that called it.
    try
    {
      dataDragDropData = dataObject?.GetData(format) as DragDropData;
    }
    catch
    {

    }

    return dataDragDropData;
  }
  #endregion
}
