using System;
using System.ComponentModel;

namespace CyveZo.Fuse.Charting
{
  /// <summary>
  /// Converts logical values to physical values using a logarithmic equation.
  /// </summary>
  [EditorBrowsable( EditorBrowsableState.Never )]
  public class LogarithmicAxis : Axis, IRangeAxis
  {
    /// <summary>
    /// Defaults are zero, and a zero logical bound makes every conversion return 1, so both logical
    /// bounds must be set first. Math.Log of a negative bound is NaN.
    /// </summary>
    private double _LogicalMinimum;
    private double _LogicalMaximum;

    private double _PhysicalMinimum;
    private double _PhysicalMaximum;

    /// <summary>
    /// Gets or sets the minimum value on the logical axis.
    /// </summary>
    /// <value>The minimum value of the logical axis. The default is <c>0</c>.</value>
    public double LogicalMinimum
    {
      get { return _LogicalMinimum; }
      set
      {
        // As on LinearAxis, set LogicalMinimum first, because a maximum below the current minimum
        // is raised to it.
        if( value != _LogicalMinimum )
        {
          _LogicalMinimum = value;
          CheckMaximum();
        }
      }
    }

    /// <summary>
    /// Gets or sets the maximum value of the logical axis.
    /// </summary>
    /// <value>The maximum value of the logical axis. The default is <c>0</c>.</value>
    public double LogicalMaximum
    {
      get { return _LogicalMaximum; }
      set
      {
        if( value != _LogicalMaximum )
        {
          _LogicalMaximum = value;
          CheckMaximum();
        }
      }
    }

    /// <summary>
    /// Gets or sets the minimum physical value (ie, pixels) of the axis.
    /// </summary>
    /// <value>The minimum value of the physical axis. The default is <c>0</c>.</value>
    public double PhysicalMinimum
    {
      get { return _PhysicalMinimum; }
      set
      {
        if( value != _PhysicalMinimum )
        {
          _PhysicalMinimum = value;
          CheckPhysicalMaximum();
        }
      }
    }

    /// <summary>
    /// Gets or sets the maximum physical value (ie, pixels) of the axis.
    /// </summary>
    /// <value>The maximum value of the physical axis. The default is <c>0</c>.</value>
    public double PhysicalMaximum
    {
      get { return _PhysicalMaximum; }
      set
      {
        if( value != _PhysicalMaximum )
        {
          _PhysicalMaximum = value;
          CheckPhysicalMaximum();
        }
      }
    }

    #region Logical Range Constraints

    private void CheckMaximum()
    {
      if( LogicalMaximum < LogicalMinimum )
      {
        LogicalMaximum = LogicalMinimum;
      }
    }

    private void CheckPhysicalMaximum()
    {
      if( PhysicalMaximum < PhysicalMinimum )
      {
        PhysicalMaximum = PhysicalMinimum;
      }
    }

    #endregion Constraints

    #region Conversions

    /// <summary>
    /// Converts the specified logical value to a physical value (ie, pixels).
    /// </summary>
    /// <param name="value">The logical value to convert.</param>
    /// <returns>The converted physical value.</returns>
    public override double LogicalToPhysical( double value )
    {
      var physical = 1.0;

      if( !IsValid( value ) || !IsValid( PhysicalMinimum ) || !IsValid( PhysicalMaximum ) || !IsValid( LogicalMaximum ) || !IsValid( LogicalMinimum ) )
      {
        return physical;
      }

      // Math.Log(0) is negative infinity, so zero values and bounds return the fallback 1 before
      // any logarithm is taken.
      if( ( value == 0.0 ) || ( LogicalMaximum == 0.0 ) || ( LogicalMinimum == 0.0 ) )
      {
        return physical;
      }

      var logRange = Math.Log( LogicalMaximum ) - Math.Log( LogicalMinimum );

      // Equal bounds give a zero-width log range. This uses an exact comparison, unlike the
      // tolerance in LinearAxis.
      if( logRange == 0.0 )
      {
        return physical;
      }

      // Equal ratios take equal pixels. With logical 1..1000 on pixels 0..300, value 10 gives ln
      // 10 / ln 1000 = 1/3, which maps to 100, or 200 reversed.
      var proportion = ( Math.Log( value ) - Math.Log( LogicalMinimum ) ) / logRange;

      switch( Orientation )
      {
        case AxisOrientation.LeftToRight:
        case AxisOrientation.TopToBottom:
          physical = PhysicalMinimum + ( proportion * ( PhysicalMaximum - PhysicalMinimum ) );
          break;

        case AxisOrientation.RightToLeft:
        case AxisOrientation.BottomToTop:
          physical = PhysicalMaximum - ( proportion * ( PhysicalMaximum - PhysicalMinimum ) );
          break;
      }

      return physical;
    }

    /// <summary>
    /// Converts the specified physical value (ie, pixels) to a logical value.
    /// </summary>
    /// <param name="value">The physical value to convert.</param>
    /// <returns>The converted logical value.</returns>
    public override double PhysicalToLogical( double value )
    {
      var logical = 1.0;

      if( !IsValid( value ) || !IsValid( PhysicalMinimum ) || !IsValid( PhysicalMaximum ) || !IsValid( LogicalMaximum ) || !IsValid( LogicalMinimum ) )
      {
        return logical;
      }

      if( ( LogicalMaximum == 0.0 ) || ( LogicalMinimum == 0.0 ) )
      {
        return logical;
      }

      var physicalRange = PhysicalMaximum - PhysicalMinimum;

      // A zero-width physical range would divide by zero.
      if( physicalRange == 0.0 )
      {
        return logical;
      }

      var proportion = ( value - PhysicalMinimum ) / physicalRange;

      switch( Orientation )
      {
        case AxisOrientation.LeftToRight:
        case AxisOrientation.TopToBottom:
          // Interpolates in log space and exponentiates back. Pixel 100 on 0..300 with logical
          // 1..1000 gives exp(ln 1000 / 3) = 10.
          logical = Math.Exp( Math.Log( LogicalMinimum ) + ( proportion * ( Math.Log( LogicalMaximum ) - Math.Log( LogicalMinimum ) ) ) );
          break;

        case AxisOrientation.RightToLeft:
        case AxisOrientation.BottomToTop:
          // In the reversed orientation, pixel 100 gives exp(ln 1000 - ln 1000 / 3) = 100.
          logical = Math.Exp( Math.Log( LogicalMaximum ) - ( proportion * ( Math.Log( LogicalMaximum ) - Math.Log( LogicalMinimum ) ) ) );
          break;
      }

      return logical;
    }

    #endregion Conversions
  }
}
