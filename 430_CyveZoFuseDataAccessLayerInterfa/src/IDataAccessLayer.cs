using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace CyveZo.Fuse.DataAccessLayerInterface
{
    /// <summary>
    /// Resolves a path setting by its key.
    /// </summary>
    public delegate string GetPathHandler(string key);

    /// <summary>
    /// Hands out the data loader of the data-access assembly, which the configuration loads by
    /// reflection.
    /// </summary>
    public interface IDataLoaderGetter
    {
        IDataAccessLayer Loader { get; }
    }

    /// <summary>
    /// The data files' loader as the configuration calls it: the domain objects it fills are
    /// passed as object, since the data-access layer knows their types and the configuration
    /// does not.
    /// </summary>
    public interface IDataAccessLayer
    {
        string BrandName { get; set; }
        string MarketFilesPath { get; set; }
        string MultiMediaFilePath { get; set; }
        string MarketingThumbnailsPath { get; set; }
        string AnimationsPath { get; set; }
        string ThumbnailsPath { get; set; }
        string ImagePath { get; set; }
        bool MarketingFeaturesAvailable { get; set; }
        GetPathHandler GetPath { get; set; }

        bool GetDataFiles(string dataPath);
        void GetDataFilesVersionInfo();
        bool SavePreferenceData(object sourcepreference);
        void LoadPediatricPreferenceData();
        bool LoadPreferenceData();
        bool LoadPreferenceData(object sourcepreference);
        bool LoadResponseOffsetData(ref object responseOffset, object product);
        bool LoadActiveProductData(ref object activeProductObj);
        bool LoadProductCatalog(object catalog);
        bool LoadProductCatalog(object catalog, string algoPackageName);
        void LoadProgramData(ref object activeProductObj, int index);
        bool LoadTBWCategoryData(ref object activeProductObj);
        void LoadVideoLinks(object productObj);
        bool LoadADLData(ref object activeProductObj);
        bool LoadSpecifications(object productObj);
        Dictionary<string, Dictionary<string, string>> LoadDefeaturedProductValues(ref object activeProductObj);
        Dictionary<string, Dictionary<string, string>> LoadDefeaturedProgramValues(ref object activeProductObj);
        object LoadEnvironmentsAndItsFeaturesFromLatestAlgoPackage(object productObj);
        void LoadProgramEnvironmentIncludeExcludeList(ref Dictionary<short, List<string>> excludeList, ref Dictionary<short, List<string>> includeList);
        void LoadFittingRangeValues(object productObj, bool isClosed);
        object LoadPhysicalPropertiesList(object productObj);
        void LoadMarketProductData(object catalog);
        void LoadProductData(object productObj, string xmlEleName, string productProperty);
        bool LoadMultiMediaFiles();
        bool LoadMultiMediaFiles(bool isCommon, bool isSpecific);
        XElement GetMSNDLanguageElement(string languageID);
        string MapEnumToString(string strEnumValue, string strEnumType, string strFileType, XElement languageMSND);
        List<Enum> GetDimEnums(string sValue, XElement commonSounds);
        List<Enum> GetDimValueEnums(string sValue, XElement commonSounds);
        List<string> GetCommonEnvironments(string attrib, string evFilter, XElement commonSounds);
        List<long> GetProgramFeaturesByProduct(object productObj);
        int GetAvailableProgramCount(object productObj);
    }
}
