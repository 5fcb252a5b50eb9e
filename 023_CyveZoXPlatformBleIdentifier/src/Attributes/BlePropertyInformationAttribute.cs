using System;

namespace CyveZo.XPlatform.BleIdentifier.Attributes
{
    /// <summary>
    /// An <see cref="Attribute"/> for specifying the abbreviation and display name of a corresponding <see cref="Enum"/> value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class BlePropertyInformationAttribute : Attribute
    {
        /// <summary>
        /// The abbreviation as it should be decoded from the BLE stream.
        /// </summary>
        /// <value>The abbreviation.</value>
        public string Abbreviation { get; }

        /// <summary>
        /// The display name as it should be displayed to the user.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BlePropertyInformationAttribute"/> class.
        /// </summary>
        /// <param name="abbreviation">Abbreviation.</param>
        /// <param name="displayName">Display name.</param>
        public BlePropertyInformationAttribute(string abbreviation, string displayName)
        {
            // Every member of an enum parsed by BlePropertyHandler needs this attribute, or
            // building its lookups throws. The abbreviation is matched exactly and
            // case-sensitively, so it must be unique within its enum.
            Abbreviation = abbreviation;
            DisplayName = displayName;
        }
    }
}
