/*
 * Lets each of the eight drag-and-drop events, tunnelling preview and bubbling, be handled by a
 * bound ICommand instead of code-behind. Every override calls the base handler first. It then
 * builds a DragDropCommandParameter from the event source, the payload stored under the
 * DRAG_AND_DROP_DATA format and the matching bound parameter, and passes it to the command. Except
 * for PreviewDrop, the command's outcome becomes the event's Handled flag. Drops are throttled, so
 * a Drop arriving within two seconds of the last processed one is ignored.
 */
using System.Windows;
using System.Windows.Input;
using System;
using System.Windows.Controls;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable.WPF
{
    public class BindableItemsControl : ItemsControl
    {
        /// <summary>
        /// Time of the last drop that passed the throttle. It starts at DateTime.MinValue, so the
        /// first drop always passes the two-second check.
        /// </summary>
        private DateTime _LastDrop;

        static BindableItemsControl()
        {
            // Makes theme style lookup use this type as the key rather than ItemsControl's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableItemsControl), new FrameworkPropertyMetadata(typeof(BindableItemsControl)));
        }

        /// <summary>
        /// Each command property is paired with a parameter property that is forwarded inside
        /// DragDropCommandParameter. None registers metadata, so all sixteen default to null.
        /// </summary>
        public static readonly DependencyProperty PreviewDragEnterCommandProperty = DependencyProperty.Register("PreviewDragEnterCommand", typeof(ICommand), typeof(BindableItemsControl));
        public static readonly DependencyProperty PreviewDragEnterCommandParameterProperty = DependencyProperty.Register("PreviewDragEnterCommandParameter", typeof(object), typeof(BindableItemsControl));
        public static readonly DependencyProperty PreviewDragLeaveCommandProperty = DependencyProperty.Register("PreviewDragLeaveCommand", typeof(ICommand), typeof(BindableItemsControl));
        public static readonly DependencyProperty PreviewDragLeaveCommandParameterProperty = DependencyProperty.Register("PreviewDragLeaveCommandParameter", typeof(object), typeof(BindableItemsControl));
        public static readonly DependencyProperty PreviewDragOverCommandProperty = DependencyProperty.Register("PreviewDragOverCommand", typeof(ICommand), typeof(BindableItemsControl));
        public static readonly DependencyProperty PreviewDragOverCommandParameterProperty = DependencyProperty.Register("PreviewDragOverCommandParameter", typeof(object), typeof(BindableItemsControl));
        public static readonly DependencyProperty PreviewDropCommandProperty = DependencyProperty.Register("PreviewDropCommand", typeof(ICommand), typeof(BindableItemsControl));
        public static readonly DependencyProperty PreviewDropCommandParameterProperty = DependencyProperty.Register("PreviewDropCommandParameter", typeof(object), typeof(BindableItemsControl));
        public static readonly DependencyProperty DragEnterCommandProperty = DependencyProperty.Register("DragEnterCommand", typeof(ICommand), typeof(BindableItemsControl));
        public static readonly DependencyProperty DragEnterCommandParameterProperty = DependencyProperty.Register("DragEnterCommandParameter", typeof(object), typeof(BindableItemsControl));
        public static readonly DependencyProperty DragLeaveCommandProperty = DependencyProperty.Register("DragLeaveCommand", typeof(ICommand), typeof(BindableItemsControl));
        public static readonly DependencyProperty DragLeaveCommandParameterProperty = DependencyProperty.Register("DragLeaveCommandParameter", typeof(object), typeof(BindableItemsControl));
        public static readonly DependencyProperty DragOverCommandProperty = DependencyProperty.Register("DragOverCommand", typeof(ICommand), typeof(BindableItemsControl));
        public static readonly DependencyProperty DragOverCommandParameterProperty = DependencyProperty.Register("DragOverCommandParameter", typeof(object), typeof(BindableItemsControl));
        public static readonly DependencyProperty DropCommandProperty = DependencyProperty.Register("DropCommand", typeof(ICommand), typeof(BindableItemsControl));
        public static readonly DependencyProperty DropCommandParameterProperty = DependencyProperty.Register("DropCommandParameter", typeof(object), typeof(BindableItemsControl));


        /// <summary>
        /// These CLR wrappers only read and write the dependency properties. Bindings set the
        /// values through the property system directly, without calling these accessors.
        /// </summary>
        public ICommand PreviewDragEnterCommand
        {
            get { return (ICommand)GetValue(PreviewDragEnterCommandProperty); }
            set { SetValue(PreviewDragEnterCommandProperty, value); }
        }

        public object PreviewDragEnterCommandParameter
        {
            get { return GetValue(PreviewDragEnterCommandParameterProperty); }
            set { SetValue(PreviewDragEnterCommandParameterProperty, value); }
        }

        public ICommand PreviewDragLeaveCommand
        {
            get { return (ICommand)GetValue(PreviewDragLeaveCommandProperty); }
            set { SetValue(PreviewDragLeaveCommandProperty, value); }
        }

        public object PreviewDragLeaveCommandParameter
        {
            get => GetValue(PreviewDragLeaveCommandParameterProperty);
            set => SetValue(PreviewDragLeaveCommandParameterProperty, value);
        }

        public ICommand PreviewDragOverCommand
        {
            get { return (ICommand)GetValue(PreviewDragOverCommandProperty); }
            set { SetValue(PreviewDragOverCommandProperty, value); }
        }

        public object PreviewDragOverCommandParameter
        {
            get => GetValue(PreviewDragOverCommandParameterProperty);
            set => SetValue(PreviewDragOverCommandParameterProperty, value);
        }

        public ICommand PreviewDropCommand
        {
            get => (ICommand)GetValue(PreviewDropCommandProperty);
            set => SetValue(PreviewDropCommandProperty, value);
        }

        public object PreviewDropCommandParameter
        {
            get => GetValue(PreviewDropCommandParameterProperty);
            set => SetValue(PreviewDropCommandParameterProperty, value);
        }

        public ICommand DragEnterCommand
        {
            get { return (ICommand)GetValue(DragEnterCommandProperty); }
            set { SetValue(DragEnterCommandProperty, value); }
        }

        public object DragEnterCommandParameter
        {
            get { return GetValue(DragEnterCommandParameterProperty); }
            set { SetValue(DragEnterCommandParameterProperty, value); }
        }

        public ICommand DragLeaveCommand
        {
            get { return (ICommand)GetValue(DragLeaveCommandProperty); }
            set { SetValue(DragLeaveCommandProperty, value); }
        }

        public object DragLeaveCommandParameter
        {
            get { return GetValue(DragLeaveCommandParameterProperty); }
            set { SetValue(DragLeaveCommandParameterProperty, value); }
        }

        public ICommand DragOverCommand
        {
            get { return (ICommand)GetValue(DragOverCommandProperty); }
            set { SetValue(DragOverCommandProperty, value); }
        }

        public object DragOverCommandParameter
        {
            get { return GetValue(DragOverCommandParameterProperty); }
            set { SetValue(DragOverCommandParameterProperty, value); }
        }

        public ICommand DropCommand
        {
            get { return (ICommand)GetValue(DropCommandProperty); }
            set { SetValue(DropCommandProperty, value); }
        }

        public object DropCommandParameter
        {
            get { return GetValue(DropCommandParameterProperty); }
            set { SetValue(DropCommandParameterProperty, value); }
        }

        /// <summary>
        /// With no command bound, Handled becomes false; otherwise it takes the boolean returned by
        /// the command extension. The assignment replaces any Handled value set by base or earlier
        /// handlers.
        /// </summary>
        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);
            if (e != null)
            {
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

        /// <summary>
        /// DragOver fires repeatedly while the pointer moves over the control, so the bound command
        /// and the data lookup run on every move.
        /// </summary>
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

        /// <summary>
        /// Unlike the other handlers, this one returns before touching Handled when no command is
        /// bound. It also discards the execution result, so Handled keeps whatever base or earlier
        /// handlers set.
        /// </summary>
        protected override void OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);
            if (e != null)
            {
                var cmd = PreviewDropCommand;
                if (cmd == null) return;

                cmd.ExecuteIfCanExecute(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), PreviewDropCommandParameter));
            }
        }

        protected override void OnDrop(DragEventArgs e)
        {
            // The time is read before base.OnDrop, so the throttle measures from when the event
            // arrived rather than after base handling.
            var rightNow = DateTime.Now;

            base.OnDrop(e);
            if (e != null)
            {
                // The comparison is strictly greater than two seconds. With a processed drop at
                // 10.0 s, drops at 11.5 s and 12.0 s are ignored without running the command or
                // changing Handled, while one at 12.1 s runs.
                if (rightNow.Subtract(_LastDrop) > TimeSpan.FromSeconds(2))
                {
                    e.Handled = DropCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(e.Source, GetDataObject(e.Data, "DRAG_AND_DROP_DATA"), DropCommandParameter)) ?? false;
                    // This is updated only for processed drops, so ignored drops do not extend the
                    // window. It is still set when no command is bound or the command reports
                    // false.
                    _LastDrop = rightNow;
                }
            }
        }

        /// <summary>
        /// Returns null when dataObject is null, has no data in that format, holds a type other
        /// than DragDropData, or GetData throws. Any exception is swallowed.
        /// </summary>
        private DragDropData GetDataObject(IDataObject? dataObject, string format)
        {
            DragDropData? res = null;
            try
            {
                res = dataObject?.GetData(format) as DragDropData;
            }
            catch
            {
            }
            return res;
        }
    }
}
