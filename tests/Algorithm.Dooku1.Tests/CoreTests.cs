using System.IO;
using CyveZo.Algorithm.Core.DspConverters;
using CyveZo.Algorithm.Core.Filter;
using CyveZo.Algorithm.Core.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class CoreTests
    {
        [Fact]
        public void DspNumberFormats()
        {
            Assert.Equal(0x400000, 0.5.ToFix24());
            Assert.Equal(Int24.MaxValue, 1.0.ToFix24());
            Assert.Equal(Int24.MinValue, (-3.0).ToFix24());
            Assert.Equal(0.5, 0x400000.FromFix24());
            Assert.Equal(0x4000, 0.5.ToFix16());
            Assert.Equal(-0.25, ((short)-0x2000).FromFix16());
            Assert.Equal(8388607, 9000000.ToInt24());
            Assert.Equal(-140737488355328L, long.MinValue.ToInt48());
            // The high word lands in the upper 24 bits, a negative low word stays in the lower 24.
            Assert.Equal((1L << 24) | 0xFFFFFF, DspConverters.ToXY48(1, -1));
            Assert.Equal(65536, 6.0.ToDSPdB24());
            Assert.Equal(6.0, 65536.FromDSPdB24());
        }

        [Fact]
        public void FilterCoefficientSerializersRoundTrip()
        {
            var shaping = new ShapingCoefficients
            {
                Bandwidth = "8k",
                ScalingOut = 2,
                B = new Filter { FixedPointCoefficients = new[] { 1, 2, 3, 3, 2, 1 }, Scaling = 1 },
                A = new Filter { FixedPointCoefficients = new[] { 4194304, 0, 0, 0, 0, 0 }, Scaling = 0 },
            };
            var serializer = new ShapingCoefficientsSerializer();
            var text = serializer.Serialize(shaping);
            Assert.Equal(shaping, serializer.Deserialize(text));

            var coefficients = new FilterCoefficients(new Vector(new[] { 0.5, -0.25 }), new Vector(new[] { 1.0, -0.5 }));
            var filterSerializer = new FilterCoefficientsSerializer();
            Assert.Equal(coefficients, filterSerializer.Deserialize(filterSerializer.Serialize(coefficients)));
        }

        [Fact]
        public void FilterStabilityFromRoots()
        {
            Assert.True(new Filter { Coefficients = new Vector(new[] { 1.0, -0.5 }) }.IsStable());
            Assert.False(new Filter { Coefficients = new Vector(new[] { 1.0, -2.5, 1.0 }) }.IsStable());
        }

        private class ScriptWriter : MatlabScriptWriter
        {
        }

        [Fact]
        public void MatlabScriptWriteThenRead()
        {
            var file = Path.GetTempFileName();
            using (var writer = new ScriptWriter())
            {
                writer.Open(file);
                writer.StructureHeader("dbg");
                writer.Write("gain", 2.5);
                writer.Write("fb", new Vector(new[] { 1.0, -0.125, 3e-5 }));
                writer.Write("name", "front");
                writer.Close();
            }

            var reader = new MatlabScriptReader(file);
            Assert.Equal(2.5, reader.Read("dbg.gain"));
            Assert.Equal(new[] { 1.0, -0.125, 3e-5 }, reader.ReadArray("dbg.fb").CopyToArray());
            Assert.False(reader.Exists("dbg.missing"));
            Assert.Equal(0, reader.ReadArray("dbg.missing").Length);
            File.Delete(file);
        }

        [Fact]
        public void MatlabScriptReaderTakesOnlyTheWholeName()
        {
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, new[]
            {
                "dbg.gainMax=4;",
                "if (~isfield(dbg,'side')),dbg.side={'left'};else dbg.side = [dbg.side ; 'left'];end;",
                "dbg.col=[1;2;3];"
            });

            var reader = new MatlabScriptReader(file);
            Assert.False(reader.Exists("dbg.gain"));
            reader.Read("dbg.side", out string side);
            Assert.Equal("left", side);
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, reader.ReadArray("dbg.col").CopyToArray());
            File.Delete(file);
        }
    }
}
