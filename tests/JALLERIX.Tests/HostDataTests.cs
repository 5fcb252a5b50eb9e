using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using Xunit;

namespace JALLERIX.Tests
{
    public class HostDataTests
    {
        private const string Fitting =
            "<Product ID=\"P-1\" EarSide=\"Left\" MajorVersion=\"5\" MinorVersion=\"2\"><Programs><Program Location=\"1\"><Environment ID=\"E-1\"><Feature ID=\"F-1\" Value=\"3\" /></Environment></Program></Programs></Product>" +
            "<Questions><Question ID=\"ExperienceLevel\" Value=\"New\" /></Questions>" +
            "<Others SessionNotes=\"note\"><Accessories><Accessory SerialNumber=\"A-1\" IsAutoStreamingOn=\"true\" /></Accessories>" +
            "<FittingRule><FittingRuleParameter ParamName=\"Depth\" ParamValue=\"2\" /></FittingRule><InSituSettings EarSide=\"Left\" UsingInSituAC=\"true\" />" +
            "<AudiogramRight>&lt;Audiogram Side=\"Right\" /&gt;</AudiogramRight></Others>";

        [Fact]
        public async Task AHostsStoredFittingComesBackAsTheSameSidesQuestionsAndOthers()
        {
            var helper = new HostHelper();
            var stored = helper.CreatePersistableObject();
            stored.DataType = HostObjectTypes.FittingData_Left;
            stored.Version = "4.0";
            stored.XMLData = Fitting;
            var text = await helper.DecompressFromGZipBytes(await helper.CompressToGZipBytes(helper.IPersistToString(stored)));

            var factory = (FittingDataFactory)helper.CreateFittingDataFactory(helper.StringToIPersist(text));

            Assert.Equal("P-1", factory.LeftProductID);
            Assert.Equal(string.Empty, factory.RightProductID);
            Assert.Equal(new System.Version(5, 2), factory.DataFileVersion);
            Assert.Equal("Left", XElement.Parse(factory.LeftProduct).Attribute("EarSide").Value);
            Assert.Equal("3", factory.FittingData.ActiveProducts.Single().Programs.Single().Environment.Features.Single(f => f.ID == "F-1").Value);
            Assert.Equal("New", factory.FittingData.Questions.Question.Single().Value);
            Assert.Equal("note", factory.FittingData.Others.SessionNotes);
            Assert.True(factory.FittingData.Others.Accessories.Single().IsAutoStreamingOn);
            Assert.Equal("2", factory.FittingData.Others.FittingRules.Single(p => p.ParamName == "Depth").ParamValue);
            Assert.True(factory.FittingData.Others.InSituSettings.Single(s => s.EarSide == EarSide.Left).UsingInSituAC);
            Assert.Equal(StimulusTypes.Speech, factory.FittingData.Others.StimulusType);
            Assert.Equal("Right", factory.GetLegacyAudiogramForSide(EarSide.Right).Attribute("Side").Value);
            Assert.Equal("P-1", helper.ConvertFittingDataToXElement(factory).Element("Product").Attribute("ID").Value);
        }

        [Fact]
        public void MoreThanTwoProductsLeaveNoFittingData()
        {
            var factory = new FittingDataFactory();
            factory.Deserialize("<Product ID=\"1\" />", "<Product ID=\"2\" />", "<Product ID=\"3\" />");

            Assert.Null(factory.FittingData);
        }
    }
}
