using System.Linq;
using System.Reflection;
using CyveZo.Algorithm.Dooku3;
using CyveZo.Ratatosk.Product;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class OwnVoicePickupTests
    {
        [Fact]
        public void BeamformerDefaultPassesAndOutOfRangeSetsAreRejected()
        {
            var property = typeof(OwnVoicePickup).GetCustomAttributes<PropertyAttribute>().Single(p => p.Name == "OwnVoicePickupBeamformerCoefficients");
            var coefficients = new FilterCoefficientsSerializer().FromString((string)property.DefaultValue);

            OwnVoicePickup.ValidateBeamformerCoefficients(coefficients);

            Assert.Throws<PropertyValidationException>(() => OwnVoicePickup.ValidateBeamformerCoefficients(new FilterCoefficients(new Vector(15, 0.1))));
            Assert.Throws<PropertyValidationException>(() => OwnVoicePickup.ValidateBeamformerCoefficients(new FilterCoefficients(new Vector(16, 1.5))));
        }
    }
}
