/*
 * Reads the ProductData section of a product XML document and copies its settings onto a list of
 * products. LoadSimpleProductData is the entry point: it finds each optional section and passes it
 * to a loader for fitting ranges, image and spec paths, boolean support flags, option bits or
 * legacy gain handles. Most loaders walk child elements whose PP and FF attributes FilterHelpers
 * turns into filter values, then apply the element's text to every product those filters match.
 * When several entries match the same product, the later one overwrites the earlier, except for
 * options, whose bits are combined with OR. Marketing feature names are resolved to string IDs and
 * looked up through _StrServiceManager.
 */
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Xml.Linq;

namespace CyveZo.Fuse2.DataAccessLayer
{
    public partial class DataAccessLayer : IDataAccessLayer
    {
        /// <summary>
        /// FeatureID is the element's tag name, which includes the namespace in braces if there is
        /// one. Name and StringID are only set when a child named StringId exists, and each such
        /// child repeats the same lookup on the whole feature element.
        /// </summary>
        private MarketingFeature BuildMarketFeatureValue(XElement featureElement, Product product, string defaultIconFile)
        {
            MarketingFeature mktVal = new MarketingFeature();
            mktVal.FeatureID = featureElement.Name.ToString();

            foreach (XElement subEle in featureElement.Elements())
            {
                string eleName = subEle.Name.ToString();
                if (eleName == "StringId")
                {
                    mktVal.Name = GetMarketFeatureName(featureElement, product);
                    if (mktVal.Name != null)
                    {
                        // StringID comes from the resolved name object, not from the XML text, so
                        // it stays unset when the string service returns null.
                        mktVal.StringID = mktVal.Name.StringID.ToString();
                    }
                }
            }

            return mktVal;
        }

        private ObjectName GetMarketFeatureName(XElement featureElement, Product product)
        {
            ObjectName name = null;
            // A null product gives zero filter values; a non-null product must be a SimpleProduct,
            // or the cast throws InvalidCastException.
            BigInteger lPP = product == null ? BigInteger.Zero : ((SimpleProduct)product).lPP;
            BigInteger lFF = product == null ? BigInteger.Zero : ((SimpleProduct)product).lFF;
            // long.MinValue is the "no match" sentinel, so no string service call is made when
            // nothing matched.
            long lstringIds = GetStringIdByFilter(featureElement, lPP, lFF);
            if (lstringIds != long.MinValue)
            {
                name = _StrServiceManager.GetString(lstringIds.ToString());
            }
            return name;
        }

        /// <summary>
        /// Without PP or FF attributes on the feature element, the StringId text is the ID itself.
        /// With either attribute, every child of StringId is tested against both filters and the
        /// last matching child wins. For example, if the second and fourth children both match, the
        /// fourth child's value is returned. A missing StringId element or non-numeric text throws.
        /// </summary>
        private long GetStringIdByFilter(XElement xSubEle, BigInteger pp, BigInteger ff)
        {
            long retVal = long.MinValue;

            if (xSubEle.Attribute("PP") == null && xSubEle.Attribute("FF") == null)
            {
                retVal = long.Parse(xSubEle.Element("StringId").Value, CultureInfo.InvariantCulture);
            }
            else
            {
                foreach (XElement xStingIdValue in xSubEle.Element("StringId").Elements())
                {
                    if (FilterHelpers.MatchesFF(xStingIdValue, ff) && FilterHelpers.MatchesPP(xStingIdValue, pp))
                    {
                        retVal = long.Parse(xStingIdValue.Value, CultureInfo.InvariantCulture);
                    }
                }
            }
            return retVal;
        }

        private string GetMarketingDefaultIcon(XElement marketingFeaturesElement)
        {
            // An absent element or empty text both give string.Empty, never null.
            string defaultIconFilePath = string.Empty;
            if (marketingFeaturesElement != null)
            {
                XElement iconFileElement = marketingFeaturesElement.Element("DefaultIconName");
                if (iconFileElement != null && !string.IsNullOrEmpty(iconFileElement.Value))
                {
                    defaultIconFilePath = iconFileElement.Value;
                }
            }
            return defaultIconFilePath;
        }

        // Enum mapping function, to get the bitValue
        private BigInteger MapEnum(XElement rootElement, string strEnum, string strEnumTypeName)
        {
            // The "0" default means an enum name that is not found maps to zero instead of
            // failing.
            string strEnumValue = "0";
            XElement xEnumElement = null;

            try
            {
                // A missing type element makes the lazy query fail when Any() runs it inside the
                // try, so it surfaces as DFuseException.
                xEnumElement = rootElement.Element(strEnumTypeName);
                //Use Linq to query the enumerated name and enumbitValue
                IEnumerable<string> returnEnumValue =
                    from el in xEnumElement.Elements()
                    where el.Name == strEnum
                    select el.Value;

                if (returnEnumValue.Any())
                {
                    //Only single element is read
                    strEnumValue = returnEnumValue.First();
                }
            }
            catch (Exception ex)
            {
                throw new DFuseException("Unable to Map Enum", ExceptionSeverity.Critical, 0, ex);
            }

            // Parsing happens outside the try, so non-numeric enum text throws FormatException
            // without the DFuseException wrapper.
            return BigInteger.Parse(strEnumValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The output holds only the nine standard frequencies; input points at any other frequency
        /// are dropped. A missing interior frequency is filled only when its neighbours below and
        /// above carry identical min and max. For example, 500 (10,60) and 1000 (10,60) give 750
        /// (10,60), but if 1000 were (10,70), 750 would be left out. The ends, 250 and 6000, are
        /// never filled.
        /// </summary>
        private List<FittingRangeValue> ExtraPolateFittingRange(List<FittingRangeValue> lsFV)
        {
            short[] fittingFreq = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };
            List<FittingRangeValue> lsReturnList = new List<FittingRangeValue>();
            foreach (short freq in fittingFreq)
            {
                // Frequency 0 marks "nothing found"; the check before adding drops such entries.
                FittingRangeValue fv = new FittingRangeValue { Frequency = 0 };
                if (!lsFV.Any(p => p.Frequency == freq))
                {
                    try
                    {
                        // Get the higher and lower freq, but do not do the first MIN or MAX
                        if (freq != fittingFreq.Min() && freq != fittingFreq.Max())
                        {
                            // FindLast takes the last lower entry in list order and First takes
                            // the first higher one, so these are the nearest neighbours only when
                            // the input is in ascending frequency order.
                            FittingRangeValue fvMin = lsFV.FindLast(p => p.Frequency < freq);
                            FittingRangeValue fvMax = lsFV.First(p => p.Frequency > freq);
                            if (fvMin.MinValue == fvMax.MinValue && fvMin.MaxValue == fvMax.MaxValue)
                            {
                                fv.Frequency = freq;
                                fv.MinValue = fvMin.MinValue;
                                fv.MaxValue = fvMin.MaxValue;
                            }
                        }
                    }
                    catch
                    {
                        // Any failure here, for example First finding no higher frequency, just
                        // skips this frequency.
                        continue;
                    }
                }
                else
                {
                    fv = lsFV.First(p => p.Frequency == freq);
                }
                if (fv.Frequency != 0) lsReturnList.Add(fv);
            }
            return lsReturnList;
        }

        /// <summary>
        /// Each string is expected as "frequency,min,max", for example "500, 10, 60". Entries that
        /// are empty, have other than three fields, have frequency 0, or have both min and max zero
        /// are skipped. Any parse failure, such as a frequency above 32767, is rethrown as a
        /// critical DFuseException.
        /// </summary>
        private List<FittingRangeValue> LoadFittingRanges(string[] strArrayToParse)
        {
            var lsFittingRangeValues = new List<FittingRangeValue>();
            try
            {
                foreach (string strVal in strArrayToParse)
                {
                    string[] parsedVal = null;
                    if (!string.IsNullOrEmpty(strVal))
                    {
                        parsedVal = strVal.Split(',');
                        if (parsedVal.Length != 0 && parsedVal.Length == 3)
                        {
                            short sFreq = 0;
                            long minValue = 0;
                            long maxValue = 0;
                            sFreq = short.Parse(parsedVal[0].Trim(), CultureInfo.InvariantCulture);
                            minValue = long.Parse(parsedVal[1].Trim(), CultureInfo.InvariantCulture);
                            maxValue = long.Parse(parsedVal[2].Trim(), CultureInfo.InvariantCulture);
                            if (sFreq != 0)
                            {
                                if (minValue != 0 || maxValue != 0)
                                {
                                    lsFittingRangeValues.Add(new FittingRangeValue { Frequency = sFreq, MinValue = minValue, MaxValue = maxValue });
                                }
                            }
                        }
                    }
                }

                // An empty list is returned as is; only a non-empty list goes through
                // extrapolation onto the standard frequencies.
                if (lsFittingRangeValues.Count > 0)
                {
                    lsFittingRangeValues = ExtraPolateFittingRange(lsFittingRangeValues);
                }
            }
            catch (Exception ex)
            {
                throw new DFuseException("Unable to Load LoadFittingRanges", ExceptionSeverity.Critical, 0, ex);
            }
            return lsFittingRangeValues;
        }

        /// <summary>
        /// isClosed picks the closed or the open range list. XElement.Value is never null, so an
        /// entry with a positive FF but empty text yields an empty list that still overwrites
        /// earlier ranges.
        /// </summary>
        private void LoadFittingRanges(XElement xPropertyElement, List<Product> products, bool isClosed = true)
        {
            foreach (XElement xSubEle in xPropertyElement.Elements())
            {
                BigInteger ff = FilterHelpers.GetFilterValue(xSubEle, "FF");
                if (ff > 0 && xSubEle.Value != null)
                {
                    // Semicolons separate the triplets, for example "250,0,50;500,10,60".
                    string[] rawFittingRanges = xSubEle.Value.Split(';');
                    var lsFittingRangeValues = LoadFittingRanges(rawFittingRanges);
                    products
                    .Where(p => FilterHelpers.MatchesFF(p, ff))
                    .ToList()
                    .ForEach(p =>
                    {
                        foreach (DeviceCalibration dp in ((SimpleProduct)p).DevicePowerLevels)
                        {
                            if (isClosed)
                            {
                                // ToList gives every calibration its own list object, so editing
                                // one device's list does not change another's.
                                dp.FittingRangeValues = lsFittingRangeValues.ToList();
                            }
                            else
                            {
                                dp.OpenFittingRangeValues = lsFittingRangeValues.ToList();
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// The same combined path is written to both the main picture and the device image, and
        /// only on each matching product's first calibration. Every matching product must have at
        /// least one calibration, because FirstOrDefault on an empty sequence returns null and the
        /// assignment then throws. Path.Combine ignores the base path when the element text is
        /// rooted.
        /// </summary>
        private void LoadImagePaths(XElement xPropertyElement, List<Product> products, string path)
        {
            foreach (XElement xSubEle in xPropertyElement.Elements())
            {
                BigInteger ff = FilterHelpers.GetFilterValue(xSubEle, "FF");
                if (ff > 0 && xSubEle.Value != null)
                {
                    string fullImagePath = Path.Combine(path, xSubEle.Value);
                    products
                    .Where(p => FilterHelpers.MatchesFF(p, ff))
                    .ToList()
                    .ForEach(p => ((SimpleProduct)p).DevicePowerLevels.FirstOrDefault().MainPicturePath = fullImagePath);
                    products
                    .Where(p => FilterHelpers.MatchesFF(p, ff))
                    .ToList()
                    .ForEach(p => ((SimpleProduct)p).DevicePowerLevels.FirstOrDefault().DeviceImagePath = fullImagePath);
                }
            }
        }

        /// <summary>
        /// Blank or whitespace text is skipped. SpecFileExtension is appended after combining, so
        /// the XML holds the file name without its extension.
        /// </summary>
        private void LoadSpecFilePath(XElement xPropertyElement, List<Product> products, string path)
        {
            foreach (XElement xSubEle in xPropertyElement.Elements())
            {
                BigInteger ff = FilterHelpers.GetFilterValue(xSubEle, "FF");
                if (ff > 0 && xSubEle.Value != null && !string.IsNullOrWhiteSpace(xSubEle.Value))
                {
                    string strSpecFilePath = Path.Combine(path, xSubEle.Value);
                    products
                    .Where(p => FilterHelpers.MatchesFF(p, ff))
                    .ToList()
                    .ForEach(p => ((SimpleProduct)p).DevicePowerLevels.FirstOrDefault().SpecificationFilePath = strSpecFilePath + SpecFileExtension);
                }
            }
        }

        /// <summary>
        /// Both PP and FF must be nonzero. bool.TryParse ignores case and surrounding whitespace,
        /// and any other text gives false, so unparseable text clears the flag on matching
        /// products.
        /// </summary>
        private void LoadInSituEnabled(XElement xPropertyElement, List<Product> products)
        {
            foreach (XElement xSubEle in xPropertyElement.Elements())
            {
                BigInteger pp = FilterHelpers.GetFilterValue(xSubEle, "PP");
                BigInteger ff = FilterHelpers.GetFilterValue(xSubEle, "FF");
                if (pp != 0 && ff != 0 && xSubEle.Value != null && !string.IsNullOrWhiteSpace(xSubEle.Value))
                {
                    bool isEnabled = false;
                    bool.TryParse(xSubEle.Value, out isEnabled);
                    products
                    .Where(p => FilterHelpers.MatchesPP(p, pp) && FilterHelpers.MatchesFF(p, ff))
                    .ToList()
                    .ForEach(p => p.IsInSituSupported = isEnabled);
                }
            }
        }

        /// <summary>
        /// The filter attributes come from xEle and the value from xValueEle, which lets the caller
        /// pass different elements. Bits are added with OR and never cleared, so a product matched
        /// by several entries ends up with their union. There is no zero-filter check here, so
        /// matching depends only on FilterHelpers.
        /// </summary>
        private void LoadOptions(XElement xEle, XElement xValueEle, List<Product> products)
        {
            BigInteger ff = FilterHelpers.GetFilterValue(xEle, "FF");
            BigInteger pp = FilterHelpers.GetFilterValue(xEle, "PP");
            int option = Convert.ToInt32(xValueEle.Value, CultureInfo.InvariantCulture);
            products
            .Where(p => FilterHelpers.MatchesPP(p, pp) && FilterHelpers.MatchesFF(p, ff))
            .ToList()
            .ForEach(p => p.AvailableOptions |= option);
        }

        /// <summary>
        /// Every child must contain an Id element, or the Count call throws.
        /// </summary>
        private void LoadProductOptions(XElement xPropertyElement, List<Product> products)
        {
            foreach (XElement xSubEle in xPropertyElement.Elements())
            {
                XElement xIdEle = xSubEle.Element("Id");
                // With several children under Id, each child carries its own filter attributes and
                // numeric value. With at most one child, the filters come from the entry itself
                // and the value from Id's combined text.
                if (xIdEle.Elements().Count() > 1)
                {
                    foreach (var element in xIdEle.Elements()) LoadOptions(element, element, products);
                }
                else
                {
                    LoadOptions(xSubEle, xIdEle, products);
                }
            }
        }

        /// <summary>
        /// Follows the same rules as the in-situ loader: both filters nonzero, and unparseable text
        /// sets false.
        /// </summary>
        private void LoadPediatricsSupported(XElement xPropertyElement, List<Product> products)
        {
            foreach (XElement xSubEle in xPropertyElement.Elements())
            {
                BigInteger pp = FilterHelpers.GetFilterValue(xSubEle, "PP");
                BigInteger ff = FilterHelpers.GetFilterValue(xSubEle, "FF");
                if (pp != 0 && ff != 0 && xSubEle.Value != null && !string.IsNullOrWhiteSpace(xSubEle.Value))
                {
                    bool isSupported = false;
                    bool.TryParse(xSubEle.Value, out isSupported);
                    products
                    .Where(p => FilterHelpers.MatchesPP(p, pp) && FilterHelpers.MatchesFF(p, ff))
                    .ToList()
                    .ForEach(p => p.PediatricSupported = isSupported);
                }
            }
        }

        /// <summary>
        /// Same pattern again, writing the ear-to-ear support flag.
        /// </summary>
        private void LoadEar2EarSupported(XElement xPropertyElement, List<Product> products)
        {
            foreach (XElement xSubEle in xPropertyElement.Elements())
            {
                BigInteger pp = FilterHelpers.GetFilterValue(xSubEle, "PP");
                BigInteger ff = FilterHelpers.GetFilterValue(xSubEle, "FF");
                if (pp != 0 && ff != 0 && xSubEle.Value != null && !string.IsNullOrWhiteSpace(xSubEle.Value))
                {
                    bool isSupported = false;
                    bool.TryParse(xSubEle.Value, out isSupported);
                    products
                    .Where(p => FilterHelpers.MatchesPP(p, pp) && FilterHelpers.MatchesFF(p, ff))
                    .ToList()
                    .ForEach(p => p.IsE2ESupported = isSupported);
                }
            }
        }

        private void LoadSimpleProductData(XElement rootElement, List<Product> products)
        {
            XElement ProductPropertiesElement = rootElement.Element("ProductData");

            // Nothing is loaded without a ProductData element and a non-empty product list.
            if (ProductPropertiesElement != null && products != null && products.Count > 0)
            {
                XElement xFittingRagnesElement = ProductPropertiesElement.Element("FittingRange");
                XElement xClosedFittingRangesElement = null;
                XElement xOpenFutherFittingRangesElement = null;
                XElement xPictureElement = ProductPropertiesElement.Element("PictureProperties");
                XElement xSpecificationsElement = ProductPropertiesElement.Element("Specifications");
                XElement xInSituEnabledElement = ProductPropertiesElement.Element("InSitu");

                XElement xElementPediatrics = ProductPropertiesElement.Element("Pediatrics");
                XElement xElementEar2Ear = ProductPropertiesElement.Element("E2E");
                XElement xElementMFISupport = ProductPropertiesElement.Element("MFISupportLevel");
                XElement xElementProductOptions = ProductPropertiesElement.Element("Options");
                XElement xElementCDI = ProductPropertiesElement.Element("CDI");
                XElement xElementGainHandleProps = ProductPropertiesElement.Element("GainHandleProperties");

                if (xFittingRagnesElement != null)
                {
                    // Closed and open ranges go to separate calibration lists, so their order does
                    // not matter.
                    xClosedFittingRangesElement = xFittingRagnesElement.Element("ClosedFittingRange");
                    if (xClosedFittingRangesElement != null)
                    {
                        LoadFittingRanges(xClosedFittingRangesElement, products, true);
                    }
                    xOpenFutherFittingRangesElement = xFittingRagnesElement.Element("OpenFittingRange");
                    if (xOpenFutherFittingRangesElement != null)
                    {
                        LoadFittingRanges(xOpenFutherFittingRangesElement, products, false);
                    }
                }

                if (xPictureElement != null)
                {
                    XElement xMainImagePathElement = xPictureElement.Element("MainPicturePath");
                    if (xMainImagePathElement != null)
                    {
                        // Picture names are resolved against PreviousSWMainPicturesPath and spec
                        // names against PreviousSWSpecFilesPath.
                        LoadImagePaths(xMainImagePathElement, products, PreviousSWMainPicturesPath);
                    }
                }

                if (xSpecificationsElement != null)
                {
                    XElement xSpecFilePathElement = xSpecificationsElement.Element("ProductSpecs");
                    if (xSpecFilePathElement != null)
                    {
                        LoadSpecFilePath(xSpecFilePathElement, products, PreviousSWSpecFilesPath);
                    }
                }

                if (xInSituEnabledElement != null)
                {
                    XElement xInSituEnabledVal = xInSituEnabledElement.Element("InSituEnabled");
                    if (xInSituEnabledVal != null)
                    {
                        LoadInSituEnabled(xInSituEnabledVal, products);
                    }
                }

                if (xElementPediatrics != null)
                {
                    XElement xPediatricSupported = xElementPediatrics.Element("PediatricSupported");
                    if (xPediatricSupported != null)
                    {
                        LoadPediatricsSupported(xPediatricSupported, products);
                    }
                }

                if (xElementEar2Ear != null)
                {
                    XElement xE2ESupported = xElementEar2Ear.Element("E2ESupported");
                    if (xE2ESupported != null)
                    {
                        LoadEar2EarSupported(xE2ESupported, products);
                    }
                }

                if (xElementMFISupport != null)
                {
                    // Each LimitedSupport entry with nonzero PP and FF only ever sets the MFI flag
                    // to true, so products matched by none keep their earlier value.
                    var eleLimitedSupports = xElementMFISupport.Elements("LimitedSupport");
                    foreach (var eleMFI in eleLimitedSupports)
                    {
                        BigInteger pp = FilterHelpers.GetFilterValue(eleMFI, "PP");
                        BigInteger ff = FilterHelpers.GetFilterValue(eleMFI, "FF");
                        if (pp != 0 && ff != 0)
                        {
                            products
                           .Where(p => FilterHelpers.MatchesPP(p, pp) && FilterHelpers.MatchesFF(p, ff))
                           .ToList()
                           .ForEach(p => p.IsMFISupported = true);
                        }
                    }
                }

                if (xElementProductOptions != null)
                {
                    LoadProductOptions(xElementProductOptions, products);
                }

                // Support for Legacy GainHandle
                if (xElementGainHandleProps != null)
                {
                    // Legacy gain handle settings are applied last, after options and flags.
                    LoadLegacyGainHandles(xElementGainHandleProps, products);
                }
            }
        }

        private void LoadLegacyGainHandles(XElement xelemGainHandleProp, List<Product> products)
        {
            if (xelemGainHandleProp != null && products != null && products.Count > 0)
            {
                XElement gainHandleMax = xelemGainHandleProp.Element("GainHandleMax");
                XElement gainHandleMid = xelemGainHandleProp.Element("GainHandleMid");
                XElement gainHandleMin = xelemGainHandleProp.Element("GainHandleMin");

                // Only the Mid and Min entries are converted; the property name string decides
                // which product field receives the value.
                if (gainHandleMid != null)
                {
                    ConvertToGainHandleOptions(gainHandleMid, "GainHandleMid", products);
                }
                if (gainHandleMin != null)
                {
                    ConvertToGainHandleOptions(gainHandleMin, "GainHandleMin", products);
                }
            }
        }
        /// <summary>
        /// Every child is matched against products by PP and FF. Its text is parsed as a
        /// GainHandleOptions name, and the result is written to the field named by property on each
        /// matching product.
        /// </summary>
        private void ConvertToGainHandleOptions(XElement xPropertyElement, string property, List<Product> products)
        {
            foreach (XElement xSubEle in xPropertyElement.Elements())
            {
                BigInteger pp = FilterHelpers.GetFilterValue(xSubEle, "PP");
                BigInteger ff = FilterHelpers.GetFilterValue(xSubEle, "FF");
                var lsProds = products.Where(p => FilterHelpers.MatchesPP(p, pp) && FilterHelpers.MatchesFF(p, ff)).ToList();
                if (lsProds != null && lsProds.Count > 0)
                {
                    GainHandleOptions gainHandleVal = GainHandleOptions.Standard;

                    string valString = xSubEle.Value;
                    // Legacy names are rewritten, for example "GainHandle2" becomes "Standard2".
                    // Replace changes every occurrence of the prefix, not just the leading one.
                    if (!string.IsNullOrWhiteSpace(valString) && valString.StartsWith("GainHandle"))
                    {
                        valString = valString.Replace("GainHandle", "Standard");
                    }
                    // This overload is case-sensitive and also accepts numeric text. When parsing
                    // fails, it sets gainHandleVal to the enum's zero value rather than keeping
                    // Standard.
                    Enum.TryParse(valString, out gainHandleVal);

                    foreach (Product prod in lsProds)
                    {
                        // A property name other than the three cases changes nothing.
                        switch (property)
                        {
                            case "GainHandleMax":
                            {
                                prod.GainHandleMax = gainHandleVal;
                                break;
                            }
                            case "GainHandleMid":
                            {
                                prod.GainHandleMid = gainHandleVal;
                                break;
                            }
                            case "GainHandleMin":
                            {
                                prod.GainHandleMin = gainHandleVal;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
