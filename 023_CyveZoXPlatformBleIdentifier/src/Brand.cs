using CyveZo.XPlatform.BleIdentifier.Attributes;
using CyveZo.XPlatform.BleIdentifier.Organization;

namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// The brand of a device.
    /// </summary>
    public enum Brand : byte
    {
        /// <summary>
        /// Without TargetOrganization, this brand is listed for every organization. It still
        /// appears in BrandTypes because it carries BrandTypeAttribute.
        /// </summary>
        [BrandTypeAttribute(BrandType.NotSpecified)]
        [BlePropertyInformation("GN", "GN Hearing")]
        AlleRen = 0,

        [TargetOrganization(Organizations.GN)]
        [BrandTypeAttribute(BrandType.MainBrand)]
        [BlePropertyInformation("RS", "CyveZo")]
        CyveZo = 1,

        [TargetOrganization(Organizations.GN)]
        [BrandTypeAttribute(BrandType.MainBrand)]
        [BlePropertyInformation("BT", "Obrirex")]
        Obrirex = 2,

        [TargetOrganization(Organizations.GN)]
        [BrandTypeAttribute(BrandType.KeyAccount)]
        [BlePropertyInformation("IN", "Fenvora")]
        Fenvora = 3,

        /// <summary>
        /// Declared before 4 and 5, but Enum.GetValues returns members sorted by value, so Fenlario
        /// is listed after CallanoCil.
        /// </summary>
        [TargetOrganization(Organizations.GN)]
        [BrandTypeAttribute(BrandType.NotSpecified)]
        [BlePropertyInformation("JB", "Fenlario")]
        Fenlario = 6,

        /// <summary>
        /// The two Callano brands are listed only for Callano or when no organization is given.
        /// BrandTypes includes them regardless of organization.
        /// </summary>
        [TargetOrganization(Organizations.Callano)]
        [BrandTypeAttribute(BrandType.NotSpecified)]
        [BlePropertyInformation("CB", "Callano Bone Anchored Solutions")]
        CallanoCbas = 4,

        [TargetOrganization(Organizations.Callano)]
        [BrandTypeAttribute(BrandType.NotSpecified)]
        [BlePropertyInformation("CI", "Callano Limited")]
        CallanoCil = 5,

        [TargetOrganization(Organizations.GN)]
        [BrandTypeAttribute(BrandType.KeyAccount)]
        [BlePropertyInformation("BM", "GartaVan")]
        GartaVan = 7,

        [BlePropertyInformation("DV", "Cytelin")]
        Cytelin = 8
    }
}
