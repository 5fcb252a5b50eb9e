/*
 * Loads a product's market definitions from an XML file in a subfolder of a source directory. It
 * exposes them as product properties, a list of Market objects and a list of common files. The
 * constructor fixes the folder and file paths. Parse then loads the document once, fills the
 * product properties and builds the markets depending on the read state, and reloads the common
 * file list whatever the state. BuildMarketList reads ProductCode and Brand, which GetProductInfo
 * sets earlier in the same Parse, so product info has to be read first. Each market file's
 * destination folder comes from an MsiWrapper property plus a brand-specific subfolder.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using FuseCACSharp.BusinessObjects;

namespace FuseCACSharp.DataAccess
{
    /// <summary>
    /// Holds the parsed product and market data for one Markets.xml; the market list only grows, so
    /// each Parse call that builds markets appends to what earlier calls added.
    /// </summary>
    internal class MarketList
    {
        #region CONSTANTS
        /// <summary>
        /// Combined with SourceDir in the constructor, so the file read is always
        /// sourcedir\Markets\Markets.xml unless XmlFile is set later.
        /// </summary>
        private const string XML_FILE_NAME = "Markets.xml";
        /// <summary>
        /// Used both as the folder under the source directory and as the element name that holds
        /// Market elements in BuildMarketList.
        /// </summary>
        private const string XML_FOLDER_NAME = "Markets";
        /// <summary>
        /// Appended by EnsureTrailingBackslash so every market destination path ends in a
        /// separator.
        /// </summary>
        private const string BACKSLASH = "\\";
        /// <summary>
        /// Language name used when no Languages entry matches the LCID, and again as the
        /// display-name fallback when the chosen language has no entry for a market.
        /// </summary>
        private string LANGUAGE_DEFAULT = "English";
        #endregion

        #region MARKET LIST

        /// <summary>
        /// Parse only acts on ProductOnly and ProductAndMarkets; PrecompileAssembliesOnly and None
        /// reach the default branch, which logs and reads no product or market data.
        /// </summary>
        public enum MarketListReadStates
        {
            ProductOnly,
            PrecompileAssembliesOnly,
            ProductAndMarkets,
            None
        }

        /// <summary>
        /// Path of the XML file Parse loads; set from SourceDir by the constructor and replaceable
        /// through XmlFile.
        /// </summary>
        private string _xmlFile;
        private List<Market> _marketList;
        /// <summary>
        /// When null, BuildMarketList resolves destinations through static MsiWrapper calls keyed
        /// by ProductCode; otherwise it asks this instance.
        /// </summary>
        private MsiWrapper _msiwrapper;

        internal string XmlFile
        {
            get { return _xmlFile; }
            set { _xmlFile = value; }
        }

        internal string ProductCode { get; set; }
        internal string ProductName { get; set; }
        internal string ExeName { get; set; }
        internal string SourceDir { get; set; }
        internal string Brand { get; set; }
        internal string ProductVersion { get; set; }
        internal string AssistAppVersion { get; set; }
        internal string GTIN { get; set; }
        internal string PreviousProductCode { get; set; }
        internal string PreviousProductVersion { get; set; }
        internal string PreviousExeName { get; set; }
        internal string PreviousProductName { get; set; }
        internal string PreviousGTIN { get; set; }
        internal string PreviousAssistAppVersion { get; set; }
        internal string DevOpsSubscriptionKey { get; set; }
        internal string DevOpsURI { get; set; }
        internal string Tag { get; set; }

        /// <summary>
        /// Passes a null wrapper, so destination lookups take the static ProductCode-based branch.
        /// </summary>
        public MarketList(string sourcedir) : this(sourcedir, null) { }

        public MarketList(string sourcedir, MsiWrapper msiwrapper)
        {
            // SourceDir becomes the Markets subfolder, and every source file path built later
            // (images, market files, common files) is relative to it.
            SourceDir = Path.Combine(sourcedir, XML_FOLDER_NAME);
            _xmlFile = Path.Combine(SourceDir, XML_FILE_NAME);
            _msiwrapper = msiwrapper;
            // Starts empty; only BuildMarketList adds to it.
            _marketList = new List<Market>();
            Logger.Instance().Write("MarketList constructor - succesfull");
        }

        /// <summary>
        /// The list of files that are common amongst all markets for the product
        /// </summary>
        public List<TargetFile> Files;

        /// <summary>
        /// Having a public GetEnumerator lets callers write foreach over a MarketList directly; it
        /// yields markets in the order they were added, which is their order in the XML.
        /// </summary>
        public IEnumerator<Market> GetEnumerator()
        {
            foreach (Market market in _marketList)
                yield return market;
        }

        internal void Parse(int LCID, MarketListReadStates marketListReadState)
        {
            // Only reachable when XmlFile was set to null or empty after construction, since the
            // constructor always sets a non-empty path.
            if (String.IsNullOrEmpty(_xmlFile))
                throw new XmlException("Markets File does not exist.");

            XDocument marketsDoc = new XDocument();

            // Any load failure, including a missing file, is reported as the same invalid-format
            // XmlException, so the exception does not tell a missing file from bad XML.
            try
            {
                marketsDoc = XDocument.Load(_xmlFile);
                Logger.Instance().Write("LoadMarketData: xml file loaded OK");
            }
            catch
            {
                throw new XmlException("Invalid XML format in markets file.");
            }

            switch (marketListReadState)
            {
                case MarketListReadStates.ProductOnly:
                    // A failed product read is only logged; Parse carries on, and the product
                    // properties keep whatever values they had before.
                    if (!GetProductInfo(marketsDoc))
                        Logger.Instance().Write("Badly formed product info in Markets file.");
                    break;

                case MarketListReadStates.ProductAndMarkets:
                    // Product info is read before markets because BuildMarketList copies
                    // ProductCode into each market and uses it and Brand to resolve destination
                    // paths.
                    if (!GetProductInfo(marketsDoc))
                        Logger.Instance().Write("Badly formed product info in Markets file.");

                    // Failures here are logged only; markets added before the failing element stay
                    // in the list.
                    if (!BuildMarketList(marketsDoc, LCID))
                        Logger.Instance().Write("Badly formed market data in Markets file.");
                    break;

                default:
                    Logger.Instance().Write("Parse was called without MarketListReadStates set");
                    break;
            }
            // Load for Common Files List
            LoadCommonFileListForCopy(marketsDoc);
        }


        /// <summary>
        /// Linear search using ordinal, case-sensitive string equality; returns the first market
        /// with that Id, or null if none matches or the list is empty.
        /// </summary>
        internal Market GetMarketById(string id)
        {
            foreach (Market market in _marketList)
            {
                if (id == market.Id)
                    return market;
            }
            return null;
        }

        /// <summary>
        /// Joins the Ids of markets flagged IsNordic with ", " in list order, e.g. Nordic markets A
        /// and B give "A, B"; returns an empty string when there are none.
        /// </summary>
        internal string GetNordicMarketList()
        {
            string returnList = string.Empty;
            Boolean firstMarket = true;
            foreach (Market market in (from mk in _marketList where mk.IsNordic == true select mk))
            {
                if (!firstMarket)
                    returnList += ", ";
                returnList += market.Id.ToString();
                firstMarket = false;
            }
            return returnList;
        }

        /// <summary>
        /// Get Product Information which is in the XML
        /// </summary>
        /// <param name="doc">Document element for the XML File</param>
        /// <returns></returns>
        private bool GetProductInfo(XDocument doc)
        {
            // If the document has no Product element, FirstOrDefault yields null and the first
            // property read throws; the catch turns that into a false return.
            try
            {
                // Get Product code and exe name from xml

                Logger.Instance().Write("GetProductInfo Executing the Query");

                // Only the first Product element is used; each missing attribute becomes an empty
                // string rather than null, so the properties are never null after a successful
                // read.
                var ProductVars =
                (from product in doc.Descendants("Product")
                 select new
                 {
                     productCode = product.Attribute("ProductCode") != null ? product.Attribute("ProductCode").Value : string.Empty,
                     exeName = product.Attribute("ExeName") != null ? product.Attribute("ExeName").Value : string.Empty,
                     productName = product.Attribute("ProductName") != null ? product.Attribute("ProductName").Value : string.Empty,
                     brand = product.Attribute("Brand") != null ? product.Attribute("Brand").Value : string.Empty,
                     productVersion = product.Attribute("ProductVersion") != null ? product.Attribute("ProductVersion").Value : string.Empty,
                     gtin = product.Attribute("GTIN") != null ? product.Attribute("GTIN").Value : string.Empty,
                     assistAppVersion = product.Attribute("AssistAppVersion") != null ? product.Attribute("AssistAppVersion").Value : string.Empty,
                     previousProductCode = product.Attribute("PreviousProductCode") != null ? product.Attribute("PreviousProductCode").Value : string.Empty,
                     previousExeName = product.Attribute("PreviousExeName") != null ? product.Attribute("PreviousExeName").Value : string.Empty,
                     previousProductVersion = product.Attribute("PreviousProductVersion") != null ? product.Attribute("PreviousProductVersion").Value : string.Empty,
                     previousProductName = product.Attribute("PreviousProductName") != null ? product.Attribute("PreviousProductName").Value : string.Empty,
                     previousGtin = product.Attribute("PreviousGTIN") != null ? product.Attribute("PreviousGTIN").Value : string.Empty,
                     previousAssistAppVersion = product.Attribute("PreviousAssistAppVersion") != null ? product.Attribute("PreviousAssistAppVersion").Value : string.Empty,
                     devOpsKey = product.Attribute("DevOpsKey") != null ? product.Attribute("DevOpsKey").Value : string.Empty,
                     devOpsURI = product.Attribute("DevOpsURI") != null ? product.Attribute("DevOpsURI").Value : string.Empty,
                     tag = product.Attribute("Tag") != null ? product.Attribute("Tag").Value : string.Empty

                 }).FirstOrDefault();

                // Properties are assigned one by one, so a failure partway would leave earlier
                // ones updated and later ones unchanged.
                ExeName = ProductVars.exeName.ToString();

                ProductCode = ProductVars.productCode.ToString();

                ProductName = ProductVars.productName.ToString();

                Brand = ProductVars.brand.ToString();

                ProductVersion = ProductVars.productVersion.ToString();

                GTIN = ProductVars.gtin.ToString();

                AssistAppVersion = ProductVars.assistAppVersion.ToString();

                PreviousProductCode = ProductVars.previousProductCode.ToString();

                PreviousExeName = ProductVars.previousExeName.ToString();

                PreviousProductVersion = ProductVars.previousProductVersion.ToString();

                PreviousProductName = ProductVars.previousProductName.ToString();

                PreviousGTIN = ProductVars.previousGtin.ToString();

                PreviousAssistAppVersion = ProductVars.previousAssistAppVersion.ToString();

                DevOpsSubscriptionKey = ProductVars.devOpsKey.ToString();

                DevOpsURI = ProductVars.devOpsURI.ToString();

                Tag = ProductVars.tag.ToString();

                Logger.Instance().Write("Read Product Code '" + ProductCode + "'  ,Exe Name '" + ExeName + "', Product Name is '" + ProductName + "' from market file");
            }
            catch (Exception ex)
            {
                Logger.Instance().Write("GetProductInfo in FuseCACsharp error: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// For example, "C:\App\Talrelio3" becomes "C:\App\Talrelio3\". A path that already ends in a
        /// backslash is returned as is.
        /// </summary>
        private static string EnsureTrailingBackslash(string dir)
        {
            // Callers pass Path.Combine results, so dir is never null here.
            if (!dir.EndsWith(BACKSLASH))
                dir += BACKSLASH;

            return dir;
        }

        /// <summary>
        /// Build the Market using the market file 
        /// </summary>
        /// <param name="doc">Document element for the XML File</param>
        /// <param name="LCID">Language code ID which is passed from the UI</param>
        /// <returns></returns>
        private bool BuildMarketList(XDocument doc, int LCID)
        {
            // Default language is set to English
            string displayLanguage = LANGUAGE_DEFAULT;

            // Any exception in the queries or the loop, such as a Languages entry without ID or
            // Name or a file element missing name, destpath or dest, ends the build and returns
            // false.
            try
            {
                // Read Language Name with Language Code from XML
                var readLanguage =
                            from Language in doc.Descendants("Product").Descendants("Languages").Elements()
                            select new { Id = Language.Attribute("ID").Value, Name = Language.Attribute("Name").Value };

                // Read Market Elements from XML
                var markets =
                from market in doc.Descendants("Product").Descendants(XML_FOLDER_NAME).Descendants("Market")

                select new
                {
                    Id = market.Attribute("ID") != null ? market.Attribute("ID").Value : string.Empty,
                    Image = market.Attribute("Image") != null ? market.Attribute("Image").Value : string.Empty,
                    IsNordic = market.Attribute("IsNordic") != null ? market.Attribute("IsNordic").Value : string.Empty,
                    DisplayNames =
                        from displayName in market.Descendants("DisplayNames").Elements()
                        select new { displayName.Name, displayName.Value },
                    Files =
                        from file in market.Descendants("files").Elements()
                        select new { Name = file.Attribute("name").Value, Destpath = file.Attribute("destpath").Value, Dest = file.Attribute("dest").Value }
                };

                // Assign the corresponding language display name for the selected language code
                foreach (var Language in readLanguage)
                {
                    // Compares the Language ID attribute as text with the decimal LCID, so an ID
                    // written with leading zeros or in hex will not match; the first match wins.
                    if (Language.Id == LCID.ToString())
                    {
                        displayLanguage = Language.Name;
                        break;
                    }

                }

                // Pre-incremented below, so Index is 1-based and follows document order: the first
                // Market element gets 1, the third gets 3.
                int marketIndex = 0;

                // Add detail of each market in the XML file in the market list
                foreach (var Element in markets)
                {
                    // Initialize Market object and assign values
                    Market marketElement = new Market();
                    marketElement.IsNordic = false;
                    marketElement.Index = ++marketIndex;
                    marketElement.Id = Element.Id;

                    // If image tag is empty, keep it empty
                    // else add the file path for Market image
                    if ("" == Element.Image)
                    {
                        // An empty Image attribute stays empty rather than becoming SourceDir
                        // itself.
                        marketElement.Image = Element.Image;
                    }
                    else
                    {
                        // Non-empty image names are made relative to the Markets folder.
                        marketElement.Image = Path.Combine(SourceDir, Element.Image);
                    }
                    // Check if Market is of nordic type or not

                    if (Element.IsNordic != "")
                    {
                        // Only the exact text "1" marks a market as Nordic; "0", "true" or any
                        // other value gives false, and a missing attribute keeps the false set
                        // above.
                        marketElement.IsNordic = Element.IsNordic == "1" ? true : false;
                    }

                    // Taken from GetProductInfo's earlier result, so it is empty when product info
                    // was not read in this or an earlier Parse.
                    marketElement.ProductCode = ProductCode;

                    Boolean langMatch = false;

                    // Check if the display name are as per language code id
                    // ex. if xml has -  <DisplayNames> <English> Bangla </English> <French> renvier </French>  </DisplayNames>
                    // If language set is French , set marketElement.DisplayName = renvier 

                    foreach (var displayName in Element.DisplayNames)
                    {
                        // The language name becomes an XName and is matched against the child
                        // element's name, so the Languages Name value must equal the element name
                        // exactly, case included.
                        if ((XName)displayLanguage == displayName.Name)
                        {
                            marketElement.DisplayName = displayName.Value.ToString();
                            langMatch = true;
                            break;
                        }
                    }

                    // Incase display names are not same as language code
                    // Assign display name as per Default language which is english

                    if (!langMatch)
                    {
                        // Falls back to the English element; if that is also missing, DisplayName
                        // is left unassigned.
                        foreach (var displayName in Element.DisplayNames)
                        {
                            if ((XName)LANGUAGE_DEFAULT == displayName.Name)
                            {
                                marketElement.DisplayName = displayName.Value.ToString();
                                break;
                            }
                        }
                    }


                    string destPath;

                    // Add files needed for each market
                    foreach (var file in Element.Files)
                    {
                        //get the install location if the product is installed,
                        //otherwise the destination path property
                        if (_msiwrapper == null)
                        {
                            // The product's InstallLocation is used when it is installed;
                            // otherwise the property named by the file's destpath attribute is
                            // read instead.
                            if (MsiWrapper.IsInstalled(ProductCode))
                                destPath = MsiWrapper.GetProperty(ProductCode, "InstallLocation");
                            else
                                destPath = MsiWrapper.GetProperty(ProductCode, file.Destpath.ToString());
                        }
                        else
                        {
                            // With a wrapper, the destpath attribute is always treated as a
                            // property name and InstallLocation is never consulted.
                            destPath = _msiwrapper.GetProperty(file.Destpath.ToString());
                        } // (_msiwrapper == null)


                        // destPath is the same path containing "ProductBrandNames", EXCELUS, and CTC
                        // Need to append these at the end
                        string destBaseCTC = Path.Combine(destPath, "Talrelio3");
                        // These two subfolder names are the default pair, kept for brands with no
                        // branch below; for example, Brand "BT" with destPath C:\Prog gives
                        // C:\Prog\SolusPro and C:\Prog\SolusMax.
                        string destBaseEXCELUS = Path.Combine(destPath, "SmartFit");

                        if (Brand == "BT")
                        {
                            destBaseCTC = Path.Combine(destPath, "SolusPro");
                            destBaseEXCELUS = Path.Combine(destPath, "SolusMax");
                        }
                        // Appraise product families
                        else if (Brand == "IN")
                        {
                            destBaseCTC = Path.Combine(destPath, "Appraise2");
                            destBaseEXCELUS = Path.Combine(destPath, "Fitting");
                        }
                        else if (Brand == "AG")
                        {
                            destBaseCTC = Path.Combine(destPath, "Prinovan1");
                            destBaseEXCELUS = Path.Combine(destPath, "Prinovan2");
                        }
                        else if (Brand == "AP")
                        {
                            destBaseCTC = Path.Combine(destPath, "Talrelio3");
                            destBaseEXCELUS = Path.Combine(destPath, "SmartFit");
                        }
                        else if (Brand == "RL")
                        {
                            destBaseCTC = Path.Combine(destPath, "Talrelio3");
                            destBaseEXCELUS = Path.Combine(destPath, "SmartFit");
                        }
                        else if (Brand == "CO")
                        {
                            destBaseCTC = Path.Combine(destPath, "Talrelio3");
                            destBaseEXCELUS = Path.Combine(destPath, "SmartFit");
                        }
                        else if (Brand == "SP")
                        {
                            destBaseCTC = Path.Combine(destPath, "SolusPro");
                            destBaseEXCELUS = Path.Combine(destPath, "Advance Pro");
                        }

                        else if (Brand == "DV")
                        {
                            destBaseCTC = Path.Combine(destPath, "Bellera");
                            destBaseEXCELUS = Path.Combine(destPath, "Bellera2");
                        }
                        else if (Brand == "BA")
                        {
                            destBaseCTC = Path.Combine(destPath, "Talrelio3");
                            destBaseEXCELUS = Path.Combine(destPath, "BAXFitting");
                        }
                        else if (Brand == "IS")
                        {
                            destBaseCTC = Path.Combine(destPath, "Talrelio");
                            destBaseEXCELUS = Path.Combine(destPath, "Santa");
                        }
                        else if (Brand == "BM")
                        {
                            destBaseCTC = Path.Combine(destPath, "Talrelio3");
                            destBaseEXCELUS = Path.Combine(destPath, "XE GartaVan");
                        }
                        else if (Brand == "HA")
                        {
                            destBaseCTC = Path.Combine(destPath, "Talrelio3");
                            destBaseEXCELUS = Path.Combine(destPath, "TorviNor");
                        }

                        else if (Brand == "NH")
                        {
                            destBaseCTC = Path.Combine(destPath, "Talrelio3");
                            destBaseEXCELUS = Path.Combine(destPath, "Milaren");
                        }


                        else if (Brand != "RS") 
                        { 
                            // "RS" falls through silently with the default pair, while any other
                            // unlisted brand, including an empty Brand, is logged and still gets
                            // the default pair.
                            Logger.Instance().Write("BuildMarketList, unknown Brand: " + Brand); 
                        }

                        // Both bases always end in a backslash, so a file's destination is a
                        // folder path, e.g. C:\Prog\SolusPro\.
                        destBaseCTC = EnsureTrailingBackslash(destBaseCTC);
                        destBaseEXCELUS = EnsureTrailingBackslash(destBaseEXCELUS);

                        // Is this a location-dependent file... or common file?
                        if (file.Name.ToLower().StartsWith("mkt2"))
                        {
                            // Probably, it is EXCELUS
                            destPath = destBaseEXCELUS;
                            Logger.Instance().Write("new destpath: " + destPath);
                        }
                        else
                        {
                            // Otherwise it is CTC
                            destPath = destBaseCTC;
                        }

                        // Source is the file name under the Markets folder; destPath is the
                        // resolved folder and Dest is passed on unchanged from the XML.
                        marketElement.AddFile(Path.Combine(SourceDir, file.Name.ToString()), destPath, file.Dest.ToString());
                    }

                    // Add the market to the market list
                    _marketList.Add(marketElement);

                    // Logged after the market is added, so each logged Id is in the list even if a
                    // later market fails.
                    Logger.Instance().Write("New market added " + marketElement.Id);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().Write("Load Market Data failed with error: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Load the file elements from the Common file element
        /// File destination for these files are common for all market
        /// </summary>
        /// <param name="doc">Document element for the XML File</param>

        private void LoadCommonFileListForCopy(XDocument doc)
        {
            // Parse always passes a loaded document, so this guard does not fire from there.
            if (doc == null)
                return;

            try
            {
                // Set Folder name as Files for attribute access
                var commonFiles =
                    from file in doc.Descendants("Product").Descendants("Files").Elements()
                    select new { Name = file.Attribute("name").Value, Destpath = file.Attribute("destpath").Value, Dest = file.Attribute("dest").Value };

                // A LINQ query expression never yields null, so Files is always replaced with a
                // new empty list before the loop.
                if (commonFiles != null)
                {
                    Files = null;
                    Files = new List<TargetFile>();
                }

                // The query runs here; an element missing name, destpath or dest throws partway,
                // and Files keeps the entries added before it.
                foreach (var Element in commonFiles)
                {
                    // Unlike market files, common files keep their destpath attribute as given; no
                    // MsiWrapper lookup or brand subfolder is applied.
                    Files.Add(new TargetFile(
                          Path.Combine(SourceDir, Element.Name.ToString()), Element.Destpath.ToString(), Element.Dest.ToString()));
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so Parse never fails because of the common file list.
                Logger.Instance().Write("LoadCommonFileListForCopy failed with error Message: " + ex.Message);
            }
            return;
        }
        #endregion
    }
}
