/*
 * Extension helpers read a small attribute scheme on XML elements: the value of the T attribute
 * classifies an element, PP, FF and EV are further optional attributes, and FilterValue parses an
 * attribute's value as a whole number. Every helper accepts a null receiver and answers false,
 * null or -1 instead of throwing; only FilterValue throws, on non-numeric text. ValidationInfo
 * carries one error found while checking such elements.
 */
using System;
using System.Numerics;
using System.Xml.Linq;

namespace CyveZo.Fuse.UI.Support
{
    public static class ValidationExtensions
    {
        /// <summary>
        /// Works on a null receiver because extension methods are static calls, so obj.IsNull() on
        /// null returns true instead of throwing.
        /// </summary>
        public static bool IsNull(this object obj)
        {
            return obj == null;
        }

        public static bool IsNotNull(this object obj)
        {
            return obj != null;
        }

        /// <summary>
        /// The T value must match exactly and case-sensitively, so "o" or " O" gives false; a
        /// missing T also gives false.
        /// </summary>
        public static bool IsObjectElement(this XElement element)
        {
            if (element == null)
                return false;

            XAttribute attribute = element.TAttribute();

            return ((attribute != null) && (attribute.Value.Equals("O")));
        }

        public static bool IsPropertyElement(this XElement element)
        {
            if (element == null)
                return false;

            XAttribute attribute = element.TAttribute();

            return ((attribute != null) && (attribute.Value.Equals("P")));
        }

        public static bool IsValueElement(this XElement element)
        {
            if (element == null)
                return false;

            XAttribute attribute = element.TAttribute();

            return ((attribute != null) && (attribute.Value.Equals("V")));
        }

        public static bool IsEnumElement(this XElement element)
        {
            if (element == null)
                return false;

            XAttribute attribute = element.TAttribute();

            return ((attribute != null) && (attribute.Value.Equals("E")));
        }

        public static bool IsConstantElement(this XElement element)
        {
            if (element == null)
                return false;

            XAttribute attribute = element.TAttribute();

            return ((attribute != null) && (attribute.Value.Equals("C")));
        }

        /// <summary>
        /// Returns null both for a null element and for a missing PP attribute, so callers can't
        /// tell the two apart.
        /// </summary>
        public static XAttribute PPAttribute(this XElement element)
        {
            if (element.IsNull())
                return null;

            XAttribute attribute = element.Attribute("PP");

            if (attribute == null)
                return null;

            return attribute;
        }

        public static XAttribute FFAttribute(this XElement element)
        {
            if (element.IsNull())
                return null;

            XAttribute attribute = element.Attribute("FF");

            if (attribute == null)
                return null;

            return attribute;
        }

        public static XAttribute EVAttribute(this XElement element)
        {
            if (element.IsNull())
                return null;

            XAttribute attribute = element.Attribute("EV");

            if (attribute == null)
                return null;

            return attribute;
        }

        public static XAttribute TAttribute(this XElement element)
        {
            if (element.IsNull())
                return null;

            XAttribute attribute = element.Attribute("T");

            if (attribute == null)
                return null;

            return attribute;
        }

        /// <summary>
        /// A null attribute gives -1, the same result as a stored "-1". Other text must parse as an
        /// integer (BigInteger's default style allows surrounding whitespace and a leading sign),
        /// else the error names element and attribute: FF="x" on an element named Item gives "The
        /// value for Item.FF is non-numeric!".
        /// </summary>
        public static BigInteger FilterValue(this XAttribute attribute)
        {
            if (attribute.IsNull())
                return -1;

            if (attribute.Value.IsNull())
                return -1;

            BigInteger bigInt;
            if (!BigInteger.TryParse(attribute.Value, out bigInt))
            {
                XElement element = attribute.Parent;
                throw new Exception(string.Format("The value for {0}.{1} is non-numeric!", element.Name.LocalName, attribute.Name.LocalName));
            }
            return bigInt;
        }

        /// <summary>
        /// Same null handling as PPAttribute: a null element reports false.
        /// </summary>
        public static bool HasPPAttribute(this XElement element)
        {
            return (element.PPAttribute() != null);
        }

        public static bool HasFFAttribute(this XElement element)
        {
            return (element.FFAttribute() != null);
        }

        public static bool HasEVAttribute(this XElement element)
        {
            return (element.EVAttribute() != null);
        }

        public static bool HasTAttribute(this XElement element)
        {
            return (element.TAttribute() != null);
        }
    }

    /// <summary>
    /// Immutable once built: all four values are set only by the constructor, and none is checked
    /// for null.
    /// </summary>
    public class ValidationInfo
    {
        public ValidationInfo(string errorType, XElement element, string breadCrumb, string errorMessage)
        {
            ErrorType = errorType;
            Element = element;
            BreadCrumb = breadCrumb;
            ErrorMessage = errorMessage;
        }

        public string ErrorType { get; private set; }
        public XElement Element { get; private set; }
        public string BreadCrumb { get; private set; }
        public string ErrorMessage { get; private set; }
    }
}
