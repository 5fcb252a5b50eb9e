/*
 * Extends TreeView so the selected item can be bound in both directions and drag-and-drop events
 * are forwarded to bindable ICommands. When the user selects a node, OnSelectedItemChanged copies
 * it to ActualSelectedItem, finds the parent data object and runs SelectedItemChangedCommand. When
 * ActualSelectedItem is set from outside, the container holding that data is searched for,
 * expanding branches on the way, and selected. The _IsIgnoreSelectionChanged flag keeps the first
 * path from starting the second. The eight drag handlers each wrap the event source, the
 * DragDropData found under "DRAG_AND_DROP_DATA" and their bound parameter in a
 * DragDropCommandParameter and turn the command's result into e.Handled.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable.WPF
{
    public class BindableTreeView : System.Windows.Controls.TreeView
    {
        /// <summary>
        /// True only while OnSelectedItemChanged runs; it tells ActualSelectedItemChanged that the
        /// new ActualSelectedItem came from the tree itself, so no container search or reselection
        /// is needed.
        /// </summary>
        bool _IsIgnoreSelectionChanged = false;
        /// <summary>
        /// Time of the last drop that was passed to DropCommand; starting at MinValue makes the
        /// first drop always pass the two-second check in OnDrop.
        /// </summary>
        System.DateTime _LastDrop = System.DateTime.MinValue;
        /// <summary>
        /// The change callback is what turns a value written by a binding into a real selection in
        /// the tree; it fires only when the new value differs from the old one.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ActualSelectedItemProperty = System.Windows.DependencyProperty.Register("ActualSelectedItem", typeof(object), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null, OnActualSelectedItemChanged));
        /// <summary>
        /// Has no change callback: the control writes it after each selection, so setting it from
        /// outside does not move the selection.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ActualSelectedItemParentProperty = System.Windows.DependencyProperty.Register("ActualSelectedItemParent", typeof(object), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty SelectedItemChangedCommandProperty = System.Windows.DependencyProperty.Register("SelectedItemChangedCommand", typeof(System.Windows.Input.ICommand), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty SelectedItemChangedCommandParameterProperty = System.Windows.DependencyProperty.Register("SelectedItemChangedCommandParameter", typeof(object), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        /// <summary>
        /// Preview and non-preview commands come in pairs so a view model can react in the
        /// tunnelling phase, the bubbling phase, or both.
        /// </summary>
        public static readonly System.Windows.DependencyProperty PreviewDragEnterCommandProperty = System.Windows.DependencyProperty.Register("PreviewDragEnterCommand", typeof(System.Windows.Input.ICommand), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty PreviewDragEnterCommandParameterProperty = System.Windows.DependencyProperty.Register("PreviewDragEnterCommandParameter", typeof(object), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty PreviewDragLeaveCommandProperty = System.Windows.DependencyProperty.Register("PreviewDragLeaveCommand", typeof(System.Windows.Input.ICommand), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty PreviewDragLeaveCommandParameterProperty = System.Windows.DependencyProperty.Register("PreviewDragLeaveCommandParameter", typeof(object), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty PreviewDragOverCommandProperty = System.Windows.DependencyProperty.Register("PreviewDragOverCommand", typeof(System.Windows.Input.ICommand), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty PreviewDragOverCommandParameterProperty = System.Windows.DependencyProperty.Register("PreviewDragOverCommandParameter", typeof(object), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty PreviewDropCommandProperty = System.Windows.DependencyProperty.Register("PreviewDropCommand", typeof(System.Windows.Input.ICommand), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty PreviewDropCommandParameterProperty = System.Windows.DependencyProperty.Register("PreviewDropCommandParameter", typeof(object), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty DragEnterCommandProperty = System.Windows.DependencyProperty.Register("DragEnterCommand", typeof(System.Windows.Input.ICommand), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty DragEnterCommandParameterProperty = System.Windows.DependencyProperty.Register("DragEnterCommandParameter", typeof(object), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty DragLeaveCommandProperty = System.Windows.DependencyProperty.Register("DragLeaveCommand", typeof(System.Windows.Input.ICommand), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty DragLeaveCommandParameterProperty = System.Windows.DependencyProperty.Register("DragLeaveCommandParameter", typeof(object), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty DragOverCommandProperty = System.Windows.DependencyProperty.Register("DragOverCommand", typeof(System.Windows.Input.ICommand), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty DragOverCommandParameterProperty = System.Windows.DependencyProperty.Register("DragOverCommandParameter", typeof(object), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty DropCommandProperty = System.Windows.DependencyProperty.Register("DropCommand", typeof(System.Windows.Input.ICommand), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty DropCommandParameterProperty = System.Windows.DependencyProperty.Register("DropCommandParameter", typeof(object), typeof(BindableTreeView), new System.Windows.PropertyMetadata(null));

        public object ActualSelectedItem
        {
            get
            {
                return base.GetValue(BindableTreeView.ActualSelectedItemProperty) as object;
            }
            set
            {
                base.SetValue(BindableTreeView.ActualSelectedItemProperty, value);
            }
        }

        /// <summary>
        /// Routes the static dependency-property callback to the instance that changed, passing
        /// only the new value.
        /// </summary>
        private static void OnActualSelectedItemChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            (sender as BindableTreeView).ActualSelectedItemChanged(e.NewValue);
        }

        public object ActualSelectedItemParent
        {
            get
            {
                return base.GetValue(BindableTreeView.ActualSelectedItemParentProperty) as object;
            }
            set
            {
                base.SetValue(BindableTreeView.ActualSelectedItemParentProperty, value);
            }
        }

        public System.Windows.Input.ICommand SelectedItemChangedCommand
        {
            get
            {
                return base.GetValue(BindableTreeView.SelectedItemChangedCommandProperty) as System.Windows.Input.ICommand;
            }
            set
            {
                base.SetValue(BindableTreeView.SelectedItemChangedCommandProperty, value);
            }
        }

        public object SelectedItemChangedCommandParameter
        {
            get
            {
                return base.GetValue(BindableTreeView.SelectedItemChangedCommandParameterProperty);
            }
            set
            {
                base.SetValue(BindableTreeView.SelectedItemChangedCommandParameterProperty, value);
            }
        }

        public System.Windows.Input.ICommand PreviewDragEnterCommand
        {
            get
            {
                return base.GetValue(BindableTreeView.PreviewDragEnterCommandProperty) as System.Windows.Input.ICommand;
            }
            set
            {
                base.SetValue(BindableTreeView.PreviewDragEnterCommandProperty, value);
            }
        }

        public object PreviewDragEnterCommandParameter
        {
            get
            {
                return base.GetValue(BindableTreeView.PreviewDragEnterCommandParameterProperty);
            }
            set
            {
                base.SetValue(BindableTreeView.PreviewDragEnterCommandParameterProperty, value);
            }
        }

        public System.Windows.Input.ICommand PreviewDragLeaveCommand
        {
            get
            {
                return base.GetValue(BindableTreeView.PreviewDragLeaveCommandProperty) as System.Windows.Input.ICommand;
            }
            set
            {
                base.SetValue(BindableTreeView.PreviewDragLeaveCommandProperty, value);
            }
        }

        public object PreviewDragLeaveCommandParameter
        {
            get
            {
                return base.GetValue(BindableTreeView.PreviewDragLeaveCommandParameterProperty);
            }
            set
            {
                base.SetValue(BindableTreeView.PreviewDragLeaveCommandParameterProperty, value);
            }
        }

        public System.Windows.Input.ICommand PreviewDragOverCommand
        {
            get
            {
                return base.GetValue(BindableTreeView.PreviewDragOverCommandProperty) as System.Windows.Input.ICommand;
            }
            set
            {
                base.SetValue(BindableTreeView.PreviewDragOverCommandProperty, value);
            }
        }

        public object PreviewDragOverCommandParameter
        {
            get
            {
                return base.GetValue(BindableTreeView.PreviewDragOverCommandParameterProperty);
            }
            set
            {
                base.SetValue(BindableTreeView.PreviewDragOverCommandParameterProperty, value);
            }
        }

        public System.Windows.Input.ICommand PreviewDropCommand
        {
            get
            {
                return base.GetValue(BindableTreeView.PreviewDropCommandProperty) as System.Windows.Input.ICommand;
            }
            set
            {
                base.SetValue(BindableTreeView.PreviewDropCommandProperty, value);
            }
        }

        public object PreviewDropCommandParameter
        {
            get
            {
                return base.GetValue(BindableTreeView.PreviewDropCommandParameterProperty);
            }
            set
            {
                base.SetValue(BindableTreeView.PreviewDropCommandParameterProperty, value);
            }
        }

        public System.Windows.Input.ICommand DragEnterCommand
        {
            get
            {
                return base.GetValue(BindableTreeView.DragEnterCommandProperty) as System.Windows.Input.ICommand;
            }
            set
            {
                base.SetValue(BindableTreeView.DragEnterCommandProperty, value);
            }
        }

        public object DragEnterCommandParameter
        {
            get
            {
                return base.GetValue(BindableTreeView.DragEnterCommandParameterProperty);
            }
            set
            {
                base.SetValue(BindableTreeView.DragEnterCommandParameterProperty, value);
            }
        }

        public System.Windows.Input.ICommand DragLeaveCommand
        {
            get
            {
                return base.GetValue(BindableTreeView.DragLeaveCommandProperty) as System.Windows.Input.ICommand;
            }
            set
            {
                base.SetValue(BindableTreeView.DragLeaveCommandProperty, value);
            }
        }

        public object DragLeaveCommandParameter
        {
            get
            {
                return base.GetValue(BindableTreeView.DragLeaveCommandParameterProperty);
            }
            set
            {
                base.SetValue(BindableTreeView.DragLeaveCommandParameterProperty, value);
            }
        }

        public System.Windows.Input.ICommand DragOverCommand
        {
            get
            {
                return base.GetValue(BindableTreeView.DragOverCommandProperty) as System.Windows.Input.ICommand;
            }
            set
            {
                base.SetValue(BindableTreeView.DragOverCommandProperty, value);
            }
        }

        public object DragOverCommandParameter
        {
            get
            {
                return base.GetValue(BindableTreeView.DragOverCommandParameterProperty);
            }
            set
            {
                base.SetValue(BindableTreeView.DragOverCommandParameterProperty, value);
            }
        }

        public System.Windows.Input.ICommand DropCommand
        {
            get
            {
                return base.GetValue(BindableTreeView.DropCommandProperty) as System.Windows.Input.ICommand;
            }
            set
            {
                base.SetValue(BindableTreeView.DropCommandProperty, value);
            }
        }

        public object DropCommandParameter
        {
            get
            {
                return base.GetValue(BindableTreeView.DropCommandParameterProperty);
            }
            set
            {
                base.SetValue(BindableTreeView.DropCommandParameterProperty, value);
            }
        }

        static BindableTreeView()
        {
            // Makes WPF look up a default style keyed by BindableTreeView instead of the TreeView
            // one.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableTreeView), new System.Windows.FrameworkPropertyMetadata(typeof(BindableTreeView)));
        }

        /// <summary>
        /// Runs after every selection change inside the tree. Setting the flag first matters: the
        /// ActualSelectedItem write below fires its change callback, and without the flag that
        /// callback would search the tree and reselect the item that is already selected.
        /// </summary>
        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            this._IsIgnoreSelectionChanged = true;
            base.OnSelectedItemChanged(e);
            // Keeps the bindable property equal to TreeView.SelectedItem, which itself cannot be
            // set from a binding.
            this.ActualSelectedItem = base.SelectedItem;
            // The search from the root finds the container of the new selection, then the walk up
            // finds the TreeViewItem or the TreeView holding it. For a top-level item the parent
            // is the TreeView, so its own DataContext is reported, not null. When no container is
            // found, the null-conditional gives null.
            this.ActualSelectedItemParent = (this.GetSelectedTreeViewItemParent(this.GetTreeViewItem(this, base.SelectedItem)) as FrameworkElement)?.DataContext;
            System.Windows.Input.ICommand p = this.SelectedItemChangedCommand;
            if (p == null)
            {
            }
            else
            {
                // Runs after both properties are updated, so the command can read the new
                // selection and its parent.
                p.ExecuteIfCanExecute(this.SelectedItemChangedCommandParameter);
            }
            // Cleared only after the command has run, so any ActualSelectedItem write made inside
            // the command is treated as internal as well.
            this._IsIgnoreSelectionChanged = false;
        }

        /// <summary>
        /// Each drag handler follows the same pattern: the base class first, then the bound command
        /// with a DragDropCommandParameter. A null DragEventArgs skips the command.
        /// </summary>
        protected override void OnPreviewDragEnter(System.Windows.DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);
            if (e != null)
            {
                System.Windows.DragEventArgs i = e;

                // Handled becomes the bool returned by ExecuteIfCanExecuteIsExecuted, or false
                // when no command is bound. Because it is assigned on every call, a false result
                // also replaces any Handled value set before this point.
                i.Handled = (this.PreviewDragEnterCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                    ((RoutedEventArgs) e).Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                    this.PreviewDragEnterCommandParameter)) ?? false);
            }
        }

        protected override void OnDragEnter(System.Windows.DragEventArgs e)
        {
            base.OnDragEnter(e);
            if (e != null)
            {
                System.Windows.DragEventArgs i = e;
                i.Handled = (this.DragEnterCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                                 ((RoutedEventArgs) e).Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                                 this.DragEnterCommandParameter)) ?? false);
            }
        }

        protected override void OnPreviewDragLeave(System.Windows.DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);
            if (e != null)
            {
                System.Windows.DragEventArgs i = e;
                i.Handled = (this.PreviewDragLeaveCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                                 ((RoutedEventArgs) e).Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                                 this.PreviewDragLeaveCommandParameter)) ?? false);
            }
        }

        protected override void OnDragLeave(System.Windows.DragEventArgs e)
        {
            base.OnDragLeave(e);
            if (e != null)
            {
                System.Windows.DragEventArgs i = e;
                i.Handled = (this.DragLeaveCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                                 ((RoutedEventArgs) e).Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                                 this.DragLeaveCommandParameter)) ?? false);
            }
        }

        protected override void OnPreviewDragOver(System.Windows.DragEventArgs e)
        {
            base.OnPreviewDragOver(e);
            if (e != null)
            {
                System.Windows.DragEventArgs i = e;
                i.Handled = (this.PreviewDragOverCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                                 ((RoutedEventArgs) e).Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                                 this.PreviewDragOverCommandParameter)) ?? false);
            }
        }

        protected override void OnDragOver(System.Windows.DragEventArgs e)
        {
            base.OnDragOver(e);
            if (e != null)
            {
                System.Windows.DragEventArgs i = e;
                i.Handled = (this.DragOverCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                                 ((RoutedEventArgs) e).Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                                 this.DragOverCommandParameter)) ?? false);
            }
        }

        protected override void OnPreviewDrop(System.Windows.DragEventArgs e)
        {
            base.OnPreviewDrop(e);
            if (e != null)
            {
                System.Windows.DragEventArgs i = e;
                i.Handled = (this.PreviewDropCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                                 ((RoutedEventArgs) e).Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                                 this.PreviewDropCommandParameter)) ?? false);
            }
        }

        /// <summary>
        /// The timestamp is taken before base.OnDrop, so time spent in base handling does not count
        /// toward the two-second window.
        /// </summary>
        protected override void OnDrop(System.Windows.DragEventArgs e)
        {
            System.DateTime now = System.DateTime.Now;
            base.OnDrop(e);
            // A drop counts only if more than two seconds have passed since the last one that was
            // passed on. Example: a drop at 10.0 s is accepted; one at 11.5 s gives 1.5 s, which
            // is not greater than 2, so it is ignored and Handled is left as is; one at 12.5 s
            // gives 2.5 s and is accepted. A gap of exactly 2 s is ignored.
            if (e != null && now.Subtract(_LastDrop) > System.TimeSpan.FromSeconds(2))
            {
                System.Windows.DragEventArgs i = e;
                i.Handled = (this.DropCommand?.ExecuteIfCanExecuteIsExecuted(new DragDropCommandParameter(
                                 ((RoutedEventArgs) e).Source, this.GetDataObject(e.Data, "DRAG_AND_DROP_DATA"),
                                 this.DropCommandParameter)) ?? false);
                // Updated whenever the block runs, even when no DropCommand is bound, so the
                // window always counts from the last accepted drop.
                _LastDrop = now;
            }
        }

        /// <summary>
        /// Handles values coming from outside the tree, such as a view model that sets the bound
        /// property.
        /// </summary>
        private void ActualSelectedItemChanged(object item)
        {
            if (!_IsIgnoreSelectionChanged)
            {
                // Searches from the TreeView itself, which expands branches as it goes. If the
                // item equals the TreeView's own DataContext (for example null while no
                // DataContext is set), the root matches at once and the cast gives null, so
                // nothing is selected. An item that is not in the tree also leaves the selection
                // as it was.
                System.Windows.Controls.TreeViewItem treeViewItem = this.GetTreeViewItem(this, item);
                if (treeViewItem != null)
                {
                    // Selecting the container raises the tree's selection change and so reaches
                    // OnSelectedItemChanged, which refreshes the parent again under the ignore
                    // flag; the parent is also set here directly.
                    treeViewItem.SetValue(System.Windows.Controls.TreeViewItem.IsSelectedProperty, true);
                    this.ActualSelectedItemParent = (this.GetSelectedTreeViewItemParent(treeViewItem) as FrameworkElement)
                        ?.DataContext;
                }
            }
        }

        /// <summary>
        /// Returns the nearest ancestor that is either a TreeViewItem or the TreeView, or null for
        /// a null item.
        /// </summary>
        private System.Windows.Controls.ItemsControl GetSelectedTreeViewItemParent(TreeViewItem item)
        {
            System.Windows.Controls.ItemsControl itemsControl = (System.Windows.Controls.ItemsControl)null;
            if (item != null)
            {
                DependencyObject parent = VisualTreeHelper.GetParent((DependencyObject)item);
                // Walks up the visual tree and skips the template elements (panels, presenters,
                // borders) between a container and the ItemsControl that generated it.
                for (;
                     !(parent is System.Windows.Controls.TreeViewItem) && !(parent is System.Windows.Controls.TreeView);
                     parent = VisualTreeHelper.GetParent(parent))
                {
                }

                // The loop stops only on a TreeViewItem or a TreeView, and both derive from
                // ItemsControl, so this cast never yields null for a non-null item.
                itemsControl = parent as System.Windows.Controls.ItemsControl;
            }

            return itemsControl;
        }

        /// <summary>
        /// Depth-first search by reference equality of DataContext. Every TreeViewItem it passes is
        /// expanded so its containers get generated, and a branch that was closed is collapsed again
        /// when it does not hold the item.
        /// </summary>
        private System.Windows.Controls.TreeViewItem GetTreeViewItem(System.Windows.Controls.ItemsControl container, object item)
        {
            // Example: roots A (collapsed) and B, where B's child C holds the item. A is expanded
            // and its children are searched with no match, so the loop collapses A again. B is
            // expanded, C matches and is returned, and B stays expanded, so C's path is left open.
            if (container != null)
            {
                // Compares by reference, so an equal but distinct object does not match. A match
                // on the TreeView itself gives null because the TreeView is not a TreeViewItem.
                if (((FrameworkElement)container).DataContext == item)
                {
                    return container as System.Windows.Controls.TreeViewItem;
                }
                System.Windows.Controls.TreeViewItem treeViewItem1 = container as System.Windows.Controls.TreeViewItem;
                // Child containers of a collapsed TreeViewItem may not have been generated, so the
                // item is expanded to make them exist. The caller's loop restores the collapsed
                // state if the branch does not hold the item.
                if (treeViewItem1 != null && !treeViewItem1.IsExpanded)
                {
                    container.SetValue(System.Windows.Controls.TreeViewItem.IsExpandedProperty, true);
                }
                ((FrameworkElement) container).ApplyTemplate();
                
                // Prefers the template part named "ItemsHost". Failing that, a visual search is
                // tried, then a forced layout pass and a second search, because a freshly expanded
                // item may not yet have built its visual tree.
                System.Windows.Controls.ItemsPresenter itemsPresenter =
                    (System.Windows.Controls.ItemsPresenter)container.Template.FindName("ItemsHost", (FrameworkElement)container);
                if (itemsPresenter != null)
                {
                    ((FrameworkElement)itemsPresenter).ApplyTemplate();
                }
                else
                {
                    itemsPresenter = FindVisualChild<System.Windows.Controls.ItemsPresenter>((Visual)container);
                    if (itemsPresenter == null)
                    {
                        ((UIElement)container).UpdateLayout();
                        itemsPresenter = FindVisualChild<System.Windows.Controls.ItemsPresenter>((Visual)container);
                    }
                }
                // The panel is taken as the first visual child of the ItemsPresenter, which is
                // where the presenter places its items panel.
                System.Windows.Controls.Panel child = (System.Windows.Controls.Panel)VisualTreeHelper.GetChild((DependencyObject)itemsPresenter, 0);
                UIElementCollection children = child.Children;
                System.Windows.Controls.VirtualizingStackPanel virtualizingStackPanel =
                    child as System.Windows.Controls.VirtualizingStackPanel;
                // Items is an ItemCollection, which derives from CollectionView, so its Count is
                // the number of data items whether or not their containers exist yet.
                int count = ((System.Windows.Data.CollectionView)container.Items).Count;
                for (int index = 0; index < count; ++index)
                {
                    System.Windows.Controls.TreeViewItem treeViewItem2;
                    // With a VirtualizingStackPanel, a container exists only for items scrolled
                    // into view, so the non-public BringIndexIntoView is invoked through
                    // reflection to realize index before its container is asked for. If the method
                    // is not found, the call is skipped and the container may be null.
                    if (virtualizingStackPanel != null)
                    {
                        MethodInfo method = typeof(System.Windows.Controls.VirtualizingStackPanel).GetMethod("BringIndexIntoView",
                            BindingFlags.Instance | BindingFlags.NonPublic);
                        method?.Invoke(virtualizingStackPanel, new object[]{index});
                        treeViewItem2 = (System.Windows.Controls.TreeViewItem)container
                            .ItemContainerGenerator.ContainerFromIndex(index);
                    }
                    else
                    {
                        treeViewItem2 = (System.Windows.Controls.TreeViewItem)container.ItemContainerGenerator.ContainerFromIndex(index);
                        // A non-virtualizing panel has already generated every container, so the
                        // container is fetched first and only scrolled into view.
                        treeViewItem2.BringIntoView();
                    }
                    if (treeViewItem2 != null)
                    {
                        // Read before the recursive call because that call expands the item; the
                        // saved value lets an unrelated branch be collapsed back to how the user
                        // left it.
                        bool wasExpanded = treeViewItem2.IsExpanded;
                        System.Windows.Controls.TreeViewItem treeViewItem3 = this.GetTreeViewItem(treeViewItem2, item);
                        if (treeViewItem3 != null)
                        {
                            return treeViewItem3;
                        }
                        if (!wasExpanded)
                        {
                            treeViewItem2.IsExpanded = false;
                        }
                    }
                }
            }

            return (System.Windows.Controls.TreeViewItem) null;
        }

        /// <summary>
        /// Depth-first and pre-order: each child is tested before its descendants, and the first
        /// match is returned. The result is null when nothing matches.
        /// </summary>
        private T FindVisualChild<T>(System.Windows.Media.Visual visual) where T : System.Windows.Media.Visual
        {
            for (int childrenCount = 0; VisualTreeHelper.GetChildrenCount(visual) > childrenCount; ++childrenCount)
            {
                System.Windows.Media.Visual child = (System.Windows.Media.Visual)VisualTreeHelper.GetChild((DependencyObject)visual, childrenCount);
                if (child != null)
                {
                    T obj = child as T;
                    if ((object) obj != null)
                    {
                        return obj;
                    }
                    T visualChild = this.FindVisualChild<T>(child);
                    if ((object) visualChild != null)
                    {
                        return visualChild;
                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// Returns the drag payload only when the data is present under the given format and is a
        /// DragDropData. Any other payload, or a null IDataObject, gives null.
        /// </summary>
        private DragDropData GetDataObject(IDataObject dataObject, string format)
        {
            DragDropData dataObject1 = (DragDropData)null;
            try
            {
                // GetData can throw for formats whose data cannot be retrieved; the catch turns
                // such a failure into a null payload instead of letting the drag event fail.
                dataObject1 = (dataObject?.GetData(format)) as DragDropData;
            }
            catch
            {
                // skip on non-DragDropData
            }
            return dataObject1;
        }
    }
}
