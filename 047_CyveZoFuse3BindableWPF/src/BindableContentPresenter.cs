/*
 * Turns a ContentPresenter into a drag source for a bound DataGrid and routes every tunnelling and
 * bubbling drag event to a bindable ICommand. A left-button press records a start point in
 * _StartLeftButtonPoint, and the later mouse move compares against it to decide when a copy drag
 * begins. The drag payload is a DragDropData stored under the "DRAG_AND_DROP_DATA" format. Each
 * drag handler reads that payload back through GetDataObject, wraps it with e.Source and the
 * matching parameter property in a DragDropCommandParameter, and sets e.Handled from the command's
 * result. Drops are throttled through _LastDrop, so a second drop within two seconds is ignored.
 */
namespace CyveZo.Fuse3.Bindable.WPF
{
  using Interfaces;
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  public class BindableContentPresenter : ContentPresenter
  {
    /// <summary>
    /// Each command property has a paired object parameter property that is passed through
    /// unchanged. Both default to null, and a null command makes its handler set e.Handled to false
    /// through the ?? fallback.
    /// </summary>
    public static readonly DependencyProperty PreviewDragEnterCommandProperty = DependencyProperty.Register("PreviewDragEnterCommand", typeof(ICommand), typeof(BindableContentPresenter), new PropertyMetadata(null));
    public ICommand PreviewDragEnterCommand
    {
      get { return (ICommand)GetValue(PreviewDragEnterCommandProperty); }
      set { SetValue(PreviewDragEnterCommandProperty, value); }
    }

    public static readonly DependencyProperty PreviewDragEnterCommandParameterProperty = DependencyProperty.Register("PreviewDragEnterCommandParameter", typeof(object), typeof(BindableContentPresenter), new PropertyMetadata(null));
    public object PreviewDragEnterCommandParameter
    {
      get { return GetValue(PreviewDragEnterCommandParameterProperty); }
      set { SetValue(PreviewDragEnterCommandParameterProperty, value); }
    }

    public static readonly DependencyProperty PreviewDragLeaveCommandProperty = DependencyProperty.Register("PreviewDragLeaveCommand", typeof(ICommand), typeof(BindableContentPresenter), new PropertyMetadata(null));
    public ICommand PreviewDragLeaveCommand
    {
      get { return (ICommand)GetValue(PreviewDragLeaveCommandProperty); }
      set { SetValue(PreviewDragLeaveCommandProperty, value); }
    }

    public static readonly DependencyProperty PreviewDragLeaveCommandParameterProperty = DependencyProperty.Register("PreviewDragLeaveCommandParameter", typeof(object), typeof(BindableContentPresenter), new PropertyMetadata(null));
    public object PreviewDragLeaveCommandParameter
    {
      get { return GetValue(PreviewDragLeaveCommandParameterProperty); }
      set { SetValue(PreviewDragLeaveCommandParameterProperty, value); }
    }

    public static readonly DependencyProperty PreviewDragOverCommandProperty = DependencyProperty.Register("PreviewDragOverCommand", typeof(ICommand), typeof(BindableContentPresenter), new PropertyMetadata(null));
    public ICommand PreviewDragOverCommand
    {
      get { return (ICommand)GetValue(PreviewDragOverCommandProperty); }
      set { SetValue(PreviewDragOverCommandProperty, value); }
    }

    public static readonly DependencyProperty PreviewDragOverCommandParameterProperty = DependencyProperty.Register("PreviewDragOverCommandParameter", typeof(object), typeof(BindableContentPresenter), new PropertyMetadata(null));

    public object PreviewDragOverCommandParameter
    {
      get { return (object)GetValue(PreviewDragOverCommandParameterProperty); }
      set { SetValue(PreviewDragOverCommandParameterProperty, value); }
    }

    public static readonly DependencyProperty PreviewDropCommandProperty = DependencyProperty.Register("PreviewDropCommand", typeof(ICommand), typeof(BindableContentPresenter), new PropertyMetadata(null));
    public ICommand PreviewDropCommand
    {
      get { return (ICommand)GetValue(PreviewDropCommandProperty); }
      set { SetValue(PreviewDropCommandProperty, value); }
    }

    public static readonly DependencyProperty PreviewDropCommandParameterProperty = DependencyProperty.Register("PreviewDropCommandParameter", typeof(object), typeof(BindableContentPresenter), new PropertyMetadata(null));
    public object PreviewDropCommandParameter
    {
      get { return GetValue(PreviewDropCommandParameterProperty); }
      set { SetValue(PreviewDropCommandParameterProperty, value); }
    }

    public static readonly DependencyProperty DragEnterCommandProperty = DependencyProperty.Register("DragEnterCommand", typeof(ICommand), typeof(BindableContentPresenter), new PropertyMetadata(null));
    public ICommand DragEnterCommand
    {
      get { return (ICommand)GetValue(DragEnterCommandProperty); }
      set { SetValue(DragEnterCommandProperty, value); }
    }

    public static readonly DependencyProperty DragEnterCommandParameterProperty = DependencyProperty.Register("DragEnterCommandParameter", typeof(object), typeof(BindableContentPresenter), new PropertyMetadata(null));

    public object DragEnterCommandParameter
    {
      get { return GetValue(DragEnterCommandParameterProperty); }
      set { SetValue(DragEnterCommandParameterProperty, value); }
    }

    public static readonly DependencyProperty DragLeaveCommandProperty = DependencyProperty.Register("DragLeaveCommand", typeof(ICommand), typeof(BindableContentPresenter), new PropertyMetadata(null));
    public ICommand DragLeaveCommand
    {
      get { return (ICommand)GetValue(DragLeaveCommandProperty); }
      set { SetValue(DragLeaveCommandProperty, value); }
    }

    public static readonly DependencyProperty DragLeaveCommandParameterProperty = DependencyProperty.Register("DragLeaveCommandParameter", typeof(object), typeof(BindableContentPresenter), new PropertyMetadata(null));
    public object DragLeaveCommandParameter
    {
      get { return GetValue(DragLeaveCommandParameterProperty); }
      set { SetValue(DragLeaveCommandParameterProperty, value); }
    }

    public static readonly DependencyProperty DragOverCommandProperty = DependencyProperty.Register("DragOverCommand", typeof(ICommand), typeof(BindableContentPresenter), new PropertyMetadata(null));

    public ICommand DragOverCommand
    {
      get { return (ICommand)GetValue(DragOverCommandProperty); }
      set { SetValue(DragOverCommandProperty, value); }
    }

    public static readonly DependencyProperty DragOverCommandParameterProperty = DependencyProperty.Register("DragOverCommandParameter", typeof(object), typeof(BindableContentPresenter), new PropertyMetadata(null));
    public object DragOverCommandParameter
    {
      get { return GetValue(DragOverCommandParameterProperty); }
      set { SetValue(DragOverCommandParameterProperty, value); }
    }

    public static readonly DependencyProperty DropCommandProperty = DependencyProperty.Register("DropCommand", typeof(ICommand), typeof(BindableContentPresenter), new PropertyMetadata(null));
    public ICommand DropCommand
    {
      get { return (ICommand)GetValue(DropCommandProperty); }
      set { SetValue(DropCommandProperty, value); }
    }

    public static readonly DependencyProperty DropCommandParameterProperty = DependencyProperty.Register("DropCommandParameter", typeof(object), typeof(BindableContentPresenter), new PropertyMetadata(null));
    public object DropCommandParameter
    {
      get { return GetValue(DropCommandParameterProperty); }
      set { SetValue(DropCommandParameterProperty, value); }
    }

    /// <summary>
    /// Only a DataGrid here lets OnMouseMove start a drag; any other FrameworkElement, or null,
    /// leaves mouse moves without effect. The same element is passed to DoDragDrop as the drag
    /// source.
    /// </summary>
    public static readonly DependencyProperty DragSourceProperty = DependencyProperty.Register("DragSource", typeof(FrameworkElement), typeof(BindableContentPresenter), new PropertyMetadata(null));

    public FrameworkElement DragSource
    {
      get { return (FrameworkElement)GetValue(DragSourceProperty); }
      set { SetValue(DragSourceProperty, value); }
    }

    static BindableContentPresenter()
    {
      // Points the default style key at this type, so a theme style keyed to
      // BindableContentPresenter applies instead of ContentPresenter's.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableContentPresenter), new FrameworkPropertyMetadata(typeof(BindableContentPresenter)));
    }

    /// <summary>
    /// Set on every left-button press and read by OnMouseMove. Both points come from
    /// GetPosition(null), so they share one coordinate space. Until the first press it holds (0,0).
    /// </summary>
    private System.Windows.Point _StartLeftButtonPoint;
    /// <summary>
    /// Starts at DateTime.MinValue, so the first drop always passes the two-second check in OnDrop.
    /// </summary>
    private DateTime _LastDrop;

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      base.OnPreviewMouseLeftButtonDown(e);

      if (e != null)
      {
        // Captured in the tunnelling preview handler, so the start point is recorded even when a
        // child element handles the bubbling press.
        _StartLeftButtonPoint = e.GetPosition(null);
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      // AllowDrop on this presenter also gates starting a drag, so a presenter with AllowDrop
      // false never acts as a drag source.
      if (e != null && AllowDrop)
      {
        Point mousePos = e.GetPosition(null);
        // Start minus current, checked with Math.Abs, so dragging in any direction counts. For
        // example, with a start of (100,50), a current point of (106,51) and a horizontal
        // threshold of 4, |−6| > 4 starts the drag even though the vertical move is only 1.
        Vector diff = _StartLeftButtonPoint - mousePos;

        if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
        {
          if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
          {
            var dataGrid = DragSource as DataGrid;

            if (dataGrid != null)
            {
              // In Extended selection mode the whole SelectedItems collection is sent; otherwise
              // only SelectedItem is sent, cast to object so both branches have one type. The
              // grid's Tag travels alongside the selection in the same DragDropData.
              var dragDropData = new DragDropData(dataGrid.SelectionMode == DataGridSelectionMode.Extended ? dataGrid.SelectedItems : (object)dataGrid.SelectedItem, dataGrid.Tag);
              var dragData = new DataObject("DRAG_AND_DROP_DATA", dragDropData);

              // DoDragDrop runs until the drag ends and offers only the Copy effect, so targets
              // that accept only Move will refuse the data.
              DragDrop.DoDragDrop(DragSource, dragData, DragDropEffects.Copy);
            }
          }
        }
      }
    }

    protected override void OnPreviewDragEnter(DragEventArgs e)
    {
      base.OnPreviewDragEnter(e);

      if (e != null)
      {
        // The other drag handlers follow the same pattern. The base handler runs first, then the
        // command gets the source, the payload (null for drags that did not come from this class)
        // and the bound parameter. The event is marked handled only when the command's result is
        // true.
        e.Handled = PreviewDragEnterCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), PreviewDragEnterCommandParameter)) ?? false;
      }
    }

    protected override void OnDragEnter(DragEventArgs e)
    {
      base.OnDragEnter(e);

      if (e != null)
      {
        e.Handled = DragEnterCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), DragEnterCommandParameter)) ?? false;
      }
    }

    protected override void OnPreviewDragLeave(DragEventArgs e)
    {
      base.OnPreviewDragLeave(e);

      if (e != null)
      {
        e.Handled = PreviewDragLeaveCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), PreviewDragLeaveCommandParameter)) ?? false;
      }
    }

    protected override void OnDragLeave(DragEventArgs e)
    {
      base.OnDragLeave(e);

      if (e != null)
      {
        e.Handled = DragLeaveCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), DragLeaveCommandParameter)) ?? false;
      }
    }

    protected override void OnPreviewDragOver(DragEventArgs e)
    {
      base.OnPreviewDragOver(e);

      if (e != null)
      {
        e.Handled = PreviewDragOverCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), PreviewDragOverCommandParameter)) ?? false;
      }
    }

    protected override void OnDragOver(DragEventArgs e)
    {
      base.OnDragOver(e);

      if (e != null)
      {
        e.Handled = DragOverCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), DragOverCommandParameter)) ?? false;
      }
    }

    protected override void OnPreviewDrop(DragEventArgs e)
    {
      base.OnPreviewDrop(e);

      if (e != null)
      {
        e.Handled = PreviewDropCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), PreviewDropCommandParameter)) ?? false;
      }
    }

    protected override void OnDrop(DragEventArgs e)
    {
      // The time is taken before base.OnDrop runs, so the duration of the base handlers does not
      // shift the throttle window.
      var now = DateTime.Now;

      base.OnDrop(e);

      // A drop is processed only if more than two seconds have passed since the last processed
      // one. For example, with a last drop at 10:00:00.0, a drop at 10:00:01.5 is skipped and
      // e.Handled keeps whatever the base left, while a drop at 10:00:02.1 runs the command.
      if (e != null && now.Subtract(_LastDrop) > TimeSpan.FromSeconds(2))
      {
        e.Handled = DropCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), DropCommandParameter)) ?? false;
        // Updated whenever the time check passes, even when DropCommand is null or declines. A
        // refused drop therefore still blocks the next two seconds.
        _LastDrop = now;
      }
    }

    /// <summary>
    /// Returns null when the data object is null, lacks the format, or holds something other than
    /// DragDropData. Any exception thrown by GetData is swallowed, so drags from other sources
    /// reach the commands with null data rather than failing.
    /// </summary>
    private DragDropData GetDataObject(IDataObject dataObject, string format)
    {
      DragDropData ddData = null;

      try
      {
        ddData = dataObject?.GetData(format) as DragDropData;
      }
      catch
      {
      }

      return ddData;
    }
  }
}
