/*
 * Builds a Market from one folder of market files. It lists the sub-folders named by tag files in
 * sorted order and loads each one's Market.mkt. The first non-partial file becomes the full
 * market, partial files are kept as overrides, and the folder's root Market.mkt is the fallback
 * when no full market is found. Partial markets only copy a matching product's DisplayMode onto
 * the full market. Every family and product then gets its family group, private-label flag and
 * legacy flag, and legacy data also gets a customer code read from a Market.pref file.
 */
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CyveZo.Fuse2.DataAccessLayer
{
    public static class MarketManager
    {
        #region Public methods

        /// <summary>
        /// Throws DFuseException when no sub-folder supplies a non-partial market and the root
        /// Market.mkt is missing. Returns null when the chosen full market decrypts to nothing.
        /// </summary>
        public static async System.Threading.Tasks.Task<Market> CreateMarketProductList(string marketFolderPath, string tagPath, string tagExtension, bool isLegacy = false, byte[] password = null, byte[] salt = null)
        {
            List<string> slpNames = GetSlPsNames(marketFolderPath, tagPath, tagExtension);
            List<XElement> slps = new List<XElement>();
            XElement fullMarket = null;
            string fullMarketFilePath = null;
            XElement marketXml = null;

            // Read once so that every file in this call is loaded the same way.
            bool shouldDecryptMarket = MarketHelper.ShouldDecryptMarketFile();
            int privateLabelCode = 0;

            foreach (var slp in slpNames)
            {
                var filePath = Path.Combine(marketFolderPath, slp, "Market.mkt");
                CyveZoLogger.Instance.Log($"slp file:{filePath}", Category.Info);
                marketXml = await MarketHelper.LoadMarketFile(filePath, shouldDecryptMarket, isLegacy, password, salt);
                if (marketXml != null)
                {

                    //DE73216: Get PL code from pref file if new Market Tool
                    //There is no need to get the PLCode for Market9 files, it is already embedded and is
                    //linked to families and products
                    if (isLegacy)
                    {
                        // The PL code is re-read for each loaded sub-folder and overwritten each
                        // time. With several legacy sub-folders the last one in sorted order wins,
                        // even if its pref file yields 0.
                        var prefFilePath = Path.Combine(marketFolderPath, slp, "Market.pref");
                        CyveZoLogger.Instance.Log($"slp pref file:{prefFilePath}", Category.Info);
                        privateLabelCode = LoadPLCodeFromPreferences(prefFilePath);
                    }

                    // A market is full when IsPartial is absent or exactly "0"; any other value,
                    // such as "1", makes it partial. Only the first full market in sorted order is
                    // used, and later full ones are neither used nor kept as overrides.
                    if ((marketXml.Attribute("IsPartial") == null) || marketXml.Attribute("IsPartial").Value.Equals("0"))
                    {
                        if (fullMarket == null)
                        {
                            fullMarket = marketXml;
                            fullMarketFilePath = filePath;
                        }
                    }
                    else
                    {
                        slps.Add(marketXml);
                    }
                }
            }

            if (fullMarket == null)
            {
                // The root Market.mkt is the fallback, e.g. when tagPath holds no tag files at
                // all.
                fullMarketFilePath = Path.Combine(marketFolderPath, "Market.mkt");
                if (File.Exists(fullMarketFilePath))
                {
                    fullMarket = await MarketHelper.LoadMarketFile(fullMarketFilePath, shouldDecryptMarket, isLegacy, password, salt);
                }
                else
                {
                    throw new DFuseException(string.Format("Default Market file is not exist at \"{0}\"", fullMarketFilePath));
                }
            }

            // fullMarket can be null here only when the loaded file decrypted to nothing, and then
            // null is returned.
            Market resultMarket = fullMarket?.FromXElement<Market>();
            if (resultMarket != null && resultMarket.Families.Count == 0)
            {
                CyveZoLogger.Instance.Log($"Market file \"{fullMarketFilePath}\" should contains at least one family", Category.Warning);
            }

            //Override does not contain all the info about product
            if (resultMarket != null && resultMarket.Families.Count > 0)
            {
                // Partial markets are merged only into a full market that has families. Matching
                // is by exact family name, then ProductID, and the first match wins. Only
                // DisplayMode is copied, so families or products absent from the full market are
                // ignored.
                foreach (XElement slp in slps)
                {
                    Market partialMarket = slp.FromXElement<Market>();
                    foreach (var family in partialMarket.Families)
                    {
                        var originalFamily = resultMarket.Families.FirstOrDefault(fm => fm.FamilyName == family.FamilyName);
                        if (originalFamily != null && originalFamily.Products.Count > 0)
                        {
                            foreach (var product in family.Products)
                            {
                                var original = originalFamily.Products.FirstOrDefault(fp => fp.ProductID == product.ProductID);
                                if (original != null)
                                {
                                    original.DisplayMode = product.DisplayMode;
                                }
                            }
                        }
                    }
                }
            }

            if (resultMarket != null)
            {
                // Runs after the merge so the derived fields are set on the final product objects.
                ProcessMarketFamilies(resultMarket, isLegacy, privateLabelCode);
            }
            return resultMarket;
        }

        #endregion Public methods

        #region Private static methods

        /// <summary>
        /// Returns 0 when the path is empty, the file is missing, no PLCode entry has an integer
        /// DefaultValue, or loading throws; errors are logged, not rethrown. Children of the
        /// Preferences element are scanned in order, and the first one whose ID equals "PLCode"
        /// (case-sensitive) with a parseable DefaultValue wins. An unparsable value is skipped and
        /// the scan goes on. A missing Preferences element, ID or DefaultValue throws inside the
        /// try, so the result stays 0.
        /// </summary>
        public static int LoadPLCodeFromPreferences(string prefFilePath)
        {
            int result = 0;
            if (!string.IsNullOrEmpty(prefFilePath) && File.Exists(prefFilePath))
            {
                XElement preferenceRoot = null;

                try
                {
                    preferenceRoot = XElement.Load(prefFilePath);
                    if (preferenceRoot != null)
                    {
                        CyveZoLogger.Instance.Log("slp pref file found and loaded", Category.Info);

                        foreach (var c in preferenceRoot.Element("Preferences").Elements())
                        {
                            var id = c.Attribute("ID").Value;
                            if (!string.IsNullOrEmpty(id) && string.Compare(id, "PLCode") == 0)
                            {
                                var defaultValue = c.Attribute("DefaultValue").Value;
                                int plValue = 0;
                                if (!string.IsNullOrEmpty(defaultValue) && int.TryParse(defaultValue, out plValue))
                                {
                                    result = plValue;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    CyveZoLogger.Instance.LogException(e);
                }
                finally
                {
                    if (preferenceRoot != null)
                    {
                        // Clears the loaded tree once the value has been read or loading failed.
                        preferenceRoot.RemoveAll();
                        preferenceRoot = null;
                    }
                }
            }
            CyveZoLogger.Instance.Log("PLCode=" + result.ToString(), Category.Info);

            return result;
        }

        /// <summary>
        /// customerCode is applied only to legacy products whose family has IsPL above 0, and only
        /// when the code lies in 1 to 99. For example, 0 (no pref value) or 150 leaves the
        /// product's CustomerCode as deserialised.
        /// </summary>
        private static void ProcessMarketFamilies(Market market, bool isLegacy, int customerCode = 0)
        {
            if (market != null)
            {
                foreach (Family family in market.Families)
                {
                    family.FamilyGroup = GetFamilyGroupName(family.FamilyName);
                    foreach (Product product in family.Products)
                    {
                        product.FamilyGroup = family.FamilyGroup;
                        product.FamilyName = family.FamilyName;
                        product.IsPrivateLabel = family.IsPL > 0;
                        product.IsLegacy = isLegacy;

                        //Only override PL code if this information is not present
                        if (isLegacy && product.IsPrivateLabel && customerCode > 0 && customerCode < 100)
                        {
                            product.CustomerCode = customerCode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits on single spaces and drops whole-number tokens. Only if none were dropped does it
        /// drop decimal tokens, then it joins the first four remaining tokens at most. E.g. "Alpha
        /// 2.2" gives "Alpha"; "Alpha 10 2.5" drops only "10" and gives "Alpha 2.5"; "A B C D E"
        /// gives "A B C D". A name made only of numbers, or an empty name, gives an empty string.
        /// </summary>
        private static string GetFamilyGroupName(string familyName)
        {
            int outValue; //needed for tryparse
            string result = string.Empty;
            List<string> s = familyName.Split(' ').ToList<string>();
            int initialCountWithNumeric = s.Count;

            // Remove all the part which is an int (e.g. ENZO 1000 -> ENZO)
            s.RemoveAll(x => int.TryParse(x, out outValue));
            // In case of a number like 2.2 it cannot be simple int so we check if there is not a digit string
            if (s.Count == initialCountWithNumeric)
            {
                decimal outDecValue;
                s.RemoveAll(x => decimal.TryParse(x, out outDecValue));
            }

            //Check: Family names are not always FamilyGroup+number or FamilyGroup+decimalnumber
            //e.g. Tempo 961, Alera Intune 9, Audeo B-R BTE, Alto Max Titanium
            if (s.Any())
            {
                bool hasAdditionalName = s.Count > 2;
                result = s.Count < 2 ? s[0] : s[0] + " " + s[1] + (hasAdditionalName ? " " + s[2] : string.Empty) + (s.Count > 3 ? " " + s[3] : string.Empty);
            }
            return result;
        }

        /// <summary>
        /// Returns the tag file names, without extension, from the top level of tagPath whose
        /// same-named sub-folder of marketFolderPath holds a Market.mkt. Names without one are
        /// logged and skipped. The list is sorted so that load order, and hence which full market
        /// is picked first, is deterministic. A missing tagPath or no matching tag files gives an
        /// empty list.
        /// </summary>
        private static List<string> GetSlPsNames(string marketFolderPath, string tagPath, string tagExtension)
        {
            List<string> result = new List<string>();

            if (!Directory.Exists(tagPath))
            {
                return new List<string>();
            }

            var tagFilePaths = Directory.GetFiles(tagPath, string.Format("*.{0}", tagExtension),
                                                  SearchOption.TopDirectoryOnly);
            if (tagFilePaths.Length != 0)
            {
                CyveZoLogger.Instance.Log($"{tagExtension} slp tag found", Category.Info);
                foreach (var tagFilePath in tagFilePaths)
                {
                    string fileName = Path.GetFileNameWithoutExtension(tagFilePath);
                    var slPsFolder = Path.Combine(marketFolderPath, fileName);
                    var marketFilePath = Path.Combine(slPsFolder, "Market.mkt");
                    if (Directory.Exists(slPsFolder) && File.Exists(marketFilePath))
                    {
                        CyveZoLogger.Instance.Log($"slp found: {marketFilePath}", Category.Info);
                        result.Add(fileName);
                    }
                    else
                    {
                        CyveZoLogger.Instance.Log($"slp not found: {marketFilePath}", Category.Info);
                    }
                }

                // Since Directory.GetFiles method do not change list item order we can sort them
                result.Sort();
            }

            return result;
        }

        #endregion Private methods
    }
}
