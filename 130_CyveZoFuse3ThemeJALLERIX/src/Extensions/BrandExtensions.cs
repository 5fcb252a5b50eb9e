using System;
using System.Reflection;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.Extensions;

public static class BrandExtensions
{
    /// <summary>
    /// A null brand maps to the DRANOZA group, the same result as an unlisted value in the
    /// non-nullable overload.
    /// </summary>
    public static Type ToBrandNamespace(this Brand? brand)
    {
        if (brand == null)
        {
            return typeof(GN.BrandNamespace);
        }

        return (brand.Value).ToBrandNamespace();
    }

    /// <summary>
    /// Returns the marker type of the label's theme namespace, so callers can locate that label's
    /// theme classes. Each case must name a namespace that declares BrandNamespace, otherwise the
    /// file does not compile.
    /// </summary>
    public static Type ToBrandNamespace(this Brand brand)
    {
        Type result;

        switch (brand)
        {
            case Brand.Telriria:
                result = typeof(Telriria.BrandNamespace);
                break;
            case Brand.TelririaNB:
                result = typeof(TelririaNB.BrandNamespace);
                break;
            case Brand.Prinovan:
                result = typeof(Prinovan.BrandNamespace);
                break;
            case Brand.GartaVan:
                result = typeof(GartaVan.BrandNamespace);
                break;
            case Brand.TorviNor:
                result = typeof(TorviNor.BrandNamespace);
                break;
            case Brand.Alreza:
                result = typeof(Alreza.BrandNamespace);
                break;
            case Brand.Bellera:
                result = typeof(Bellera.BrandNamespace);
                break;
            case Brand.Fenvora:
                result = typeof(Fenvora.BrandNamespace);
                break;
            case Brand.Mitano:
                result = typeof(Mitano.BrandNamespace);
                break;
            case Brand.GARRADEX:
                result = typeof(GARRADEX.BrandNamespace);
                break;
            case Brand.CyveZo:
                result = typeof(CyveZo.BrandNamespace);
                break;
            case Brand.Obrirex:
                result = typeof(Obrirex.BrandNamespace);
                break;
            case Brand.DorriDor:
                result = typeof(DorriDor.BrandNamespace);
                break;
            // Values without a case, including any added to Brand later, fall back to DRANOZA.
            default:
                result = typeof(GN.BrandNamespace);
                break;
        }

        return result;
    }

    /// <summary>
    /// Looks up a colour by field name in the label's colour class. Name matching is exact and
    /// case-sensitive, because BindingFlags.IgnoreCase is not passed.
    /// </summary>
    public static CyveZoColor GetBrandColor(this Brand brand, string propertyName)
    {
        // This default is returned when the name is unknown or the field is not a CyveZoColor.
        // Callers get a value rather than an exception or null.
        var result = new CyveZoColor();

        Type type;

        // This switch mirrors the one in ToBrandNamespace. When a label is added to Brand, add it
        // to both, or it falls back to DRANOZA here.
        switch (brand)
        {
            case Brand.Telriria:
                type = typeof(Telriria.BrandCyveZoColors);
                break;
            case Brand.TelririaNB:
                type = typeof(TelririaNB.BrandCyveZoColors);
                break;
            case Brand.Prinovan:
                type = typeof(Prinovan.BrandCyveZoColors);
                break;
            case Brand.GartaVan:
                type = typeof(GartaVan.BrandCyveZoColors);
                break;
            case Brand.TorviNor:
                type = typeof(TorviNor.BrandCyveZoColors);
                break;
            case Brand.Alreza:
                type = typeof(Alreza.BrandCyveZoColors);
                break;
            case Brand.Bellera:
                type = typeof(Bellera.BrandCyveZoColors);
                break;
            case Brand.Fenvora:
                type = typeof(Fenvora.BrandCyveZoColors);
                break;
            case Brand.Mitano:
                type = typeof(Mitano.BrandCyveZoColors);
                break;
            case Brand.GARRADEX:
                type = typeof(GARRADEX.BrandCyveZoColors);
                break;
            case Brand.CyveZo:
                type = typeof(CyveZo.BrandCyveZoColors);
                break;
            case Brand.Obrirex:
                type = typeof(Obrirex.BrandCyveZoColors);
                break;
            case Brand.DorriDor:
                type = typeof(DorriDor.BrandCyveZoColors);
                break;
            default:
                type = typeof(GN.BrandCyveZoColors);
                break;
        }

        // Only public static fields match. Properties or instance members with the same name are
        // not found.
        var field = type.GetField(propertyName, BindingFlags.Public | BindingFlags.Static);
        if (field != null)
        {
            // A null target is correct here because the field is static.
            var value = field.GetValue(null);
            // Guards against a field of the same name but another type, which would fail the cast
            // below.
            if (value is CyveZoColor)
            {
                result = (CyveZoColor)value;
            }
        }

        return result;
    }
}
