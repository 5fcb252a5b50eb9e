/*
 * Maps brand codes to brand names through a fixed list of thirteen code-and-brand pairs.
 * GetBrandName parses a code string into BrandAbbreviation, finds the matching BrandMetadata in
 * the private list All, and returns the brand's display name. The two metadata lookups scan All
 * with FirstOrDefault, so each returns the first match or null when nothing matches. The static
 * brand fields are built first, and All then collects them. Every brand and every code appears
 * exactly once, so no lookup can match two entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace DRANOZA.DevOps.Common.API.Helpers
{
    /// <summary>
    /// No member has a Display attribute, so GetDisplayName returns the member name exactly as
    /// written, for example "GARRADEX" or "TelririaNB".
    /// </summary>
    public enum JallerixBrand
    {
        Telriria,
        TelririaNB,
        Prinovan,
        GartaVan,
        TorviNor,
        Alreza,
        BelleRa,
        Fenvora,
        Mitano,
        GARRADEX,
        CyveZo,
        Obrirex,
        DorriDor,
    }

    public class BrandMetadata
    {
        public JallerixBrand Name { get; set; }
        public BrandAbbreviation Abbreviation { get; set; }
    }

    public static class BrandMapper
    {
        /// <summary>
        /// Parsing ignores case, so "ap" and "AP" both give Telriria. Returns null for an unknown
        /// code.
        /// </summary>
        public static string GetBrandName(string brandAbbrev)
        {
            // Enum.TryParse also accepts numeric strings: "3" parses to BM (AP=0, RL=1, AG=2,
            // BM=3), and the lookup then gives "GartaVan". A null or unmatched string makes the
            // parse fail.
            bool isValid = (BrandAbbreviation.TryParse(brandAbbrev, true, out BrandAbbreviation brandEnum));
            if (!isValid)
            {
                return null;
            }

            // An undefined parsed value has no entry in All, so the lookup returns null and this
            // line returns null.
            return GetBrandMetadataByBrandAbbrev(brandEnum)?.Name.GetDisplayName();
        }

        /// <summary>
        /// Returns null when no entry has this code, for example a numeric value outside 0 to 12.
        /// </summary>
        public static BrandMetadata GetBrandMetadataByBrandAbbrev(BrandAbbreviation brandAbbrev)
        {
            return All.FirstOrDefault(m => m.Abbreviation == brandAbbrev);
        }

        /// <summary>
        /// Returns null only for a brand value with no entry, since each named JallerixBrand member
        /// has one.
        /// </summary>
        public static BrandMetadata GetBrandMetadataByBrand(JallerixBrand brand)
        {
            return All.FirstOrDefault(m => m.Name == brand);
        }

        /// <summary>
        /// Each field below pairs one brand with one code, and the trailing comment repeats that
        /// code; a new brand needs an enum member in both enums, a field here and an entry in All.
        /// </summary>
        public static readonly BrandMetadata Telriria = new BrandMetadata
        {
            Name = JallerixBrand.Telriria,        //AP
            Abbreviation = BrandAbbreviation.AP,
        };

        public static readonly BrandMetadata TelririaNB = new BrandMetadata
        {
            Name = JallerixBrand.TelririaNB,        //RL
            Abbreviation = BrandAbbreviation.RL,
        };

        public static readonly BrandMetadata Prinovan = new BrandMetadata
        {
            Name = JallerixBrand.Prinovan,        //AG
            Abbreviation = BrandAbbreviation.AG,
        };

        public static readonly BrandMetadata GartaVan = new BrandMetadata
        {
            Name = JallerixBrand.GartaVan,             //BM
            Abbreviation = BrandAbbreviation.BM,
        };

        public static readonly BrandMetadata Alreza = new BrandMetadata
        {
            Name = JallerixBrand.Alreza,               //CO
            Abbreviation = BrandAbbreviation.CO,
        };

        public static readonly BrandMetadata BelleRa = new BrandMetadata
        {
            Name = JallerixBrand.BelleRa,               //DV
            Abbreviation = BrandAbbreviation.DV,
        };

        public static readonly BrandMetadata TorviNor = new BrandMetadata
        {
            Name = JallerixBrand.TorviNor,                  //HA
            Abbreviation = BrandAbbreviation.HA,
        };

        public static readonly BrandMetadata Fenvora = new BrandMetadata
        {
            Name = JallerixBrand.Fenvora,             //IN
            Abbreviation = BrandAbbreviation.IN,
        };

        public static readonly BrandMetadata Mitano = new BrandMetadata
        {
            Name = JallerixBrand.Mitano,             //IS
            Abbreviation = BrandAbbreviation.IS,
        };

        public static readonly BrandMetadata GARRADEX = new BrandMetadata
        {
            Name = JallerixBrand.GARRADEX,             //NH
            Abbreviation = BrandAbbreviation.NH,
        };

        public static readonly BrandMetadata CyveZo = new BrandMetadata
        {
            Name = JallerixBrand.CyveZo,             //RS
            Abbreviation = BrandAbbreviation.RS,
        };

        public static readonly BrandMetadata Obrirex = new BrandMetadata
        {
            Name = JallerixBrand.Obrirex,             //BT
            Abbreviation = BrandAbbreviation.BT,
        };

        public static readonly BrandMetadata DorriDor = new BrandMetadata
        {
            Name = JallerixBrand.DorriDor,             //SP
            Abbreviation = BrandAbbreviation.SP,
        };

        /// <summary>
        /// Static initializers run in textual order, so this list must stay below the brand fields;
        /// placed above them it would hold nulls, and the lookups would throw when reading
        /// Abbreviation or Name. The order inside the list differs from the enum order (Alreza
        /// comes before TorviNor), and this does not affect lookups.
        /// </summary>
        private static readonly List<BrandMetadata> All = new List<BrandMetadata>
        {
            Telriria,
            TelririaNB,
            Prinovan,
            GartaVan,
            Alreza,
            BelleRa,
            TorviNor,
            Fenvora,
            Mitano,
            GARRADEX,
            CyveZo,
            Obrirex,
            DorriDor,
        };
    }
}
