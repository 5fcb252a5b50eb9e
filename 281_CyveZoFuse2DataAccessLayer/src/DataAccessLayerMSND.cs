using System.Xml.Linq;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.MultiMedia;
using CyveZo.Fuse3.MultiMedia.Interfaces.Common;
using CyveZo.Fuse3.MultiMedia.Interfaces;

namespace CyveZo.Fuse2.DataAccessLayer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Loads sounds from the common sound file and the file for the current language into the
    /// shared multimedia instance. Sounds whose audio file is missing on disk are skipped.
    /// </summary>
    public class DataAccessLayerMSND : IDisposable
    {
        private const string ENGLISH_BASED = "en-";
        private const int BitwiseZero = 0;
        /// <summary>
        /// Count of sounds that came from the common file. Language sounds are appended after this
        /// index, so a language reload can drop everything past it and keep the common part.
        /// </summary>
        private int _TotalCommonSounds = 0;
        private Dictionary<int, string> _CommonEnvironmentEnums = new Dictionary<int, string>();
        private Dictionary<int, string> _EnvironmentEnums = new Dictionary<int, string>();
        private readonly IStringServiceManager _StrServiceManager;
        private readonly IMultiMedia _MultiMediaInstance;
        private readonly List<string> _SoundFileList;
        private readonly string _MediaFilePath;
        private readonly string _BaseFilePath;

        public DataAccessLayerMSND(IStringServiceManager strServiceManager, IMultiMedia mediaInstance, List<string> soundFileList, string mediaFilePath)
        {
            _MultiMediaInstance = mediaInstance;
            _StrServiceManager = strServiceManager;
            _SoundFileList = soundFileList;
            _MediaFilePath = mediaFilePath;
            // The base folder is the parent of the media path once any trailing backslash is
            // trimmed, so "C:\Media\Sounds\" gives "C:\Media". With a null or empty path it stays
            // null, and the GetMSND lookups then find nothing.
            if (!String.IsNullOrEmpty(mediaFilePath))
                _BaseFilePath = Path.GetDirectoryName(mediaFilePath.TrimEnd('\\'));
        }

        /// <summary>
        /// Load MultiMedia sound files.
        /// </summary>
        /// <returns></returns>
        public bool LoadMultiMediaFiles()
        {
            bool blRetVal = LoadMultiMediaFiles(true, true);
            return blRetVal;

        }

        /// <summary>
        /// The common file must load before the language file. The language pass reuses the common
        /// count and reads the common file's SDM and SDMV tables. Returns true when neither part is
        /// requested.
        /// </summary>
        public bool LoadMultiMediaFiles(bool isCommon, bool isSpecific)
        {
            if (_MultiMediaInstance.Sounds == null)
                _MultiMediaInstance.Sounds = new List<ISound>();

            if (!isCommon && !isSpecific)
                return true;

            // The non-short-circuit & is harmless here because both operands are plain bools. The
            // && on the next line skips the language load if the common load fails.
            if (isCommon & isSpecific)
                return LoadCommonMediaFiles() && LoadLanguageMediaFiles();
            if (isCommon)
                return LoadCommonMediaFiles();
            if (isSpecific)
                return LoadLanguageMediaFiles(); 
            
            return false;
        }

        private bool LoadCommonMediaFiles()
        {
            bool blRetVal = false;
            try
            {
                if (_SoundFileList.Count != 0)
                {
                    XElement xEleCommonMediaRoot = GetCommonMediaSound(_SoundFileList);

                    if (xEleCommonMediaRoot != null)
                    {
                        XElement soundDimensions = LoadSoundDimensions(xEleCommonMediaRoot);
                        XElement sounds = LoadSounds(xEleCommonMediaRoot, xEleCommonMediaRoot);
                        // Recorded after the common sounds are added, so it includes only sounds
                        // whose files exist, plus any sounds already in the list.
                        _TotalCommonSounds = _MultiMediaInstance.Sounds.Count;
                    }                    
                }
                blRetVal = true;
            }
            catch (Exception ex)
            {
                throw new DFuseException("Unable to LoadCommonMediaFiles", ExceptionSeverity.Abort, 0, ex);
            }

            return blRetVal;
        }

        private XElement GetCommonMediaSound(List<string> mediaSoundsXmlList)
        {
            // Matches by substring, so any listed path that contains "CommonSounds.msnd" is
            // accepted, and the first such path wins.
            var multimediaFileName = mediaSoundsXmlList.FirstOrDefault(p => p.Contains("CommonSounds.msnd"));
            return LoadMediaElementFromFile(multimediaFileName);
        }

        private XElement GetSpecificLanguageMediaSound(List<string> mediaSoundsXmlList)
        {
            XElement xEleSpecificLanguageMediaRoot = null;
            // Matches any path containing the language string. If nothing matches and the language
            // contains "en-", it falls back to the first English file. Other languages get no
            // fallback and return null.
            var multimediaFileName = mediaSoundsXmlList.FirstOrDefault(p => p.Contains(_StrServiceManager.Language));
            if (string.IsNullOrEmpty(multimediaFileName) && _StrServiceManager.Language.Contains(ENGLISH_BASED))
                multimediaFileName = mediaSoundsXmlList.FirstOrDefault(p => p.Contains(ENGLISH_BASED));

            if (!string.IsNullOrEmpty(multimediaFileName))
                xEleSpecificLanguageMediaRoot = LoadMediaElementFromFile(multimediaFileName);

            return xEleSpecificLanguageMediaRoot;
        }

        private XElement LoadMediaElementFromFile(string elementFileName)
        {            
            XElement xEleMediaRoot = null;
            try
            {
                if (!string.IsNullOrEmpty(elementFileName))
                {
                    xEleMediaRoot = LoadMediaSoundsXml(elementFileName);
                    if (xEleMediaRoot == null)
                        throw new DFuseException("Multimedia File load error", ExceptionSeverity.Minor);
                }
                else
                {
                    // A missing common file resets the common count before throwing. The inner
                    // Minor exception is then wrapped as Abort by the catch below.
                    _TotalCommonSounds = 0;
                    throw new DFuseException("Common Sound File missing error!", ExceptionSeverity.Minor);
                }
            }
            catch (Exception ex)
            { 
                throw new DFuseException("Unable to LoadMediaElementFromFile", ExceptionSeverity.Abort, 0, ex); 
            }
            return xEleMediaRoot;
        }

        private bool LoadLanguageMediaFiles()
        {
            // Drops any language sounds from an earlier load so that repeated calls do not pile up
            // duplicates. The common sounds at indexes below _TotalCommonSounds are kept.
            if(_MultiMediaInstance.Sounds != null && _MultiMediaInstance.Sounds.Count > _TotalCommonSounds)
            {
                _MultiMediaInstance.Sounds.RemoveRange(_TotalCommonSounds, _MultiMediaInstance.Sounds.Count - _TotalCommonSounds);
            }
            bool blRetVal = false;
            try
            {
                if (_SoundFileList.Count > 0)
                {
                    XElement xEleSpecificLanguageMediaRoot = GetSpecificLanguageMediaSound(_SoundFileList);
                    if (xEleSpecificLanguageMediaRoot != null)
                    {                        
                        // Re-reads the common file because the language sounds resolve their SDM
                        // and SDMV bits against the common file's enum tables, not the language
                        // file's.
                        XElement xEleCommonMediaRoot = GetCommonMediaSound(_SoundFileList);

                        if (xEleCommonMediaRoot != null)
                        {
                            XElement sounds = LoadSounds(xEleSpecificLanguageMediaRoot, xEleCommonMediaRoot);
                        }
                    }
                    // Selects the first value of the first dimension as the current value. This
                    // still runs when no language file was found.
                    if (_MultiMediaInstance.SoundDimensions.Count != 0 && _MultiMediaInstance.SoundDimensions[0].Values.Count != 0)
                        _MultiMediaInstance.SoundDimensions[0].Value = _MultiMediaInstance.SoundDimensions[0].Values[0];

                    blRetVal = true;
                }
            }
            catch (Exception ex)
            {
                throw new DFuseException("Unable to LoadLanguageMediaFiles", ExceptionSeverity.Abort, 0, ex);
            }

            return blRetVal;
        }

        private XElement LoadMediaSoundsXml(string multiMediaFileName)
        {            
            XElement xEleMediaRoot = null;
            try
            {
                xEleMediaRoot = XElement.Load(multiMediaFileName);
            }
            catch (Exception ex)
            { 
                throw new DFuseException("Unable to LoadMediaSoundsXml", ExceptionSeverity.Abort, 0, ex); 
            }
            return xEleMediaRoot;
        }

        private XElement LoadSoundDimensions(XElement xEleMediaRoot)
        {
            XElement xEleSoundDimensions = null;

            if (xEleMediaRoot != null)
            {
                xEleSoundDimensions = xEleMediaRoot.Element("SoundDimensions");
            }

            try
            {
                if (_MultiMediaInstance.SoundDimensions == null)
                {
                    _MultiMediaInstance.SoundDimensions = new List<ISoundDimension>();
                }
                else
                {
                    // Clear is followed by an assignment of a new list, so any other holder of the
                    // old list reference sees it emptied.
                    _MultiMediaInstance.SoundDimensions.Clear();
                }

                //  Get SoundDimensions.
                _MultiMediaInstance.SoundDimensions = (from dim in xEleSoundDimensions.Elements()
                                                       select new SoundDimension()
                                                       {
                                                           ID = Int32.Parse(dim.Attribute("ID").Value, CultureInfo.InvariantCulture),
                                                           Key = dim.Name.ToString(),
                                                           Name = _StrServiceManager.GetString(dim.Element("StringId").Value),
                                                           Values = GetSoundDimValues(dim)
                                                       }).ToList<ISoundDimension>();


            }
            catch (Exception ex)
            { 
                throw new DFuseException("Unable to LoadSoundDimensions", ExceptionSeverity.Abort, 0, ex); 
            }

            return xEleSoundDimensions;
        }
        
        private List<ISoundDimensionValue> GetSoundDimValues(XElement xEleDim)
        {
            List<ISoundDimensionValue> lstDimValues = new List<ISoundDimensionValue>();

            // Children whose T attribute is "P", compared case-insensitively, are excluded. A
            // child without T throws a NullReferenceException.
            lstDimValues = (from dv in xEleDim.Elements().Where(
                            dv => dv.Attribute("T").Value.ToUpper() != "P")
                            select
                                new SoundDimensionValue()
                                {
                                    ID = Int32.Parse(dv.Attribute("ID").Value, CultureInfo.InvariantCulture),
                                    Key = dv.Name.ToString(),
                                    Dimension = (SoundDimensionModes)(Int32.Parse(xEleDim.Attribute("ID").Value, CultureInfo.InvariantCulture)),
                                    Name = _StrServiceManager.GetString(dv.Element("StringId").Value)
                                }).ToList<ISoundDimensionValue>();

            return lstDimValues;
        }

        private XElement LoadSounds(XElement xEleMediaRoot, XElement xEleCommonMediaRoot)
        {            
            XElement xEleSounds = null;

            if (xEleMediaRoot != null)
                xEleSounds = xEleMediaRoot.Element("Sounds");

            try
            {
                if (_MultiMediaInstance.Sounds == null)
                {
                    _MultiMediaInstance.Sounds = new List<ISound>();
                }

                //Get Sounds
                var soundList = (from sound in xEleSounds.Elements()
                                 select
                                     new Sound
                                     {
                                         ID = Int32.Parse(sound.Attribute("ID").Value, CultureInfo.InvariantCulture),
                                         FilePath = _MediaFilePath + sound.Element("SoundPath").Value,
                                         Language = sound.Attribute("LN") == null ? string.Empty : MapEnumToString(sound.Attribute("LN").Value, "LN", "MultiMediaData", xEleMediaRoot),
                                         PicturePath = _MediaFilePath + sound.Element("PicturePath").Value,
                                         MinimumIntensity = float.Parse(sound.Element("MinIntensity").Value, CultureInfo.InvariantCulture),
                                         MaximumIntensity = float.Parse(sound.Element("MaxIntensity").Value, CultureInfo.InvariantCulture),
                                         AverageIntensity = float.Parse(sound.Element("AvgIntensity").Value, CultureInfo.InvariantCulture),
                                         Dimensions = GetDimEnums(sound.Attribute("SDM").Value, xEleCommonMediaRoot),
                                         DimensionValues = GetDimValueEnums(sound.Attribute("SDMV").Value, xEleCommonMediaRoot),
                                         Name = _StrServiceManager.GetString(sound.Element("StringId").Value),
                                         RelatedSounds = sound.Element("RelatedSounds").Elements("SoundID").Select(RelatedS => Int32.Parse(RelatedS.Value, CultureInfo.InvariantCulture)).ToList<int>(),
                                         Dimension = (SoundDimensionModes)(Int32.Parse(sound.Attribute("SDM").Value, CultureInfo.InvariantCulture)),
                                         DimensionValue = (SoundDimensionOptions)(Int32.Parse(sound.Attribute("SDMV").Value, CultureInfo.InvariantCulture)),
                                         Environments = sound.Attribute("EV") != null ? GetEnvironments("EV", sound.Attribute("EV").Value, xEleMediaRoot) : null,

                                     }).ToList<ISound>();


                // Every sound is parsed first, so one malformed entry aborts the load even when
                // its audio file is absent.
                foreach (Sound soundFile in soundList)
                {
                    if (File.Exists(soundFile.FilePath))
                        _MultiMediaInstance.Sounds.Add(soundFile);
                }

            }
            catch (Exception ex)
            {
                throw new DFuseException("Unable to LoadSounds", ExceptionSeverity.Abort, 0, ex);
            }

            return xEleSounds;
        }

        private List<string> GetEnvironments(string attrib, string evFilter, XElement xEleMediaRoot)
        {
            List<string> environments = new List<string>();

            if (string.IsNullOrEmpty(evFilter))
                return environments;

            int filterValue = int.Parse(evFilter, CultureInfo.InvariantCulture);

            // The table is filled only once per instance, from whichever root is passed first.
            // Later calls with a different file reuse that first file's names.
            if (_EnvironmentEnums.Count == 0)
            {
                foreach (XElement value in xEleMediaRoot.Element(attrib).Elements())
                {
                    _EnvironmentEnums.Add(Int32.Parse(value.Value, CultureInfo.InvariantCulture), value.Name.ToString());
                }
            }

            // An exact key match returns just that name. Otherwise every key whose bits are all
            // set in the filter is returned. For example, filter 6 with keys 2, 4 and 8 gives the
            // names for 2 and 4. A key of 0 always matches in this fallback.
            if (_EnvironmentEnums.ContainsKey(filterValue))
            {
                environments.Add(_EnvironmentEnums[filterValue]);
            }
            else
            {
                foreach (int key in _EnvironmentEnums.Keys)
                {
                    if ((key & filterValue) == key)
                    { environments.Add(_EnvironmentEnums[key]); }
                }
            }

            return environments;
        }

        #region Get Media Files from file system methods.

        internal XElement GetMSNDLanguageElement(string langId)
        {
            try
            {


                FileInfo[] msndFiles;

                msndFiles = GetMSNDFiles(_BaseFilePath, langId + "*.msnd");

                // A file is loaded only when exactly one file matches. If none or several match,
                // the method returns null.
                if (msndFiles != null && msndFiles.Length == 1)
                {
                    FileInfo fi = msndFiles[0];

                    XElement eleMedia = XElement.Load(fi.FullName);

                    return eleMedia;
                }

            }
            catch (Exception ex)
            { 
                throw new DFuseException("Unable to Load Language Specific Sounds", ExceptionSeverity.Abort, 0, ex); 
            }
            return null;
        }

        internal FileInfo[] GetMSNDFiles(string folderPath, string filesWildcardName)
        {
            if (string.IsNullOrEmpty(folderPath) || string.IsNullOrEmpty(filesWildcardName))
                return null;

            try
            {
                
                DirectoryInfo di = new DirectoryInfo(folderPath);

                // Any IO or access error is swallowed and reported as null, the same as an empty
                // folder or pattern.
                return di.GetFiles(filesWildcardName);
            }
            catch
            {
                return null;
            }
        }

        internal XElement GetMSNDCommonElement()
        {
            try
            {


                FileInfo[] msndFiles;
                msndFiles = GetMSNDFiles(_BaseFilePath, "Common*msnd");

                if (msndFiles != null && msndFiles.Length == 1)
                {
                    FileInfo fi = msndFiles[0];
                    return XElement.Load(fi.FullName);
                }

            }
            catch (Exception ex)
            {
                throw new DFuseException("Unable to Common Sounds",ExceptionSeverity.Abort,0,ex);
            }
            return null;
        }

        #endregion

        #region Common Routines

        internal String MapEnumToString(string strEnumValue, string strEnumType, string strFileType, XElement languageMSND)
        {
            string strRetVal = string.Empty;
            try
            {
                long lEnumValue = long.Parse(strEnumValue, CultureInfo.InvariantCulture);

                // A match needs exactly one child whose numeric value equals the code. A duplicate
                // or missing value throws, and that is reported as Abort.
                var matchingNames = (from v in languageMSND.Element(strEnumType).Elements()
                                    where long.Parse(v.Value, CultureInfo.InvariantCulture) == lEnumValue
                                    select v.Name.ToString()).ToList<String>();

                if (matchingNames.Count != 1)
                {
                    throw new DFuseException("Media file error, check the Enum element from media file: " + strEnumType, ExceptionSeverity.Minor);
                }
                else
                {
                    strRetVal = matchingNames.First();
                }

            }
            catch (Exception ex)
            {
                throw new DFuseException("Unable to MapEnumToString", ExceptionSeverity.Abort, 0, ex);
            }

            return strRetVal;
        }

        internal List<Enum> GetDimEnums(string sValue, XElement commonSounds)
        {
            List<Enum> lReturn = new List<Enum>();

            try
            {
                if (commonSounds == null)
                {
                    commonSounds = GetMSNDCommonElement();
                }

                long lSDM = long.Parse(sValue, CultureInfo.InvariantCulture);
                foreach (XElement dim in commonSounds.Element("SDM").Elements())
                {
                    var dimVal = long.Parse(dim.Value, CultureInfo.InvariantCulture);
                    // Each SDM child whose bits overlap the sound's mask is added, so a mask of 3
                    // yields the dimensions 1 and 2.
                    if ((dimVal & lSDM) > BitwiseZero)
                    {
                        lReturn.Add((SoundDimensionModes)((int)dimVal));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DFuseException("Unable to GetDimEnums", ExceptionSeverity.Abort, 0, ex);
            }
            return lReturn;
        }

        internal List<Enum> GetDimValueEnums(string sValue, XElement commonSounds)
        {
            var lReturn = new List<Enum>();

            try
            {
                if (commonSounds == null)
                {
                    commonSounds = GetMSNDCommonElement();
                }

                long lSDMV = long.Parse(sValue, CultureInfo.InvariantCulture);
                foreach (XElement dimVal in commonSounds.Element("SDMV").Elements())
                {
                    long val = long.Parse(dimVal.Value, CultureInfo.InvariantCulture);

                    // The masks 1, 32 and 512 are special cases rather than bit tests. A mask of 1
                    // takes every value, 32 takes values strictly between 32 and 512, and 512
                    // takes values above 512. Any other mask takes values that share a bit with
                    // it.
                    if (lSDMV == 1L)
                    {
                        lReturn.Add(((SoundDimensionOptions)((int)val)));
                    }
                    else if (lSDMV == 32L)
                    {
                        if (val > 32L && val < 512L)
                            lReturn.Add(((SoundDimensionOptions)((int)val)));
                    }
                    else if (lSDMV == 512L)
                    {
                        if (val > 512L)
                            lReturn.Add(((SoundDimensionOptions)((int)val)));
                    }
                    else if ((val & lSDMV) > BitwiseZero)
                    {
                        lReturn.Add(((SoundDimensionOptions)((int)val)));

                    }
                }
            }
            catch (Exception ex)
            {
                throw new DFuseException("Unable to GetDimValueEnums", ExceptionSeverity.Abort, 0, ex);
            }
            return lReturn;

        }

        internal List<string> GetCommonEnvironments(string attrib, string evFilter, XElement commonSounds)
        {
            List<string> environments = new List<string>();

            if (string.IsNullOrEmpty(evFilter))
                return environments;

            try
            {
                if (commonSounds == null)
                {
                    commonSounds = GetMSNDCommonElement();
                }

                if (commonSounds == null)
                    throw new ArgumentNullException();

                int filterValue = int.Parse(evFilter, CultureInfo.InvariantCulture);

                // Cached separately from _EnvironmentEnums so that the common tables and the
                // language tables stay independent, but it is still filled only once per instance.
                if (_CommonEnvironmentEnums.Count == 0)
                {
                    foreach (XElement value in commonSounds.Element(attrib).Elements())
                    {
                        _CommonEnvironmentEnums.Add(Int32.Parse(value.Value, CultureInfo.InvariantCulture), value.Name.ToString());
                    }
                }

                if (_CommonEnvironmentEnums.ContainsKey(filterValue))
                {
                    environments.Add(_CommonEnvironmentEnums[filterValue]);
                }
                else
                {
                    foreach (int key in _CommonEnvironmentEnums.Keys)
                    {
                        if ((key & filterValue) == key)
                        { environments.Add(_CommonEnvironmentEnums[key]); }
                    }
                }

            }
            catch (Exception ex)
            { 
                throw new DFuseException("Unable to GetCommonEnvironments", ExceptionSeverity.Abort, 0, ex); 
            }
            return environments;
        }

        #endregion

        #region IDisposable Support
        private bool _disposedValue = false;

        /// <summary>
        /// No resources are released. Only the disposed flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                _disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
