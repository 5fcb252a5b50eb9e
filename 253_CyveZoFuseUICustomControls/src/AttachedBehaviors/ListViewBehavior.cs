/*
 * Adds two opt-in behaviours to a WPF ListView through attached bool properties. AutoScroll
 * scrolls the selected item into view after each selection change. ToggleSelection lets a click on
 * the already selected row clear the selection. Each change callback removes its handlers before
 * it may add them again, so repeated settings never stack duplicate subscriptions. ToggleSelection
 * keeps the item that was selected at mouse-down in the ListView's Tag until mouse-up, so it uses
 * that Tag for the duration of a click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CyveZo.Fuse.UI.CustomControls.AttachedBehaviors
{
    public static class ListViewBehavior
    {
        #region AutoScroll Attached Property
        public static readonly DependencyProperty AutoScrollProperty = DependencyProperty.RegisterAttached("AutoScroll", typeof(bool),
            typeof(ListViewBehavior), new UIPropertyMetadata(false, OnAutoScrollChanged));

        public static bool GetAutoScroll(ListView listBox)
        {
            if (listBox == null) 
            {
                return false;
            }
            return (bool)listBox.GetValue(AutoScrollProperty);
        }

        public static void SetAutoScroll(ListView listBox, bool value)
        {
            if (listBox != null)
            {
                listBox.SetValue(AutoScrollProperty, value);
            }
        }

        private static void OnAutoScrollChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ListView listView = source as ListView;
            if (listView != null && e.NewValue is bool)
            {
                // Unsubscribing first is harmless when nothing is attached, and it keeps the list
                // at no more than one subscription.
                listView.SelectionChanged -= OnSelectionChanged;

                if ((bool)e.NewValue)
                {
                    listView.SelectionChanged += OnSelectionChanged;
                }
            }
        }

        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView != null && listView.SelectedItem != null)
            {
                // The scroll is queued on the dispatcher so it runs after the selection change has
                // finished. The selection is checked again inside, because it may have been
                // cleared by the time the queued work runs.
                listView.Dispatcher.BeginInvoke((System.Action)(() =>
                                                                    {
                                                                        // Forces a layout pass so ScrollIntoView works
                                                                        // against item containers that match the current
                                                                        // items.
                                                                        listView.UpdateLayout();
                                                                        if (listView.SelectedItem != null)
                                                                            listView.ScrollIntoView(
                                                                                listView.SelectedItem);
                                                                    }));
            }
        }
        #endregion

        #region ToggleSelection Attached Property
        public static readonly DependencyProperty ToggleSelectionProperty = DependencyProperty.RegisterAttached("ToggleSelection", typeof(bool),
            typeof(ListViewBehavior), new UIPropertyMetadata(false, OnToggleSelectionChanged));

        public static bool GetToggleSelection(ListView listBox)
        {
            if (listBox == null) 
            {
                return false;
            }

            return (bool)listBox.GetValue(ToggleSelectionProperty);
        }

        public static void SetToggleSelection(ListView listBox, bool value)
        {
            if (listBox != null)
            {
                listBox.SetValue(ToggleSelectionProperty, value);
            }
        }

        private static void OnToggleSelectionChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ListView listView = source as ListView;

            if (listView != null && e.NewValue is bool)
            {
                listView.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
                listView.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;

                // Only single-selection lists get the click handlers. SelectionMode is read once,
                // here, so changing it later neither adds nor removes them.
                if (listView.SelectionMode == SelectionMode.Single && (bool)e.NewValue)
                {
                    listView.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                    listView.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
                }
            }
        }

        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView != null)
            {
                // The preview mouse-down event fires before the ListView selects the clicked row,
                // so Tag holds the selection as it was before this click.
                listView.Tag = listView.SelectedItem;
            }
        }

        private static void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListView listView = sender as ListView;
            // A null Tag means nothing was selected when the button went down, so there is nothing
            // to toggle off.
            if (listView != null && listView.Tag != null && e != null)
            {
                DependencyObject obj = e.OriginalSource as DependencyObject;
                // Walks up the visual tree from the clicked element to the nearest ListViewItem
                // and stops at the ListView itself. Clicks on empty space or on elements outside
                // any row therefore leave the selection alone.
                while (obj != null && obj != listView)
                {
                    ListViewItem item = obj as ListViewItem;

                    if (item != null)
                    {
                        // This is a reference comparison with the row's Content. If row A was
                        // selected and A is clicked again, the selection becomes null. If B is
                        // clicked instead, B stays selected.
                        if (listView.Tag == item.Content) 
                        {
                            listView.SelectedItem = null;
                        }
                        break;
                    }

                    obj = VisualTreeHelper.GetParent(obj);
                }

                // Clearing Tag means a later mouse-up with no matching mouse-down cannot clear the
                // selection.
                listView.Tag = null;
            }
        }
        #endregion
    }
}
