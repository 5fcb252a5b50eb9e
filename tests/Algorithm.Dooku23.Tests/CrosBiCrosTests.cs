using System;
using System.Linq;
using CyveZo.Algorithm.Dooku3;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class CrosBiCrosTests
    {
        [Fact]
        public void ModeFallsBackWhereInputModeCannotCarryCros()
        {
            var supported = new CrosBiCrosCommands().GetSupportedInputModes();
            var unsupported = Enum.GetValues(typeof(InputModeType)).Cast<InputModeType>().First(m => !supported.Contains(m) && InputModeSetups.GetCrosBiCrosInputModes(false).Contains(m));

            CrosBiCros.CrosBiCrosSelectedTransformation("Transmitter", supported[0].ToString(), out var selected);
            Assert.Equal("Transmitter", selected);
            CrosBiCros.CrosBiCrosSelectedTransformation("Transmitter", unsupported.ToString(), out selected);
            Assert.Equal("TransmitterNoMI", selected);
            CrosBiCros.CrosBiCrosSelectedTransformation("Receiver", unsupported.ToString(), out selected);
            Assert.Equal("Off", selected);
        }
    }
}
