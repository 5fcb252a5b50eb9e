/*
 * Mouse button event data for a command: which button changed, its state and the caller's
 * parameter; the parameterless constructor leaves all three at their defaults.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public class MouseCommandParameter
    {
        public MouseCommandParameter()
        {
        }

        public MouseCommandParameter(MouseButton changedButton, MouseButtonState buttonState, object commandParameter)
        {
            ChangedButton = changedButton;
            ButtonState = buttonState;
            CommandParameter = commandParameter;
        }

        public MouseButton ChangedButton { get; }
        public MouseButtonState ButtonState { get; }
        public object CommandParameter { get; }
    }
}
