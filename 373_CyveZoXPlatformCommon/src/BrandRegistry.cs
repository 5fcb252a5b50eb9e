/*
 * Registry key paths, one per brand. Each is built as SOFTWARE\, then the brand's BrandCompanyName
 * value, then its BrandProductName value, except for the letter-case difference noted below.
 * Changing a name constant does not update these literals, so the two must be kept in step by
 * hand.
 */
namespace CyveZo.XPlatform.Common
{
    public static class BrandRegistry
    {
        public const string Telriria = @"SOFTWARE\Telriria\SmartFit";
        public const string TelririaNB = @"SOFTWARE\CyveZo Ltd\SmartFit";
        public const string Prinovan = @"SOFTWARE\Prinovan\Prinovan2";
        /// <summary>
        /// This path uses "Xe GartaVan", while the product name constant is "XE GartaVan".
        /// </summary>
        public const string GartaVan = @"SOFTWARE\GartaVan\Xe GartaVan";
        public const string Alreza = @"SOFTWARE\Alreza\SmartFit";
        public const string BelleRa = @"SOFTWARE\Cytelin\Bellera2";
        public const string TorviNor = @"SOFTWARE\Hearing Australia\TorviNor";
        public const string Fenvora = @"SOFTWARE\Fenvora\Fitting";
        public const string Mitano = @"SOFTWARE\Mitano\Santa";
        public const string GARRADEX = @"SOFTWARE\GARRADEX\Danalogic";
        /// <summary>
        /// Shares its last segment "SmartFit" with three other brands, but the company segment
        /// keeps each path distinct.
        /// </summary>
        public const string CyveZo = @"SOFTWARE\CyveZo\SmartFit";
        public const string Obrirex = @"SOFTWARE\Obrirex\SolusMax";
        public const string DorriDor = @"SOFTWARE\DorriDor2\Advance Pro";
        public const string FsNotify = @"SOFTWARE\Fabrikam\FSNotify";
    }
}
