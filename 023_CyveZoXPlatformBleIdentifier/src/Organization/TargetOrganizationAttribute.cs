using System;

namespace CyveZo.XPlatform.BleIdentifier.Organization
{
    /// <summary>
    /// An <see cref="Attribute"/> used for associating external organizations to its corresponding <see cref="Enum"/> value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TargetOrganizationAttribute: Attribute
    {
        /// <summary>
        /// The organizations.
        /// </summary>
        public Organizations Organizations { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetOrganizationAttribute"/> class.
        /// </summary>
        /// <param name="organizations">The external organizations.</param>
        public TargetOrganizationAttribute(Organizations organizations)
        {
            // A field without this attribute is listed for every organization. A field with it is
            // listed only when the requested organization equals this value or none is requested.
            Organizations = organizations;
        }
    }
}
