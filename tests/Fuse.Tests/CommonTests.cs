using System;
using System.IO;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.IOUtils;
using Xunit;

namespace Fuse.Tests
{
    public class CommonTests
    {
        [Fact]
        public void SysCurveArithmeticWorksOnAssignedPointsOnly()
        {
            var gains = new SysCurve(new double[] { 500, 1000, 2000 }, CurveTypes.Gain, InputLevels.DB65, 20);
            var offsets = new SysCurve(new double[] { 500, 2000 }, CurveTypes.Offset, InputLevels.DB65, 5);

            gains.Add(offsets);
            Assert.Equal(new[] { 25d, 25d, 25d }, gains.GetIntensities());

            gains.Subtract(new SysCurve(new double[] { 1000 }, CurveTypes.Offset, InputLevels.DB65, 10));
            gains.ApplyMaxLimit(18);
            Assert.Equal(new[] { 18d, 15d, 18d }, gains.GetIntensities());

            var collection = new CurveCollection { gains, new SysCurve(CurveTypes.Gain, InputLevels.DB80) };
            var copy = (CurveCollection)collection.Clone();
            copy.GetCurveByInputLevel(InputLevels.DB65).Increment(1);
            Assert.Equal(18d, collection.GetCurveByInputLevel(InputLevels.DB65)[500]);
            Assert.Equal(19d, copy.GetCurveByInputLevel(InputLevels.DB65)[500]);
        }

        [Fact]
        public void SysCurveWithAnUnsetPointClonesAndCompares()
        {
            var pairs = new System.Collections.Generic.SortedList<double, SysCurvePoint> { { 500, new SysCurvePoint(500, 20) }, { 1000, null } };
            var curve = new SysCurve(pairs, CurveTypes.Gain, InputLevels.DB65);

            var copy = curve.Clone();
            Assert.Null(copy.Pairs[1000]);
            Assert.True(curve.Equals(copy));
        }

        [Fact]
        public void EqualStringVersionsAreFoundInASet()
        {
            var versions = new System.Collections.Generic.HashSet<StringVersion> { new StringVersion("Dooku.Rules.2.5") };
            Assert.Contains(new StringVersion("Dooku.Rules.2.5"), versions);
        }

        [Fact]
        public void DesAndGZipFilesRoundTrip()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string plain = Path.Combine(folder, "Preferences.xml");
            string encrypted = Path.Combine(folder, "Preferences.dat");
            string decrypted = Path.Combine(folder, "Preferences.out.xml");
            File.WriteAllText(plain, "<Preferences><TargetRule>NAL_NL2</TargetRule></Preferences>");

            DESEncryptionHelper.EncryptFile(plain, encrypted);
            Assert.NotEqual(File.ReadAllBytes(plain), File.ReadAllBytes(encrypted));
            DESEncryptionHelper.DecryptFile(encrypted, decrypted);
            Assert.Equal(File.ReadAllText(plain), File.ReadAllText(decrypted));

            string zipped = Path.Combine(folder, "Preferences.gz");
            GZipCompressionHelper.CompressFile(plain, zipped);
            Assert.Equal(File.ReadAllBytes(plain), GZipCompressionHelper.DecompressFileToByteArray(zipped));
        }
    }
}
