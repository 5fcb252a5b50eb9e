/*
 * Integer helpers for linear interpolation between two bounds and for clamping.
 */
using System;

namespace CyveZo.Fuse2.BeepsVC
{
    public static class MathHelper
    {
        public static int LinearInterpolate(float coef, float minValue, float maxValue)
        {
            // Convert.ToInt32 rounds to the nearest integer with ties to even. For example, coef
            // 0.5 between 0 and 5 gives 2.5, which becomes 2.
            return Convert.ToInt32(minValue + (coef * (maxValue - minValue)));
        }

        public static int ClampValue(int value, int minValue, int maxValue)
        {
            int clampedValue = value;

            if (clampedValue >= maxValue)
            {
                clampedValue = maxValue;
            }

            // The minimum check runs last, so if minValue exceeds maxValue the result is always
            // minValue.
            if (clampedValue <= minValue)
            {
                clampedValue = minValue;
            }

            return clampedValue;
        }
    }
}
