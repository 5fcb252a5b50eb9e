/*
 * Lets the items of an ItemsControl be reordered by dragging them with the mouse. When
 * IsContentDraggable is true, the behavior gives the control a new item container style, based on
 * the saved one, that enables drop and wires mouse-down, drag-over and feedback handlers; turning
 * it off, or detaching, puts the saved style back. A mouse-down on an item packages the item and
 * its type name and starts a move drag with a cursor drawn from the item or a named child. Each
 * drag-over moves the dragged item within the ItemsSource list once the pointer crosses the
 * target's midpoint, and scrolls the enclosing ScrollViewer when the pointer nears its edges.
 */
using Microsoft.Xaml.Behaviors;
using CyveZo.Fuse2.Summary.Support;
using CyveZo.Fuse2.UICommon;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CyveZo.Fuse2.Summary.Views.Behaviors;

public class ItemsControlDragNDrop : Behavior<ItemsControl>
{
    /// <summary>
    /// Cursor built at drag start from the dragged visual; GiveFeedback shows it while the drag
    /// effect is Move.
    /// </summary>
    private Cursor _CustomCursor;
    /// <summary>
    /// Container style saved on attach; RemoveStyleSetters restores it, and every draggable style
    /// is based on it.
    /// </summary>
    private Style _ItemsControlItemContainerStyle;
    /// <summary>
    /// Style assigned while dragging is on; null when off, which tells RemoveStyleSetters there is
    /// nothing to restore.
    /// </summary>
    private Style _DraggableItemContainerStyle;

    /// <summary>
    /// Defaults to false; the change callback adds or removes the drag setters whenever the value
    /// changes after attachment.
    /// </summary>
    public static readonly DependencyProperty IsContentDraggableProperty =
        DependencyProperty.Register(nameof(IsContentDraggable), typeof(bool), typeof(ItemsControlDragNDrop),
            new PropertyMetadata(false, OnIsContentDraggableChanged));

    /// <summary>
    /// Name of a descendant of the item container whose appearance becomes the drag cursor; when
    /// null, blank or not found, the whole container is used.
    /// </summary>
    public static readonly DependencyProperty DraggedVisualNameProperty =
        DependencyProperty.Register(nameof(DraggedVisualName), typeof(string), typeof(ItemsControlDragNDrop), new PropertyMetadata(null));

    public bool IsContentDraggable
    {
        get => (bool)GetValue(IsContentDraggableProperty);
        set => SetValue(IsContentDraggableProperty, value);
    }

    /// <summary>
    /// The static callback the dependency property system requires; it forwards the change to the
    /// behavior instance that owns the value.
    /// </summary>
    private static void OnIsContentDraggableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ItemsControlDragNDrop control)
        {
            control.IsContentDraggableChanged();
        }
    }

    public string DraggedVisualName
    {
        get => (string)GetValue(DraggedVisualNameProperty);
        set => SetValue(DraggedVisualNameProperty, value);
    }

    /// <summary>
    /// Before attachment both branches do nothing, because AddStyleSetters needs the saved style
    /// and RemoveStyleSetters needs a draggable style; OnAttached then applies the current value.
    /// </summary>
    private void IsContentDraggableChanged()
    {
        if (IsContentDraggable)
        {
            AddStyleSetters();
        }
        else
        {
            RemoveStyleSetters();
        }
    }

    protected override void OnAttached()
    {
        // The behavior keeps the control's existing item container style and adds its setters on a
        // new style based on it, so the original style object is never edited.
        _ItemsControlItemContainerStyle = AssociatedObject.ItemContainerStyle;
        // With no style set, an empty ContentPresenter style is created so the draggable style has
        // a base; ContentPresenter is also the container type the mouse-down handler casts to.
        if (_ItemsControlItemContainerStyle == null)
        {
            AssociatedObject.ItemContainerStyle = new Style(typeof(ContentPresenter));
            _ItemsControlItemContainerStyle = AssociatedObject.ItemContainerStyle;
        }

        if (IsContentDraggable)
        {
            AddStyleSetters();
        }

        base.OnAttached();
    }

    protected override void OnDetaching()
    {
        // Remove the style setup during OnAttached.
        RemoveStyleSetters();
        base.OnDetaching();
    }

    /// <summary>
    /// Builds a fresh style from the saved one on each call, so turning IsContentDraggable on
    /// repeatedly never stacks setters.
    /// </summary>
    private void AddStyleSetters()
    {
        if (_ItemsControlItemContainerStyle != null && AssociatedObject != null)
        {
            _DraggableItemContainerStyle = new Style(_ItemsControlItemContainerStyle.TargetType, _ItemsControlItemContainerStyle);
            _DraggableItemContainerStyle.Setters.Add(new Setter(UIElement.AllowDropProperty, true));
            _DraggableItemContainerStyle.Setters.Add(new EventSetter(UIElement.MouseDownEvent, new MouseButtonEventHandler(ItemsControlItem_MouseDown)));
            _DraggableItemContainerStyle.Setters.Add(new EventSetter(UIElement.DragOverEvent, new DragEventHandler(ItemsControlItem_DragOver)));
            _DraggableItemContainerStyle.Setters.Add(new EventSetter(UIElement.GiveFeedbackEvent, new GiveFeedbackEventHandler(ItemsControlItem_GiveFeedback)));
            AssociatedObject.ItemContainerStyle = _DraggableItemContainerStyle;
        }
    }

    private void RemoveStyleSetters()
    {
        // Restoring the original container style drops only the setters this behavior added.
        if (AssociatedObject != null && _DraggableItemContainerStyle != null)
        {
            AssociatedObject.ItemContainerStyle = _ItemsControlItemContainerStyle;
        }

        _DraggableItemContainerStyle = null;
    }

    /// <summary>
    /// Starts a move drag for the item under the pointer. The item is taken from ItemsSource at the
    /// container's index, so ItemsSource must be an IList whose order matches the containers.
    /// </summary>
    private void ItemsControlItem_MouseDown(object sender, MouseButtonEventArgs e)
    {
        var contentPresenter = sender as ContentPresenter;
        var container = VisualTreeHelpers.FindAncestor<ItemsControl>(contentPresenter);
        var sourceCollection = container.ItemsSource as IList;
        var index = container.ItemContainerGenerator.IndexFromContainer(contentPresenter);
        var item = sourceCollection[index];

        // Package the data.
        var data = new DataObject();
        // The full type name is stored as a string so the drop side can fetch the item, which
        // SetData stores under that name as its format.
        var itemType = item.GetType();
        var itemTypeName = itemType.FullName;
        data.SetData(itemTypeName);
        data.SetData(item);

        // Define the custom cursor
        var mousePosition = e.GetPosition(contentPresenter);

        DependencyObject findControl = null;
        // The cursor source is the named child when DraggedVisualName finds one, otherwise the
        // whole container.
        if (!string.IsNullOrWhiteSpace(DraggedVisualName))
        {
            findControl = FindChild(contentPresenter, DraggedVisualName);
        }

        if (findControl == null)
        {
            findControl = contentPresenter;
        }

        _CustomCursor = CursorHelper.CreateCursor(findControl as UIElement, mousePosition);

        // DoDragDrop runs the drag loop and returns when the drag ends; the drag-over and feedback
        // handlers run during it.
        DragDrop.DoDragDrop(contentPresenter, data, DragDropEffects.Move);
    }

    /// <summary>
    /// Reorders the source list live while the pointer moves, so no drop handler is needed.
    /// indexOfData is -1 when the dragged object is not in this control's list, and then only
    /// scrolling happens.
    /// </summary>
    private void ItemsControlItem_DragOver(object sender, DragEventArgs e)
    {
        var contentPresenter = sender as ContentPresenter;
        var container = VisualTreeHelpers.FindAncestor<ItemsControl>(contentPresenter);
        var typeName = e.Data.GetData(typeof(string)) as string;
        // The item is stored under its full type name as the data format, so it is fetched by that
        // name; a drag with no type name yields no item.
        var data = typeName == null ? null : e.Data.GetData(typeName);
        var itemsSource = container.ItemsSource as IList;
        var dragTargetContentPresenter = sender as ContentPresenter;
        var indexOfData = itemsSource.IndexOf(data);
        var indexOfThis = container.ItemContainerGenerator.IndexFromContainer(dragTargetContentPresenter);
        var mousePosOnDragTarget = e.GetPosition(dragTargetContentPresenter);
        var targetContentPresenterHeight = ((FrameworkElement)dragTargetContentPresenter).ActualHeight;
        var isMouseInTopHalfOfElement = IsMouseInTopHalfOfElement(mousePosOnDragTarget, targetContentPresenterHeight);

        // Example with [A,B,C,D]: dragging A (index 0) into the bottom half of C (index 2) inserts
        // at 3, giving [A,B,C,A,D], then removes index 0, giving [B,C,A,D].
        if (indexOfData != -1 && indexOfData != indexOfThis)
        {
            // The move happens only once the pointer is past the target's midpoint in the
            // direction of travel; hovering over the near half leaves the order unchanged.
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
                // Dragging upward, the insert lands before the old copy and shifts it down by one,
                // hence removeIndex. Example: dragging D (3) into the top half of B (1) inserts at
                // 1, giving [A,D,B,C,D], then removes index 4, giving [A,D,B,C].
                if (isMouseInTopHalfOfElement)
                {
                    var removeIndex = indexOfData + 1;
                    if (itemsSource.Count + 1 > removeIndex)
                    {
                        itemsSource.Insert(indexOfThis, data);
                        itemsSource.RemoveAt(removeIndex);
                    }
                }
            }
        }

        // Scrolling is checked on every drag-over, whether or not the order changed.
        UpdateScrollViewer(container, e);
    }

    /// <summary>
    /// Handling the event replaces the default feedback. With a Move effect but no custom cursor,
    /// UseDefaultCursors is not set here.
    /// </summary>
    private void ItemsControlItem_GiveFeedback(object sender, GiveFeedbackEventArgs e)
    {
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
    /// its top or bottom edge. A step that would pass an end is skipped rather than shortened: at
    /// offset 30 near the top, 30 - 40 is below zero, so nothing scrolls.
    /// </summary>
    private void UpdateScrollViewer(ItemsControl itemsControlToUpdate, DragEventArgs e)
    {
        var scrollViewer = VisualTreeHelpers.FindAncestor<ScrollViewer>(itemsControlToUpdate);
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
                // Example: with a height of 400 the bottom zone starts below Y 320; at offset 100
                // with ScrollableHeight 130, 140 exceeds 130, so no scroll happens.
                if (scrollViewer.VerticalOffset + distanceToScroll <= scrollViewer.ScrollableHeight)
                {
                    var targetOffset = scrollViewer.VerticalOffset + distanceToScroll;
                    scrollViewer.ScrollToVerticalOffset(targetOffset);
                }
            }
        }
    }

    /// <summary>
    /// The comparison is strict: for a height of 30, Y 14.9 counts as the top half and Y 15 as the
    /// bottom half.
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
    /// Depth-first search of the visual tree below parent that returns the first FrameworkElement
    /// whose Name matches case-sensitively. Parent itself is not tested, and a null parent or an
    /// empty name returns null.
    /// </summary>
    public static DependencyObject FindChild(DependencyObject parent, string childName)
    {
        // Confirm parent and childName are valid.
        DependencyObject foundChild = null;

        if (parent != null && !string.IsNullOrEmpty(childName))
        {
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                var childVisualElem = VisualTreeHelper.GetChild(parent, i);
                if (childVisualElem != null)
                {
                    if (childVisualElem is FrameworkElement frameworkElement && frameworkElement.Name.Equals(childName, StringComparison.Ordinal))
                    {
                        foundChild = childVisualElem;
                        break;
                    }

                    // Searches this child's whole subtree before later siblings, so a deep match
                    // under an earlier child wins over a shallow match under a later one.
                    foundChild = FindChild(childVisualElem, childName);
                    if (foundChild != null)
                    {
                        break;
                    }
                }
            }
        }

        return foundChild;
    }
}
