/*
 * Builds a list of feature names and explanations from the counseling XML file found under the
 * DataPath preference. The constructor that takes services loads the file at once and fills the
 * list. The parameterless constructor leaves the list empty. Each VideoPresenter adds one entry,
 * made from its first explanation's header and text and resolved through the string service.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using CyveZo.Fuse2.Counseling.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon.DataModels;
using CyveZo.Fuse3.Configuration.Interfaces;

namespace CyveZo.Fuse2.Counseling.Support
{
    public class MediaDataSource
    {
        private readonly IStringServiceManager _StringService;
        private string _XMLFile;
        private string _VideoPath;

        private List<FeatureDemoDetails> _CounselList = new List<FeatureDemoDetails>();

        public List<FeatureDemoDetails> GetCounselList() => _CounselList;

        public MediaDataSource()
        {
        }

        public MediaDataSource(IStringServiceManager stringService, IConfigMan configMan)
        {
            _StringService = stringService;
            _VideoPath = configMan.GetApplicationPreference("VideoPath");
            var dataPath = configMan.GetApplicationPreference("DataPath");
            _XMLFile = Path.Combine(dataPath, FeatureDemoDetails.COUNSELING_FILE);

            InitializeDataSource();
        }

        private void InitializeDataSource()
        {
            var xdocument = XElement.Load(_XMLFile);

            // The loaded XML is turned back into text and passed to XmlSerializer through a UTF-8
            // memory stream.
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(xdocument.ToString())))
            {
                var serializer = new XmlSerializer(typeof(CounselingPresenter));
                var counseling = (CounselingPresenter)serializer?.Deserialize(ms);

                foreach (var presenter in counseling.Presenters)
                {
                    // Only the first explanation of each presenter is read, and its header and
                    // text are string IDs rather than display text.
                    _CounselList.Add(new FeatureDemoDetails { FeatureName = _StringService.GetString(presenter?.Explanations[0].Header), FeatureExplanation = _StringService.GetString(presenter?.Explanations[0].Text) });
                }
            }
        }
    }
}
