using System;
using System.IO;
using System.Linq;
using FuseCACSharp;
using FuseCACSharp.DataAccess;
using MinoNex.Interop;
using Xunit;

namespace Fuse.Devices.Tests
{
    /// <summary>
    /// 062's custom-action helpers in an install session that the Windows Installer stand-in
    /// (stubs/msi) opens from a package's properties.
    /// </summary>
    public sealed class CustomActionTests : IDisposable
    {
        private readonly string _Package = Path.GetTempFileName();
        private readonly Msi.Install _Install;

        public CustomActionTests()
        {
            File.WriteAllLines(_Package, new[] { "ProductLanguage=1031", "INSTALLDIR=/opt/fitting", "VersionNT=601", "STANDALONE=1", "SetupType=Custom" });
            _Install = Msi.OpenPackage(_Package);
            Logger.Instance(new MsiLogger((int)_Install.Handle));
        }

        public void Dispose()
        {
            _Install.Dispose();
            File.Delete(_Package);
        }

        [Fact]
        public void EvaluatesConditionsOnTheSessionsProperties()
        {
            var wrapper = new MsiWrapper((int)_Install.Handle);

            Assert.False(wrapper.IsDefered);
            Assert.Equal(1031, wrapper.Language);
            Assert.True(wrapper.Evaluate("VersionNT >= 600 AND STANDALONE = \"1\""));
            Assert.False(wrapper.Evaluate("NOT (VersionNT > 600) OR Installed"));
            Assert.True(wrapper.Evaluate("SetupType ~= \"CUSTOM\" AND NOT REMOVE"));
            wrapper.SetProperty("REMOVE", "ALL");
            Assert.False(wrapper.Evaluate("SetupType ~= \"CUSTOM\" AND NOT REMOVE"));
            Assert.Throws<Msi.MsiException>(() => wrapper.Evaluate("VersionNT >="));
        }

        [Fact]
        public void ADeferredActionReadsTheLastValueOfItsData()
        {
            var wrapper = new MsiWrapper((int)_Install.Handle);
            wrapper.SetProperty("CustomActionData", "INSTALLDIR=/opt/fitting MARKET=US");
            wrapper.IsDefered = true;

            wrapper.LoadDeferedProperties();

            Assert.Equal("/opt/fitting", wrapper.GetProperty("INSTALLDIR"));
            Assert.Equal("US", wrapper.GetProperty("MARKET"));
        }

        [Fact]
        public void ParsesTheShippedMarketList()
        {
            var markets = new MarketList(AppContext.BaseDirectory, new MsiWrapper((int)_Install.Handle));

            markets.Parse(1031, MarketList.MarketListReadStates.ProductAndMarkets);

            Assert.Equal("CyveZo.Talrelio.exe", markets.ExeName);
            Assert.Equal("RS", markets.Brand);
            Market us = markets.GetMarketById("US"), dk = markets.GetMarketById("DK");
            Assert.Equal((1, "Vereinigte Staaten", false), (us.Index, us.DisplayName, us.IsNordic));
            Assert.Equal((2, "Denmark", true), (dk.Index, dk.DisplayName, dk.IsNordic));
            Assert.Equal("DK", markets.GetNordicMarketList());
            Assert.Equal(Path.Combine("/opt/fitting", "SmartFit") + "\\", us.Files.Single().DestPath);
            Assert.Equal(Path.Combine("/opt/fitting", "Talrelio3") + "\\", dk.Files.Single().DestPath);
            Assert.Equal(Path.Combine(AppContext.BaseDirectory, "Markets", "Markets.xml"), markets.Files.Single().Name);
        }
    }
}
