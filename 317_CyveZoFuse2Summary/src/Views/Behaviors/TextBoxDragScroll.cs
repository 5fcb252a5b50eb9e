/*
 * Attached property that, once set to true on a TextBox, handles the box's preview drag-over and
 * drop events. During a drag-over whose data yields an ItemsControl, it scrolls that control's
 * nearest ScrollViewer when the pointer is near the top or bottom edge and marks the event
 * handled. Every drop on the box is marked handled.
 */
using CyveZo.Fuse2.UICommon;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Summary.Views.Behaviors;

public static class TextBoxDragScroll
{
    public static readonly DependencyProperty ScrollEnabledProperty =
        DependencyProperty.RegisterAttached(
            "ScrollEnabled",
            typeof(bool),
            typeof(TextBoxDragScroll),
            new UIPropertyMetadata(ScrollEnabledChanged));

    public static bool GetScrollEnabled(TextBox textBox)
    {
        return (bool)textBox.GetValue(ScrollEnabledProperty);
    }

    public static void SetScrollEnabled(TextBox textBox, bool value)
    {
        textBox.SetValue(ScrollEnabledProperty, value);
    }

    /// <summary>
    /// Only a change to true subscribes the handlers; targets that are not TextBoxes and values
    /// that are not bools are ignored.
    /// </summary>
    private static void ScrollEnabledChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
    {
        if (depObj is not TextBox textBox)
            return;

        if (e.NewValue is not bool)
            return;

        if ((bool)e.NewValue)
        {
            textBox.PreviewDragOver += TextBox_PreviewDragOver;
            textBox.PreviewDrop += TextBox_PreviewDrop;
        }
    }

    /// <summary>
    /// Drags whose data holds no ItemsControl pass through unhandled and cause no scrolling.
    /// </summary>
    private static void TextBox_PreviewDragOver(object sender, DragEventArgs e)
    {
        if (e.Data.GetData(typeof(ItemsControl)) is ItemsControl container)
        {
            UpdateScrollViewer(container, e);
            e.Handled = true;
        }
    }

    private static void TextBox_PreviewDrop(object sender, DragEventArgs e)
    {
        e.Handled = true;
    }

    /// <summary>
    /// Uses the same scroll step as the drag behaviors: 40 units when the pointer is within 80
    /// units of an edge, skipped when the step would pass the end. At offset 50 near the top it
    /// scrolls to 10.
    /// </summary>
    private static void UpdateScrollViewer(ItemsControl itemsControlToUpdate, DragEventArgs e)
    {
        var scrollViewer = VisualTreeHelpers.FindAncestor<ScrollViewer>(itemsControlToUpdate);
        if (scrollViewer != null)
        {
            var mousePosOnScrollViewer = e.GetPosition(scrollViewer);
            var scrollViewerHeight = scrollViewer.ActualHeight;
            const int MARGIN_OF_MOUSE_TO_TRIGGER_SCROLL = 80;
            const int DISTANCE_TO_SCROLL = 40;

            if (mousePosOnScrollViewer.Y < MARGIN_OF_MOUSE_TO_TRIGGER_SCROLL)
            {
                if (scrollViewer.VerticalOffset - DISTANCE_TO_SCROLL >= 0)
                {
                    var targetOffset = scrollViewer.VerticalOffset - DISTANCE_TO_SCROLL;
                    scrollViewer.ScrollToVerticalOffset(targetOffset);
                }
            }
            else if (mousePosOnScrollViewer.Y > scrollViewerHeight - MARGIN_OF_MOUSE_TO_TRIGGER_SCROLL)
            {
                if (scrollViewer.VerticalOffset + DISTANCE_TO_SCROLL <= scrollViewer.ScrollableHeight)
                {
                    var targetOffset = scrollViewer.VerticalOffset + DISTANCE_TO_SCROLL;
                    scrollViewer.ScrollToVerticalOffset(targetOffset);
                }
            }
        }
    }
}
