namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The battery a device is built with, by the id its battery variant layout item stores. Dooku1 and Dooku2
    /// name the variants by battery; Dooku3 numbers them (Battery0 to Battery21), so the sets share their values.
    /// </summary>
    public enum BatteryVariant
    {
        NimhSparta = 0,
        ZincHendrix = 1,
        LiHendrix = 2,
        LiHendrix5LSingleCell = 6,

        Unknown = 0,
        BulkF301 = 1,
        BulkF311 = 2,
        Bulk1ConTray = 3,
        Bulk2310390ConTray = 4,
        Bulk312675 = 5,
        Bulk1100312 = 6,
        Bulk1120675p15Con = 10,
        Bulk1200675p27Con = 11,
        Bulk1300675p15Con = 12,
        Bulk1330675p27Con = 13,
        BulkF302 = 14,

        Battery0 = 0,
        Battery1 = 1,
        Battery2 = 2,
        Battery3 = 3,
        Battery4 = 4,
        Battery5 = 5,
        Battery6 = 6,
        Battery10 = 10,
        Battery11 = 11,
        Battery12 = 12,
        Battery13 = 13,
        Battery14 = 14,
        Battery15 = 15,
        Battery16 = 16,
        Battery17 = 17,
        Battery18 = 18,
        Battery19 = 19,
        Battery20 = 20,
        Battery21 = 21,
    }
}
