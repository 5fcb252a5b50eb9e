/*
 * Extends the coordinate-carrying mouse event args with the button that changed. Both constructors
 * validate that button, so only the five listed MouseButton values are accepted. ButtonState maps
 * the button to the matching MouseDevice property, and InvokeEventHandler casts the delegate to
 * LogicalMouseButtonEventHandler so handlers receive this type.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace CyveZo.Fuse.Charting
{
  public class LogicalMouseButtonEventArgs : LogicalMouseEventArgs
  {
    private MouseButton _Button;

    public LogicalMouseButtonEventArgs( MouseDevice mouse, int timestamp, MouseButton button, double x, double y ) : base( mouse, timestamp, x, y )
    {
      // This check runs after the base constructor, so a null mouse throws ArgumentNullException
      // before a bad button is ever checked.
      ValidateButton( button );
      _Button = button;
    }

    public LogicalMouseButtonEventArgs( MouseDevice mouse, int timestamp, MouseButton button, StylusDevice stylusDevice, double x, double y ) : base( mouse, timestamp, stylusDevice, x, y )
    {
      ValidateButton( button );
      _Button = button;
    }

    public MouseButton ChangedButton
    {
      get { return _Button; }
    }

    public MouseButtonState ButtonState
    {
      get
      {
        // Released is only a fallback, because ValidateButton already limits _Button to the cases
        // below.
        var state = MouseButtonState.Released;

        switch( _Button )
        {
          case MouseButton.Left:
            state = MouseDevice.LeftButton;
            break;
          case MouseButton.Right:
            state = MouseDevice.RightButton;
            break;
          case MouseButton.Middle:
            state = MouseDevice.MiddleButton;
            break;
          case MouseButton.XButton1:
            state = MouseDevice.XButton1;
            break;
          case MouseButton.XButton2:
            state = MouseDevice.XButton2;
            break;
        }

        return state;
      }
    }

    private static void ValidateButton( MouseButton button )
    {
      switch( button )
      {
        case MouseButton.Left:
        case MouseButton.Middle:
        case MouseButton.Right:
        case MouseButton.XButton1:
        case MouseButton.XButton2:
          break;
        default:
          throw new InvalidEnumArgumentException( "button", (int)button, typeof( MouseButton ) );
      }
    }

    protected override void InvokeEventHandler( System.Delegate genericHandler, object genericTarget )
    {
      // The cast throws InvalidCastException if a handler of a different delegate type was
      // registered for the event.
      var handler = (LogicalMouseButtonEventHandler)genericHandler;

      handler( genericTarget, this );
    }
  }
}
