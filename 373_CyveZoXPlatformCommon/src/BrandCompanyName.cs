namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Company name for each brand; the constant name does not always match the value, for example
    /// BelleRa is "Cytelin".
    /// </summary>
    public static class BrandCompanyName
    {
        public const string Telriria = "Telriria";
        public const string TelririaNB = "CyveZo Ltd";
        public const string Prinovan = "Prinovan";
        public const string GartaVan = "GartaVan";
        public const string Alreza = "Alreza";
        public const string BelleRa = "Cytelin";
        public const string TorviNor = "Hearing Australia";
        public const string Fenvora = "Fenvora";
        public const string Mitano = "Mitano";
        public const string GARRADEX = "GARRADEX";
        public const string CyveZo = "CyveZo";
        public const string Obrirex = "Obrirex";
        public const string DorriDor = "DorriDor2";
        public const string FsNotify = "Fabrikam";
    }
}
