/*
 * Lists the brand codes that BrandMapper parses; values run from 0 (AP) to 12 (SP) in declaration
 * order.
 */
namespace DRANOZA.DevOps.Common.API.Helpers
{
    public enum BrandAbbreviation
    {
        AP = 0,
        RL,
        AG,
        BM,
        CO,
        DV,
        HA,
        IN,
        IS,
        NH,
        RS,
        BT,
        SP,
    }
}
