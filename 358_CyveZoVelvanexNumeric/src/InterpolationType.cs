namespace CyveZo.Velvanex.Numeric;

/// <summary>
/// How values between two points are interpolated.
/// </summary>
public enum InterpolationType
{
    Linear,
    Logarithmic,
}

/// <summary>
/// An interpolator made by <see cref="Interpolation"/>: gives the interpolated y value at x.
/// </summary>
public delegate double InterpolationFunction(double x);
