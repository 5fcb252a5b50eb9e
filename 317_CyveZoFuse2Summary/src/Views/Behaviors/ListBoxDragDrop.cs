/*
 * Lets the items of a ListBox be reordered by dragging, but only between ListBoxes whose Tag
 * values match. On attach the behavior adds drop and mouse handlers to the list box's item
 * container style, creating one if needed, and strips them again on detach. A left press on an
 * item, when IsContentDraggable is true and the press is not on a button, packages the item's
 * DataContext, its type name and the source ListBox, then starts a move drag. Drag-over resolves
 * that data, refuses it when the Tags differ, and moves the item within ItemsSource as the pointer
 * crosses a target's midpoint. A drop records the target item's DataContext in DroppedItem.
 */
using Microsoft.Xaml.Behaviors;
using CyveZo.Fuse2.Summary.Support;
using CyveZo.Fuse2.Summary.ViewModels;
using CyveZo.Fuse2.UICommon;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace CyveZo.Fuse2.Summary.Views.Behaviors;

public class ListBoxDragDrop : Behavior<ListBox>
{
    /// <summary>
    /// Cursor built at press time from the pressed item; GiveFeedback shows it while the effect is
    /// Move.
    /// </summary>
    private Cursor _CustomCursor;
    private ListBox _SourceListBox;
    /// <summary>
    /// The style that holds the handlers: the list box's own style, a new ListBoxItem style, or,
    /// after detaching from a sealed style, an unsealed copy.
    /// </summary>
    private Style _ItemContainerStyle;

    /// <summary>
    /// Read only when a press would start a drag. The setters are added on attach whatever its
    /// value, so the hover cursor and drag-over handling stay active when it is false.
    /// </summary>
    public static readonly DependencyProperty IsContentDraggableProperty =
        DependencyProperty.Register(
            nameof(IsContentDraggable),
            typeof(bool),
            typeof(ListBoxDragDrop),
            new PropertyMetadata(false));

    public bool IsContentDraggable
    {
        get => (bool)GetValue(IsContentDraggableProperty);
        set => SetValue(IsContentDraggableProperty, value);
    }

    /// <summary>
    /// Set on each accepted drop to the DataContext of the item under the pointer, which need not
    /// be the dragged item.
    /// </summary>
    public static readonly DependencyProperty DroppedItemProperty =
        DependencyProperty.Register(
            nameof(DroppedItem),
            typeof(object),
            typeof(ListBoxDragDrop),
            new PropertyMetadata(null));

    public object DroppedItem
    {
        get => GetValue(DroppedItemProperty);
        set => SetValue(DroppedItemProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        var listBox = AssociatedObject;
        if (listBox != null)
        {
            // Setters are added to this style object itself, so they join whatever the list box's
            // existing style already holds.
            _ItemContainerStyle = listBox.ItemContainerStyle;

            // A new style is created when the ListBox has none, and it is assigned to the ListBox
            // once its setters are added.
            _ItemContainerStyle ??= new Style(typeof(ListBoxItem));

            if (_ItemContainerStyle != null)
            {
                AddStyleSetters();
                listBox.ItemContainerStyle = _ItemContainerStyle;
            }
        }
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        var listBox = AssociatedObject;
        if (listBox != null)
        {
            // Remove the style setup during OnAttached.
            RemoveStyleSetters();
        }

        //make sure cursor returns to normal state
        Mouse.SetCursor(Cursors.Arrow);
    }

    /// <summary>
    /// Returns without starting a drag when dragging is off or the hit point lies inside a
    /// ButtonBase, so buttons inside items still take clicks.
    /// </summary>
    private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var dragSource = sender as ListBoxItem;
        if (dragSource == null || !IsContentDraggable)
            return;

        var dragTarget = sender as ListBoxItem;
        var mousePos = e.GetPosition(sender as UIElement);
        var hitTestResult = VisualTreeHelper.HitTest(dragTarget, mousePos);
        if (hitTestResult != null)
        {
            var clickedButton = VisualTreeHelpers.FindAncestor<ButtonBase>(hitTestResult.VisualHit);

            //if clicked button, then do not start drag&drop.
            if (clickedButton != null)
                return;
        }

        var data = new DataObject();
        // The type name is stored as a string under the String format, and the item under its own
        // type name; drag-over resolves that name with Type.GetType to fetch the item back.
        data.SetData(dragTarget.DataContext.GetType().FullName);
        data.SetData(dragTarget.DataContext);

        //store reference to the listbox from which the drag came
        var parentListBox = VisualTreeHelpers.FindAncestor<ListBox>(dragTarget);
        // The source ListBox travels with the data so drag-over can compare its Tag with the
        // target's. With no ancestor ListBox none is stored, and the source Tag then reads as
        // null.
        if (parentListBox != null)
        {
            data.SetData(parentListBox);
        }

        // Define the custom cursor
        var mousePosition = e.GetPosition(dragTarget);
        _CustomCursor = CursorHelper.CreateCursor(dragTarget, mousePosition);

        // DoDragDrop runs the drag loop and returns when the drag ends.
        DragDrop.DoDragDrop(dragTarget, data, DragDropEffects.Move);
    }

    /// <summary>
    /// Shows a move cursor over an item and the arrow over any button inside it, matching where a
    /// press would or would not start a drag; this runs whatever IsContentDraggable is.
    /// </summary>
    private void ListBoxItem_PreviewMouseMoveEvent(object sender, MouseEventArgs e)
    {
        var dragTarget = sender as ListBoxItem;
        var mousePos = e.GetPosition(dragTarget);
        var hitTestResult = VisualTreeHelper.HitTest(dragTarget, mousePos);
        if (hitTestResult != null)
        {
            var clickedButton = VisualTreeHelpers.FindAncestor<ButtonBase>(hitTestResult.VisualHit);
            if (clickedButton != null)
            {
                Mouse.SetCursor(Cursors.Arrow);
            }
            else
            {
                Mouse.SetCursor(Cursors.SizeAll);
            }
        }
    }

    /// <summary>
    /// Drag-over sets Effects to None for refused drags, and this early return keeps such drags
    /// from changing DroppedItem.
    /// </summary>
    private void ListBoxItem_DropEvent(object sender, DragEventArgs e)
    {
        // Do not allow dropping items that are given no effect (e.g. dropping non allowed in SubTimeLogging listbox)
        if (e.Effects == DragDropEffects.None)
            return;

        var dragTarget = sender as ListBoxItem;
        if (dragTarget != null)
        {
            DroppedItem = dragTarget.DataContext;
        }
    }

    /// <summary>
    /// Refuses the drag when the type name is missing or cannot be resolved. Type.GetType with a
    /// full name but no assembly finds only types in the calling assembly or the core library, and
    /// returns null for others.
    /// </summary>
    private void ListBoxItem_DragOverEvent(object sender, DragEventArgs e)
    {
        var dragTarget = sender as ListBoxItem;
        var container = VisualTreeHelpers.FindAncestor<ListBox>(dragTarget);
        var typeName = e.Data.GetData(typeof(string)) as string;
        var dataType = typeName != null ? Type.GetType(typeName) : null;
        if (dataType == null)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
            return;
        }
        var data = e.Data.GetData(dataType);
        // Both Tags are typed object, so the test below compares references. A drag with no source
        // ListBox has a null Tag and matches only a target whose Tag is null.
        var dragData = e.Data.GetData(typeof(ListBox)) as ListBox;

        // If the the ListBox Tag the same for both source ListBox and target ListBox
        // allow drap and dop only if the Tag is the same. (Ex: Key Features in Patient report).
        // If the Tag is notthe same do not drag and drop.
        if (dragData?.Tag != container.Tag)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
            return;
        }

        var itemsSource = container.ItemsSource as IList;
        var dragTargetListBoxItem = sender as ListBoxItem;
        var indexOfData = itemsSource.IndexOf(data);
        var indexOfThis = container.ItemContainerGenerator.IndexFromContainer(dragTargetListBoxItem);
        var mousePosOnDragTarget = e.GetPosition(dragTargetListBoxItem);
        var targetContentPresenterHeight = ((FrameworkElement)dragTargetListBoxItem).ActualHeight;
        var isMouseInTopHalfOfElement = IsMouseInTopHalfOfElement(mousePosOnDragTarget, targetContentPresenterHeight);

        // Same reorder as the items-control behavior. With [A,B,C,D], dragging B (1) into the
        // bottom half of D (3) inserts at 4, giving [A,B,C,D,B], then removes index 1, giving
        // [A,C,D,B]; the near half of a target changes nothing.
        if (indexOfData != -1 && indexOfData != indexOfThis)
        {
            if (indexOfData < indexOfThis)
            {
                if (!isMouseInTopHalfOfElement)
                {
                    itemsSource.Insert(indexOfThis + 1, data);
                    itemsSource.RemoveAt(indexOfData);
                }
            }
            else
            {
                if (isMouseInTopHalfOfElement)
                {
                    // Upward moves insert before the old copy and shift it one place. Dragging C
                    // (2) into the top half of A (0) gives [C,A,B,C,D], then removing index 3
                    // gives [C,A,B,D].
                    var removeIndex = indexOfData + 1;
                    if (itemsSource.Count + 1 > removeIndex)
                    {
                        itemsSource.Insert(indexOfThis, data);
                        itemsSource.RemoveAt(removeIndex);
                    }
                }
            }

            // Scrolling runs only when the dragged item is in this list and is not over its own
            // container.
            UpdateScrollViewer(container, e);
        }
    }

    /// <summary>
    /// The comparison is strict: for a height of 20, Y 9.9 is the top half and Y 10 is the bottom
    /// half.
    /// </summary>
    private bool IsMouseInTopHalfOfElement(Point mousePosOnDragTarget, double targetContentPresenterHeight)
    {
        if (mousePosOnDragTarget.Y < targetContentPresenterHeight / 2)
        {
            //drag from bottom to top
            return true;
        }

        //drag from top to bottom
        return false;
    }

    /// <summary>
    /// Handling the event replaces the default feedback. The custom cursor replaces the default
    /// ones only while the effect is Move and a cursor was built.
    /// </summary>
    private void ListBoxItem_GiveFeedback(object sender, GiveFeedbackEventArgs e)
    {
        var dragTarget = sender as ListBoxItem;
        var section = dragTarget.DataContext as ReportSectionViewModel;

        if (e.Effects == DragDropEffects.Move)
        {
            if (_CustomCursor != null)
            {
                e.UseDefaultCursors = false;
                Mouse.SetCursor(_CustomCursor);
            }
        }
        else
        {
            e.UseDefaultCursors = true;
        }

        e.Handled = true;
    }

    /// <summary>
    /// Steps the nearest ancestor ScrollViewer by 40 units when the pointer is within 80 units of
    /// its top or bottom. A step that would pass an end is skipped, so at offset 25 near the top
    /// nothing scrolls.
    /// </summary>
    private void UpdateScrollViewer(ListBox listBoxToUpdate, DragEventArgs e)
    {
        var scrollViewer = VisualTreeHelpers.FindAncestor<ScrollViewer>(listBoxToUpdate);
        if (scrollViewer != null)
        {
            var mousePosOnScrollViewer = e.GetPosition(scrollViewer);
            var scrollViewerHeight = scrollViewer.ActualHeight;
            var marginOfMouseToTriggerScroll = 80;
            var distanceToScroll = 40;

            if (mousePosOnScrollViewer.Y < marginOfMouseToTriggerScroll)
            {
                if (scrollViewer.VerticalOffset - distanceToScroll >= 0)
                {
                    var targetOffset = scrollViewer.VerticalOffset - distanceToScroll;
                    scrollViewer.ScrollToVerticalOffset(targetOffset);
                }
            }
            else if (mousePosOnScrollViewer.Y > scrollViewerHeight - marginOfMouseToTriggerScroll)
            {
                if (scrollViewer.VerticalOffset + distanceToScroll <= scrollViewer.ScrollableHeight)
                {
                    var targetOffset = scrollViewer.VerticalOffset + distanceToScroll;
                    scrollViewer.ScrollToVerticalOffset(targetOffset);
                }
            }
        }
    }

    /// <summary>
    /// Appends to the saved style. RemoveStyleSetters finds these setters again by the property and
    /// events registered here, so the two lists must stay in step.
    /// </summary>
    private void AddStyleSetters()
    {
        _ItemContainerStyle.Setters.Add(new Setter(UIElement.AllowDropProperty, true));
        _ItemContainerStyle.Setters.Add(new EventSetter(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(ListBoxItem_PreviewMouseLeftButtonDown)));
        _ItemContainerStyle.Setters.Add(new EventSetter(UIElement.PreviewMouseMoveEvent, new MouseEventHandler(ListBoxItem_PreviewMouseMoveEvent)));
        _ItemContainerStyle.Setters.Add(new EventSetter(UIElement.DragOverEvent, new DragEventHandler(ListBoxItem_DragOverEvent)));
        _ItemContainerStyle.Setters.Add(new EventSetter(UIElement.DropEvent, new DragEventHandler(ListBoxItem_DropEvent)));
        _ItemContainerStyle.Setters.Add(new EventSetter(UIElement.GiveFeedbackEvent, new GiveFeedbackEventHandler(ListBoxItem_GiveFeedback)));
    }

    private void RemoveStyleSetters()
    {
        // A style in use is sealed, so the setters are removed from an unsealed copy that then
        // replaces it on the ListBox.
        var isSealed = _ItemContainerStyle.IsSealed;
        if (isSealed)
            _ItemContainerStyle = CopyStyle(_ItemContainerStyle);

        RemoveSetter(UIElement.AllowDropProperty);
        RemoveSetter(UIElement.PreviewMouseLeftButtonDownEvent);
        RemoveSetter(UIElement.PreviewMouseMoveEvent);
        RemoveSetter(UIElement.DragOverEvent);
        RemoveSetter(UIElement.DropEvent);
        RemoveSetter(UIElement.GiveFeedbackEvent);

        if (isSealed)
            AssociatedObject.ItemContainerStyle = _ItemContainerStyle;
    }

    /// <summary>
    /// Builds an unsealed style with the same target type, base style, resources, setters and
    /// triggers. The resources dictionary is shared with the original, not copied.
    /// </summary>
    private static Style CopyStyle(Style style)
    {
        var copy = new Style(style.TargetType, style.BasedOn) { Resources = style.Resources };
        foreach (var setter in style.Setters)
            copy.Setters.Add(setter);
        foreach (var trigger in style.Triggers)
            copy.Triggers.Add(trigger);
        return copy;
    }

    /// <summary>
    /// Removes every Setter whose property, or EventSetter whose event, equals targetSetter,
    /// including any the style held before attach. The loop walks a ToList snapshot, so removing
    /// from the collection does not break enumeration. Only the exact Setter and EventSetter types
    /// are matched.
    /// </summary>
    private void RemoveSetter(object targetSetter)
    {
        foreach (var setter in _ItemContainerStyle.Setters.ToList())
        {
            if (setter.GetType() == typeof(Setter))
            {
                if (((Setter)setter).Property == targetSetter)
                {
                    _ItemContainerStyle.Setters.Remove(setter);
                }
            }
            else if (setter.GetType() == typeof(EventSetter))
            {
                if (((EventSetter)setter).Event == targetSetter)
                {
                    _ItemContainerStyle.Setters.Remove(setter);
                }
            }
        }
    }
}
