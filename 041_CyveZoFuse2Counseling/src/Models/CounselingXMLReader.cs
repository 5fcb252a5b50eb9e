/*
 * Reads two kinds of XML data for counseling: sample audiograms from a file under the configured
 * data path, and sound assets from either a language-specific folder or a language-independent
 * folder. The constructor works out every file path once, from configuration preferences and the
 * string service's current language. The read methods load their XML again on each call, and each
 * load overwrites the shared _XDocument. GetSamples and GetSoundFiles are lazy iterators, so
 * parsing happens only as the caller enumerates. ReadSoundFiles and LoadLanguageIndependentFiles
 * return null when their file is missing, so a caller can try the language folder first and then
 * fall back.
 */
namespace CyveZo.Fuse2.Counseling.Models
{
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse3.Configuration.Interfaces;
    using CyveZo.Fuse3.Logging.Interfaces;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;
    using CyveZo.XPlatform.Logging.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Class to read the CounselingAudiograms.xml to fill in the Sample Audiograms.
    /// </summary>
    internal class CounselingXMLReader
    {
        private const string AUDIOGRAMS_XML_FILE = "CounselingAudiograms.xml";
        private const string LANGUAGE_INDEPENDENT = "LanguageIndependent";
        private const string SOUND_XML_FILE = "HLSIM.xml";
        private IStringServiceManager _StringService;
        private XDocument _XDocument;

        private ICyveZoLogger _Logger;
        private IConfigMan _ConfigMan;
        private string _AudiogramXmlFile;

        private string _HLSimXmlFile;
        private string _HLSimXmlPath;
        private string _HLSimXmlLanguageIndependentFile;
        private string _HLSimXmlLanguageIndependentPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="CounselingXMLReader" /> class.
        /// </summary>
        /// <param name="stringService">String Service</param>
        /// <param name="logger">Logger</param>
        /// <param name="configMan">Config Manager</param>
        public CounselingXMLReader(IStringServiceManager stringService, ICyveZoLogger logger, IConfigMan configMan)
        {
            _StringService = stringService;
            _Logger = logger;
            _ConfigMan = configMan;

            // The path is fixed here. A missing file is only logged, and the failure comes later,
            // when GetSamples is enumerated and XDocument.Load throws.
            this._AudiogramXmlFile = Path.Combine(configMan.GetApplicationPreference("DataPath"), AUDIOGRAMS_XML_FILE);
            if (!File.Exists(_AudiogramXmlFile))
            {
                _Logger.Log(_AudiogramXmlFile + " is not found.", Category.Warning);
            }

            // This must run after _ConfigMan and _StringService are assigned, because the path
            // lookup reads both.
            this.SetHearingLossSimulatorXMLPath();
        }

        /// <summary>
        /// Sets the name of the hearing loss simulator XML path.
        /// </summary>
        private void SetHearingLossSimulatorXMLPath()
        {
            // The first candidate folder is the HLSimPath preference joined with the language
            // string, for example HLSimPath\de-DE.
            this._HLSimXmlPath = Path.Combine(_ConfigMan.GetApplicationPreference("HLSimPath"), _StringService.Language);

            if (!Directory.Exists(this._HLSimXmlPath))
            {
                // If that folder is missing, the code tries a folder named after the parent
                // culture's English name, so de-DE gives HLSimPath\German. If neither exists, the
                // first candidate is kept, and ReadSoundFiles then finds no file and returns null.
                CultureInfo culture = CultureInfo.GetCultureInfo(_StringService.Language);
                if (culture != null)
                {
                    string tempHLSimXmlPath = Path.Combine(_ConfigMan.GetApplicationPreference("HLSimPath"), culture.Parent.EnglishName);
                    if (Directory.Exists(tempHLSimXmlPath))
                    {
                        this._HLSimXmlPath = tempHLSimXmlPath;
                    }
                }
            }

            this._HLSimXmlFile = Path.Combine(this._HLSimXmlPath, SOUND_XML_FILE);
            // The language-independent folder comes straight from configuration, with no existence
            // check. LoadLanguageIndependentFiles checks for the file instead.
            this._HLSimXmlLanguageIndependentPath = _ConfigMan.GetApplicationPreference("HLSimLanguageIndependentPath");
            this._HLSimXmlLanguageIndependentFile = Path.Combine(this._HLSimXmlLanguageIndependentPath, SOUND_XML_FILE);
        }

        /// <summary>
        /// Gets the samples audiograms
        /// </summary>
        /// <returns>Sample Audiograms</returns>
        internal IEnumerable<SampleAudiogram> GetSamples()
        {
            // Because this method is an iterator, the load happens on the first MoveNext, not on
            // the call. Every new enumeration reads the file again.
            _XDocument = XDocument.Load(_AudiogramXmlFile);
            foreach (XElement eleAudigram in _XDocument.Descendants("Audiogram"))
            {
                SampleAudiogram sampleAudiogram = new SampleAudiogram();
                // Missing attributes become null through ?. rather than throwing.
                sampleAudiogram.ID = eleAudigram.Attribute("ID")?.Value;
                sampleAudiogram.SampleAudiogramName = _StringService.GetString(eleAudigram.Attribute("DescriptionID")?.Value);
                sampleAudiogram.Type = eleAudigram.Attribute("Type")?.Value;

                AudiogramCurve sampleValues = new AudiogramCurve();
                sampleValues.Type = AudiogramCurveType.AirConduction;

                // Every Point element at any depth below this Audiogram becomes one curve point,
                // in document order.
                foreach (XElement elePoint in eleAudigram.Descendants("Point"))
                {
                    short freq = 0;
                    double intensity = 0;
                    // A failed TryParse leaves 0, so a missing or malformed frequency becomes a
                    // point at 0 Hz rather than being skipped.
                    Int16.TryParse(elePoint.Attribute("frequency")?.Value, out freq);
                    // Only digits and the current culture's decimal separator are allowed. A sign
                    // makes the parse fail, so "-5" reads as intensity 0.
                    double.TryParse(elePoint.Attribute("intensity")?.Value, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out intensity);
                    sampleValues.AddPoint(new AudiogramPoint(freq, intensity));
                }

                sampleAudiogram.SampleValues = sampleValues;
                // Each audiogram is handed out as soon as its points are read, before the next
                // Audiogram element is parsed.
                yield return sampleAudiogram;
            }
        }

        /// <summary>
        /// Reads the sound files.
        /// </summary>
        /// <returns>Collection of SoundInfo</returns>
        internal IEnumerable<SoundInfo> ReadSoundFiles()
        {
            // READ SoundFiles From HLSim.xml
            if (File.Exists(this._HLSimXmlFile))
            {
                // Unlike GetSamples, this method loads eagerly at call time. Only the conversion
                // to SoundInfo is deferred.
                _XDocument = XDocument.Load(this._HLSimXmlFile);
                this._Logger.Log(this._HLSimXmlFile + " is found and now loading its content sound files.", Category.Debug);
                // Sound file names are resolved against the folder the XML came from, so the
                // assets must sit next to HLSIM.xml.
                return this.GetSoundFiles(_XDocument.Descendants("SoundAsset"), this._HLSimXmlPath);
            }
            else
            {
                this._Logger.Log(this._HLSimXmlFile + " is not found. Trying to load LanguageIndependent sound files.", Category.Debug);
                // This returns null, not an empty sequence, so callers must check for it before
                // enumerating.
                return null;
            }
        }

        /// <summary>
        /// Loads the language independent file.
        /// </summary>
        /// <returns>Collection of SoundInfo</returns>
        internal IEnumerable<SoundInfo> LoadLanguageIndependentFiles()
        {
            // READ Sound LanguageIndependent Files From HLSim.xml
            if (File.Exists(this._HLSimXmlLanguageIndependentFile))
            {
                _XDocument = XDocument.Load(this._HLSimXmlLanguageIndependentFile);
                this._Logger.Log(this._HLSimXmlLanguageIndependentFile + " is found and now loading its content sound files.", Category.Debug);
                return this.GetSoundFiles(_XDocument.Descendants("SoundAsset"), this._HLSimXmlLanguageIndependentPath);
            }
            else
            {
                this._Logger.Log(this._HLSimXmlLanguageIndependentFile + " is not found. No HLSIM.xml found.", Category.Debug);
                return null;
            }
        }

        /// <summary>
        /// Gets the sound files.
        /// </summary>
        /// <param name="elements">Xml Elements</param>
        /// <param name="path">HL Sim Xml file path</param>
        /// <returns>Collection of SoundInfo</returns>
        private IEnumerable<SoundInfo> GetSoundFiles(IEnumerable<XElement> elements, string path)
        {
            foreach (var ele in elements)
            {
                SoundInfo info = new SoundInfo();
                // Every SoundAsset must carry both Name and SoundName. A missing one makes .Value
                // throw NullReferenceException during enumeration.
                info.Name = _StringService.GetString(ele.Attribute("Name").Value);
                info.Path = Path.Combine(path, ele.Attribute("SoundName").Value);
                yield return info;
            }
        }
    }
}
