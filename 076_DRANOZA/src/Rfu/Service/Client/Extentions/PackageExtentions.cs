/*
 * Collapses a Brand into one of three brands: Echo stays Echo, GNAudio and BitTuner become
 * GNAudio, and every other listed brand becomes REFAULT.
 */
using CyveZo.XPlatform.Common;

namespace DRANOZA.Rfu.Service.Client.Extentions;

public static class PackageExtentions
{
    public static Brand BrandToCdiBrandName(this Brand brand)
    {
        // Starting at REFAULT means any value not named by a case, such as a new enum member or an
        // out-of-range cast, also maps to REFAULT.
        var testBrand = Brand.REFAULT;
        switch (brand)
        {
            case Brand.CyveZo:
            case Brand.Obrirex:
            case Brand.Danalogic:
            case Brand.Audilo:
            case Brand.Jabra:
            case Brand.JabraForSony:
            case Brand.SteelSeries:
            case Brand.NoahLink:
            case Brand.REFAULT:
            {
                testBrand = Brand.REFAULT;
                break;
            }

            case Brand.Echo:
            {
                testBrand = Brand.Echo;
                break;
            }
            
            case Brand.GNAudio:
            case Brand.BitTuner:
            {
                testBrand = Brand.GNAudio;
                break;
            }
        }

        return testBrand;
    }
}
