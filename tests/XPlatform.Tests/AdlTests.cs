using CyveZo.XPlatform.ADL;
using CyveZo.XPlatform.BleIdentifier;
using Xunit;

namespace XPlatform.Tests
{
    public class AdlTests
    {
        [Fact]
        public void DataLoggingMemoryDecodesToTheLoggedProperties()
        {
            var logged = new AdlPropertiesDooku3V3 { TotalUseTime = 12.5, NumberOfDeviceBoots = 7, Clogging = new double[] { 0.375, 0.75, 0, 0, 1.5, 3 } };

            var memory = ADLHelper.GetRawBytesFromADLProperties(logged, AlgoPackage.Dooku3, false);
            var decoded = Assert.IsType<AdlPropertiesDooku3V3>(ADLHelper.GetADLPropertiesFromRawBytes(memory, AlgoPackage.Dooku3, false));

            Assert.Equal(ValidStatus.Success, ADLHelper.Valid);
            Assert.Equal(12.5, decoded.TotalUseTime, 2);
            Assert.Equal(7, decoded.NumberOfDeviceBoots);
            Assert.Equal(logged.Clogging, decoded.Clogging);
        }

        [Fact]
        public void P6DataLoggingKeepsTheTotalUseTime()
        {
            var memory = ADLHelper.GetRawBytesFromADLProperties(new ADLPropertiesBase { TotalUseTime = 10 }, AlgoPackage.Palpatine6, false);

            Assert.Equal(10, ADLHelper.GetADLPropertiesFromRawBytes(memory, AlgoPackage.Palpatine6, false).TotalUseTime, 2);
        }

        [Fact]
        public void CloggingLogWithAPresetTimeOverTheTotalIsRejected()
        {
            var logged = new AdlPropertiesDooku3V3 { TotalUseTime = 12.5, UseTimePerPreset = new double[] { 20, 0, 0, 0, 0, 0, 0, 0 } };

            var memory = ADLHelper.GetRawBytesFromADLProperties(logged, AlgoPackage.Dooku3, false);

            Assert.Null(ADLHelper.GetADLPropertiesFromRawBytes(memory, AlgoPackage.Dooku3, true));
            Assert.Equal(ValidStatus.ErrorOutOfTimeLimit, ADLHelper.Valid);
        }
    }
}
