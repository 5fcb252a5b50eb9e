using System.Collections.ObjectModel;
using CyveZo.Algorithm.Dooku3;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class MpoOffsetTests
    {
        [Fact]
        public void MpoOffsetEncodesOnlyOnBaha()
        {
            var command = MpoLevelOffset.MpoOffsetEncoder(-6, 42, "BAHA");
            Assert.Equal((short?)-6, MpoLevelOffset.MpoLevelOffsetDecoder(new ReadOnlyCollection<DspCommand>(new[] { command }), 42));

            var other = MpoLevelOffset.MpoOffsetEncoder(-6, 42, "RIE");
            Assert.Equal((short?)0, MpoLevelOffset.MpoLevelOffsetDecoder(new ReadOnlyCollection<DspCommand>(new[] { other }), 42));
            Assert.Throws<PropertyValidationException>(() => MpoLevelOffset.ValidateMpoLevelOffset(-6, "RIE"));
        }
    }
}
