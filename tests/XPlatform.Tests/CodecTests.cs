using System;
using System.Collections.Generic;
using CommandLine;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.CommandLineParser;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.XPlatform.OpenTok.Signals;
using CyveZo.XPlatform.Transform.Enums;
using CyveZo.XPlatform.Transform.Parsers;
using Xunit;

namespace XPlatform.Tests
{
    public class CodecTests
    {
        [Fact]
        public void ReceiverDataRoundTripsAndCrcCatchesCorruption()
        {
            var data = new ReceiverData(2) { SerialNumber = 123456789UL, RomVersion = new Version(2, 3) };

            var bytes = data.ToBytes();

            Assert.Equal(data, ReceiverData.FromBytes(bytes, 2));
            bytes[9] ^= 0xFF;
            Assert.Throws<CrcVerificationException>(() => ReceiverData.FromBytes(bytes, 2));
        }

        [Fact]
        public void DcVersionParsesTextAndBytes()
        {
            var version = DcVersion.FromString("D3C01020304", VersionScheme.FourPart);

            Assert.Equal(AlgoPackage.Dooku3, version.Platform);
            Assert.Equal(4, version.FdiVersion);
            Assert.Equal("D3C01020304", version.ToString());
            var parser = new DcVersionParser();
            Assert.Equal(version, parser.FromBytes(parser.ToBytes(version)));
            Assert.False(DcVersion.TryParse("QQC01020304", VersionScheme.FourPart, out _));
        }

        [Fact]
        public void StringVersionParsesFiveSegmentNamesAndSortsUnparsedOnes()
        {
            Assert.Equal(new Version(12, 3, 4), new CyveZo.XPlatform.Common.StringVersion("12.Dooku.Rules.3.4").Version);

            var names = new List<CyveZo.XPlatform.Common.StringVersion> { new("FlashRegion"), new("Dooku.1.2.3.4") };
            names.Sort(new CyveZo.XPlatform.Common.StringVersionVersionComparer());
            Assert.Equal("FlashRegion", names[0].Name);
        }

        [Fact]
        public void SignalPacketEncodesAndDecodesTypedSignals()
        {
            var packet = SignalPacket.ConvertToPacket(new ChatMessage(BaseSignal.SENDER_APP, "hello"));

            var chat = Assert.IsType<ChatMessage>(SignalPacket.ConvertToValue(nameof(DataChannel.ChatMessage), packet));

            Assert.Equal("hello", chat.Message);
            Assert.Equal("raw", SignalPacket.ConvertToValue(nameof(DataChannel.RemoteFittingData), SignalPacket.ConvertToPacket("raw", false), false));
        }

        [Fact]
        public void AHandShakeDecodedKeepsItsSender()
        {
            var packet = SignalPacket.ConvertToPacket(new HandShakeInfo(BaseSignal.SENDER_JALLERIX, HandShakeInfo.PROTOCOL_VERSION, "1.0", string.Empty, string.Empty, false, false));

            var handShake = Assert.IsType<HandShakeInfo>(SignalPacket.ConvertToValue(nameof(DataChannel.HandShakeInfo), packet));

            Assert.Equal(BaseSignal.SENDER_JALLERIX, handShake.Sender);
        }

        [Fact]
        public void ACalibrationProgressNoticeDecodedKeepsItsSenderMessageEarAndProgress()
        {
            var packet = SignalPacket.ConvertToPacket(new ActionInfoMessage(BaseSignal.SENDER_JALLERIX, ActionInfoType.CalibrationInProgress) { EarSide = CyveZo.XPlatform.Common.EarSide.Left, Progress = 0.5 });

            var notice = Assert.IsType<ActionInfoMessage>(SignalPacket.ConvertToValue(nameof(DataChannel.ActionInfoMessage), packet));

            Assert.Equal(BaseSignal.SENDER_JALLERIX, notice.Sender);
            Assert.Equal(nameof(ActionInfoType.CalibrationInProgress), notice.Message);
            Assert.Equal(CyveZo.XPlatform.Common.EarSide.Left, notice.EarSide);
            Assert.Equal(0.5, notice.Progress);
        }

        public class Options
        {
            [Option("name")] public string Name { get; set; }
            [Option("verbose")] public bool Verbose { get; set; }
            [Option("tags", Separator = ',')] public IEnumerable<string> Tags { get; set; }
        }

        [Fact]
        public void BuiltArgumentsParseBackToTheOptions()
        {
            var args = CommandLineArgsBuilder.BuildArgs(new Options { Name = "a b", Verbose = true, Tags = new[] { "x", "y" } }, isQuoted: false);

            var parsed = ((Parsed<Options>)CyveZo.XPlatform.CommandLineParser.CommandLineParser.CreateDefaultParser().ParseArguments<Options>(args)).Value;

            Assert.Equal("a b", parsed.Name);
            Assert.True(parsed.Verbose);
            Assert.Equal(new[] { "x", "y" }, parsed.Tags);
            Assert.True(args.GetBooleanArgs("--VERBOSE"));
        }
    }
}
