using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// Exposes the common UIElement state and events as bindable properties and commands.
/// </summary>
public interface IBindableUIElementViewModel: IBindableBaseViewModel
{
    /// <summary>
    /// WPF defines both atomic events and routed events as fundamental language features. This section describes the relationship of these two kinds of events.
    /// If an act of automation (or scripted automation) is required, then each UI element must provide a value for its AutomationProperties.AutomationId property. In terms of XAML markup, this must be specified as an attribute on every element that is expected to have UI automation support at the application’s global level
    /// </summary>
    string AutomationId { get; set; }

    /// <summary>
    /// A value indicating whether an element in the user interface is visible and enabled for user input.
    /// </summary>
    bool IsEnabled { get; set; }

    /// <summary>
    /// A value indicating whether the element is visible in the user interface.
    /// </summary>
    bool IsVisible { get; set; }

    /// <summary>
    /// A value that indicates whether the view will collapse, when the view-model is disabled.
    /// </summary>
    bool IsCollapsedWhenDisabled { get; set; }

    /// <summary>
    /// Gets and Sets a unique identifier for UI control represented by the viewmodel.
    /// Mainly used as the tag for focus control purposes to identify a unique uielement involved in common Save or Refresh methods in your viewmodel.
    /// Each page you build will add a local property GuiFocusUniqueId which will match this UniqueId. 
    /// You will also need to handle the GotFocus event for each uielement.
    /// </summary>
    string UniqueId { get; set; }

    #region UIElement Preview Event Handlers

    /// <summary>
    /// This event type represents the routing strategy used by the PreviewMouseDown event.
    /// Occurs when a pointing device button is pressed while the pointer device is over this element.
    /// </summary>
    ICommand PreviewMouseDownCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the PreviewMouseDownCommand property.
    /// </summary>
    object PreviewMouseDownCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the PreviewMouseUp event.
    /// Occurs when a pointing device button is released while the pointer device is over this element.
    /// </summary>
    ICommand PreviewMouseUpCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the PreviewMouseUpCommand property.
    /// </summary>
    object PreviewMouseUpCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the PreviewMouseLeftButtonDown event.
    /// Occurs when the left pointing device button is pressed over this element.
    /// </summary>
    ICommand PreviewMouseLeftButtonDownCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the PreviewMouseLeftButtonDownCommand property.
    /// </summary>
    object PreviewMouseLeftButtonDownCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the PreviewMouseLeftButtonUp event.
    /// Occurs when the left pointing device button is released over this element.
    /// </summary>
    ICommand PreviewMouseLeftButtonUpCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the PreviewMouseLeftButtonUpCommand property.
    /// </summary>
    object PreviewMouseLeftButtonUpCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the PreviewMouseRightButtonDown event.
    /// Occurs when the right pointing device button is pressed over this element.
    /// </summary>
    ICommand PreviewMouseRightButtonDownCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the PreviewMouseRightButtonDownCommand property.
    /// </summary>
    object PreviewMouseRightButtonDownCommandParameter { get; set; }

    /// <summary>
    /// PreviewMouseRightButtonUp - This event type represents the routing strategy used by the PreviewMouseRightButtonUp event.
    /// Occurs when the right pointing device button is released over this element.
    /// </summary>
    ICommand PreviewMouseRightButtonUpCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the PreviewMouseRightButtonUpCommand property.
    /// </summary>
    object PreviewMouseRightButtonUpCommandParameter { get; set; }

    #endregion

    #region UIElement Event Handlers

    /// <summary>
    /// This event type represents the routing strategy used by the MouseDown event.
    /// Occurs when a pointing device button is pressed while the pointer is over this element.
    /// </summary>
    ICommand MouseDownCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the MouseDownCommand property.
    /// </summary>
    object MouseDownCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the MouseUp event.
    /// Occurs when a pointing device button is released while the pointer is over this element.
    /// </summary>
    ICommand MouseUpCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the MouseUpCommand property.
    /// </summary>
    object MouseUpCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the MouseLeftButtonDown event.Occurs when the left pointing device button is pressed while the pointer device is over this element.
    /// Mouse input - A user can press different buttons on a mouse. 
    /// WPF models each button as having two different states that produce two events: an UP event and a DOWN event. 
    /// The prefixes on the event names, Left and Right, indicated which button raises the event. 
    /// WPF also handles the Middle wheel button in a similar manner by specifying a prefix of Middle. 
    /// The final two buttons are referred to as the X buttons `` and are generically referred as XButton1 and XButton2. 
    /// `` The prefix XButton is used for events involving those buttons.
    /// </summary>
    ICommand MouseLeftButtonDownCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the handler specified in the MouseLeftButtonDown property.
    /// </summary>
    object MouseLeftButtonDownCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the MouseLeftButtonUp event.Occurs when the left pointing device button is released while the pointer device is over this element.
    /// </summary>
    ICommand MouseLeftButtonUpCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the handler specified in the MouseLeftButtonUp property.
    /// </summary>
    object MouseLeftButtonUpCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the MouseRightButtonDown event.Occurs when the right pointing device button is pressed while the pointer device is over this element.
    /// </summary>
    ICommand MouseRightButtonDownCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the handler specified in the MouseRightButtonDown property.
    /// </summary>
    object MouseRightButtonDownCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the MouseRightButtonUp event.Occurs when the right pointing device button is released while the pointer device is over this element.
    /// </summary>
    ICommand MouseRightButtonUpCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the handler specified in the MouseRightButtonUp property.
    /// </summary>
    object MouseRightButtonUpCommandParameter { get; set; }

    #endregion

    #region KeyUp / KeyDown Commands

    /// <summary>
    /// This event type represents the routing strategy used by the PreviewKeyDown event.
    /// Occurs when a key is pressed while this element has focus.  
    /// </summary>
    ICommand PreviewKeyDownCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the PreviewKeyDownCommand property.
    /// </summary>
    object PreviewKeyDownCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the PreviewKeyUp event.
    /// Occurs when a key key is released while this element has focus.  
    /// </summary>
    ICommand PreviewKeyUpCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the PreviewKeyUpCommand property.
    /// </summary>
    object PreviewKeyUpCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the KeyDown event.
    /// </summary>
    ICommand KeyDownCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the KeyDownCommand property.
    /// </summary>
    object KeyDownCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the KeyUpCommand event.
    /// </summary>
    ICommand KeyUpCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the KeyUpCommand property.
    /// </summary>
    object KeyUpCommandParameter { get; set; }
    #endregion

    #region DragDrop Preview Events

    /// <summary>
    /// This event type represents the routing strategy used by the PreviewDragEnter event.
    /// Occurs when a system drag event occurs that originated in this element or outside of this window. 
    /// </summary>
    ICommand PreviewDragEnterCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the PreviewDragEnterCommand property.
    /// </summary>
    object PreviewDragEnterCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the DragEnter event.
    /// Occurs when a system drag event occurs that originated in this element or outside of this window.
    /// </summary>
    ICommand DragEnterCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the DragEnterCommand property.
    /// </summary>
    object DragEnterCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the PreviewDragLeave event.
    /// Occurs when a drag-and-drop operation leaves this element in a drag-target context.
    /// </summary>
    ICommand PreviewDragLeaveCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the PreviewDragLeaveCommand property.
    /// </summary>
    object PreviewDragLeaveCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the DragLeave event.
    /// Occurs when a drag-and-drop operation leaves this element in a drag-target context.
    /// </summary>
    ICommand DragLeaveCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the DragLeaveCommand property.
    /// </summary>
    object DragLeaveCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the PreviewDragOver event.
    /// Occurs continuously as a system drag event occurs that originated in this element or outside this window.
    /// </summary>
    ICommand PreviewDragOverCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the PreviewDragOverCommand property.
    /// </summary>
    object PreviewDragOverCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the DragOver event.
    /// Occurs continuously as a system drag event occurs that originated in this element or outside this window.
    /// </summary>
    ICommand DragOverCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the DragOverCommand property.
    /// </summary>
    object DragOverCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the PreviewDrop event.
    /// Occurs when the input system reports a drop event that has this element as the drop target.
    /// </summary>
    ICommand PreviewDropCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the PreviewDropCommand property.
    /// </summary>
    object PreviewDropCommandParameter { get; set; }

    /// <summary>
    /// This event type represents the routing strategy used by the Drop event.
    /// Occurs when the input system reports a drop event that has this element as the drop target.
    /// </summary>
    ICommand DropCommand { get; set; }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the DropCommand property.
    /// </summary>
    object DropCommandParameter { get; set; }

    /// <summary>
    /// Gets or sets a value whether control allow dropping.
    /// </summary>
    bool AllowDrop { get; set; }
    #endregion
}
