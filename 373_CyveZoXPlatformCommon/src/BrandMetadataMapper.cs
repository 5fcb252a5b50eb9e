using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Finds a brand's metadata by its brand, its code or its registry path; the first match wins.
    /// </summary>
    public static class BrandMetadataMapper
    {
        private static readonly IReadOnlyList<BrandMetadata> All = new List<BrandMetadata>
        {
            new BrandMetadata { Brand = Brand.Telriria, BrandConstant = BrandConstant.AP, RegistryPath = BrandRegistry.Telriria },
            new BrandMetadata { Brand = Brand.TelririaNB, BrandConstant = BrandConstant.RL, RegistryPath = BrandRegistry.TelririaNB },
            new BrandMetadata { Brand = Brand.Prinovan, BrandConstant = BrandConstant.AG, RegistryPath = BrandRegistry.Prinovan },
            new BrandMetadata { Brand = Brand.GartaVan, BrandConstant = BrandConstant.BM, RegistryPath = BrandRegistry.GartaVan },
            new BrandMetadata { Brand = Brand.Alreza, BrandConstant = BrandConstant.CO, RegistryPath = BrandRegistry.Alreza },
            new BrandMetadata { Brand = Brand.Bellera, BrandConstant = BrandConstant.DV, RegistryPath = BrandRegistry.BelleRa },
            new BrandMetadata { Brand = Brand.TorviNor, BrandConstant = BrandConstant.HA, RegistryPath = BrandRegistry.TorviNor },
            new BrandMetadata { Brand = Brand.Fenvora, BrandConstant = BrandConstant.IN, RegistryPath = BrandRegistry.Fenvora },
            new BrandMetadata { Brand = Brand.Mitano, BrandConstant = BrandConstant.IS, RegistryPath = BrandRegistry.Mitano },
            new BrandMetadata { Brand = Brand.GARRADEX, BrandConstant = BrandConstant.NH, RegistryPath = BrandRegistry.GARRADEX },
            new BrandMetadata { Brand = Brand.CyveZo, BrandConstant = BrandConstant.RS, RegistryPath = BrandRegistry.CyveZo },
            new BrandMetadata { Brand = Brand.Obrirex, BrandConstant = BrandConstant.BT, RegistryPath = BrandRegistry.Obrirex },
            new BrandMetadata { Brand = Brand.DorriDor, BrandConstant = BrandConstant.SP, RegistryPath = BrandRegistry.DorriDor },
            new BrandMetadata { Brand = Brand.Obrirex, BrandConstant = BrandConstant.Obrirex, RegistryPath = BrandRegistry.Obrirex },
            new BrandMetadata { Brand = Brand.CyveZo, BrandConstant = BrandConstant.SmartFitDefault, RegistryPath = BrandRegistry.CyveZo }
        };

        public static BrandMetadata GetBrandMetadataByBrand(Brand brand)
        {
            return All.FirstOrDefault(m => m.Brand == brand);
        }

        public static BrandMetadata GetBrandMetadataByBrandConstant(BrandConstant brandConstant)
        {
            return All.FirstOrDefault(m => m.BrandConstant == brandConstant);
        }

        public static BrandMetadata GetBrandMetadataByRegistryPath(string registryPath)
        {
            return All.FirstOrDefault(m => string.Equals(m.RegistryPath, registryPath, StringComparison.OrdinalIgnoreCase));
        }
    }
}
