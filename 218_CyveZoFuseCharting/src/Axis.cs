namespace CyveZo.Fuse.Charting
{
  /// <summary>
  /// Defines a base class that provides methods that convert values between pixel and logical space.
  /// </summary>
  public abstract class Axis : IAxis
  {
    /// <summary>
    /// Converts the specified logical value to a physical value (ie, pixels).
    /// </summary>
    /// <param name="value">The logical value to convert.</param>
    /// <returns>The converted physical value.</returns>
    public abstract double LogicalToPhysical( double value );

    /// <summary>
    /// Converts the specified physical value (ie, pixels) to a logical value.
    /// </summary>
    /// <param name="value">The physical value to convert.</param>
    /// <returns>The converted logical value.</returns>
    public abstract double PhysicalToLogical( double value );

    /// <summary>
    /// Gets or sets a value indicating the <see cref="AxisOrientation"/>.
    /// </summary>
    /// <value>The orientation.</value>
    public AxisOrientation Orientation
    {
      // Defaults to the enum's zero value. The subclasses handle only the four named orientations,
      // and any other value leaves their fallback result.
      get;
      set;
    }

    /// <summary>
    /// Determines whether the specified value is valid (ie, not <see cref="double.NaN"/> or infinite).
    /// </summary>
    /// <param name="value">A <see cref="double"/> value.</param>
    /// <returns><c>true</c> if the value is valid; otherwise, <c>false</c>.</returns>
    protected static bool IsValid( double value )
    {
      // Subclasses check every input and bound with this before computing, so NaN or infinity
      // yields the fallback instead of propagating.
      return value.IsValid();
    }
  }
}
