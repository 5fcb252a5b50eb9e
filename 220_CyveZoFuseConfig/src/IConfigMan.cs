using CyveZo.Fuse.Library.StringService;
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse.Config
{
    /// <summary>
    /// Contract for product, program, preference and counseling-media configuration;
    /// implementations raise PathsChanged when counseling paths are reassigned.
    /// </summary>
    public interface IConfigMan
    {
        string CounselingCommonAudioPath { get; }

        string CounselingCommonImagesPath { get; }

        string CounselingCommonPath { get; }

        string CounselingCommonVideoPath { get; }

        string CounselingHierarchyFile { get; }

        string CounselingLanguagePath { get; }

        string CounselingLocalizedAudioPath { get; }

        string CounselingLocalizedImagesPath { get; }

        string CounselingLocalizedVideoPath { get; }

        bool CounselingResourcesAvailable { get; }

        /// <summary>
        /// AssistApp version current in use by Fuse
        /// </summary>
        int AssistAppVersion { get; }

        string GetAppPreference(string sPrefName);

        int GetAvailableProgramCount(object productObj);

        void GetDataFilesVersionInfo();

        List<long> GetProgramFeaturesByProduct(object productObj);

        /// <summary>
        /// The product is passed by ref, so an implementation may replace the caller's instance as
        /// well as fill it in.
        /// </summary>
        bool LoadActiveProductData(ref object activeProductObj);

        bool LoadADLData(ref object activeProductObj);

        // Load defeature values
        Dictionary<string, Dictionary<string, string>> LoadDefeaturedProductValues(ref object activeProductObj);

        Dictionary<string, Dictionary<string, string>> LoadDefeaturedProgramValues(ref object activeProductObj);

        /// <summary>
        /// Loads environments and features captured in Fit algorithm algorithm package file
        /// </summary>
        object LoadEnvironmentsAndItsFeaturesFromLatestAlgoPackage(object productObj = null);

        bool LoadMultiMediaFiles();

        bool LoadMultiMediaFiles(bool isCommon, bool isSpecific);

        void LoadPediatricPreferenceData();

        bool LoadPreferenceData();

        bool LoadPreferenceData(object sourcepreference);

        bool LoadProductCatalog(object catalog);

        void LoadProgramData(ref object activeProductObj, int index);

        /// <summary>
        /// Both dictionaries are passed by ref and keyed by a short program identifier, so an
        /// implementation may replace either one, not only add entries.
        /// </summary>
        void LoadProgramEnvironmentIncludeExcludeList(ref Dictionary<short, List<string>> excludeList, ref Dictionary<short, List<string>> includeList);

        bool LoadSpecifications(object productObj);

        bool LoadTBWCategoryData(ref object activeProductObj);
        void LoadVideoLinks(object productObj);
        /// <summary>
        /// Subscribers should re-read the Counseling path properties when this fires, since cached
        /// values may be stale.
        /// </summary>
        event EventHandler PathsChanged;

        void SavePreferences(object sourcepreference);

        /// <summary>
        /// The Localized paths depend on the language given here, so call this before reading them.
        /// </summary>
        void SetCounselingLocalizedPaths(string language);

        /// <summary>
        /// Instance of StringServiceManager class.
        /// </summary>
        IStringServiceManager StrServiceManager { get; set; }

        /// <summary>
        /// Loads the fitting ramge values.
        /// </summary>
        /// <param name="productObj">The product object.</param>
        /// <param name="isClosed">if set to <c>true</c> [is closed].</param>
        void LoadFittingRangeValues(object productObj, bool isClosed);

        /// <summary>
        /// Loads only neccessary fields when operating in offline.
        /// </summary>
        /// <param name="productObj">The product object.</param>
        /// <param name="xmlEleName">Name of the XML ele.</param>
        /// <param name="ProductProperty">The product property.</param>
        void LoadProductData(object productObj, string xmlEleName, string ProductProperty);

        /// <summary>
        /// Loads the response offset data.
        /// </summary>
        /// <param name="ResponseOffsetObj">The response offset object.</param>
        /// <param name="product">The product.</param>
        /// <returns>True- successful</returns>
        bool LoadResponseOffsetData(ref object ResponseOffsetObj, object product);
    }
}
