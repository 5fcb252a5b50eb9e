/*
 * Lists private-label customer codes as short values with no code attributes; WholeSale is 0, so
 * it is the default.
 */
namespace CyveZo.XPlatform.BleIdentifier
{
    public enum PrivateLabelCustomerCode : short
    {
        WholeSale = 0,
        Retail_FutureUsage = 1,
        Alreza = 2,
        DorriDor = 3,
        Cytelin = 4,
        GARRADEX = 5,
        MaKi = 6,
        LorviVia = 7,
        Dorrezo = 8,
        Cyneno = 9,
        MitaNo = 10,
        Merge = 11,
        Brarilio = 12,
        BrilaNix = 13,
        Prinovan = 14,
        Telriria = 15,
        /// <summary>
        /// Lively jumps to 18, leaving 16 and 17 unnamed.
        /// </summary>
        Lively = 18
    }
}
