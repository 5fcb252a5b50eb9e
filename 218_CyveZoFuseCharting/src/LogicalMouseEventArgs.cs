/*
 * Carries a mouse input event with caller-supplied X and Y coordinates, along with the originating
 * MouseDevice and an optional StylusDevice. The button-state properties read from the MouseDevice
 * when accessed. InvokeEventHandler casts the delegate to LogicalMouseEventHandler so routed-event
 * dispatch can call it with this instance.
 */
using System;
using System.Windows.Input;

namespace CyveZo.Fuse.Charting
{
  public class LogicalMouseEventArgs : InputEventArgs
  {
    private StylusDevice _StylusDevice;
    private double _X = double.NaN;
    private double _Y = double.NaN;

    public LogicalMouseEventArgs( MouseDevice mouse, int timestamp, double x, double y ) : base( mouse, timestamp )
    {
      // The null check runs only after the base constructor has already received the mouse.
      if( mouse == null ) throw new ArgumentNullException( "mouse" );

      _X = x;
      _Y = y;
    }

    public LogicalMouseEventArgs( MouseDevice mouse, int timestamp, StylusDevice stylusDevice, double x, double y ) : base( mouse, timestamp )
    {
      if( mouse == null ) throw new ArgumentNullException( "mouse" );

      _StylusDevice = stylusDevice;
      _X = x;
      _Y = y;
    }

    public double X
    {
      get { return _X; }
    }

    public double Y
    {
      get { return _Y; }
    }

    public MouseDevice MouseDevice
    {
      get { return ( (MouseDevice)Device ); }
    }

    public StylusDevice StylusDevice
    {
      get { return _StylusDevice; }
    }

    /// <summary>
    /// Button states come from the device at the moment they are read, not from a snapshot taken
    /// when the event was created.
    /// </summary>
    public MouseButtonState LeftButton
    {
      get { return MouseDevice.LeftButton; }
    }

    public MouseButtonState RightButton
    {
      get { return MouseDevice.RightButton; }
    }

    public MouseButtonState MiddleButton
    {
      get { return MouseDevice.MiddleButton; }
    }

    public MouseButtonState XButton1
    {
      get { return MouseDevice.XButton1; }
    }

    public MouseButtonState XButton2
    {
      get { return MouseDevice.XButton2; }
    }

    protected override void InvokeEventHandler( System.Delegate genericHandler, object genericTarget )
    {
      var handler = (LogicalMouseEventHandler)genericHandler;

      handler( genericTarget, this );
    }
  }
}
