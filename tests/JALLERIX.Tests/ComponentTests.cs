using System.IO;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using Xunit;

namespace JALLERIX.Tests
{
    public class ComponentTests
    {
        [Fact]
        public void ADetectedReceiverShowsItsPowerLevelCodeItsTranslationAndItsMismatchWarning()
        {
            // The program's strings, as the string service reads them from a language file.
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "en-US.xlf"),
                "<xliff><file target-language=\"en-US\"><body>" +
                "<trans-unit id=\"9107\"><source>MP</source><target /></trans-unit>" +
                "<trans-unit id=\"9102\"><source>UP</source><target /></trans-unit>" +
                "<trans-unit id=\"2242\"><source>Normal</source><target /></trans-unit>" +
                "<trans-unit id=\"10474\"><source>Receiver differs</source><target /></trans-unit>" +
                "</body></file></xliff>");
            var strings = new StringServiceManager();
            strings.Language = "en-US";
            strings.SetDataPath(dir);

            var factory = new ComponentFactory(new StringServiceViewModel(strings), null, new PresentationFactory(strings), new BindableFactory(), null, null, strings);
            var receiver = factory.CreateDetectableReceiverViewModel();

            // A mid power receiver (this version's Normal) reads MP and translates to Normal.
            receiver.SetReceiverData(new ReceiverData { Side = TransducerSide.Right, ReceiverType = ReceiverType.RIE, PowerLevel = PowerLevel.Normal, TubeLength = 2 });
            Assert.Equal("MP", ((ObjectName)receiver.PowerLevel.Text).StringValue);
            Assert.Equal("Normal", receiver.ReceiverPowerLevelTranslated.StringValue);
            Assert.Equal("2", ((ObjectName)receiver.Size.Text).StringValue);

            // A MaRIE receiver has no code for ultra power.
            receiver.SetReceiverData(new ReceiverData { Side = TransducerSide.Left, ReceiverType = ReceiverType.MaRIE, PowerLevel = PowerLevel.Ultra, TubeLength = 2 });
            Assert.Null(receiver.PowerLevel.Text);

            // Size and power mismatches share one warning; a side mismatch has none.
            Assert.Equal("Receiver differs", receiver.GetReceiverWarningToolTip(ReceiverMismatchState.PowerMismatch).StringValue);
            Assert.Null(receiver.GetReceiverWarningToolTip(ReceiverMismatchState.SideMismatch));
        }
    }
}
