using System.Collections.ObjectModel;
using CyveZo.OperatingSystem.Dooku2.Controls;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class PdsHandlingTests
    {
        [Fact]
        public void PdsSaveSettingsRoundTripThroughTheirFirmwareVariables()
        {
            var vars = new ReadOnlyCollection<FirmwareVariable>(new[]
            {
                PdsHandling.PdsSaveEnableEncoder(false),
                PdsHandling.PdsSaveIntervalEncoder(300),
            });

            Assert.False(PdsHandling.PdsSaveEnableDecoder(vars));
            Assert.Equal((short?)300, PdsHandling.PdsSaveIntervalDecoder(vars));
            Assert.Null(PdsHandling.PdsSaveEnableDecoder(new ReadOnlyCollection<FirmwareVariable>(new FirmwareVariable[0])));
        }
    }
}
