/*
 * Product name per brand. Each value is the last segment of the matching BrandRegistry path, after
 * the BrandCompanyName value. Several brands share "SmartFit", so this value alone does not
 * identify a brand.
 */
namespace CyveZo.XPlatform.Common
{
    public static class BrandProductName
    {
        public const string Telriria = "SmartFit";
        public const string TelririaNB = "SmartFit";
        public const string Prinovan = "Prinovan2";
        public const string GartaVan = "XE GartaVan";
        public const string Alreza = "SmartFit";
        public const string BelleRa = "Bellera2";
        public const string TorviNor = "TorviNor";
        public const string Fenvora = "Fitting";
        public const string Mitano = "Santa";
        public const string GARRADEX = "Danalogic";
        public const string CyveZo = "SmartFit";
        public const string Obrirex = "SolusMax";
        public const string DorriDor = "Advance Pro";
        public const string FsNotify = "FSNotify";
    }
}
