using System;
using System.Globalization;
using System.Numerics;
using System.Xml.Linq;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.DataAccessLayer
{
    /// <summary>
    /// Bit-mask filters stored as XML attributes. -1 means "all" on both the element side and the
    /// filter side, and a missing attribute counts as -1.
    /// </summary>
    public static class FilterHelpers
    {
        public const long BitwiseZero = 0x00000000;
        public const long ALL_VALUES = -1;
        public const long NO_VALUES = 0;

        /// <summary>
        /// Gets the filter value defined in the element's attribute.
        /// Returns all values -1 if no filter is defined
        /// </summary>
        /// <param name="element"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static BigInteger GetFilterValue(XElement element, string id)
        {
            // Defaults to -1, whose two's-complement bits are all set, so an element without the
            // attribute matches any nonzero filter.
            var value = (BigInteger)ALL_VALUES;

            if (element == null)
                throw new ArgumentNullException("element", "The element passed was null");

            if (String.IsNullOrEmpty(id))
                throw new ArgumentNullException("id", "The filter id attribute passed is null or empty");

            if (element.Attribute(id) != null)
                value = BigInteger.Parse(element.Attribute(id).Value, CultureInfo.InvariantCulture);

            return value;
        }

        /// <summary>
        /// Gets the filter value defined in the element's attribute.
        /// Returns all values -1 if no filter is defined
        /// </summary>
        /// <param name="element"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static long GetLongFilterValue(XElement element, string id)
        {
            var value = ALL_VALUES;

            if (element == null)
                throw new ArgumentNullException("element", "The element passed was null");

            if (String.IsNullOrEmpty(id))
                throw new ArgumentNullException("id", "The filter id attribute passed is null or empty");

            if (element.Attribute(id) != null)
                value = long.Parse(element.Attribute(id).Value, CultureInfo.InvariantCulture);

            return value;
        }

        /// <summary>
        /// Determines if the element satisfies the Hardware Family filter
        /// </summary>
        /// <param name="element"></param>
        /// <param name="filterValue"></param>
        /// <returns></returns>
        public static bool MatchesFF(XElement element, BigInteger filterValue)
        {
            return MatchesFilter(element, filterValue, "FF");
        }

        /// <summary>
        /// Determines if the element satisfies the Hardware Family filter. Uses the filters FF value.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static bool MatchesFF(XElement element, IFilters filter)
        {
            ValidateFilterInstance(filter);

            return MatchesFF(element, filter.lFF);
        }

        /// <summary>
        /// Determines if the element satisfies the Product Profile filter
        /// </summary>
        /// <param name="element"></param>
        /// <param name="filterValue"></param>
        /// <returns></returns>
        public static bool MatchesPP(XElement element, BigInteger filterValue)
        {
            return MatchesFilter(element, filterValue, "PP");
        }

        /// <summary>
        /// Determines if the element satisfies the Product Profile filter. Uses the filtesr PP value.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static bool MatchesPP(XElement element, IFilters filter)
        {
            ValidateFilterInstance(filter);
            return MatchesPP(element, filter.lPP);
        }

        /// <summary>
        /// Determines if the element satisfies the Environment filter. 
        /// Uses the filtesr Environment value.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="filterValue"></param>
        /// <returns></returns>
        public static bool MatchesEV(XElement element, long filterValue)
        {
            return MatchesFilter(element, filterValue, "EV");
        }

        /// <summary>
        /// Determines if the element satisfies the Environment filter. Uses the filtesr Environment value.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static bool MatchesEV(XElement element, IFilters filter)
        {
            ValidateFilterInstance(filter);
            return MatchesEV(element, filter.lEV);
        }

        /// <summary>
        /// Determines if the element satisfies the Brand filter
        /// </summary>
        /// <param name="element"></param>
        /// <param name="filterValue"></param>
        /// <returns></returns>
        public static bool MatchesBR(XElement element, BigInteger filterValue)
        {
            return MatchesFilter(element, filterValue, "BR");
        }

        /// <summary>
        /// Determines if the element satisfies the Brand filter. Uses the filters BR value.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static bool MatchesBR(XElement element, IFilters filter)
        {
            ValidateFilterInstance(filter);
            return MatchesBR(element, filter.lBR);
        }

        /// <summary>
        /// Checks if the element matches the specified filter.
        /// All bits of the filter are correlated to the element, so 1's in the element
        /// must match the filter values.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="filterValue"></param>
        /// <param name="filterID"></param>
        /// <returns></returns>
        public static bool MatchesFilter(XElement element, BigInteger filterValue, string filterID)
        {
            var value = GetFilterValue(element, filterID);
            return FilterMatches(value, filterValue);
        }

        /// <summary>
        /// Checks if the element matches the specified filter.
        /// All bits of the filter are correlated to the element, so 1's in the element
        /// must match the filter values.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="filterValue"></param>
        /// <param name="filterID"></param>
        /// <returns></returns>
        public static bool MatchesFilter(XElement element, long filterValue, string filterID)
        {
            var value = GetLongFilterValue(element, filterID);
            return FilterMatches(value, filterValue);
        }

        /// <summary>
        /// Determines if the item value matches the filter. Uses the items FF value.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="filterValue"></param>
        /// <returns></returns>
        public static bool MatchesFF(IFilters item, BigInteger filterValue)
        {
            ValidateFilterInstance(item);

            return FilterMatches(item.lFF, filterValue);
        }

        /// <summary>
        /// Determines if the item value matches the filter. Uses the items PP value.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="filterValue"></param>
        /// <returns></returns>
        public static bool MatchesPP(IFilters item, BigInteger filterValue)
        {
            ValidateFilterInstance(item);

            return FilterMatches(item.lPP, filterValue);
        }

        /// <summary>
        /// Determines if the item value matches the filter. Uses the items EV value.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="filterValue"></param>
        /// <returns></returns>
        public static bool MatchesEV(IFilters item, long filterValue)
        {
            ValidateFilterInstance(item);

            return FilterMatches(item.lEV, filterValue);
        }

        /// <summary>
        /// Determines if the item value matches the filter. All bits of the filter 
        /// are correlated to the element, so 1's in the element must match the filter values.
        /// </summary>
        /// <param name="itemValue"></param>
        /// <param name="filterValue"></param>
        /// <returns></returns>
        public static bool FilterMatches(this BigInteger itemValue, BigInteger filterValue)
        {
            // A filter of -1 matches everything, including an item value of 0. Any other filter
            // needs at least one shared bit, so a filter of 0 never matches. With BigInteger, -1
            // AND -1 gives -1, which is not greater than 0, so the explicit -1 check is needed.
            return (filterValue == ALL_VALUES || (filterValue & itemValue) > BitwiseZero);
        }

        /// <summary>
        /// Determines if the item value matches the filter. All bits of the filter 
        /// are correlated to the element, so 1's in the element must match the filter values.
        /// </summary>
        /// <param name="itemValue"></param>
        /// <param name="filterValue"></param>
        /// <returns></returns>
        public static bool FilterMatches(this long itemValue, long filterValue)
        {
            // With long, a filter of -1 and an item of -1 give -1, which is not positive, so the
            // -1 check on the filter side is required. A negative item that shares the sign bit
            // with a negative filter also fails.
            return (filterValue == ALL_VALUES || (filterValue & itemValue) > BitwiseZero);
        }

        /// <summary>
        /// Determines if the element contains a value in it's value property.
        /// Returns false if the element is null or empty.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool ElementHasValue(XElement element)
        {
            return element != null && !(String.IsNullOrEmpty(element.Value));
        }

        /// <summary>
        /// Loads the filter values from the XML into value properties
        /// </summary>
        /// <param name="item"></param>
        /// <param name="element"></param>
        public static void LoadFilterValues(IFilters item, XElement element)
        {
            // FF, PP and BR use BigInteger and can be wider than 64 bits. EV is read as a long.
            item.lFF = GetFilterValue(element, "FF");
            item.lPP = GetFilterValue(element, "PP");
            item.lBR = GetFilterValue(element, "BR");
            item.lEV = GetLongFilterValue(element, "EV");
        }

        #region Internal

        /// <summary>
        /// Determines if the filter instance is null or not
        /// </summary>
        /// <param name="filter"></param>
        public static void ValidateFilterInstance(IFilters filter)
        {
            if (filter == null)
                throw new ArgumentNullException("filter", "The filter instance passed is null");
        }

        #endregion

    }
}
