namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// The brand the program is themed and registered for; Generic is the unbranded theme.
    /// </summary>
    public enum Brand
    {
        Generic,
        Telriria,
        TelririaNB,
        Prinovan,
        GartaVan,
        TorviNor,
        Alreza,
        Bellera,
        Fenvora,
        Mitano,
        GARRADEX,
        CyveZo,
        Obrirex,
        DorriDor,
        Audio_Art,
        Besencon,
        Phonak
    }
}
