/*
 * Extends the WPF DataGrid so a view model can drive it through dependency properties. Each
 * preview and bubbling drag-and-drop event, and each change of selected rows or cells, is
 * forwarded to a bindable ICommand along with an optional bound parameter. The drag handlers build
 * a DragDropCommandParameter from the event source, any DragDropData found under one custom data
 * format, the bound parameter and an instance Guid. They mark the event handled when the command
 * call reports true. Drop calls are throttled by the time of the last processed drop. Assigning a
 * sorting view model applies its column and direction through DataGrid's non-public sort routine,
 * then queues the property back to null.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable.WPF
{
    public class BindableDataGrid
    : DataGrid
    {
        /// <summary>
        /// Time of the last drop that passed the two-second gap test in OnDrop. It starts at
        /// DateTime.MinValue, so the first drop always passes.
        /// </summary>
        private DateTime                                _LastDrop;
        /// <summary>
        /// Generated once per instance and placed in the DragDropCommandParameter built by every
        /// preview and bubbling drag handler except OnDrop.
        /// </summary>
        private Guid                                    _Id = Guid.NewGuid();

        /// <summary>
        /// Two-way by default, so the null written back by ListSortingViewModelChanged also reaches
        /// the bound source. It is registered under the name ListSortingViewModel, which is the
        /// name bindings use.
        /// </summary>
        public static readonly DependencyProperty       SortingViewModelProperty                    = DependencyProperty.Register(nameof(ListSortingViewModel), typeof(IBindableListSortingViewModel), typeof(BindableDataGrid),                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnListSortingViewModelChanged));
        /// <summary>
        /// Every command property below has a paired object parameter property, and all of them
        /// default to null.
        /// </summary>
        public static readonly DependencyProperty       SelectionChangedCommandProperty             = DependencyProperty.Register(nameof(SelectionChangedCommand),      typeof(ICommand),                   typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       SelectionChangedCommandParameterProperty    = DependencyProperty.Register(nameof(SelectionChangedCommandParameter), typeof(object),                    typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       SelectedCellsChangedCommandProperty         = DependencyProperty.Register(nameof(SelectedCellsChangedCommand),  typeof(ICommand),                   typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       SelectedCellsChangedCommandParameterProperty = DependencyProperty.Register(nameof(SelectedCellsChangedCommandParameter), typeof(object),                typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       PreviewDragEnterCommandProperty             = DependencyProperty.Register(nameof(PreviewDragEnterCommand),      typeof(ICommand),                   typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       PreviewDragEnterCommandParameterProperty    = DependencyProperty.Register(nameof(PreviewDragEnterCommandParameter), typeof(object),                    typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       PreviewDragLeaveCommandProperty             = DependencyProperty.Register(nameof(PreviewDragLeaveCommand),      typeof(ICommand),                   typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       PreviewDragLeaveCommandParameterProperty    = DependencyProperty.Register(nameof(PreviewDragLeaveCommandParameter), typeof(object),                    typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       PreviewDragOverCommandProperty              = DependencyProperty.Register(nameof(PreviewDragOverCommand),       typeof(ICommand),                   typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       PreviewDragOverCommandParameterProperty     = DependencyProperty.Register(nameof(PreviewDragOverCommandParameter), typeof(object),                    typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       PreviewDropCommandProperty                  = DependencyProperty.Register(nameof(PreviewDropCommand),           typeof(ICommand),                   typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       PreviewDropCommandParameterProperty         = DependencyProperty.Register(nameof(PreviewDropCommandParameter),  typeof(object),                    typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       DragEnterCommandProperty                    = DependencyProperty.Register(nameof(DragEnterCommand),             typeof(ICommand),                   typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       DragEnterCommandParameterProperty           = DependencyProperty.Register(nameof(DragEnterCommandParameter),    typeof(object),                    typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       DragLeaveCommandProperty                    = DependencyProperty.Register(nameof(DragLeaveCommand),             typeof(ICommand),                   typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       DragLeaveCommandParameterProperty           = DependencyProperty.Register(nameof(DragLeaveCommandParameter),    typeof(object),                    typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       DragOverCommandProperty                     = DependencyProperty.Register(nameof(DragOverCommand),              typeof(ICommand),                   typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       DragOverCommandParameterProperty            = DependencyProperty.Register(nameof(DragOverCommandParameter),     typeof(object),                    typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       DropCommandProperty                         = DependencyProperty.Register(nameof(DropCommand),                  typeof(ICommand),                   typeof(BindableDataGrid),                new PropertyMetadata(null));
        public static readonly DependencyProperty       DropCommandParameterProperty                = DependencyProperty.Register(nameof(DropCommandParameter),         typeof(object),                    typeof(BindableDataGrid),                new PropertyMetadata(null));

        public IBindableListSortingViewModel            ListSortingViewModel
        {
            get => (IBindableListSortingViewModel)GetValue(SortingViewModelProperty);
            set => SetValue(SortingViewModelProperty, value);
        }

        /// <summary>
        /// Runs on every value change, including the reset to null. The async work is started here
        /// and handed to Await, and a sender that is not a BindableDataGrid is ignored.
        /// </summary>
        private static void OnListSortingViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BindableDataGrid bindableDataGrid)
                bindableDataGrid
                    .ListSortingViewModelChanged()
                    .Await();
        }

        public ICommand                     SelectionChangedCommand                     { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public object                       SelectionChangedCommandParameter            { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }
        public ICommand                     SelectedCellsChangedCommand                 { get => (ICommand)GetValue(SelectedCellsChangedCommandProperty); set => SetValue(SelectedCellsChangedCommandProperty, value); }
        public object                       SelectedCellsChangedCommandParameter        { get => GetValue(SelectedCellsChangedCommandParameterProperty); set => SetValue(SelectedCellsChangedCommandParameterProperty, value); }
        
        public ICommand                     PreviewDragEnterCommand                     { get => (ICommand)GetValue(PreviewDragEnterCommandProperty); set => SetValue(PreviewDragEnterCommandProperty, value); }
        public object                       PreviewDragEnterCommandParameter            { get => GetValue(PreviewDragEnterCommandParameterProperty); set => SetValue(PreviewDragEnterCommandParameterProperty, value); }
        public ICommand                     PreviewDragLeaveCommand                     { get => (ICommand)GetValue(PreviewDragLeaveCommandProperty); set => SetValue(PreviewDragLeaveCommandProperty, value); }
        public object                       PreviewDragLeaveCommandParameter            { get => GetValue(PreviewDragLeaveCommandParameterProperty); set => SetValue(PreviewDragLeaveCommandParameterProperty, value); }
        public ICommand                     PreviewDragOverCommand                      { get => (ICommand)GetValue(PreviewDragOverCommandProperty); set => SetValue(PreviewDragOverCommandProperty, value); }
        public object                       PreviewDragOverCommandParameter             { get => GetValue(PreviewDragOverCommandParameterProperty); set => SetValue(PreviewDragOverCommandParameterProperty, value); }
        public ICommand                     PreviewDropCommand                          { get => (ICommand)GetValue(PreviewDropCommandProperty); set => SetValue(PreviewDropCommandProperty, value); }
        public object                       PreviewDropCommandParameter                 { get => GetValue(PreviewDropCommandParameterProperty); set => SetValue(PreviewDropCommandParameterProperty, value); }
        
        public ICommand                     DragEnterCommand                            { get => (ICommand)GetValue(DragEnterCommandProperty); set => SetValue(DragEnterCommandProperty, value); }
        public object                       DragEnterCommandParameter                   { get => GetValue(DragEnterCommandParameterProperty); set => SetValue(DragEnterCommandParameterProperty, value); }
        public ICommand                     DragLeaveCommand                            { get => (ICommand)GetValue(DragLeaveCommandProperty); set => SetValue(DragLeaveCommandProperty, value); }
        public object                       DragLeaveCommandParameter                   { get => GetValue(DragLeaveCommandParameterProperty); set => SetValue(DragLeaveCommandParameterProperty, value); }
        public ICommand                     DragOverCommand                             { get => (ICommand)GetValue(DragOverCommandProperty); set => SetValue(DragOverCommandProperty, value); }
        public object                       DragOverCommandParameter                    { get => GetValue(DragOverCommandParameterProperty); set => SetValue(DragOverCommandParameterProperty, value); }
        public ICommand                     DropCommand                                 { get => (ICommand)GetValue(DropCommandProperty); set => SetValue(DropCommandProperty, value); }
        public object                       DropCommandParameter                        { get => GetValue(DropCommandParameterProperty); set => SetValue(DropCommandParameterProperty, value); }

        /// <summary>
        /// Points DefaultStyleKey at this type, so WPF looks up a style keyed to BindableDataGrid
        /// rather than reusing the one keyed to DataGrid.
        /// </summary>
        static BindableDataGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableDataGrid), new FrameworkPropertyMetadata(typeof(BindableDataGrid)));
        }

        public BindableDataGrid()
        {

        }

        /// <summary>
        /// Base handling runs first, and the assignment then overwrites e.Handled. It ends true
        /// only when the command call returns true, and false when no command is bound, because a
        /// null-conditional result compared with true is false.
        /// </summary>
        protected override void                 OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);
            // Data is read under the DRAG_AND_DROP_DATA format. If that data is absent or is not
            // DragDropData, the command still runs with null data.
            if (e != null)
                e.Handled = PreviewDragEnterCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                    e.Source,
                    GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                    PreviewDragEnterCommandParameter,
                    _Id)) == true;
        }

        /// <summary>
        /// Same pattern as OnPreviewDragEnter, applied to the bubbling DragEnter event with
        /// DragEnterCommand and its parameter.
        /// </summary>
        protected override void                 OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            if (e != null)
                e.Handled = DragEnterCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                    e.Source,
                    GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                    DragEnterCommandParameter,
                    _Id)) == true;
        }

        /// <summary>
        /// Same pattern for PreviewDragLeave, using PreviewDragLeaveCommand and its parameter.
        /// </summary>
        protected override void                 OnPreviewDragLeave(DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);
            if (e != null)
                e.Handled = PreviewDragLeaveCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                    e.Source,
                    GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                    PreviewDragLeaveCommandParameter,
                    _Id)) == true;
        }

        /// <summary>
        /// Same pattern for the bubbling DragLeave event, using DragLeaveCommand and its parameter.
        /// </summary>
        protected override void                 OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            if (e != null)
                e.Handled = DragLeaveCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                    e.Source,
                    GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                    DragLeaveCommandParameter,
                    _Id)) == true;
        }

        /// <summary>
        /// Same pattern for PreviewDragOver, which fires repeatedly while the pointer moves over
        /// the grid, so a new parameter object is built on each call.
        /// </summary>
        protected override void                 OnPreviewDragOver(DragEventArgs e)
        {
            base.OnPreviewDragOver(e);
            if (e != null)
                e.Handled = PreviewDragOverCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                    e.Source,
                    GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                    PreviewDragOverCommandParameter,
                    _Id)) == true;
        }

        /// <summary>
        /// Same pattern for the bubbling DragOver event, using DragOverCommand and its parameter.
        /// </summary>
        protected override void                 OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            if (e != null)
                e.Handled = DragOverCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                    e.Source,
                    GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                    DragOverCommandParameter,
                    _Id)) == true;
        }

        /// <summary>
        /// Same pattern for PreviewDrop. It is not throttled, unlike OnDrop.
        /// </summary>
        protected override void                 OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);
            if (e != null)
                e.Handled = PreviewDropCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                    e.Source,
                    GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                    PreviewDropCommandParameter,
                    _Id)) == true;
        }

        /// <summary>
        /// A drop is processed only if more than two seconds have passed since the last processed
        /// one. For example, drops at 0 s, 1.5 s and 2.1 s run at 0 s, are skipped at 1.5 s and run
        /// at 2.1 s, because a skipped drop leaves _LastDrop unchanged. A gap of exactly two
        /// seconds is skipped.
        /// </summary>
        protected override void                 OnDrop(DragEventArgs e)
        {
            // Captured before base.OnDrop, so the gap is measured from when the event arrived
            // rather than after base handling.
            var now = DateTime.Now;
            base.OnDrop(e);
            // When the gap test fails, e.Handled keeps whatever value the base handler left.
            if (e != null && now.Subtract(_LastDrop) > TimeSpan.FromSeconds(2))
            {
                e.Handled = DropCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                    e.Source,
                    GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                    DropCommandParameter,
                    default(Guid))) == true;
                // Updated whenever the gap test passes, even if no command is bound or the command
                // did not execute.
                _LastDrop = now;
            }
        }

        /// <summary>
        /// Base selection handling runs first. The command is read once into a local, and only the
        /// bound parameter is passed on, not the SelectionChangedEventArgs.
        /// </summary>
        protected override void                 OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var command = SelectionChangedCommand;
            if (command == null)
                return;
            command.ExecuteIfCanExecute(SelectionChangedCommandParameter);
        }

        /// <summary>
        /// Same pattern as OnSelectionChanged, applied to changes in the selected cells.
        /// </summary>
        protected override void                 OnSelectedCellsChanged(SelectedCellsChangedEventArgs e)
        {
            base.OnSelectedCellsChanged(e);
            var command = SelectedCellsChangedCommand;
            if (command == null)
                return;
            command.ExecuteIfCanExecute(SelectedCellsChangedCommandParameter);
        }

        /// <summary>
        /// Applies the sort only when the view model is set and ColumnIndex lies between 0 and
        /// Columns.Count minus 1. With 3 columns, an index of 3 or -1 skips everything, including
        /// the reset to null, so the value stays set.
        /// </summary>
        private async   Task                    ListSortingViewModelChanged()
        {
            if (ListSortingViewModel != null && ListSortingViewModel.ColumnIndex >= 0 && ListSortingViewModel.ColumnIndex < Columns.Count)
            {
                var column = Columns[ListSortingViewModel.ColumnIndex];
                if (column != null)
                {
                    // The column's SortDirection is written from the view model before the sort
                    // routine is invoked on that column.
                    column.SortDirection = ListSortingViewModel.ListSortDirection;
                    // PerformSort is a non-public DataGrid instance method reached through
                    // reflection. If the lookup returns null, Invoke is skipped and only
                    // SortDirection changes.
                    var method = typeof(DataGrid).GetMethod("PerformSort", BindingFlags.Instance | BindingFlags.NonPublic);
                    method?.Invoke(this, new[] { column });
                }
                // Clears the property at ContextIdle priority on the application dispatcher, after
                // pending higher-priority work. The resulting change callback sees null and
                // returns. Because change callbacks fire only when the value differs, clearing
                // lets the same view model object trigger a sort again when it is reassigned. This
                // reset also runs when the indexed column is null.
                await Application.Current.Dispatcher.BeginInvoke(new Action(() => ListSortingViewModel = null), DispatcherPriority.ContextIdle);

            }
        }

        /// <summary>
        /// Returns the DragDropData stored under the given format. It returns null when the data
        /// object is null, when it holds something of another type, or when GetData throws. Any
        /// exception is swallowed, so the drag handlers still run their commands.
        /// </summary>
        private         DragDropData?           GetDataObject(IDataObject dataObject, string format)
        {
            DragDropData? result = null;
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
}
