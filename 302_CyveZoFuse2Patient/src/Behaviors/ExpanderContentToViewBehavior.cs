/*
 * Scrolls an Expander and its enclosing list items to the top of their ScrollViewers whenever it
 * opens or closes, then returns the mouse pointer to the header point that was pressed. While
 * loaded it listens to its own toggles and to header presses, which record the pointer position
 * relative to the expander in _MousePos. A toggle queues BringIntoView at ContextIdle; that
 * scrolls the enclosing ListBoxItems, then queues a Render-priority step that scrolls the expander
 * and restores the pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Xaml.Behaviors;
using CyveZo.Fuse2.UICommon;
using System.Windows.Controls.Primitives;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;

namespace CyveZo.Fuse2.Patient.Behaviors
{
    public class ExpanderContentToViewBehavior : Behavior<Expander>
    {
        #region NativeMethods

        private static class NativeMethods
        {
            [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
            [DllImport("User32.dll", EntryPoint = "SetCursorPos")]
            public static extern bool SetCursorPos(
                int x,
                int y);
        }

        #endregion

        #region Fields

        private Point _MousePos;

        /// <summary>
        /// Cleared once the pointer is restored, so a toggle made by keyboard or binding, with no
        /// header press, leaves the pointer where it is.
        /// </summary>
        private bool _HasMousePos;

        #endregion

        #region Methods

        /// <summary>
        /// SetCursorPos takes screen coordinates in device pixels, as PointToScreen returns; the
        /// casts truncate, so (412.8, 96.5) moves the pointer to (412, 96).
        /// </summary>
        internal static void SetCursor(Point point) =>
            NativeMethods.SetCursorPos((int)point.X, (int)point.Y);

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Loaded += OnLoaded;
            AssociatedObject.Unloaded += OnUnloaded;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnLoaded;
            AssociatedObject.Unloaded -= OnUnloaded;

            base.OnDetaching();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Expanded += OnExpanded;
            AssociatedObject.Collapsed += OnExpanded;

            // Only a header that is itself a FrameworkElement is tracked; with a plain string
            // header no click position is stored and the pointer is left where it is.
            FrameworkElement? button = AssociatedObject.Header as FrameworkElement;
            if (button is not null)
            {
                button.PreviewMouseLeftButtonDown += OnHeaderPreviewMouseLeftButtonDown;
            }

            // Handlers are attached first, so if the expander was open this collapse raises
            // Collapsed and queues a scroll; every load starts closed.
            AssociatedObject.IsExpanded = false;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Expanded -= OnExpanded;
            AssociatedObject.Collapsed -= OnExpanded;

            FrameworkElement? button = AssociatedObject.Header as FrameworkElement;
            if (button is not null)
            {
                button.PreviewMouseLeftButtonDown -= OnHeaderPreviewMouseLeftButtonDown;
            }

            AssociatedObject.IsExpanded = false;
        }

        private void OnHeaderPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _MousePos = Mouse.GetPosition(AssociatedObject);
            _HasMousePos = true;
        }

        private void OnExpanded(object? sender, RoutedEventArgs e)
        {
            // Expanded and Collapsed bubble, so a nested expander's toggle reaches this handler
            // too; only the associated expander's own toggle passes.
            if (!ReferenceEquals(e.OriginalSource, AssociatedObject))
            {
                return;
            }
            // ContextIdle runs after pending layout and rendering, so the new content size is
            // known before scrolling.
            AssociatedObject.Dispatcher.BeginInvoke(() =>
            {
                BringIntoView();

            }, DispatcherPriority.ContextIdle);
        }

        internal static void ScrollControlToView(FrameworkElement? item)
        {
            if (item is not null)
            {
                // Ensure the UI is updated
                item.UpdateLayout();

                // Find the ScrollViewer containing the item
                var scrollViewer = item.FindAncestor<ScrollViewer>();

                if (scrollViewer is not null)
                {
                    // Get the item position relative to the ScrollViewer
                    Point groupBoxPosition = item.TranslatePoint(new Point(0, 0), scrollViewer);

                    // Check if the item is not at the top of the ScrollViewer
                    if (Math.Abs(groupBoxPosition.Y) > 0.01)
                    {
                        // Calculate the new vertical offset
                        double newVerticalOffset = scrollViewer.VerticalOffset + groupBoxPosition.Y;

                        // Scroll the ScrollViewer
                        scrollViewer.ScrollToVerticalOffset(newVerticalOffset);

                        // Ensure the UI is updated after scrolling
                        scrollViewer.UpdateLayout();
                    }
                }
            }
        }

        private void BringIntoView()
        {
            AssociatedObject.UpdateLayout();

            ListBoxItem? parentListBoxItem = AssociatedObject.FindAncestor<ListBoxItem>();
            while (parentListBoxItem is not null)
            {
                ScrollControlToView(parentListBoxItem);
                parentListBoxItem = parentListBoxItem.FindAncestor<ListBoxItem>();
            }

            // Queued at Render priority, behind the list items' scrolling; PointToScreen then maps
            // the stored press point to where the header now is, so the pointer stays over it.
            AssociatedObject.Dispatcher.BeginInvoke(() =>
            {
                ScrollControlToView(AssociatedObject);
                if (_HasMousePos)
                {
                    SetCursor(AssociatedObject.PointToScreen(_MousePos));
                    _HasMousePos = false;
                }

            }, DispatcherPriority.Render);
        }

        #endregion
    }
}

#nullable restore
