/*
 * Lists hardware platforms as byte values, each tagged with a short code and a readable label;
 * most also carry an organization tag. Values 0 to 28 are tagged GN, 100 to 107 are tagged
 * Callano, and 108 to 119 carry no organization tag. Every value is set explicitly, so adding a
 * member in the middle does not renumber the members after it. Each short code appears only once
 * in this enum.
 */
namespace CyveZo.XPlatform.BleIdentifier {
    using CyveZo.XPlatform.BleIdentifier.Attributes;
    using CyveZo.XPlatform.BleIdentifier.Organization;

    /// <summary>
    /// Backed by byte, so any new value must be at most 255; a number taken from outside can also
    /// fall outside the named members.
    /// </summary>
    public enum HardwarePlatform : byte {
        /// <summary>
        /// Sydney is 0, so it is the default(HardwarePlatform) value, and an unset field reads as
        /// Sydney.
        /// </summary>
        [BlePropertyInformation("Sy", "Sydney")]
        [TargetOrganization(Organizations.GN)]
        Sydney = 0,

        [BlePropertyInformation("Mi", "Milano")]
        [TargetOrganization(Organizations.GN)]
        Milano = 1,

        [BlePropertyInformation("Bo", "Boston")]
        [TargetOrganization(Organizations.GN)]
        Boston = 2,

        [BlePropertyInformation("Ph", "Pheonix")]
        [TargetOrganization(Organizations.GN)]
        Phoenix = 3,

        [BlePropertyInformation("Lo", "London")]
        [TargetOrganization(Organizations.GN)]
        London = 4,

        [BlePropertyInformation("Re", "Reno")]
        [TargetOrganization(Organizations.GN)]
        Reno = 5,

        [BlePropertyInformation("De", "Delhi")]
        [TargetOrganization(Organizations.GN)]
        Delhi = 6,

        /// <summary>
        /// A single value stands for two labels, and the member name joins them with an underscore.
        /// </summary>
        [BlePropertyInformation("Lx", "Luxor / Lima")]
        [TargetOrganization(Organizations.GN)]
        Luxor_Lima = 7,

        [BlePropertyInformation("Be", "Berlin")]
        [TargetOrganization(Organizations.GN)]
        Berlin = 8,

        [BlePropertyInformation("Da", "Dallas")]
        [TargetOrganization(Organizations.GN)]
        Dallas = 9,

        [BlePropertyInformation("Bt", "BerlinTC")]
        [TargetOrganization(Organizations.GN)]
        BerlinTC = 10,

        [BlePropertyInformation("Cb", "Cambridge")]
        [TargetOrganization(Organizations.GN)]
        Cambridge = 11,

        [BlePropertyInformation("Cs", "Colorado Springs 2")]
        [TargetOrganization(Organizations.GN)]
        ColoradoSprings2 = 12,

        [BlePropertyInformation("Ct", "Colorado Springs 2 TC")]
        [TargetOrganization(Organizations.GN)]
        ColoradoSprings2TC = 13,

        [BlePropertyInformation("Wo", "Wolverine")]
        [TargetOrganization(Organizations.GN)]
        Wolverine = 14,

        /// <summary>
        /// The Apollo codes are padded to three characters, so 9 becomes "A09" and matches the
        /// width of "A11".
        /// </summary>
        [BlePropertyInformation("A09", "Apollo 9")]
        [TargetOrganization(Organizations.GN)]
        Apollo9 = 15,

        [BlePropertyInformation("A11", "Apollo 11")]
        [TargetOrganization(Organizations.GN)]
        Apollo11 = 16,

        /// <summary>
        /// The Dundee family does not share one pattern: Dundee is "Du", Dundee2 is "Dd", and
        /// Dundee3 and Dundee1 are "Du3" and "Du1". A lookup by prefix would miss Dundee2.
        /// </summary>
        [BlePropertyInformation("Du", "Dundee")]
        [TargetOrganization(Organizations.GN)]
        Dundee = 17,

        [BlePropertyInformation("Lu", "Luton")]
        [TargetOrganization(Organizations.GN)]
        Luton = 18,

        [BlePropertyInformation("Cm", "Cambridge 2")]
        [TargetOrganization(Organizations.GN)]
        Cambridge2 = 19,

        [BlePropertyInformation("Lh", "Lhasa")]
        [TargetOrganization(Organizations.GN)]
        Lhasa = 20,

        [BlePropertyInformation("Dd", "Dundee 2")]
        [TargetOrganization(Organizations.GN)]
        Dundee2 = 21,

        [BlePropertyInformation("Cb3", "Cambridge 3")]
        [TargetOrganization(Organizations.GN)]
        Cambridge3 = 22,

        [BlePropertyInformation("Le", "Leeds")]
        [TargetOrganization(Organizations.GN)]
        Leeds = 23,

        [BlePropertyInformation("Lh2", "Lhasa 2")]
        [TargetOrganization(Organizations.GN)]
        Lhasa2 = 24,

        [BlePropertyInformation("Cb4", "Cambridge 4")]
        [TargetOrganization(Organizations.GN)]
        Cambridge4 = 25,

        /// <summary>
        /// Dundee3 takes the lower number, 26, and Dundee1 comes after it at 27, so the numbers do
        /// not follow the suffixes.
        /// </summary>
        [BlePropertyInformation("Du3", "Dundee 3")]
        [TargetOrganization(Organizations.GN)]
        Dundee3 = 26,

        [BlePropertyInformation("Du1", "Dundee 1")]
        [TargetOrganization(Organizations.GN)]
        Dundee1 = 27,

        [BlePropertyInformation("Lu2", "Luton 2")]
        [TargetOrganization(Organizations.GN)]
        Luton2 = 28,

        /// <summary>
        /// Callano platforms start at 100, leaving 29 to 99 free for further DRANOZA platforms
        /// without overlap.
        /// </summary>
        [BlePropertyInformation("Bi", "Bianca (Callano)")]
        [TargetOrganization(Organizations.Callano)]
        Bianca = 100,

        /// <summary>
        /// The Callano block runs through Jussi at 107, and each of its labels ends in "(Callano)".
        /// </summary>
        [BlePropertyInformation("Ca", "Carina (Callano)")]
        [TargetOrganization(Organizations.Callano)]
        Carina = 101,

        [BlePropertyInformation("Av", "Averell (Callano)")]
        [TargetOrganization(Organizations.Callano)]
        Averell = 102,

        [BlePropertyInformation("Jo", "Joe (Callano)")]
        [TargetOrganization(Organizations.Callano)]
        Joe = 103,

        [BlePropertyInformation("Th", "Thor (Callano)")]
        [TargetOrganization(Organizations.Callano)]
        Thor = 104,

        [BlePropertyInformation("Fl", "Florence (Callano)")]
        [TargetOrganization(Organizations.Callano)]
        Florence = 105,

        [BlePropertyInformation("Cu", "Curie (Callano)")]
        [TargetOrganization(Organizations.Callano)]
        Curie = 106,

        [BlePropertyInformation("Ju", "Jussi (Callano)")]
        [TargetOrganization(Organizations.Callano)]
        Jussi = 107,

        /// <summary>
        /// From Olivia through Dali2 there is no TargetOrganization attribute, so these members are
        /// tied to neither organization.
        /// </summary>
        [BlePropertyInformation("Ol", "Olivia")]
        Olivia = 108,

        [BlePropertyInformation("Dk", "Dooku")]
        Dooku = 109,

        [BlePropertyInformation("Dkk", "Dukku")]
        Dukku = 110,

        [BlePropertyInformation("Tr", "Trumpet")]
        Trumpet = 111,

        [BlePropertyInformation("D", "D")]
        D = 112,

        /// <summary>
        /// From here several codes are full words with underscores instead of two or three letters,
        /// so codes are not a fixed length.
        /// </summary>
        [BlePropertyInformation("Palladium_S", "Palladium S")]
        Palladium_S = 113,

        [BlePropertyInformation("Palladium_TX", "Palladium TX")]
        Palladium_TX = 114,

        [BlePropertyInformation("Gallium", "Gallium")]
        Gallium = 115,

        [BlePropertyInformation("Gallium_TX", "Gallium TX")]
        Gallium_TX = 116,

        [BlePropertyInformation("HeO", "Hera Omnia")]
        HeraOmnia = 117,

        [BlePropertyInformation("DaisyMinus", "DaisyMinus")]
        DaisyMinus = 118,

        /// <summary>
        /// Dali2 is the highest value, 119; 120 to 255 are still free.
        /// </summary>
        [BlePropertyInformation("Dali2", "Dali2")]
        Dali2 = 119
    }
}
