/*
 * Attribute that tags a field, such as an enum member, with a BrandType value.
 */
using System;

namespace CyveZo.XPlatform.BleIdentifier.Organization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class BrandTypeAttribute : Attribute
    {
        public BrandType BrandType { get; set; }

        public BrandTypeAttribute(BrandType brandType)
        {
            BrandType = brandType;
        }
    }
}
