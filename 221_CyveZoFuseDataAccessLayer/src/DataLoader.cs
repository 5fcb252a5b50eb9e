namespace CyveZo.Fuse.DataAccessLayer
{
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.DataAccessLayerInterface;
    using CyveZo.Fuse.DataAccessLayer.MarketExtension;
    using CyveZo.Fuse.Domain;
    using CyveZo.Fuse.DomainSupport;
    using CyveZo.Fuse.Support;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Numerics;
    using System.Windows.Forms;
    using System.Xml.Linq;

    /// <summary>
    /// Implements the logic needed to load Xml files containing 
    /// backoffice generated data using the IDataLoader interface
    /// as the interface to this implementation.
    /// The api here allows returning specific subsets of device
    /// data by using IFilters class as a criteria parameter.
    /// </summary>
    public sealed partial class DataLoader : IDataAccessLayer
    {
        private static DataLoader _DataLoaderInstance;
        // Windows member variables
        private string XmlPath;
        private string DONOTUSEFOLDERPATH = Application.UserAppDataPath;
        private string DONOTUSEFOLDERPATH2 = Application.CommonAppDataPath;     // e.g. C:\ProgramData\CyveZo\Talac\5.1.0.0000
        /// <summary>
        /// Removing ProductVersion gives the version-independent parent folder, for example
        /// "...\Talac\5.1.0.0000" becomes "...\Talac\". The Replace call would also remove any
        /// other place where the version text appears in the path.
        /// </summary>
        private string userAppData = Application.UserAppDataPath.Replace(Application.ProductVersion, string.Empty); // e.g. C:\Users\<user>\AppData\Roaming\CyveZo\Talac\
        public string CommonAppData = Application.CommonAppDataPath.Replace(Application.ProductVersion, string.Empty); // e.g. C:\ProgramData\CyveZo\Talac\. This path is used by SystemDesign RC tab.
        // The catalog being build
        private ProductCatalog _Catalog;
        SortedList<string, List<string>> _DataList = new SortedList<string, List<string>>();
        // Loaded algo packages
        private SortedList<string, string> _AlgoPackages = new SortedList<string, string>();  /* where key = MarketVersionKey, value = algoPackage. */  
        private SortedList<string, string> _ExtendedAlgoPackages = new SortedList<string, string>(); /* where key = MarketVersionKey, value = algoPackage. */
        private Dictionary<string, string> _LoadedAlgoPackages = new Dictionary<string, string>();/* where key = algoPackage, value = version string. */
        /*where they are: ServiceProvider -> _DataRequestHandler.LoadProductData() and -> _DataRequestHandler.ValidateExtendedProductSet().
          they are used here in the following manner: 
          1. LoadMarketProductData() - loads the first Spd file into scope and goes on to load other files as needed.  
          2. LoadProductCatalog() - then validates its products and loads its gains; then validates then repeats with the remaining packages.
        */
        private MarketData _MarketData;

        private const string ENGLISH_BASED = "en-";
        private int _TotalCommonSounds;
        private static object _CurrentVersion;

        // Preference elements
        private XElement xmlMainPref;
        private XElement xmlUserPref;
        private XElement xmlMktPref;
        private XElement xmlMachinePref;
        private XElement xmlBrandPref;

        // A dictionary of enums to represent the Environemnts
        // needed to save state of displayed Acclimatization Environments
        // The Index of the dictionary can be used as the enum
        private Dictionary<int, string> _EnvironmentEnums = new Dictionary<int, string>();
        private Dictionary<int, string> _CommonEnvironmentEnums = new Dictionary<int, string>();

        // Private constructor to create the dataloader elements
        private DataLoader()
        {
        }

        /// <summary>
        /// Singleton
        /// </summary>
        public static DataLoader DataLoaderInstance
        {
            get 
            {
                // The lock is taken on every access, so only one instance is ever created even
                // when the first calls come from several threads at once.
                lock (_LockObject)
                {
                    if (_DataLoaderInstance == null)
                    {
                        _DataLoaderInstance = new DataLoader();
                    }
                }
                
                return _DataLoaderInstance;
            }
        }

        #region XML element constants

        // Hardware elements
        internal const string StrTargetRule = "TargetRule";

        #endregion // XML element constants

        #region Private Members

        private string _CurrentAlgoPackage;
        private XElement _RootElement;

        #endregion Private Members
 
        /// <summary>
        /// The extraction of accessory program indexes relies on this value, so changing it would
        /// shift those indexes.
        /// </summary>
        private const int AccessoryProgramStartIndex = 5; // do not change - automatically hard coded into the Xml extraction when extracting indexing for app progs

        #region IDataLoader Members

        private const string DefaultRestoreEnvName = "Basic";
        private const string PHYSICAL_PROPERTY_FEATURE = "PhysicalPropertyFeature";
        /// <summary>
        /// this is used for get combine path
        /// </summary>
        public GetPathHandler GetPath { get; set; }

        #region Private Members

        /// <summary>
        /// Helper function to validate that the Xml file path is valid
        /// </summary>
        /// <param name="path">The Xml Directory</param>
        /// <returns>An Instance of DirectoryInfo class for the specified directory.</returns>
        private DirectoryInfo ValidateXmlPath(string path)
        {
            // A null path throws NullReferenceException here, not the message below.
            if (path.Length == 0)
            {
                throw new Exception("Xml file path cannot be empty.");
            }
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException(string.Format("The path specified [{0}] does not exists", path));
            }

            this.XmlPath = path;
            // Adding the trailing separator lets later code build file paths by simple
            // concatenation.
            if (this.XmlPath.EndsWith("" + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) == false)
            {
                this.XmlPath = string.Format("{0}{1}", this.XmlPath, Path.DirectorySeparatorChar); // make sure the path ends with a separator
            }
            DirectoryInfo di = new DirectoryInfo(this.XmlPath);
            if (di == null) // this can happen when a null string or a non-existing directory gets passed in to DirectoryInfo constructor above. This check can be moved to the function that calls ValidateXMLPath
            {
                throw new NullReferenceException(string.Format("The directory information for {0} is null", this.XmlPath));
            }
            return di;
        }

        /// <summary>
        /// Helper function to return the filter value as a BigInteger
        /// </summary>
        /// <param name="element"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private static BigInteger GetFilterValue(XElement element, string id)
        {
            // -1 is returned when the attribute is absent, which FilterMatches reads as "all bits
            // set" on the item side and as "no filtering" on the filter side.
            BigInteger result = -1;

            if (element == null)
            {
                throw new NullReferenceException("The element passed was null");
            }

            if (string.IsNullOrEmpty(id))
            {
                throw new NullReferenceException("The filter id attribute passed is null or empty");
            }

            if (element.Attribute(id) != null)
            {
                // Parsing uses the invariant culture so the value does not depend on the user's
                // regional settings. A value that is not an integer throws FormatException, which
                // is not caught here.
                result = BigInteger.Parse(element.Attribute(id).Value, CultureInfo.InvariantCulture);
            }

            return result;
        }

        /// <summary>
        /// Helper function to return a long filter value
        /// </summary>
        /// <param name="element"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private static long GetLongFilterValue(XElement element, string id)
        {
            long result = -1;

            if (element == null)
            {
                throw new NullReferenceException("The element passed was null");
            }

            if (string.IsNullOrEmpty(id))
            {
                throw new NullReferenceException("The filter id attribute passed is null or empty");
            }

            if (element.Attribute(id) != null)
            {
                // The value must fit in a long, or long.Parse throws OverflowException. An absent
                // attribute yields -1, as in GetFilterValue.
                result = long.Parse(element.Attribute(id).Value, CultureInfo.InvariantCulture);
            }

            return result;
        }

        /// <summary>
        /// Checks to see if the FF filter specified in the Xml Element matches the filter value
        /// </summary>
        /// <param name="element">The Xml Element containing the Filter</param>
        /// <param name="filterValue">The Filter value to be checked against</param>
        /// <returns>true if the value in the Xml Element matches the filter value, else false</returns>
        private static bool MatchesFF(XElement element, BigInteger filterValue)
        {
            return MatchesFilter(element, filterValue, "FF");
        }

        /// <summary>
        /// Checks to see if the FF filter specified in the Xml Element matches the filter value
        /// </summary>
        /// <param name="element">The Xml Element containing the Filter</param>
        /// <param name="filter">The Filter value to be checked against</param>
        /// <returns>true if the value in the Xml Element matches the filter value, else false</returns>
        private static bool MatchesFF(XElement element, IFilters filter)
        {
            ValidateFilterInstance(filter);

            return MatchesFF(element, filter.lFF);
        }

        /// <summary>
        /// Checks to see if the PP filter specified in the Xml Element matches the filter value
        /// </summary>
        /// <param name="element">The Xml Element containing the Filter</param>
        /// <param name="filterValue">The Filter value to be checked against</param>
        /// <returns>true if the value in the Xml Element matches the filter value, else false</returns>
        private static bool MatchesPP(XElement element, BigInteger filterValue)
        {
            return MatchesFilter(element, filterValue, "PP");
        }

        /// <summary>
        /// Checks to see if the PP filter specified in the Xml Element matches the filter value
        /// </summary>
        /// <param name="element">The Xml Element containing the Filter</param>
        /// <param name="filter">The Filter value to be checked against</param>
        /// <returns>true if the value in the Xml Element matches the filter value, else false</returns>
        private static bool MatchesPP(XElement element, IFilters filter)
        {
            ValidateFilterInstance(filter);

            return MatchesPP(element, filter.lPP);
        }

        /// <summary>
        /// Checks to see if the EV filter specified in the Xml Element matches the filter value
        /// </summary>
        /// <param name="element">The Xml Element containing the Filter</param>
        /// <param name="filterValue">The Filter value to be checked against</param>
        /// <returns>true if the value in the Xml Element matches the filter value, else false</returns>
        private static bool MatchesEV(XElement element, long filterValue)
        {
            return MatchesFilter(element, filterValue, "EV");
        }

        /// <summary>
        /// Checks to see if the EV filter specified in the Xml Element matches the filter value
        /// </summary>
        /// <param name="element">The Xml Element containing the Filter</param>
        /// <param name="filter">The Filter value to be checked against</param>
        /// <returns>true if the value in the Xml Element matches the filter value, else false</returns>
        private static bool MatchesEV(XElement element, IFilters filter)
        {
            ValidateFilterInstance(filter);

            return MatchesEV(element, filter.lEV);
        }

        /// <summary>
        /// Checks to see if the BR filter specified in the Xml Element matches the filter value
        /// </summary>
        /// <param name="element">The Xml Element containing the Filter</param>
        /// <param name="filterValue">The Filter value to be checked against</param>
        /// <returns>true if the value in the Xml Element matches the filter value, else false</returns>
        private static bool MatchesBR(XElement element, BigInteger filterValue)
        {
            return MatchesFilter(element, filterValue, "BR");
        }

        /// <summary>
        /// Checks to see if the BR filter specified in the Xml Element matches the filter value
        /// </summary>
        /// <param name="element">The Xml Element containing the Filter</param>
        /// <param name="filter">The Filter value to be checked against</param>
        /// <returns>true if the value in the Xml Element matches the filter value, else false</returns>
        private static bool MatchesBR(XElement element, IFilters filter)
        {
            ValidateFilterInstance(filter);

            return MatchesBR(element, filter.lBR);
        }

        /// <summary>
        /// A generic method for getting filter values from Xml elements
        /// </summary>
        /// <param name="element">The filter element</param>
        /// <param name="filterValue">The value to filter from</param>
        /// <param name="filterID">The filter ID</param>
        /// <returns>true if the values match, else false</returns>
        private static bool MatchesFilter(XElement element, BigInteger filterValue, string filterID)
        {
            return FilterMatches(GetFilterValue(element, filterID), filterValue);
        }

        /// <summary>
        /// A generic method for getting filter values from Xml elements
        /// </summary>
        /// <param name="element">The filter element</param>
        /// <param name="filterValue">The value to filter from</param>
        /// <param name="filterID">The filter ID</param>
        /// <returns>true if the values match, else false</returns>
        private static bool MatchesFilter(XElement element, long filterValue, string filterID)
        {
            return FilterMatches(GetLongFilterValue(element, filterID), filterValue);
        }

        /// <summary>
        /// Matches FF filters
        /// </summary>
        /// <param name="item">The ProductFilter item</param>
        /// <param name="filterValue">The value to filter from</param>
        /// <returns>true if the filter matches, else false</returns>
        private static bool MatchesFF(IFilters item, BigInteger filterValue)
        {
            ValidateFilterInstance(item);

            return FilterMatches(item.lFF, filterValue);
        }

        /// <summary>
        /// Matches PP filters
        /// </summary>
        /// <param name="item">The ProductFilter item</param>
        /// <param name="filterValue">The value to filter from</param>
        /// <returns>true if the filter matches, else false</returns>
        private static bool MatchesPP(IFilters item, BigInteger filterValue)
        {
            ValidateFilterInstance(item);

            return FilterMatches(item.lPP, filterValue);
        }

        /// <summary>
        /// Matches EV filters
        /// </summary>
        /// <param name="item">The ProductFilter item</param>
        /// <param name="filterValue">The value to filter from</param>
        /// <returns>true if the filter matches, else false</returns>
        private static bool MatchesEV(IFilters item, long filterValue)
        {
            ValidateFilterInstance(item);

            return FilterMatches(item.lEV, filterValue);
        }

        /// <summary>
        /// Performs a BitWise AND of the itemValue and the filterValue. If the filterValue is -1, then
        /// no filtering is done.
        /// </summary>
        /// <param name="itemValue">The value of the item being checked</param>
        /// <param name="filterValue">The value of the filter</param>
        /// <returns>true if the values match the criteria</returns>
        private static bool FilterMatches(BigInteger itemValue, BigInteger filterValue)
        {
            // A filter of -1 means "no filtering" and matches every item. Otherwise the item
            // matches when the two masks share at least one set bit, e.g. filter 0b0110 and item
            // 0b0100 give 4 > 0, a match; item 0b1001 gives 0, no match. An item value of -1
            // (attribute absent) has every bit set in two's complement, so it matches any filter
            // that has a bit set.
            return filterValue == -1 || ((filterValue & itemValue) > 0);
        }

        /// <summary>
        /// Performs a BitWise AND of the itemValue and the filterValue. If the filterValue is -1, then
        /// no filtering is done.
        /// </summary>
        /// <param name="itemValue">The value of the item being checked</param>
        /// <param name="filterValue">The value of the filter</param>
        /// <returns>true if the values match the criteria</returns>
        private static bool FilterMatches(long itemValue, long filterValue)
        {
            // Same rule as the BigInteger overload for 64-bit masks. If bit 63 is set in both
            // values, the AND is negative and fails the "> 0" test, so that bit alone never
            // produces a match.
            return filterValue == -1 || ((filterValue & itemValue) > 0);
        }

        /// <summary>
        /// Matches the CurrentAlgoPackage property
        /// </summary>
        /// <param name="item">The ProductFilter item</param>
        /// <returns>true if Product item Algo package matches the specified package, else false</returns>
        private bool MatchesCurrentAlgo(IProductFilter item)
        {
            ValidateFilterInstance(item);

            return item.AlgoPackage == CurrentAlgoPackage;
        }

        /// <summary>
        /// Checks if the Xml element is not
        /// </summary>
        /// <param name="element">An Xml element to check</param>
        /// <returns>true if the element is not null or empty</returns>
        private static bool ElementHasValue(XElement element)
        {
            return element != null && !string.IsNullOrEmpty(element.Value);
        }

        /// <summary>
        /// Reads the X and Y filters from the stream and populates the item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="element"></param>
        private static void LoadFilterValues(IFilters item, XElement element)
        {
            item.lFF = GetFilterValue(element, "FF");
            item.lPP = GetFilterValue(element, "PP");
            item.lBR = GetFilterValue(element, "BR");
            item.lEV = GetLongFilterValue(element, "EV");
        }

        /// <summary>
        /// Verifies that the filter instance is not null
        /// </summary>
        /// <param name="filter">The object to check</param>
        private static void ValidateFilterInstance(IFilters filter)
        {
            if (filter == null)
            {
                throw new NullReferenceException("The filter instance passed is null");
            }
        }

        #endregion Private Members

        /// <summary>
        /// Method to populate the ObjectRepository with all the data.
        /// NOTE: This method does not populate the ObjectIndex table.
        /// That should be done via a call to PopulateObjectIndex
        /// </summary>
        /// <param name="catalog">The catalog to be used</param>
        public void LoadMarketProductData(object catalog)
        {
            Logger.LogTimeStudyStart("LoadMarketProductData");

            try
            {
                _Catalog = catalog as ProductCatalog;
                if (_Catalog == null)
                {
                    throw new ArgumentNullException("The product catalog argument can't be null");
                }

                // Throws KeyNotFoundException if GetDataFiles has not run first or found no .spd
                // files. Files are processed in the order they appear in the list.
                foreach (string path in _DataList["SuperProductData"]) /* SuperProductData = Spd files */
                {
                    var xmlRoot = XElement.Load(path); // read first spd file into context (array is sorted)
                    if (xmlRoot == null)
                    {
                        // XElement.Load throws rather than returning null, so this early return is
                        // not expected to run. If it did, it would skip the checks and family
                        // setup below.
                        return;
                    }

                    // Every .spd file registers its algorithm package before the "no package"
                    // check below.
                    this.AddAlgoPackage(xmlRoot, path);

                    // Logging Spd version number in Version File
                    var xmlVersion = (XElement)xmlRoot.Element("Version");
                    if (xmlVersion != null)
                    {
                        var xaMajor = xmlVersion.Attribute("Major");
                        var xaMinor = xmlVersion.Attribute("Minor");
                        var xaDataVersion = xmlVersion.Attribute("DataVersion");
                        if (xaMajor != null && xaMinor != null && xaDataVersion != null)
                        {
                            Logger.LogData(
                                string.Format("SPD file version: {0}.{1}.{2} for {3}", xaMajor.Value, xaMinor.Value, xaDataVersion.Value, path),
                                false);
                        }
                    }
                    // we count on being this far. clean out the in-memory object if so
                    this.ClearXElementData(xmlRoot);
                }

                // Check for no algo package loaded
                if (!_AlgoPackages.Any())
                {
                    throw new DFuseException("No algo package loaded", ExceptionSeverity.Intermediate, 1);
                }

                // The upgrade list is loaded before the market data is created, and after all
                // packages are registered.
                LoadUpgradesList();

                // Get Market data from Spd files
                _MarketData = MarketManager.CreateMarketProductList(MarketFilesPath, CommonAppData, BrandName);

                // Only newly added families take an index, so the indexes follow the order in
                // which new families first appear in the market data, starting at 0. Families
                // already in the catalog keep their index.
                int marketFamilyIndex = 0;
                foreach (MarketFamily family in _MarketData.Families)
                {
                    // Families are matched by name, so a repeated name in the market data, or a
                    // name already in the catalog, does not add a second family.
                    ProductFamily pFamily = _Catalog.ProductFamilies.FirstOrDefault(pf => pf.Name == family.Name);
                    if (pFamily == null)
                    {
                        pFamily = new ProductFamily { MarketFamilyIndex = marketFamilyIndex++,Name = family.Name, IsPrivateLabel = family.IsPL > 0};
                        _Catalog.ProductFamilies.Add(pFamily);
                    }
                }
            }  
            finally
            {
                Logger.LogTimeStudyEnd("LoadMarketProductData", "LoadMarketProductData Load Time");
            }
        }


        /// <summary>
        /// Whenever market change happens, we need load the new changes
        /// </summary>
        /// <param name="catalog"></param>
        /// <param name="algoName"></param>
        /// <returns></returns>
        public bool LoadProductCatalog(object catalog, string algoName)
        {
            bool status = true;

            try
            {
                _Catalog = catalog as ProductCatalog;
                if (_Catalog == null)
                {
                    throw new ArgumentNullException("The product catalog argument can't be null");
                }

                // The no-argument load path depends on LoadMarketProductData having set
                // _MarketData.
                if (_MarketData == null) // cannot be here without market shown in UI
                {
                    throw new ArgumentNullException("Market Data should be loaded first");
                }

                // Initial load for marketFile
                MarketManager.LoadMarketFileToCatalogForSpecificAlgoPackage(ref _Catalog, _MarketData, algoName);

                // The base package is loaded before any upgrade, because upgrade loading reassigns
                // products that the base load placed in the catalog.
                LoadAlgoProductData(algoName); // load base package when market dropdown changes

                // Load Extended Algo Packages after the products info is loaded 
                foreach (var extPack in _ExtendedAlgoPackages.Keys) // if upgrade package exists, then in theory, we have a value in "_ExtendedAlgoPackages"
                {
                    // An upgrade key is taken to belong to the base package when it is strictly
                    // longer and contains the base name. For example, base "ABC" matches an
                    // upgrade key "ABC_X", but not "ABC" itself. This is a substring test, so a
                    // key that contains the name in any position also matches.
                    if (algoName.Length < extPack.Length && extPack.Contains(algoName)) // load upgrades
                    {
                        MarketManager.LoadMarketFileToCatalogForSpecificAlgoPackage(ref _Catalog, _MarketData, extPack);
                        ValidateAndLoadExtendedProducts(extPack); 
                    }
                }

            }
            catch (Exception ex)
            {
                Support.ExceptionHandler.HandleException(ex);

                status = false;
            }

            return status;
        }

        /// <summary>
        /// Method to populate the ObjectRepository with all the data.
        /// NOTE: This method does not populate the ObjectIndex table.
        /// That should be done via a call to PopulateObjectIndex
        /// </summary>
        /// <param name="catalog">The catalog to be used</param>
        /// <returns></returns>
        public bool LoadProductCatalog(object catalog)
        {
            bool status = true;
            Logger.LogTimeStudyStart("LoadProductCatalog");

            try
            {
                _Catalog = catalog as ProductCatalog;
                if (_Catalog == null)
                {
                    throw new ArgumentNullException("The product catalog argument can't be null");
                }

                // We create the products here AND SHOULD NOT SET THE PROGRAMS HERE.. THIS IS FOR
                //  proper separation of concerns
                MarketManager.LoadMarketFileToCatalog(ref _Catalog, _MarketData); // fills out product catalog (moved here to ease debug reading)
                // A false result from the base load is kept, but the upgrades still load. Only an
                // exception sets the status to false after this point.
                status = LoadAlgoProductData();  // load base package - use the first algo package that we read in
                ValidateAndLoadExtendedProducts(); // Load Extended Algo Packages after the products info is loaded
                UpdateUpgradeListIsReplacedFlag();
            }
            catch (Exception ex)
            {
                Support.ExceptionHandler.HandleException(ex);
                status = false;
            }
            finally
            {
                // The upgrade-list dirty flag is cleared even when loading fails, so a partial
                // load does not leave the list marked as changed.
                Session.Instance.ClearAllDirtyFlags(DirtyFlag.ProductUpgradeList); // see Session.cs
                Logger.LogTimeStudyEnd("LoadProductCatalog", "LoadProductCatalog Load Time");
            }
            return status;
        }

        private void ValidateAndLoadExtendedProducts(string algoPackage)
        {
            // Packages already in _LoadedAlgoPackages are skipped, so calling this again for the
            // same package does not reassign products or reload its data.
            if (!String.IsNullOrEmpty(algoPackage) && !_LoadedAlgoPackages.ContainsKey(algoPackage))
            {
                // This must come before RootElement is read, because the PP/FF/BR lookups below
                // are taken from the current package's root.
                SetCurrentAlgoPackage(algoPackage); // Make CurrentAlgoPackage = extension
                // First() throws InvalidOperationException if the package has no PP, FF or BR
                // element, or if BR has no children. This happens outside the per-program try, so
                // it escapes to the caller.
                var xePP = RootElement.Descendants("PP").First().Elements();
                var xeFF = RootElement.Descendants("FF").First().Elements();
                var xeBR = RootElement.Descendants("BR").First().Elements().First(); // single br element

                foreach (var xeProgram in xePP)
                {
                    foreach (var xeFitRange in xeFF)
                    {
                        try
                        {
                            // PP
                            if (xeProgram.Name != "All" && xeFitRange.Name != "All")
                            {

                                // The product ID fragment is built as BR.Root.Program.FitRange.
                                // For example, BR element "B1", root "Pkg", program "P2" and fit
                                // range "F3" give "B1.Pkg.P2.F3". Products whose ID contains this
                                // fragment are moved to the upgrade package.
                                string deviceId = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", xeBR.Name, RootElement.Name.LocalName, xeProgram.Name, xeFitRange.Name);

                                // increase list of package programs we are interested in
                                List<Product> listOfProducts = new List<Product>();
                                listOfProducts.AddRange(_Catalog.MasterProductList.Where(p => p.ProductID.Contains(deviceId)));
                                if(listOfProducts.Count > 0)
                                {
                                    listOfProducts.ForEach(p => 
                                    {       
                                        p.AlgoPackage = algoPackage;
                                    });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Support.ExceptionHandler.HandleException(ex);
                        }
                    }
                }
                // Add extended package info also

                LoadAlgoProductData(algoPackage);
            }
        }

        private void ValidateAndLoadExtendedProducts()
        {
            foreach (var extAlgoPackage in _ExtendedAlgoPackages.Keys)
            {
                ValidateAndLoadExtendedProducts(extAlgoPackage);
            }
        }

        /// <summary>
        /// Returns the products matching the FF and PP filters and the current algo package
        /// </summary>
        /// <param name="lff">The FF filter value</param>
        /// <param name="lpp">The PP filter value</param>
        /// <returns>The list of matching products</returns>
        private List<Product> GetProductsList(BigInteger lff, BigInteger lpp)
        {
            List<Product> products = new List<Product>();
            // In Industry mode the whole master list is searched. In other modes only family
            // products are searched, plus replaced products from the master list. A product that
            // is both in a family and replaced can appear twice.
            if (Session.Instance.Mode == FittingMode.Industry)
            {
                products.AddRange(_Catalog.MasterProductList.Where(p => MatchesFF(p, lff) && MatchesPP(p, lpp) && MatchesCurrentAlgo(p)));
            }
            else
            {
                products.AddRange(_Catalog.ProductFamilies.SelectMany(pf => pf.Products.Where(p => MatchesFF(p, lff) && MatchesPP(p, lpp) && MatchesCurrentAlgo(p))));
                products.AddRange(_Catalog.MasterProductList.Where(p => p.IsReplaced && MatchesFF(p, lff) && MatchesPP(p, lpp) && MatchesCurrentAlgo(p)));
            }
            return products;
        }

        #region Public Members

        /// <summary>
        /// Market Attribute.
        /// </summary>
        public string BrandName { get; set; }

        /// <summary>
        /// Market files path attribute.
        /// </summary>
        public string MarketFilesPath { get; set; }

        /// <summary>
        /// MultiMedia data Attribut.
        /// </summary>
        public string MultiMediaFilePath { get; set; }

        /// <summary>
        /// Marketing thumbnails attribute.
        /// </summary>
        public string MarketingThumbnailsPath { get; set; }

        /// <summary>
        /// Thumbnails attribute.
        /// </summary>
        public string ThumbnailsPath { get; set; }

        /// <summary>
        /// Animations attribute.
        /// </summary>
        public string AnimationsPath { get; set; }

        /// <summary>
        /// Images attribute.
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// Indicates whether Marketing features are available or not
        /// </summary>
        public bool MarketingFeaturesAvailable { get; set; }
               
        /// <summary>
        /// Loads the different xml files with default data associated with the BO.
        /// </summary>
        /// <param name="filePath">The directory containing the Xml files for the data</param>
        /// <returns>true if the xml files were loaded successfully, else false</returns>
        public bool GetDataFiles(string filePath)
        {
            bool hasSuccess = true;

            try
            {
                ValidateXmlPath(filePath);
                List<string> xmlSuperProductList = new List<string>();
                List<string> xmlReponseOffsetList = new List<string>();
                List<string> xmlMediaSoundsList = new List<string>();                

                // The list is cleared before rebuilding, because SortedList.Add throws on a
                // duplicate key when this method is called again.
                this._DataList.Clear();
    
                DirectoryInfo xmlDirectory = new DirectoryInfo(this.XmlPath); // reads directories where xml files are. 
                Console.WriteLine(xmlDirectory.FullName);
                if (xmlDirectory != null)
                {
                    // We init the spddata list here 
                    //We should load ALL ro and spd files in the animations folder 
                    string spdExtension = String.Format(".{0}", "spd");
                    IEnumerable<FileInfo> spdFiles = from f in xmlDirectory.GetFiles("*" + spdExtension) where f.Extension == spdExtension select f;

                    foreach (FileInfo file in spdFiles)
                    {
                        xmlSuperProductList.Add(file.FullName);
                        Console.WriteLine(file.FullName);
                    }

                    if (xmlSuperProductList.Count() > 0)
                    {
                        _DataList.Add("SuperProductData", xmlSuperProductList);
                    }
                    else
                    {
                        // Having no .spd file counts as a failure. The exception is caught below
                        // and the method returns false.
                        throw new Exception();
                    }

                    // Initialize the Response offset data
                    // We should load ALL ro and spd files in the animations folder (including upgrade packages)
                    foreach (FileInfo file in xmlDirectory.GetFiles("*." + "ro"))
                    {
                        xmlReponseOffsetList.Add(file.FullName);
                        Console.WriteLine(file.FullName);
                    }

                    if (xmlReponseOffsetList.Count() > 0)
                    {
                        _DataList.Add("ResponseOffsetData", xmlReponseOffsetList);
                    }
                 
                    // Media sounds are skipped when running inside the tools domain.
                    if (AppDomain.CurrentDomain.ToString().ToUpper().Contains("CyveZo.Fuse.Tools".ToUpper()) == false)
                    {
                        string mediaPath = this.ValidateFolderPath(this.MultiMediaFilePath);
                        if(String.IsNullOrEmpty(mediaPath) == false)
                        {

                            // The trailing separator is removed so that GetDirectoryName returns
                            // the parent of the media folder instead of the media folder itself.
                            mediaPath = mediaPath.TrimEnd(new char[] { '\\' });
                            if (mediaPath.Length > 1)
                            {
                                string parentMediaFolder = Path.GetDirectoryName(mediaPath);
                                this.ReadMediaSoundFile(xmlMediaSoundsList, parentMediaFolder);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Support.ExceptionHandler.HandleException(ex);

                hasSuccess = false;
            }

            return hasSuccess;
        }

        private string ValidateFolderPath(string path)
        {
            // An empty result means the path is missing or does not exist. Callers test for this
            // instead of catching an exception.
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            if (Directory.Exists(path) == false)
            {
                return string.Empty;
            }
            if (path.EndsWith("" + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) == false)
            {
                path = string.Format("{0}{1}", path, Path.DirectorySeparatorChar); // make sure the path ends with a separator
            }
            DirectoryInfo di = new DirectoryInfo(path);
            if (di == null) // this can happen when a null string or a non-existing directory gets passed in to DirectoryInfo constructor above. This check can be moved to the function that calls ValidateXMLPath
            {
                throw new NullReferenceException(string.Format("The directory information for {0} is null", path));
            }
            return path;
        }

        private void ReadMediaSoundFile(List<string> xmlMediaSoundsList, string folderPath)
        {
            // Media sound files are looked for in an MSND subfolder next to the configured media
            // folder, not inside it.
            string mediaSoundFileFolder = Path.Combine(folderPath, @"MSND\");

            if (!Directory.Exists(mediaSoundFileFolder))
            {
                return;
            }
            //Whenever new data comes, we may have new msn files
            //Now it does not read media sound for each msn file. it just need 1 file
            //because the media sound is defined in 1 msn file.
            // if we wanna validate for different models, MediaFilePath need to change in config file
            DirectoryInfo xmlDirectory = new DirectoryInfo(mediaSoundFileFolder); //  MSND files listed here
            try
            {
                foreach (FileInfo file in xmlDirectory.GetFiles("*." + "msnd"))
                {
                    xmlMediaSoundsList.Add(file.FullName);
                    Console.WriteLine(file.FullName);
                }

                if (xmlMediaSoundsList.Count() > 0)
                {
                    // Reaching here twice without clearing _DataList would throw on the duplicate
                    // key. GetDataFiles clears the list first.
                    _DataList.Add("MultiMediaData", xmlMediaSoundsList);
                }
            }
            catch (Exception)
            {
                throw new Exception(@"Media sound files are not loaded!");
            }
        }

        /// <summary>
        /// Loads the data file version info - used when exporting FIT data for DACHS to jump start its version
        /// number increment strategy
        /// </summary>
        public void GetDataFilesVersionInfo()
        {
            try
            {
                if (string.IsNullOrEmpty(this.XmlPath))
                {
                    throw new DFuseException("GetDataFileVersionInfo: Xml file path cannnot be null.", ExceptionSeverity.Intermediate, 0);
                }

                VersionInfoCollection versionInfoColl = Session.Instance.VersionInfoColl;
                string[] fileNames = Directory.GetFiles(this.XmlPath, "*.*", SearchOption.TopDirectoryOnly);

                foreach (string fileName in fileNames)
                {
                    var fileInfo = new FileInfo(fileName);
                    // Only these data-file extensions are versioned. Each matching file must parse
                    // as XML, or it is reported as a warning and left out.
                    if (fileInfo.Extension == ".pref" || fileInfo.Extension == ".xml" || fileInfo.Extension == ".msnd" ||
                        fileInfo.Extension == ".xlf" || fileInfo.Extension == ".ro" || fileInfo.Extension == ".spd")
                    {
                        try
                        {
                            var verInfo = new VersionInfo();
                            verInfo.FileName = fileInfo.FullName;
                            verInfo.Date = fileInfo.LastWriteTime;
                            verInfo.Size = fileInfo.Length;
                            verInfo.Name = fileInfo.Name;
                            XDocument xDoc = null;
                            
                            try
                            {
                                xDoc = XDocument.Load(fileInfo.FullName);                                                         
                            }
                            catch(System.Xml.XmlException xex)
                            {
                                // Catch exception for corrupt file
                                throw new DFuseException(String.Format(CultureInfo.InvariantCulture, "The file {0} did not load correctly{1}{2}", fileInfo.Name, System.Environment.NewLine, xex.Message), ExceptionSeverity.Warning, 0);
                            }
                            

                            // Version Thing
                            IEnumerable<XElement> versions = xDoc.Descendants("Version").Select(t => t);
                            // If a file has several Version elements, the last one that carries
                            // each attribute wins.
                            foreach (XElement version in versions)
                            {
                                if (version.Attribute("Major") != null)
                                {
                                    verInfo.MajorVersion = Int32.Parse(version.Attribute("Major").Value, CultureInfo.InvariantCulture);
                                }

                                if (version.Attribute("Minor") != null)
                                {
                                    verInfo.MinorVersion = Int32.Parse(version.Attribute("Minor").Value, CultureInfo.InvariantCulture);
                                }

                                if (version.Attribute("DataVersion") != null)
                                {
                                    verInfo.BuildNumber = Int32.Parse(version.Attribute("DataVersion").Value, CultureInfo.InvariantCulture);
                                }

                            }

                            // Check for localization files
                            if (versions.Count() == 0)
                            {
                                versions = xDoc.Descendants("xliff").Select(t => t);
                                foreach (var version in versions)
                                {
                                    // this is for when we check Locs. Version aren't in this format for locs.
                                    string[] varr = version.Attribute("Version".ToLower()).Value.Split('.');
                                    if (varr.Count() >= 1)
                                    {
                                        verInfo.MajorVersion = Int32.Parse(varr[0], CultureInfo.InvariantCulture);
                                    }

                                    if (varr.Count() >= 2)
                                    {
                                        verInfo.MinorVersion = Int32.Parse(varr[1], CultureInfo.InvariantCulture);
                                    }

                                    if (varr.Count() >= 3)
                                    {
                                        verInfo.BuildNumber = Int32.Parse(varr[2], CultureInfo.InvariantCulture);
                                    }

                                    if (varr.Count() >= 4)
                                    {
                                        verInfo.RevisionNumber = Int32.Parse(varr[3], CultureInfo.InvariantCulture);
                                    }

                                }
                            }

                            versionInfoColl.Add(verInfo);
                        }
                        catch (DFuseException ex) // this also allows the versioninfo to no get added for any error caught here
                        {
                            Support.ExceptionHandler.HandleException(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {               
                Support.ExceptionHandler.HandleException(ex);
            }
        }

        #endregion Public Members

        #endregion // IDataLoader Members
   }
}
