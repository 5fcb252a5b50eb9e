using System;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using Xunit;

namespace XPlatform.Tests
{
    public class PackageTests
    {
        [Fact]
        public void SerializedPackageReadsBackAndRejectsChangedPayload()
        {
            var package = new RemoteContentPackage();
            package.AddRemoteContentData(new RemoteContentPackageData { HearingInstrumentID = "HI-1", BleAddress = "AA:BB", PayLoadContent = "{\"gain\":3}" });
            var json = package.SerializeData();

            var read = new RemoteContentPackage();
            read.DeSerializeData(json);

            Assert.Equal("{\"gain\":3}", Assert.Single(read.PackageContents).PayLoadContent);
            Assert.Equal(package.PayloadDataHashes, read.PayloadDataHashes);
            var tampered = json.Replace("{\\\"gain\\\":3}", "{\\\"gain\\\":9}");
            Assert.NotEqual(json, tampered);
            Assert.Throws<Exception>(() => new RemoteContentPackage().DeSerializeData(tampered));
        }
    }
}
