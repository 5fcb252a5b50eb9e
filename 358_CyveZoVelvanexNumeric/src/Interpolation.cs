/*
 * Builds piecewise functions from sampled points: linear in y, or linear in ln y for the
 * logarithmic type. The int overload widens x to doubles, and the matrix overload splits two rows
 * into x and y; both pass to the double-array overload. That overload checks the input once and
 * returns a closure over the arrays, so later edits to the arrays passed in show through. Each
 * call clamps its argument to the sampled range and scans for the segment that brackets it.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk;

namespace CyveZo.Velvanex.Numeric;

/// <summary>
/// Provides interpolation services.
/// </summary>
public static class Interpolation
{
    /// <summary>
    /// Creates an interpolator to be used by the interpolation effect.
    /// </summary>
    public static InterpolationFunction CreateInterpolator(InterpolationType type, int[] xValues, double[] yValues)
    {
        // Each int converts to double exactly, so the same checks and closure serve integer x
        // values.
        double[] interXvalues = new double[xValues.Length];

        for (int pointIndex = 0; pointIndex < xValues.Length; pointIndex++)
        {
            interXvalues[pointIndex] = xValues[pointIndex];
        }

        return CreateInterpolator(type, interXvalues, yValues);
    }

    /// <summary>
    /// Creates an interpolator to be used by the interpolation effect.
    /// </summary>
    public static InterpolationFunction CreateInterpolator(InterpolationType type, double[] xValues, double[] yValues)
    {
        if (xValues == null)
        {
            throw new ArgumentNullException("xValues", "frequencies");
        }

        if (yValues == null)
        {
            throw new ArgumentNullException("yValues");
        }

        if (yValues.Length != xValues.Length)
        {
            throw new ArgumentException("Lengths of the two arrays must be identical.");
        }

        // An empty pair of arrays passes the length check but makes xValues[0] below throw
        // IndexOutOfRangeException.
        int len = xValues.Length;

        // Check that the x values are ok.
        for (int i = 0; i < len - 1; i++)
        {
            if (xValues[i] < 0)
            {
                throw new ArgumentOutOfRangeException("xValues", "X-values must be positive.");
            }

            // Strict ascent rules out duplicate x values, so no segment below can have zero width
            // and divide by zero.
            if (xValues[i] >= xValues[i + 1])
            {
                throw new ArgumentException("X values must be in ascending order.");
            }
        }

        double xmin = xValues[0];
        double xmax = xValues[len - 1];

        // Y values are checked here, once, so that Math.Log inside the closure only sees positive
        // y values.
        if (type == InterpolationType.Logarithmic)
        {
            for (int i = 0; i < len; i++)
            {
                // Check that all values are positive.
                if (yValues[i] <= 0)
                {
                    throw new ArgumentException("Y-values must be positive for logarithmic interpolation.");
                }
            }
        }

        InterpolationFunction func =
           (arg) =>
           {
               // A negative argument throws here even though clamping would otherwise have mapped
               // it to the first y value.
               if (arg < 0)
               {
                   throw new ArgumentOutOfRangeException("arg", "X-values must be positive.");
               }

               // Outside domain - use end values.
               arg = Math.Min(Math.Max(arg, xmin), xmax);

               // Now just do a linear interpolation in between.
               if (type == InterpolationType.Logarithmic)
               {
                   for (int i = 0; i < len; i++)
                   {
                       if (xValues[i] == arg)
                       {
                           return yValues[i];
                       }

                       if (xValues[i] > arg)
                       {
                           double xd0 = xValues[i] - xValues[i - 1];

                           double lnDiffX2X1 = Math.Log(yValues[i]) - Math.Log(yValues[i - 1]);

                           // Points (1, 2) and (3, 8) at arg 2 give exp(ln 2 + 1 * (ln 8 - ln 2) /
                           // 2) = 4, the geometric mean of the two y values.
                           return Math.Exp(Math.Log(yValues[i - 1]) + (arg - xValues[i - 1]) * lnDiffX2X1 / xd0);
                       }
                   }

                   throw new InvalidOperationException("Should never happen (1)");
               }
               else
               {
                   for (int i = 0; i < len; i++)
                   {
                       if (xValues[i] == arg)
                       {
                           return yValues[i];
                       }

                       if (xValues[i] > arg)
                       {
                           double xd0 = xValues[i] - xValues[i - 1];

                           double yd0 = yValues[i] - yValues[i - 1];

                           // With the same points (1, 2) and (3, 8), arg 2 gives 2 + 1 * 6 / 2 =
                           // 5.
                           return yValues[i - 1] + ((arg - xValues[i - 1]) * yd0 / xd0);
                       }
                   }

                   throw new InvalidOperationException("Should never happen (2)");
               }
           };

        return func;
    }

    /// <summary>
    /// Creates an interpolator to be used by the interpolation effect.
    /// </summary>
    public static InterpolationFunction CreateInterpolator(InterpolationType type, double[,] initialValues)
    {
        if (initialValues == null)
        {
            throw new ArgumentNullException("initialValues");
        }

        if (initialValues.GetLength(0) != 2)
        {
            throw new ArgumentException("Array must have exactly two rows.");
        }

        // Row 0 holds the x values and row 1 the matching y values.
        double[] xValues = ArrayHelper.FetchRow<double>(initialValues, 0);
        double[] yValues = ArrayHelper.FetchRow<double>(initialValues, 1);

        return CreateInterpolator(type, xValues, yValues);
    }
}
