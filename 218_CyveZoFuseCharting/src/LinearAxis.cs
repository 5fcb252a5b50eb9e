using System;
using System.ComponentModel;

namespace CyveZo.Fuse.Charting
{
  /// <summary>
  /// Converts logical values to physical values using a linear equation.
  /// </summary>
  /// <seealso cref="LogarithmicAxis"/>
  [EditorBrowsable( EditorBrowsableState.Never )]
  public class LinearAxis : Axis, IRangeAxis
  {
    /// <summary>
    /// All defaults are zero, so conversions return 0 until both ranges have nonzero width.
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
        // Set LogicalMinimum before LogicalMaximum, because a maximum set below the current
        // minimum is raised to it. From 10..20, setting maximum 5 first gives 10, and a later
        // minimum of 0 leaves 0..10.
        if( value != _LogicalMinimum )
        {
          _LogicalMinimum = value;
          ConstrainLogicalMaximum();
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
          ConstrainLogicalMaximum();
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

    #region Range Constraints

    private void ConstrainLogicalMaximum()
    {
      // The setter re-enters this check once, and equality stops the recursion. NaN compares
      // false, so it is never clamped.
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
    /// Results are not clamped: values outside the logical range extrapolate past the physical
    /// bounds. Mapping logical 0..100 to pixels 0..400, value 25 has proportion 0.25 and gives 100,
    /// or 300 for reversed orientations.
    /// </summary>
    public override double LogicalToPhysical( double value )
    {
      var physical = 0.0;

      if( !IsValid( value ) || !IsValid( PhysicalMinimum ) || !IsValid( PhysicalMaximum ) || !IsValid( LogicalMaximum ) || !IsValid( LogicalMinimum ) )
      {
        return physical;
      }

      var logicalRange = LogicalMaximum - LogicalMinimum;

      // A zero-width logical range would divide by zero, so 0 is returned instead.
      if( logicalRange.IsZero() )
      {
        return physical;
      }

      var proportion = ( value - LogicalMinimum ) / logicalRange;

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

    public override double PhysicalToLogical( double value )
    {
      var logical = 0.0;

      if
      (
        !IsValid( value ) || !IsValid( PhysicalMinimum ) || !IsValid( PhysicalMaximum ) || !IsValid( LogicalMaximum ) || !IsValid( LogicalMinimum )
      )
      {
        return logical;
      }

      var physicalRange = PhysicalMaximum - PhysicalMinimum;

      if( physicalRange.IsZero() )
      {
        return logical;
      }

      // This is the inverse of LogicalToPhysical. Pixel 100 on 0..400 with logical 0..100 gives
      // 25, or 75 reversed.
      var proportion = ( value - PhysicalMinimum ) / physicalRange;

      switch( Orientation )
      {
        case AxisOrientation.LeftToRight:
        case AxisOrientation.TopToBottom:
          logical = LogicalMinimum + ( proportion * ( LogicalMaximum - LogicalMinimum ) );
          break;

        case AxisOrientation.RightToLeft:
        case AxisOrientation.BottomToTop:
          logical = LogicalMaximum - ( proportion * ( LogicalMaximum - LogicalMinimum ) );
          break;
      }

      return logical;
    }

    #endregion Conversions
  }
}
