using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.DataAccess;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models;
using Xunit;

namespace Fuse.Tests
{
    [Collection("Logger")]
    public class CounselingAudiogramsTests
    {
        [Fact]
        public void TheRepositoryGroupsTheReferenceAudiogramsByTypeAndSubtype()
        {
            // The counseling tool's reference audiograms, read through ConfigMan's string service as the program starts it.
            Logger.Initialize("FuseTests");
            System.Environment.CurrentDirectory = AppContext.BaseDirectory;
            _ = ConfigMan.Instance;
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(file,
                "<CounselingAudiograms>" +
                "<Audiogram Type='Normal' DescriptionID='1'><Points><Point frequency='1000' intensity='10'/></Points></Audiogram>" +
                "<Audiogram Type='Age' Subtype='Age60' DescriptionID='2'><Points><Point frequency='1000' intensity='35'/><Point frequency='4000' intensity='50'/></Points></Audiogram>" +
                "<Audiogram Type='Age' Subtype='Age20' DescriptionID='3'/>" +
                "<Audiogram DescriptionID='4'/>" +
                "</CounselingAudiograms>");
            try
            {
                var storage = new Dictionary<CounselingAudiogramType, CounselingAudiogramsCollection>();
                new CounselingAudiogramsRepository(file).SetCounselingAudiograms(storage);

                Assert.Single(storage[CounselingAudiogramType.Normal]);
                Assert.Empty(storage[CounselingAudiogramType.Typical]);
                CounselingAudiogram age60 = storage[CounselingAudiogramType.Age][CounselingAudiogramAgeType.Age60];
                Assert.Equal(CurveTypes.AirConduction, age60.Curve.Type);
                Assert.Equal(50, age60.Curve.Pairs[4000].Intensity);
                Assert.True(age60.HasValidSysCurve());
                // An audiogram without points holds none that can be drawn.
                Assert.False(storage[CounselingAudiogramType.Age][CounselingAudiogramAgeType.Age20].HasValidSysCurve());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AFractionalPointReadsTheSameUnderACommaDecimalCulture()
        {
            Logger.Initialize("FuseTests");
            System.Environment.CurrentDirectory = AppContext.BaseDirectory;
            _ = ConfigMan.Instance;
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(file, "<CounselingAudiograms><Audiogram Type='Normal' DescriptionID='1'><Points><Point frequency='1000' intensity='12.5'/></Points></Audiogram></CounselingAudiograms>");
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var storage = new Dictionary<CounselingAudiogramType, CounselingAudiogramsCollection>();
                new CounselingAudiogramsRepository(file).SetCounselingAudiograms(storage);

                Assert.Equal(12.5, storage[CounselingAudiogramType.Normal].Values.Single().Curve.Pairs[1000].Intensity);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                File.Delete(file);
            }
        }
    }
}
