using System;
using CyveZo.Velvanex.Numeric;
using Xunit;

namespace Ratatosk.Product.Tests
{
    public class InterpolationTests
    {
        [Fact]
        public void LinearAndLogarithmicInterpolateBetweenPointsAndClampOutside()
        {
            var linear = Interpolation.CreateInterpolator(InterpolationType.Linear, new[] { 0, 2 }, new[] { 1.0, 100.0 });
            var log = Interpolation.CreateInterpolator(InterpolationType.Logarithmic, new[,] { { 0.0, 2.0 }, { 1.0, 100.0 } });

            Assert.Equal(50.5, linear(1), 9);
            Assert.Equal(10.0, log(1), 9);
            Assert.Equal(100.0, linear(5));
        }

        [Fact]
        public void RejectsUnorderedXAndNonPositiveLogValues()
        {
            Assert.Throws<ArgumentException>(() => Interpolation.CreateInterpolator(InterpolationType.Linear, new[] { 2.0, 1.0 }, new[] { 1.0, 2.0 }));
            Assert.Throws<ArgumentException>(() => Interpolation.CreateInterpolator(InterpolationType.Logarithmic, new[] { 1.0, 2.0 }, new[] { 0.0, 2.0 }));
        }
    }
}
