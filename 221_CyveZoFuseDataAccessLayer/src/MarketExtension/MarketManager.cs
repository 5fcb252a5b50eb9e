/*
 * Builds market data from Market.mkt files and merges it into a product catalog.
 * CreateMarketProductList picks the product folders named by tag files and loads each folder's
 * market file. The first full file becomes the base, and partial files only override the display
 * mode of products the base already has. If no folder holds a full file, it falls back to
 * Market.mkt at the market folder root. The two LoadMarketFileToCatalog methods add families and
 * products from that data to a ProductCatalog. Both share AddMarketProductToMasterCatalog, which
 * creates a master-list Product only for an ID it does not already hold.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.IOUtils;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DataAccessLayer.MarketExtension
{
    public static class MarketManager
    {
        /// <summary>
        /// Loads Market file from disk to a market gridview entity
        /// </summary>
        public static MarketData CreateMarketProductList(string marketFolderPath, string tagPath, string tagExtension)
        {
            // GetSlPsNames returns the folder names sorted, so when several folders hold a full
            // market file, the first one in that sorted order is used.
            List<string> slPsNames = GetSlPsNames(marketFolderPath, tagPath, tagExtension);

            List<XElement> partialMarketFileList = new List<XElement>();
            XElement completeMarketXmlFile = null;
            string fileName = null;

            XElement marketFile;

            string marketFilePath = null;

            // The decrypt decision is read once and applied to every file loaded below, including
            // the root fallback file.
            bool shouldDecrypt = MarketHelper.ShouldDecryptMarketFile();
            foreach (var productFolder in slPsNames)
            {
                marketFilePath = Path.Combine(marketFolderPath, productFolder, MktXml.MarketFile);
                marketFile = MarketHelper.LoadMarketFile(marketFilePath, shouldDecrypt);
                if (marketFile != null)
                {
                    Logger.LogData(string.Format("Market file \"{0}\" Version \"{1}\" is loaded", marketFilePath, marketFile.GetMarketVersion()), false);
                    // A missing IsPartial attribute, or the value "0", marks a full market file.
                    // Any other value, such as "1", makes the file partial.
                    if (marketFile.Attribute(MktXml.AttrPartial) == null ||
                        marketFile.Attribute(MktXml.AttrPartial).Value.Equals("0"))
                    {
                        if (completeMarketXmlFile == null)
                        {
                            completeMarketXmlFile = marketFile;
                            fileName = marketFilePath;
                        }
                        else
                        {
                            // Later full files are only logged and dropped. The earlier one stays
                            // as the base.
                            Logger.LogData(string.Format("Error loading {0}, More than one full market file is detected, The system will use {1}", marketFilePath, fileName), false);
                        }
                    }
                    else
                    {
                        partialMarketFileList.Add(marketFile);
                    }
                }
            }

            // The root Market.mkt is read only when no product folder supplied a full file. If it
            // is absent as well, a critical DFuseException stops loading.
            if (completeMarketXmlFile == null)
            {
                fileName = Path.Combine(marketFolderPath, MktXml.MarketFile);
                if (File.Exists(fileName))
                {
                    completeMarketXmlFile = MarketHelper.LoadMarketFile(fileName, shouldDecrypt);
                }
                else
                {
                    throw new DFuseException(string.Format("Default Market file is not exist at \"{0}\"", fileName), ExceptionSeverity.Critical);
                }
            }

            var ret = completeMarketXmlFile.FromXElement<MarketData>();

            // A base with an empty family list is rejected. Partial files cannot supply the only
            // families.
            if (ret != null && ret.Families.Count() == 0)
            {
                throw new DFuseException(string.Format("Market file \"{0}\" should contains at least one family", fileName), ExceptionSeverity.Critical);
            }

            // Partial files never add families or products. They only copy DisplayMode onto base
            // products with the same ID, inside a base family with the same name.
            foreach (var partialMarket in partialMarketFileList)
            {
                var pmd = partialMarket.FromXElement<MarketData>();

                foreach (var family in pmd.Families)
                {
                    var originalFamily = ret.Families.FirstOrDefault(fm => fm.Name == family.Name);
                    // Base families with no products are skipped, so a partial file cannot touch
                    // them.
                    if (originalFamily != null && originalFamily.MarketProducts.Count > 0)
                    {
                        foreach (var product in family.MarketProducts)
                        {
                            var originalProduct = originalFamily.MarketProducts.FirstOrDefault(fp => fp.ID == product.ID);
                            if (originalProduct != null)
                            {
                                originalProduct.DisplayMode = product.DisplayMode;
                            }
                        }
                    }
                }
            }


            return ret;
        }

        /// <summary>
        /// The lookup compares IDs after ToUpperInvariant, so "ab1" and "AB1" map to the same
        /// Product. An existing entry is returned unchanged, which means the first family that
        /// mentions an ID fixes its family name, display mode and environments.
        /// </summary>
        private static Product AddMarketProductToMasterCatalog(ref ProductCatalog catalog, MarketProduct mkproduct, MarketFamily family)
        {
            Product product = null;

            product = catalog.MasterProductList.FirstOrDefault(pr => pr.ProductID.ToUpperInvariant() == mkproduct.ID.ToUpperInvariant());

            bool isPL = family.IsPL > 0;

            if (product == null)
            {
                product = new Product(mkproduct.ID);
                product.DisplayMode = mkproduct.DisplayMode;
                // Only the Visible mode counts as visible. Every other display mode, including
                // DisplayOnConnect, leaves IsVisible false.
                product.IsVisible = mkproduct.DisplayMode == ProductSelectionDisplayMode.Visible;
                product.FamilyName = family.Name;
                product.ProductName = mkproduct.Name;
                product.IsPrivateLabel = isPL;
                product.MaxProgramCount = mkproduct.MaxProgramCount;
                product.DefaultProgramCount = 0;
                // Only indices 0 to 3 map to P1 to P4. Higher indices leave env empty and add
                // nothing. Example: MaxProgramCount 3 with P1 "A", P2 empty and P3 "B" gives
                // DefaultEnvironments [A, B] and DefaultProgramCount 2.
                for (int i = 0; i < product.MaxProgramCount; i++)
                {
                    string env = string.Empty;

                    switch (i)
                    {
                        case 0:
                            env = mkproduct.Programs.P1;
                            break;
                        case 1:
                            env = mkproduct.Programs.P2;
                            break;
                        case 2:
                            env = mkproduct.Programs.P3;
                            break;
                        case 3:
                            env = mkproduct.Programs.P4;
                            break;
                    }

                    if (!string.IsNullOrEmpty(env))
                    {
                        product.DefaultEnvironments.Add(env);
                        product.DefaultProgramCount++;
                    }

                }
                catalog.MasterProductList.Add(product);
            }

            return product;
        }

        /// <summary>
        /// Merges every family of marketData into the catalog. It does nothing when marketData is
        /// null. Existing families are reused by exact name match, and new ones are appended.
        /// </summary>
        public static void LoadMarketFileToCatalog(ref ProductCatalog catalog, MarketData marketData)
        {
            if (marketData == null)
            {
                return;
            }

            if (marketData.Families != null && marketData.Families != null)
            {
                int index = 0;
                foreach (var family in marketData.Families)
                {
                    var productFamily = catalog.ProductFamilies.FirstOrDefault(pf => pf.Name == family.Name);
                    if (productFamily == null)
                    {
                        productFamily = new ProductFamily();
                        productFamily.Name = family.Name;
                        productFamily.IsPrivateLabel = family.IsPL > 0;
                        catalog.ProductFamilies.Add(productFamily);
                    }
                    // Records each family's position in the market data. For example, the third
                    // family gets 2. A family that already existed in the catalog has its index
                    // overwritten.
                    productFamily.MarketFamilyIndex = index++;

                    foreach (var product in family.MarketProducts)
                    {
                        Product newProduct = MarketManager.AddMarketProductToMasterCatalog(ref catalog, product, family);

                        // DisplayOnConnect products stay in the master list but are not shown
                        // under the family. A product already listed under the family is not added
                        // twice.
                        if (newProduct.DisplayMode != ProductSelectionDisplayMode.DisplayOnConnect
                            && !productFamily.Products.Exists(p => p.ProductID == newProduct.ProductID))
                        {
                            productFamily.Products.Add(newProduct);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only families that have at least one product whose AlgoName equals algoName, but
        /// then adds every product of each kept family, matching or not. MarketFamilyIndex is not
        /// set here. A null marketData or an empty algoName makes the call do nothing.
        /// </summary>
        public static void LoadMarketFileToCatalogForSpecificAlgoPackage(ref ProductCatalog catalog, MarketData marketData, string algoName)
        {
            if (marketData == null || string.IsNullOrEmpty(algoName))
            {
                return;
            }

            var filteredFamily = marketData.Families.Where(fp => fp.MarketProducts.Any(p => p.AlgoName == algoName))
                .Select(family => family);
            if (filteredFamily != null && filteredFamily.Count() > 0)
            {
                foreach (var family in filteredFamily)
                {
                    var productFamily = catalog.ProductFamilies.FirstOrDefault(pf => pf.Name == family.Name);
                    if (productFamily == null)
                    {
                        productFamily = new ProductFamily();
                        productFamily.Name = family.Name;
                        productFamily.IsPrivateLabel = family.IsPL > 0;
                        catalog.ProductFamilies.Add(productFamily);
                    }

                    foreach (var product in family.MarketProducts)
                    {
                        Product newProduct = MarketManager.AddMarketProductToMasterCatalog(ref catalog, product, family);

                        if (newProduct.DisplayMode != ProductSelectionDisplayMode.DisplayOnConnect
                            && !productFamily.Products.Exists(p => p.ProductID == newProduct.ProductID))
                        {
                            productFamily.Products.Add(newProduct);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets true SLPS names based on tagfiles.
        /// </summary>
        private static List<string> GetSlPsNames(string marketFolderPath, string tagPath, string tagExtension)
        {
            List<string> ret = new List<string>();
            // Reads only top-level files in tagPath with the given extension. Each file name
            // without its extension is taken as a product folder under marketFolderPath. For
            // example, a tag file "X1.tag" points to marketFolderPath\X1\Market.mkt.
            if (Directory.GetFiles(tagPath, string.Format("*.{0}", tagExtension), SearchOption.TopDirectoryOnly) is var tags && tags.Length != 0)
            {
                string fileName, productFolder;
                foreach (var file in tags)
                {
                    fileName = Path.GetFileNameWithoutExtension(file);
                    productFolder = Path.Combine(marketFolderPath, fileName);

                    if (Directory.Exists(productFolder) && File.Exists(Path.Combine(productFolder, MktXml.MarketFile)))
                    {
                        ret.Add(fileName);
                    }
                    else
                    {
                        // A tag whose folder or Market.mkt is missing is only logged and left out
                        // of the result.
                        Logger.LogData(string.Format("File \"{0}\\{1}\" is not exist", productFolder, MktXml.MarketFile), false);
                    }
                }

                // Sorting fixes the order in which CreateMarketProductList loads the folders, and
                // with it which full market file wins.
                ret.Sort();
            }

            return ret;
        }
    }
}
