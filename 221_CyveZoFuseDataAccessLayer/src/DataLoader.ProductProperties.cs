/*
 * Reads product settings from the XML tree under RootElement's ProductData node and writes them
 * onto Product objects fetched through GetProductsList. Most elements carry PP and FF filter
 * values, read with GetFilterValue. A loader either fetches the products matching those filters
 * or, when handed one product, checks that product with MatchesPP and MatchesFF.
 * LoadProductsFilter fills each product's lPP, lFF and lBR from its dot-separated ProductID via
 * MapEnum, and several other loaders pass those fields on as filters. Most loaders wrap their
 * whole loop in one try block that hands errors to ExceptionHandler, so one bad element stops the
 * elements after it instead of being skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Xml.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DataAccessLayerInterface;
using CyveZo.Fuse.DomainSupport;
using static CyveZo.Fuse.DomainSupport.Animation;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DataAccessLayer
{
    public sealed partial class DataLoader : IDataAccessLayer
    {
        /// <summary>
        /// Finds the XML element holding one product property and tells the caller which folder, if
        /// any, its value is relative to. Each known leaf name is looked up under its own group
        /// element inside ProductData; any other name is looked up directly under ProductData. It
        /// returns null when either the group or the leaf is missing, but ProductData itself must
        /// exist, since every branch dereferences it.
        /// </summary>
        private XElement GetPropertyElement(string xmlEleName, out string path)
        {
            var productDataElement = RootElement.Element("ProductData");

            // Cleared up front so every name except the picture and spec names hands back a null
            // path, which SetBasicPropertyInfo reads as "store the raw value".
            path = null;
            XElement xSubEle = null;
            switch (xmlEleName)
            {
                // Both fitting range names share one FittingRange group; xmlEleName still picks
                // which child is returned.
                case "ClosedFittingRange":
                case "OpenFittingRange":
                    var fittingRangeProperyElement = productDataElement.Element("FittingRange");
                    if (fittingRangeProperyElement != null)
                    {
                        xSubEle = fittingRangeProperyElement.Element(xmlEleName);
                    }
                    break;
                case "Driver":
                    var CDIProperyElement = productDataElement.Element("CDI");
                    if (CDIProperyElement != null)
                    {
                        xSubEle = CDIProperyElement.Element(xmlEleName);
                    }
                    break;
                case "NeedBattery":
                    var brProperyElement = productDataElement.Element("BatteryRequirements");
                    if (brProperyElement != null)
                    {
                        xSubEle = brProperyElement.Element(xmlEleName);
                    }
                    break;
                case "IsWireless":
                    var wpProperyElement = productDataElement.Element("WirelessProperties");
                    if (wpProperyElement != null)
                    {
                        xSubEle = wpProperyElement.Element(xmlEleName);
                    }
                    break;
                case "GainHandleMax":
                case "GainHandleMid":
                case "GainHandleMin":
                    var ghProperyElement = productDataElement.Element("GainHandleProperties");
                    if (ghProperyElement != null)
                    {
                        xSubEle = ghProperyElement.Element(xmlEleName);
                    }
                    break;
                case "ClassifierHandles":
                    var chProperyElement = productDataElement.Element("ClassifierHandleProperties");
                    if (chProperyElement != null)
                    {
                        xSubEle = chProperyElement.Element(xmlEleName);
                    }
                    break;
                case "MSGGainClampingOffset":
                    var msgProperyElement = productDataElement.Element("MSGProperties");
                    if (msgProperyElement != null)
                    {
                        xSubEle = msgProperyElement.Element(xmlEleName);
                    }
                    break;
                case "MainPicturePath":
                    var mainPicProperyElement = productDataElement.Element("PictureProperties");
                    if (mainPicProperyElement != null)
                    {
                        xSubEle = mainPicProperyElement.Element(xmlEleName);
                    }

                    // GetPath is optional; when it is not set the path stays null and the picture
                    // name is stored as written in the XML, with no folder.
                    if (GetPath != null)
                    {
                        path = GetPath("MainPicturesPath");
                    }
                    break;
                case "InEarPicturePath":
                    // The in-ear picture sits in the same PictureProperties group as the main
                    // picture but asks GetPath for a different folder key.
                    var inEarPicProperyElement = productDataElement.Element("PictureProperties");
                    if (inEarPicProperyElement != null)
                    {
                        xSubEle = inEarPicProperyElement.Element(xmlEleName);
                    }

                    if (GetPath != null)
                    {
                        path = GetPath("InEarPicturesPath");
                    }
                    break;
                case "ProductSpecs":
                    var specProperyElement = productDataElement.Element("Specifications");
                    if (specProperyElement != null)
                    {
                        xSubEle = specProperyElement.Element(xmlEleName);
                    }
                    // SetBasicPropertyInfo adds the ".spec" extension to this value, so the XML
                    // holds only the bare spec name.
                    if (GetPath != null)
                    {
                        path = GetPath("SpecFilesPath");
                    }
                    break;
                case "InSituEnabled":
                    var inSituProperyElement = productDataElement.Element("InSitu");
                    if (inSituProperyElement != null)
                    {
                        xSubEle = inSituProperyElement.Element(xmlEleName);
                    }
                    break;
                case "PediatricSupported":
                    var pedProperyElement = productDataElement.Element("Pediatrics");
                    if (pedProperyElement != null)
                    {
                        xSubEle = pedProperyElement.Element(xmlEleName);
                    }
                    break;
                case "E2ESupported":
                    var e2eProperyElement = productDataElement.Element("E2E");
                    if (e2eProperyElement != null)
                    {
                        xSubEle = e2eProperyElement.Element(xmlEleName);
                    }
                    break;
                case "SafeFitMPOEnabled":
                    var safeFitProperyElement = productDataElement.Element("SafeFitMPO");
                    if (safeFitProperyElement != null)
                    {
                        xSubEle = safeFitProperyElement.Element(xmlEleName);
                    }
                    break;
                case "ShouldValidateVent":
                    var ventMapElement = productDataElement.Element("VentMap");
                    if (ventMapElement != null)
                    {
                        xSubEle = ventMapElement.Element(xmlEleName);
                    }
                    break;
                default:
                    // Search in the ProductData element
                    xSubEle = productDataElement.Element(xmlEleName);
                    break;
            }

            return xSubEle;
        }

        /// <summary>
        /// Sets one property of p by reflection, turning the element text into the property's type.
        /// The property is found by the name in ProductProperty on p's runtime type; an unknown
        /// name returns quietly. The type checks run in order and the first match wins, so a type
        /// whose name contains "ObjectName" or "AidTypes" never reaches the generic enum branch. A
        /// type that matches no branch is left unset, and xSubEle is then never read.
        /// </summary>
        private void SetBasicPropertyInfo(string xmlEleName, string ProductProperty, Product p, XElement xSubEle, string path)
        {
            var propertyInfo = p.GetType().GetProperty(ProductProperty);
            if (propertyInfo == null)
            {
                return;
            }

            // The full type name is compared as a string, so a nullable property reports
            // "System.Nullable`1[...]" and falls through every primitive branch.
            var propertyName = propertyInfo.PropertyType.ToString();
            if (propertyName == "System.Boolean")
            {
                // bool.Parse accepts only "true" or "false", in any case and with surrounding
                // whitespace; text such as "1" throws FormatException, which this method does not
                // catch.
                propertyInfo.SetValue(p, bool.Parse(xSubEle.Value), null);
            }
            else if (propertyName == "System.String")
            {
                // No folder means the XML text is stored as is, for example a plain name or a
                // value that was never a file.
                if (string.IsNullOrEmpty(path))
                {
                    propertyInfo.SetValue(p, xSubEle.Value, null);
                }
                else
                {
                    // Only spec files get an extension added; for example, path "Specs" with value
                    // "Model" gives "Specs\Model.spec" on Windows, while a picture value is
                    // combined unchanged.
                    if (xmlEleName == "ProductSpecs")
                    {
                        propertyInfo.SetValue(p, Path.Combine(path, $"{xSubEle.Value}.spec"), null);
                    }
                    else
                    {
                        propertyInfo.SetValue(p, Path.Combine(path, xSubEle.Value), null);
                    }
                }
            }
            else if (propertyName == "System.Int32" || propertyName == "System.Int16")
            {
                // The text is parsed as a long and then narrowed to the property type, so a number
                // that fits a long but not the property throws OverflowException; for example,
                // "40000" into an Int16 property.
                var value = Convert.ChangeType(long.Parse(xSubEle.Value, CultureInfo.InvariantCulture), propertyInfo.PropertyType, CultureInfo.InvariantCulture);
                propertyInfo.SetValue(p, value, null);
            }
            else if (propertyName.Contains("ObjectName"))
            {
                // The element text is used as an identifier for GetObjectName, and its result is
                // stored rather than the text itself.
                var objName = GetObjectName(xSubEle.Value);
                propertyInfo.SetValue(p, objName, null);
            }
            else if (propertyName.Contains("AidTypes"))
            {
                // This check runs before the IsEnum branch, so a type whose name contains AidTypes
                // takes a number from the text, not a member name.
                propertyInfo.SetValue(p, int.Parse(xSubEle.Value, CultureInfo.InvariantCulture), null);
            }
            else if (propertyInfo.PropertyType.IsEnum)
            {
                // An element with child elements gives its own local name as the enum text;
                // otherwise its text is used. Enum.Parse here is case-sensitive and also accepts
                // numeric text or comma-separated names.
                var strEnum = xSubEle.HasElements ? xSubEle.Name.LocalName : xSubEle.Value;

                propertyInfo.SetValue(p, Enum.Parse(propertyInfo.PropertyType, strEnum), null);
            }
            else if (propertyInfo.PropertyType.Name == "StringVersion")
            {
                // Matched by the short type name, so any type called StringVersion in any
                // namespace lands here.
                var version = new StringVersion(xSubEle.Value);
                propertyInfo.SetValue(p, version, null);
            }
        }

        /// <summary>
        /// Picks the fitting range entry that fits p's PP and FF filters out of the children of
        /// xPropertyElement and parses it into p. A missing name, element or product throws
        /// ArgumentNullException. A missing match is reported through ExceptionHandler instead of
        /// thrown, and p keeps whatever ranges it had.
        /// </summary>
        private void SetFittingRange(string xmlEleName, XElement xPropertyElement, Product p)
        {
            if (string.IsNullOrEmpty(xmlEleName) || xPropertyElement == null || p == null)
            {
                throw new ArgumentNullException("SetFittingRange Null Parameter Exception");
            }

            // LoadProductFittingRanges takes the product by ref, so it receives this local rather
            // than the parameter.
            Product productInstance = p;
            // A zero PP value is rewritten to -1 on the product itself before matching, so the
            // change stays on the product after this call returns.
            if (productInstance.lPP == 0)
            {
                productInstance.lPP = -1;
            }

            // MatchesPP and MatchesFF are used here in their element-and-product form; only the
            // first child in document order that passes both is used.
            XElement FittingRangeElement = xPropertyElement.Elements().Where(e => MatchesPP(e, p) && MatchesFF(e, p)).FirstOrDefault();

            if (FittingRangeElement != null)
            {
                // Entries are separated by semicolons; for example, "250,10,60;500,5,70" yields
                // two entries for LoadProductFittingRanges.
                string[] strArrayToParse = FittingRangeElement.Value.Split(';');
                // The element name alone decides whether the closed or the open range list is
                // written.
                LoadProductFittingRanges(ref productInstance, strArrayToParse, xmlEleName.Contains("ClosedFittingRange"));
            }
            else
            {
                ExceptionHandler.HandleException(
                        new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "{0} is missing for filters: FF[{1}], PP[{2}] in SetFittingRange", xmlEleName, p.lFF, p.lPP)));
                return;
            }
        }

        /// <summary>
        /// Marks default device calibration values on products. It walks
        /// ProductData/ActiveProductFeatures/DeviceCalibrationSetup; if any of these levels is
        /// missing the chain throws, the catch reports it, and nothing is loaded.
        /// </summary>
        private void LoadDeviceCalibrationSetup()
        {
            try
            {
                var devCalList = RootElement.Element("ProductData").Element("ActiveProductFeatures").Element("DeviceCalibrationSetup").Elements();
                foreach (var devCalElement in devCalList)
                {
                    // Only entries whose T attribute is exactly "O" are used; entries without the
                    // attribute are skipped.
                    if (devCalElement.Attribute("T")!= null && devCalElement.Attribute("T").Value == "O")
                    {
                        if (devCalElement.Element("IsDefault") != null)
                        {
                            foreach (XElement gcSetUpE in devCalElement.Element("IsDefault").Elements())
                            {
                                // The data written below comes only from devCalElement, so if
                                // several IsDefault children equal "1" the same values are written
                                // again for each one.
                                if (gcSetUpE.Value == "1")
                                {
                                    BigInteger lPP = GetFilterValue(devCalElement, "PP");
                                    BigInteger lFF = GetFilterValue(devCalElement, "FF");
                                    // A missing RatatoskID throws, and because the try wraps the
                                    // whole loop, every later calibration entry is skipped too.
                                    var devCalID = devCalElement.Element("RatatoskID").Value;

                                    var products = GetProductsList(lFF, lPP);
                                    foreach (Product p in products)
                                    {
                                        p.DefaultDeviceCalibrationValue = devCalID;

                                        // long.MinValue is how GetStringIdByFilter signals "no
                                        // string for these filters", here and in
                                        // GetMarketFeatureName; in that case CalibrationStringID
                                        // keeps its earlier value.
                                        var stringID = GetStringIdByFilter(devCalElement, p.lPP, p.lFF);
                                        if (stringID != long.MinValue)
                                        {
                                            p.CalibrationStringID = stringID.ToString();
                                        }
                                        
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "by design")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "by design")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "by design")]
        private void LoadProductsFilter()
        {
            try
            {
                // Splits each ProductID on dots and maps its parts to filter values: part 0 to BR,
                // part 2 to PP and part 3 to FF, while part 1 is not used. For example, "A.B.C.D"
                // maps "A", "C" and "D". An ID with fewer than four parts throws, and the one
                // catch ends the loop, so the products after it keep their old filter values.
                var products = GetProductsList(-1, -1);
                foreach (var product in products)
                {
                    var ppffbr = product.ProductID.Split('.');
                    product.lPP = MapEnum(ppffbr[2], SPDEnumTypes.PP.ToString(), "SuperProductData");
                    product.lFF = MapEnum(ppffbr[3], SPDEnumTypes.FF.ToString(), "SuperProductData");
                    product.lBR = MapEnum(ppffbr[0], SPDEnumTypes.BR.ToString(), "SuperProductData");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Builds the list of products each product may be converted to. The candidates are the
        /// products matching the element's FF filter and either the given product's lPP or, without
        /// a product, the element's PP. Fewer than two candidates means there is nothing to convert
        /// between, so it returns without changes.
        /// </summary>
        private void SetConversionProperties(XElement conversionElement, Product product = null)
        {
            if (conversionElement == null)
            {
                return;
            }

            try
            {
                BigInteger lPP = GetFilterValue(conversionElement, "PP");
                BigInteger lFF = GetFilterValue(conversionElement, "FF");

                List<Product> products = null;
                products = GetProductsList(lFF, product != null ? product.lPP : lPP);

                if (products == null || products.Count <= 1)
                {
                    return;
                }

                // ConvertTo cases - We only want to load one
                if (product != null)
                {
                    // The given product gets one conversion for each other candidate with the same
                    // IsPrivateLabel value, so conversions never mix private-label and regular
                    // products.
                    for (int i = 0; i < products.Count; i++)
                    {
                        if (products[i] != product && products[i].IsPrivateLabel == product.IsPrivateLabel)
                        {
                            ProductConversion pc = new ProductConversion();
                            pc.Target = products[i];

                            // The conversion type is taken from AllowQuickConversion/V when
                            // present; otherwise the ProductConversion keeps whatever type its
                            // constructor gives.
                            var convTypeElement = conversionElement.Element("AllowQuickConversion");

                            if (convTypeElement != null)
                            {
                                var convTypeValueElement = convTypeElement.Element("V");

                                if (convTypeValueElement != null)
                                {
                                    pc.SetConversionType(convTypeValueElement.Value);
                                }
                            }

                            product.Conversions.Add(pc);
                        }
                    }
                }
                else if (products != null && products.Count > 1)
                {
                    // Without a product, every ordered pair of distinct candidates with equal
                    // IsPrivateLabel gets a conversion on the first targeting the second. For
                    // example, three candidates with the same label yield six conversions, two on
                    // each product.
                    for (int i = 0; i < products.Count; i++)
                    {
                        for (int j = 0; j < products.Count; j++)
                        {
                            if (i != j && products[j].IsPrivateLabel == products[i].IsPrivateLabel)
                            {
                                ProductConversion pc = new ProductConversion();
                                pc.Target = products[j];
                                var convTypeElement = conversionElement.Element("AllowQuickConversion");

                                if (convTypeElement != null)
                                {
                                    var convTypeValueElement = convTypeElement.Element("V");

                                    if (convTypeValueElement != null)
                                    {
                                        pc.SetConversionType(convTypeValueElement.Value);
                                    }
                                }

                                products[i].Conversions.Add(pc);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "by design")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "by design")]
        private void LoadProductOptions()
        {
            // Merges option flags into the products each option applies to. A missing Options
            // section, or an option without an Id element, throws into the catch and stops the
            // rest of the options.
            try
            {
                var availableOptionsList = RootElement.Element("ProductData").Element("Options").Elements();
                foreach (var availOption in availableOptionsList)
                {
                    // We need to check each id element
                    var idElement = availOption.Element("Id");
                    // With several children under Id, each child carries its own PP/FF filters and
                    // its own value. With one child or none, the filters come from the option
                    // element and the value is the Id text. With exactly one child, XElement.Value
                    // gives that child's text.
                    if (idElement.Elements().Count() > 1)
                    {
                        foreach (var id in idElement.Elements())
                        {
                            LoadOptions(id, id);
                        }
                    }
                    else
                    {
                        LoadOptions(availOption, idElement);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The value text must be a whole number; anything else throws FormatException, which
        /// LoadProductOptions catches.
        /// </summary>
        private void LoadOptions(XElement xEle, XElement xValueEle)
        {
            BigInteger lFF = GetFilterValue(xEle, "FF");
            BigInteger lPP = GetFilterValue(xEle, "PP");
            var availabilityOption = Convert.ToInt32(xValueEle.Value, CultureInfo.InvariantCulture);

            var products = GetProductsList(lFF, lPP);
            foreach (Product p in products)
            {
                // Options are OR-ed in as bit flags, so they pile up across elements; for example,
                // values 1 and then 4 leave AvailableOptions at 5, and a repeated value changes
                // nothing.
                p.AvailableOptions |= availabilityOption;
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "by design")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "by design")]
        private void LoadMarketingFeatures(Product product = null)
        {
            try
            {
                var marketingFeaturesElement = RootElement.Element("ProductData").Element("MarketingFeatures");

                if (marketingFeaturesElement == null)
                {
                    return;
                }

                // The DefaultIconName child is read once as the fallback icon and skipped in the
                // loop below, since it is not a feature.
                var defaultIconFileName = GetMarketingDefaultIcon(marketingFeaturesElement);
                foreach (var featuresElement in marketingFeaturesElement.Elements())
                {
                    if (featuresElement.Name.ToString() == "DefaultIconName")
                    {
                        continue;
                    }

                    // The feature is built before the filters are checked, and the same instance
                    // is added to every product below, so the products share one object. Without a
                    // product, its name is resolved with zero PP and FF, so every product gets the
                    // same name.
                    var marketFeature = BuildMarketFeatureValue(featuresElement, product, defaultIconFileName);
                    var lFF = GetFilterValue(featuresElement, "FF");
                    var lPP = GetFilterValue(featuresElement, "PP");

                    // We have a product, only need to build one feature, need to verify the filters
                    //  then also if this feature needs a Program Feature added then set it as well
                    if (product != null)
                    {
                        // Need to make sure the product FF and PP match the filters in the element
                        if (MatchesFF(product, lFF) && MatchesPP(product, lPP))
                        {
                            // If this is for a program feature, need to search the filter id for matching id to string for that product
                            long propFeatureID = -1;
                            // A ProgramFeatureFilter that parses as a long limits the feature to
                            // products whose program features contain that id; an empty, missing
                            // or non-numeric filter fails TryParse and the feature is added
                            // unconditionally.
                            if (long.TryParse(marketFeature.ProgramFeatureFilter, out propFeatureID))
                            {
                                if (GetProgramFeaturesByProduct(product).Contains(propFeatureID))
                                {
                                    product.MarketingFeatures.Add(marketFeature);
                                }
                            }
                            else
                            {
                                product.MarketingFeatures.Add(marketFeature);
                            }
                        }
                    }
                    else
                    {
                        var products = GetProductsList(lFF, lPP);
                        foreach (var p in products)
                        {
                            // If this is for a program feature, need to search the filter id for matching id to string for that product
                            long propFeatureID = -1;
                            // Same rule as the single-product branch, checked for each product in
                            // the filter result.
                            if (long.TryParse(marketFeature.ProgramFeatureFilter, out propFeatureID))
                            {
                                if (GetProgramFeaturesByProduct(p).Contains(propFeatureID))
                                {
                                    p.MarketingFeatures.Add(marketFeature);
                                }
                            }
                            else
                            {
                                p.MarketingFeatures.Add(marketFeature);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Fills a feature value from the child elements it knows and ignores the rest. A name is
        /// resolved only if a StringId child is present, and it is looked up from the whole feature
        /// element, not from the StringId child. A feature without a StringId child keeps a null
        /// Name.
        /// </summary>
        private MarketingFeatureTypeValue BuildMarketFeatureValue(XElement featureElement, Product product, string defaultIconFile)
        {
            MarketingFeatureTypeValue marketFeatureValue = new MarketingFeatureTypeValue();
            foreach (XElement curElement in featureElement.Elements())
            {
                switch (curElement.Name.ToString())
                {
                    case "StringId":
                        marketFeatureValue.Name = GetMarketFeatureName(featureElement, product);
                        break;
                    case "IconName":
                        // An empty IconName falls back to the section's default icon; if that is
                        // empty too, GetMarketingIconPath returns an empty string.
                        var iconFileName = string.IsNullOrEmpty(curElement.Value) == false ? curElement.Value : defaultIconFile;
                        marketFeatureValue.IconName = GetMarketingIconPath(iconFileName);
                        break;
                    case "NavigationId":
                        marketFeatureValue.NavigationId = curElement.Value;
                        break;
                    case "OptionalProgramFeatureStringIdFilter":
                        marketFeatureValue.ProgramFeatureFilter = curElement.Value;
                        break;
                    case "BenefitDescriptionStringId":
                        // An empty BenefitDescriptionStringId leaves BenefitDescription at its
                        // default instead of asking GetObjectName for an empty id.
                        if (!string.IsNullOrEmpty(curElement.Value))
                        {
                            marketFeatureValue.BenefitDescription = GetObjectName(curElement.Value);
                        }
                        break;
                }
            }

            return marketFeatureValue;
        }

        /// <summary>
        /// Returns null when no string id fits the filters. Without a product, zero is passed for
        /// both PP and FF.
        /// </summary>
        private ObjectName GetMarketFeatureName(XElement featureElement, Product product)
        {
            ObjectName name = null;
            var lPP = product == null ? BigInteger.Zero : product.lPP;
            var lFF = product == null ? BigInteger.Zero : product.lFF;
            var stringFilterId = GetStringIdByFilter(featureElement, lPP, lFF);
            if (stringFilterId != long.MinValue)
            {
                name = GetObjectName(stringFilterId.ToString());
            }

            return name;
        }

        /// <summary>
        /// Returns an empty string when the section is null, has no DefaultIconName, or that
        /// element is empty, so callers can test with IsNullOrEmpty.
        /// </summary>
        private string GetMarketingDefaultIcon(XElement marketingFeaturesElement)
        {
            var defaultIconFileName = string.Empty;
            if (marketingFeaturesElement != null)
            {
                var defaultIconElement = marketingFeaturesElement.Element("DefaultIconName");
                if (defaultIconElement != null)
                {
                    if (string.IsNullOrEmpty(defaultIconElement.Value) == false)
                    {
                        defaultIconFileName = defaultIconElement.Value;
                    }
                }                
            }

            return defaultIconFileName;
        }

        /// <summary>
        /// An empty string comes back when either the icon name or MarketingThumbnailsPath is
        /// missing, so an icon is never given a path without a folder.
        /// </summary>
        private string GetMarketingIconPath(string iconFileName)
        {
            string iconFile = string.Empty;
            if (!string.IsNullOrEmpty(iconFileName) && !string.IsNullOrEmpty(MarketingThumbnailsPath))
            {
                iconFile = Path.Combine(MarketingThumbnailsPath, iconFileName);
            }
            return iconFile;
        }

        /// <summary>
        /// The presence of a DAIDisableAutoJump element turns the flag on for the products matching
        /// its filters. The flag is never set to false here, so products it does not match keep
        /// their earlier value.
        /// </summary>
        private void LoadDaiDisableAutoJumpInfo()
        {
            if (RootElement == null) return;
            var productDataElement = RootElement.Element("ProductData");
            if (productDataElement == null) return;
            var daiDisableAutoJumpElement = productDataElement.Element("DAIDisableAutoJump");
            if (daiDisableAutoJumpElement == null) return;
            try
            {
                BigInteger lPP = GetFilterValue(daiDisableAutoJumpElement, "PP");
                BigInteger lFF = GetFilterValue(daiDisableAutoJumpElement, "FF");
                var products = GetProductsList(lFF, lPP);
                foreach (Product p in products)
                {
                    p.DisableDaiAutoJump = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "by design")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "by design")]
        private void LoadSupportedAccessories(Product product = null)
        {
            // This lookup is outside the try, so a missing ProductData node throws to the caller,
            // while a missing SupportedAccessories node just returns.
            var supportedAccessoriesElement = RootElement.Element("ProductData").Element("SupportedAccessories");
            try
            {
                if (supportedAccessoriesElement == null)
                {
                    return;
                }

                foreach (XElement accElement in supportedAccessoriesElement.Elements())
                {
                    var lPP = GetFilterValue(accElement, "PP");
                    var lFF = GetFilterValue(accElement, "FF");

                    if (product != null)
                    {
                        // The element name must spell a FuseAccessoryType member exactly; an
                        // unknown name throws, and the catch then skips every remaining accessory
                        // element.
                        FuseAccessory accessory = new FuseAccessory((FuseAccessoryType)Enum.Parse(typeof(FuseAccessoryType), accElement.Name.ToString()));
                        if (!MatchesPP(product, lPP) || !MatchesFF(product, lFF))
                        {
                            // A non-matching accessory is still added, but marked invalid, so
                            // every product gets one entry per accessory element.
                            accessory.MarkAsInvalid();
                        }
                        product.SupportedAccessories.Add(accessory);
                    }
                    else
                    {
                        // Only load Filter combos which match what is available in the Index file( All products in -1, -1 filter ) 
                        var products = GetProductsList(-1, -1);
                        foreach (var p in products)
                        {
                            // A new accessory is made for each product, so marking one invalid
                            // does not touch another product's entry.
                            FuseAccessory accessory = new FuseAccessory((FuseAccessoryType)Enum.Parse(typeof(FuseAccessoryType), accElement.Name.ToString()));
                            if (!MatchesPP(p, lPP) || !MatchesFF(p, lFF))
                            {
                                accessory.MarkAsInvalid();
                            }
                            p.SupportedAccessories.Add(accessory);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "by design")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "by design")]
        private void LoadAnimations()
        {
            var animationElement = RootElement.Element("ProductData").Element("AnimationProperties");
            if (animationElement != null)
            {
                var connectionAnimationsElement = animationElement.Element("ConnectionAnimations");
                var multiButtonAnimationsElement = animationElement.Element("MultiButtonAnimations");
                var domeEleAnimationsElement = animationElement.Element("DomeAnimations");

                var connectedAnimationElement = connectionAnimationsElement == null ? null : connectionAnimationsElement.Element("Wired");
                var connectedStillAnimationElement = connectionAnimationsElement == null ? null : connectionAnimationsElement.Element("WiredStill");
                var wirelessAnimationElement = connectionAnimationsElement == null ? null : connectionAnimationsElement.Element("Wireless");
                var wirelessStillAnimationElement = connectionAnimationsElement == null ? null : connectionAnimationsElement.Element("WirelessStill");

                var mButtonPressLongAnimationElement = multiButtonAnimationsElement == null ? null : multiButtonAnimationsElement.Element("LongDown");
                var mButtonReleaseLongAnimationElement = multiButtonAnimationsElement == null ? null : multiButtonAnimationsElement.Element("LongUp");
                var mButtonPressShortAnimationElement = multiButtonAnimationsElement == null ? null : multiButtonAnimationsElement.Element("ShortDown");
                var mButtonReleaseShortAnimationElement = multiButtonAnimationsElement == null ? null : multiButtonAnimationsElement.Element("ShortUp");

                var products = GetProductsList(-1, -1);
                foreach (var p in products)
                {
                    // Connection Animations
                    if (connectionAnimationsElement != null)
                    {
                        SetProductAnimation(p, connectedAnimationElement, ConnectionAnimationTypes.WiredAnimation);
                        SetProductAnimation(p, connectedStillAnimationElement, ConnectionAnimationTypes.WiredDisabledAnimation);
                        SetProductAnimation(p, wirelessAnimationElement, ConnectionAnimationTypes.WirelessAnimation);
                        SetProductAnimation(p, wirelessStillAnimationElement, ConnectionAnimationTypes.WirelessDisabledAnimation);
                    }

                    // MultiButton Animations
                    if (multiButtonAnimationsElement != null)
                    {
                        SetMultiButtonAnimation(p, mButtonPressLongAnimationElement, MultiButtonAnimationTypes.LongDownAnimation, MultiButtonAnimationTypes.LongDownDisabledAnimation);
                        SetMultiButtonAnimation(p, mButtonReleaseLongAnimationElement, MultiButtonAnimationTypes.LongUpAnimation, MultiButtonAnimationTypes.LongUpDisabledAnimation);
                        SetMultiButtonAnimation(p, mButtonPressShortAnimationElement, MultiButtonAnimationTypes.ShortDownAnimation, MultiButtonAnimationTypes.ShortDownDisabledAnimation);
                        SetMultiButtonAnimation(p, mButtonReleaseShortAnimationElement, MultiButtonAnimationTypes.ShortUpAnimation, MultiButtonAnimationTypes.ShortUpDisabledAnimation);
                    }

                    // Dome Animation( Reconfigure Menu )
                    SetProductReconfigureAnimation(p, domeEleAnimationsElement);
                }
            }
        }

        /// <summary>
        /// SetAnimation is called for each child whose PP and FF filters match p, in document
        /// order, so several matching children each make a call.
        /// </summary>
        private void SetProductAnimation(Product p, XElement sourceElem, ConnectionAnimationTypes animType)
        {
            if (p == null || sourceElem == null)
            {
                return;
            }

            foreach (var anim in sourceElem.Elements())
            {
                var lPP = GetFilterValue(anim, "PP");
                var lFF = GetFilterValue(anim, "FF");
                if (MatchesPP(p, lPP) && MatchesFF(p, lFF))
                {
                    p.Animations.SetAnimation(animType, anim.Value);
                }
            }
        }

        /// <summary>
        /// The filters are read from the push-type element itself, not from its Animation and Still
        /// children, so both frames share one filter check. Animation sets the enabled type and
        /// Still sets the disabled type.
        /// </summary>
        private void SetMultiButtonAnimation(Product p, XElement buttonPushTypeElem, MultiButtonAnimationTypes enabledType, MultiButtonAnimationTypes disabledType)
        {
            if (p == null || buttonPushTypeElem == null)
            {
                return;
            }

            var lPP = GetFilterValue(buttonPushTypeElem, "PP");
            var lFF = GetFilterValue(buttonPushTypeElem, "FF");

            var animationElement = buttonPushTypeElem.Element("Animation");

            if (animationElement != null)
            {
                if (MatchesPP(p, lPP) && MatchesFF(p, lFF))
                {
                    p.Animations.SetAnimation(enabledType, animationElement.Value);
                }
            }

            var stillFrameElement = buttonPushTypeElem.Element("Still");
            if (stillFrameElement != null)
            {
                if (MatchesPP(p, lPP) && MatchesFF(p, lFF))
                {
                    p.Animations.SetAnimation(disabledType, stillFrameElement.Value);
                }
            }
        }

        private void SetProductReconfigureAnimation(Product p, XElement sourceElem)
        {
            if (p == null || sourceElem == null)
            {
                return;
            }

            foreach (var anim in sourceElem.Elements())
            {
                var lPP = GetFilterValue(anim, "PP");
                var lFF = GetFilterValue(anim, "FF");
                // Cleared on each pass, so unless a matching child with DomeAnimationPath breaks
                // the loop, the product ends with no dome animation; with no children at all, the
                // old value is kept.
                p.Animations.DomeAnimationFullFileName = null;
                if (MatchesPP(p, lPP) && MatchesFF(p, lFF))
                {
                    var animationElement = anim == null ? null : anim.Element("DomeAnimationPath");
                    if (animationElement != null)
                    {
                        // anim.Value is the concatenated text of every descendant of the matching
                        // child, joined to AnimationsPath; the loop stops at the first such match.
                        p.Animations.DomeAnimationFullFileName = Path.Combine(AnimationsPath, anim.Value);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Turns a name into the number stored under it: it finds the child of the type element
        /// (such as "PP") whose element name equals strEnum and parses its text as a BigInteger.
        /// The type element is read from RootElement, or from xEleRORoot when strFileType is
        /// "ResponseOffsetData".
        /// </summary>
        private BigInteger MapEnum(string strEnum, string strEnumTypeName, string strFileType)
        {
            string strReturn = "0";
            XElement enumElementType = null;
            try
            {
                // default
                enumElementType = RootElement.Element(strEnumTypeName);

                if (strFileType == "ResponseOffsetData")
                {
                    enumElementType = xEleRORoot.Element(strEnumTypeName);
                }

                // A missing type element throws here and is logged, and the result is then 0; an
                // unmatched name also leaves 0. If strEnum is not a valid XML name, converting it
                // to an XName throws and is handled the same way.
                var enumEle = enumElementType.Elements().Where(e => e.Name == strEnum).Select(e => e.Value);
                if (enumEle.Count() > 0)
                {
                    strReturn = enumEle.First();
                }
            }
            catch (Exception ex)
            {
                Logger.LogData("Fn: MapEnum - Error loading data. File: " + strFileType + " Type: " + strEnumTypeName + " Enum: " + strEnum, false);
                Logger.LogData("--XElement Dump:", false);
                Logger.LogData("  Name: " + enumElementType?.Name, false);
                Logger.LogData("  Value: " + enumElementType?.Value, false);
                ExceptionHandler.HandleException(ex);
            }

            // The parse sits outside the try, so non-numeric text in a matched element throws to
            // the caller instead of being logged.
            return BigInteger.Parse(strReturn, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses "frequency,min,max" entries into a fitting range list, runs the list through
        /// ExtrapolateFittingRange and stores it as the closed or open range. For example,
        /// "250,10,60;;500,0,0;1000,5" keeps only the 250 entry: the empty entry, the all-zero
        /// gains and the two-field entry are skipped.
        /// </summary>
        private static void LoadProductFittingRanges(ref Product p, string[] strArrayToParse, bool bIsClosedRange)
        {
            var fittingRangeList = new List<FittingRangeValue>();

            try
            {
                foreach (var strFittingRange in strArrayToParse)
                {
                    string[] strFittingRangeArray = null;

                    if (!string.IsNullOrEmpty(strFittingRange))
                    {
                        strFittingRangeArray = strFittingRange.Split(',');
                        // Only entries with exactly three fields are used; any other count is
                        // skipped rather than reported.
                        if (strFittingRangeArray.Count() <= 0 || strFittingRangeArray.Count() != 3)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    long lFrequency = 0;
                    var lMinGain = 0L;
                    var lMaxGain = 0L;

                    // Non-numeric text throws FormatException, which the catch reports. Because
                    // the product is assigned only after the loop, the product's earlier ranges
                    // then stay as they were.
                    lFrequency = long.Parse(strFittingRangeArray[0].Trim(), CultureInfo.InvariantCulture);
                    lMinGain = long.Parse(strFittingRangeArray[1].Trim(), CultureInfo.InvariantCulture);
                    lMaxGain = long.Parse(strFittingRangeArray[2].Trim(), CultureInfo.InvariantCulture);

                    if (lFrequency == 0)
                    {
                        continue;
                    }

                    // If there is no MinGain and no MaxGain don't use it 
                    if (lMinGain == 0 && lMaxGain == 0)
                    {
                        continue;
                    }

                    fittingRangeList.Add(new FittingRangeValue { Frequency = lFrequency, MinValue = lMinGain, MaxValue = lMaxGain });
                }

                // With no usable entries the product's existing list is left in place, not
                // replaced by an empty list.
                if (fittingRangeList.Count > 0)
                {
                    fittingRangeList = ExtrapolateFittingRange(fittingRangeList);

                    if (bIsClosedRange)
                    {
                        p.ClosedFittingRangeValues = fittingRangeList;
                    }
                    else
                    {
                        p.OpenFittingRangeValues = fittingRangeList;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
