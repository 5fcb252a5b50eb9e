/*
 * Holds one axis label as a WPF dependency object. It has X and Y positions that default to 0.0
 * and a Content object that defaults to null. Each value is stored and read through a registered
 * dependency property using GetValue and SetValue rather than a backing field.
 */
using System.Windows;

namespace CyveZo.Fuse.Charting
{
  public class AxisLabel : DependencyObject
  {
    public static readonly DependencyProperty XProperty =
      DependencyProperty.Register( "X", typeof( double ), typeof( AxisLabel ), new FrameworkPropertyMetadata( 0.0 ) );

    public static readonly DependencyProperty YProperty =
      DependencyProperty.Register( "Y", typeof( double ), typeof( AxisLabel ), new FrameworkPropertyMetadata( 0.0 ) );

    public static readonly DependencyProperty ContentProperty =
      DependencyProperty.Register( "Content", typeof( object ), typeof( AxisLabel ), new FrameworkPropertyMetadata( null ) );

    public double X
    {
      get { return ( (double)GetValue( XProperty ) ); }
      set { SetValue( XProperty, value ); }
    }

    public double Y
    {
      get { return ( (double)GetValue( YProperty ) ); }
      set { SetValue( YProperty, value ); }
    }

    public object Content
    {
      get { return GetValue( ContentProperty ); }
      set { SetValue( ContentProperty, value ); }
    }
  }
}
