/*
 * Builds a fixed set of named color palettes once and exposes each one through a static get-only
 * property. Each private Create method allocates a new palette object, assigns a MaterialColor
 * built from a hex string to every slot it sets, and returns it. The property initializers at the
 * bottom call those methods when the type is initialized, so each factory runs once and every
 * later read of a property returns that same object. Sixteen palettes are MaterialPalette objects
 * with ten shade slots plus four accent slots. Three are MaterialBasePalette objects with the ten
 * shades only, and one MaterialNeutralPalette holds only Black and White. Because the objects are
 * shared and MaterialPalette's accent properties have public setters, an assignment such as
 * MaterialPalettes.Red.AOneHundred = x changes that palette for every caller.
 */
namespace CyveZo.Fuse3.Material
{

    /// <summary>
    /// The class holds no instance state, and the Create helpers are private, so code outside this
    /// class can obtain these palettes only through the static properties in the Static Palettes
    /// region.
    /// </summary>
    public static class MaterialPalettes
    {
        #region Colored Palettes

        /// <summary>
        /// Sets all fourteen slots of a new MaterialPalette: the ten shade slots Fifty through
        /// NineHundred, then the four accent slots. Every slot has to be assigned here, because
        /// GetMaterialPaletteColors lists all fourteen, and a skipped slot would show up in that
        /// list as the property's default value. For this palette that list has 14 entries: index 0
        /// is the Fifty color, index 9 is NineHundred, and index 10 is AOneHundred.
        /// </summary>
        private static MaterialPalette CreateRedPalette()
        {
            // Inside this method the name MaterialPalette refers to this local instance, so each
            // MaterialPalette.X assignment below sets a property on the new object, not a static
            // member.
            MaterialPalette MaterialPalette = new MaterialPalette();
            // Each hex string is passed unchanged to the MaterialColor constructor. If that
            // constructor threw for any string in any factory, the exception would escape static
            // initialization as a TypeInitializationException, and the MaterialPalettes type would
            // stay unusable for the rest of the process.
            MaterialPalette.Fifty = new MaterialColor("#FFFFEBEE");
            MaterialPalette.OneHundred = new MaterialColor("#FFFFCDD2");
            MaterialPalette.TwoHundred = new MaterialColor("#FFEF9A9A");
            MaterialPalette.ThreeHundred = new MaterialColor("#FFE57373");
            MaterialPalette.FourHundred = new MaterialColor("#FFEF5350");
            MaterialPalette.FiveHundred = new MaterialColor("#FFF44336");
            MaterialPalette.SixHundred = new MaterialColor("#FFE53935");
            MaterialPalette.SevenHundred = new MaterialColor("#FFD32F2F");
            MaterialPalette.EightHundred = new MaterialColor("#FFC62828");
            MaterialPalette.NineHundred = new MaterialColor("#FFB71C1C");
            // Accent slots exist only on MaterialPalette. The Brown, Gray and BlueGray factories
            // below build MaterialBasePalette objects, which have no accent slots.
            MaterialPalette.AOneHundred = new MaterialColor("#FFFF8A80");
            MaterialPalette.ATwoHundred = new MaterialColor("#FFFF5252");
            MaterialPalette.AFourHundred = new MaterialColor("#FFFF1744");
            MaterialPalette.ASevenHundred = new MaterialColor("#FFD50000");
            // This object becomes the single instance behind the Red property. Nothing else keeps
            // a reference to it.
            return MaterialPalette;
        }

        /// <summary>
        /// Follows the same pattern as the red factory: the ten shades are set in ascending slot
        /// order, then the four accents. Its result backs the Pink property.
        /// </summary>
        private static MaterialPalette CreatePinkPalette()
        {
            MaterialPalette MaterialPalette = new MaterialPalette();
            MaterialPalette.Fifty = new MaterialColor("#FFFCE4EC");
            MaterialPalette.OneHundred = new MaterialColor("#FFF8BBD0");
            MaterialPalette.TwoHundred = new MaterialColor("#FFF48FB1");
            MaterialPalette.ThreeHundred = new MaterialColor("#FFF06292");
            MaterialPalette.FourHundred = new MaterialColor("#FFEC407A");
            MaterialPalette.FiveHundred = new MaterialColor("#FFE91E63");
            MaterialPalette.SixHundred = new MaterialColor("#FFD81B60");
            MaterialPalette.SevenHundred = new MaterialColor("#FFC2185B");
            MaterialPalette.EightHundred = new MaterialColor("#FFAD1457");
            MaterialPalette.NineHundred = new MaterialColor("#FF880E4F");

            // The accent group begins here. GetMaterialPaletteColors lists these four after
            // NineHundred, in the order AOneHundred, ATwoHundred, AFourHundred, ASevenHundred.
            MaterialPalette.AOneHundred = new MaterialColor("#FFFF80AB");
            MaterialPalette.ATwoHundred = new MaterialColor("#FFFF4081");
            MaterialPalette.AFourHundred = new MaterialColor("#FFF50057");
            MaterialPalette.ASevenHundred = new MaterialColor("#FFC51162");

            return MaterialPalette;
        }

        /// <summary>
        /// Builds the palette stored in Purple. It sets the same fourteen slots, so its color list
        /// lines up index for index with every other MaterialPalette.
        /// </summary>
        private static MaterialPalette CreatePurplePalette()
        {
            MaterialPalette MaterialPalette = new MaterialPalette();
            MaterialPalette.Fifty = new MaterialColor("#FFF3E5F5");
            MaterialPalette.OneHundred = new MaterialColor("#FFE1BEE7");
            MaterialPalette.TwoHundred = new MaterialColor("#FFCE93D8");
            MaterialPalette.ThreeHundred = new MaterialColor("#FFBA68C8");
            MaterialPalette.FourHundred = new MaterialColor("#FFAB47BC");
            MaterialPalette.FiveHundred = new MaterialColor("#FF9C27B0");
            MaterialPalette.SixHundred = new MaterialColor("#FF8E24AA");
            MaterialPalette.SevenHundred = new MaterialColor("#FF7B1FA2");
            MaterialPalette.EightHundred = new MaterialColor("#FF6A1B9A");
            MaterialPalette.NineHundred = new MaterialColor("#FF4A148C");

            // These four accent assignments correspond to list indexes 10 through 13 from
            // GetMaterialPaletteColors.
            MaterialPalette.AOneHundred = new MaterialColor("#FFEA80FC");
            MaterialPalette.ATwoHundred = new MaterialColor("#FFE040FB");
            MaterialPalette.AFourHundred = new MaterialColor("#FFD500F9");
            MaterialPalette.ASevenHundred = new MaterialColor("#FFAA00FF");
            return MaterialPalette;
        }

        /// <summary>
        /// Produces the DeepPurple palette. It is called once, from that property's initializer.
        /// </summary>
        private static MaterialPalette CreateDeepPurplePalette()
        {
            MaterialPalette MaterialPalette = new MaterialPalette();
            MaterialPalette.Fifty = new MaterialColor("#FFEDE7F6");
            MaterialPalette.OneHundred = new MaterialColor("#FFD1C4E9");
            MaterialPalette.TwoHundred = new MaterialColor("#FFB39DDB");
            MaterialPalette.ThreeHundred = new MaterialColor("#FF9575CD");
            MaterialPalette.FourHundred = new MaterialColor("#FF7E57C2");
            MaterialPalette.FiveHundred = new MaterialColor("#FF673AB7");
            MaterialPalette.SixHundred = new MaterialColor("#FF5E35B1");
            MaterialPalette.SevenHundred = new MaterialColor("#FF512DA8");
            MaterialPalette.EightHundred = new MaterialColor("#FF4527A0");
            MaterialPalette.NineHundred = new MaterialColor("#FF311B92");

            MaterialPalette.AOneHundred = new MaterialColor("#FFB388FF");
            MaterialPalette.ATwoHundred = new MaterialColor("#FF7C4DFF");
            MaterialPalette.AFourHundred = new MaterialColor("#FF651FFF");
            MaterialPalette.ASevenHundred = new MaterialColor("#FF6200EA");
            return MaterialPalette;
        }

        /// <summary>
        /// Produces the Indigo palette. Its ten shades and four accents are set in the same slot
        /// order as every other full palette.
        /// </summary>
        private static MaterialPalette CreateIndigoPalette()
        {
            MaterialPalette MaterialPalette = new MaterialPalette();
            MaterialPalette.Fifty = new MaterialColor("#FFE8EAF6");
            MaterialPalette.OneHundred = new MaterialColor("#FFC5CAE9");
            MaterialPalette.TwoHundred = new MaterialColor("#FF9FA8DA");
            MaterialPalette.ThreeHundred = new MaterialColor("#FF7986CB");
            MaterialPalette.FourHundred = new MaterialColor("#FF5C6BC0");
            MaterialPalette.FiveHundred = new MaterialColor("#FF3F51B5");
            MaterialPalette.SixHundred = new MaterialColor("#FF3949AB");
            MaterialPalette.SevenHundred = new MaterialColor("#FF303F9F");
            MaterialPalette.EightHundred = new MaterialColor("#FF283593");
            MaterialPalette.NineHundred = new MaterialColor("#FF1A237E");

            MaterialPalette.AOneHundred = new MaterialColor("#FF8C9EFF");
            MaterialPalette.ATwoHundred = new MaterialColor("#FF536DFE");
            MaterialPalette.AFourHundred = new MaterialColor("#FF3D5AFE");
            MaterialPalette.ASevenHundred = new MaterialColor("#FF304FFE");
            return MaterialPalette;
        }

        /// <summary>
        /// Produces the Blue palette. A caller that reads MaterialPalettes.Blue twice gets the same
        /// object both times, not a fresh copy.
        /// </summary>
        private static MaterialPalette CreateBluePalette()
        {
            MaterialPalette MaterialPalette = new MaterialPalette();
            MaterialPalette.Fifty = new MaterialColor("#FFE3F2FD");
            MaterialPalette.OneHundred = new MaterialColor("#FFBBDEFB");
            MaterialPalette.TwoHundred = new MaterialColor("#FF90CAF9");
            MaterialPalette.ThreeHundred = new MaterialColor("#FF64B5F6");
            MaterialPalette.FourHundred = new MaterialColor("#FF42A5F5");
            MaterialPalette.FiveHundred = new MaterialColor("#FF2196F3");
            MaterialPalette.SixHundred = new MaterialColor("#FF1E88E5");
            MaterialPalette.SevenHundred = new MaterialColor("#FF1976D2");
            MaterialPalette.EightHundred = new MaterialColor("#FF1565C0");
            MaterialPalette.NineHundred = new MaterialColor("#FF0D47A1");

            MaterialPalette.AOneHundred = new MaterialColor("#FF82B1FF");
            MaterialPalette.ATwoHundred = new MaterialColor("#FF448AFF");
            MaterialPalette.AFourHundred = new MaterialColor("#FF2979FF");
            MaterialPalette.ASevenHundred = new MaterialColor("#FF2962FF");
            return MaterialPalette;
        }

        /// <summary>
        /// Produces the LightBlue palette. All fourteen slots are filled, so none of them is left
        /// at its default value.
        /// </summary>
        private static MaterialPalette CreateLightBluePalette()
        {
            MaterialPalette MaterialPalette = new MaterialPalette();
            MaterialPalette.Fifty = new MaterialColor("#FFE1F5FE");
            MaterialPalette.OneHundred = new MaterialColor("#FFB3E5FC");
            MaterialPalette.TwoHundred = new MaterialColor("#FF81D4FA");
            MaterialPalette.ThreeHundred = new MaterialColor("#FF4FC3F7");
            MaterialPalette.FourHundred = new MaterialColor("#FF29B6F6");
            MaterialPalette.FiveHundred = new MaterialColor("#FF03A9F4");
            MaterialPalette.SixHundred = new MaterialColor("#FF039BE5");
            MaterialPalette.SevenHundred = new MaterialColor("#FF0288D1");
            MaterialPalette.EightHundred = new MaterialColor("#FF0277BD");
            MaterialPalette.NineHundred = new MaterialColor("#FF01579B");

            MaterialPalette.AOneHundred = new MaterialColor("#FF80D8FF");
            MaterialPalette.ATwoHundred = new MaterialColor("#FF40C4FF");
            MaterialPalette.AFourHundred = new MaterialColor("#FF00B0FF");
            MaterialPalette.ASevenHundred = new MaterialColor("#FF0091EA");
            return MaterialPalette;
        }

        /// <summary>
        /// Produces the Cyan palette. Its layout matches the other full palettes, so code that
        /// indexes the color list works the same way here.
        /// </summary>
        private static MaterialPalette CreateCyanPalette()
        {
            MaterialPalette MaterialPalette = new MaterialPalette();
            MaterialPalette.Fifty = new MaterialColor("#FFE0F7FA");
            MaterialPalette.OneHundred = new MaterialColor("#FFB2EBF2");
            MaterialPalette.TwoHundred = new MaterialColor("#FF80DEEA");
            MaterialPalette.ThreeHundred = new MaterialColor("#FF4DD0E1");
            MaterialPalette.FourHundred = new MaterialColor("#FF26C6DA");
            MaterialPalette.FiveHundred = new MaterialColor("#FF00BCD4");
            MaterialPalette.SixHundred = new MaterialColor("#FF00ACC1");
            MaterialPalette.SevenHundred = new MaterialColor("#FF0097A7");
            MaterialPalette.EightHundred = new MaterialColor("#FF00838F");
            MaterialPalette.NineHundred = new MaterialColor("#FF006064");

            MaterialPalette.AOneHundred = new MaterialColor("#FF84FFFF");
            MaterialPalette.ATwoHundred = new MaterialColor("#FF18FFFF");
            MaterialPalette.AFourHundred = new MaterialColor("#FF00E5FF");
            MaterialPalette.ASevenHundred = new MaterialColor("#FF00B8D4");
            return MaterialPalette;
        }

        /// <summary>
        /// Produces the Teal palette, with the ten shade slots followed by the four accent slots.
        /// </summary>
        private static MaterialPalette CreateTealPalette()
        {
            MaterialPalette MaterialPalette = new MaterialPalette();
            MaterialPalette.Fifty = new MaterialColor("#FFE0F2F1");
            MaterialPalette.OneHundred = new MaterialColor("#FFB2DFDB");
            MaterialPalette.TwoHundred = new MaterialColor("#FF80CBC4");
            MaterialPalette.ThreeHundred = new MaterialColor("#FF4DB6AC");
            MaterialPalette.FourHundred = new MaterialColor("#FF26A69A");
            MaterialPalette.FiveHundred = new MaterialColor("#FF009688");
            MaterialPalette.SixHundred = new MaterialColor("#FF00897B");
            MaterialPalette.SevenHundred = new MaterialColor("#FF00796B");
            MaterialPalette.EightHundred = new MaterialColor("#FF00695C");
            MaterialPalette.NineHundred = new MaterialColor("#FF004D40");

            MaterialPalette.AOneHundred = new MaterialColor("#FFA7FFEB");
            MaterialPalette.ATwoHundred = new MaterialColor("#FF64FFDA");
            MaterialPalette.AFourHundred = new MaterialColor("#FF1DE9B6");
            MaterialPalette.ASevenHundred = new MaterialColor("#FF00BFA5");
            return MaterialPalette;
        }

        /// <summary>
        /// Produces the Green palette. It is assigned once, during type initialization.
        /// </summary>
        private static MaterialPalette CreateGreenPalette()
        {
            MaterialPalette MaterialPalette = new MaterialPalette();
            MaterialPalette.Fifty = new MaterialColor("#FFE8F5E9");
            MaterialPalette.OneHundred = new MaterialColor("#FFC8E6C9");
            MaterialPalette.TwoHundred = new MaterialColor("#FFA5D6A7");
            MaterialPalette.ThreeHundred = new MaterialColor("#FF81C784");
            MaterialPalette.FourHundred = new MaterialColor("#FF66BB6A");
            MaterialPalette.FiveHundred = new MaterialColor("#FF4CAF50");
            MaterialPalette.SixHundred = new MaterialColor("#FF43A047");
            MaterialPalette.SevenHundred = new MaterialColor("#FF388E3C");
            MaterialPalette.EightHundred = new MaterialColor("#FF2E7D32");
            MaterialPalette.NineHundred = new MaterialColor("#FF1B5E20");

            MaterialPalette.AOneHundred = new MaterialColor("#FFB9F6CA");
            MaterialPalette.ATwoHundred = new MaterialColor("#FF69F0AE");
            MaterialPalette.AFourHundred = new MaterialColor("#FF00E676");
            MaterialPalette.ASevenHundred = new MaterialColor("#FF00C853");
            return MaterialPalette;
        }

        /// <summary>
        /// Produces the LightGreen palette, using the same fourteen-slot layout as the other
        /// MaterialPalette factories.
        /// </summary>
        private static MaterialPalette CreateLightGreenPalette()
        {
            MaterialPalette MaterialPalette = new MaterialPalette();
            MaterialPalette.Fifty = new MaterialColor("#FFF1F8E9");
            MaterialPalette.OneHundred = new MaterialColor("#FFDCEDC8");
            MaterialPalette.TwoHundred = new MaterialColor("#FFC5E1A5");
            MaterialPalette.ThreeHundred = new MaterialColor("#FFAED581");
            MaterialPalette.FourHundred = new MaterialColor("#FF9CCC65");
            MaterialPalette.FiveHundred = new MaterialColor("#FF8BC34A");
            MaterialPalette.SixHundred = new MaterialColor("#FF7CB342");
            MaterialPalette.SevenHundred = new MaterialColor("#FF689F38");
            MaterialPalette.EightHundred = new MaterialColor("#FF558B2F");
            MaterialPalette.NineHundred = new MaterialColor("#FF33691E");

            MaterialPalette.AOneHundred = new MaterialColor("#FFCCFF90");
            MaterialPalette.ATwoHundred = new MaterialColor("#FFB2FF59");
            MaterialPalette.AFourHundred = new MaterialColor("#FF76FF03");
            MaterialPalette.ASevenHundred = new MaterialColor("#FF64DD17");
            return MaterialPalette;
        }

        /// <summary>
        /// Produces the Lime palette. Changing a string here changes the color every reader of Lime
        /// sees.
        /// </summary>
        private static MaterialPalette CreateLimePalette()
        {
            MaterialPalette MaterialPalette = new MaterialPalette();
            MaterialPalette.Fifty = new MaterialColor("#FFF9FBE7");
            MaterialPalette.OneHundred = new MaterialColor("#FFF0F4C3");
            MaterialPalette.TwoHundred = new MaterialColor("#FFE6EE9C");
            MaterialPalette.ThreeHundred = new MaterialColor("#FFDCE775");
            MaterialPalette.FourHundred = new MaterialColor("#FFD4E157");
            MaterialPalette.FiveHundred = new MaterialColor("#FFCDDC39");
            MaterialPalette.SixHundred = new MaterialColor("#FFC0CA33");
            MaterialPalette.SevenHundred = new MaterialColor("#FFAFB42B");
            MaterialPalette.EightHundred = new MaterialColor("#FF9E9D24");
            MaterialPalette.NineHundred = new MaterialColor("#FF827717");

            MaterialPalette.AOneHundred = new MaterialColor("#FFF4FF81");
            MaterialPalette.ATwoHundred = new MaterialColor("#FFEEFF41");
            MaterialPalette.AFourHundred = new MaterialColor("#FFC6FF00");
            MaterialPalette.ASevenHundred = new MaterialColor("#FFAEEA00");
            return MaterialPalette;
        }

        /// <summary>
        /// Produces the Yellow palette, with ten shades and then four accents.
        /// </summary>
        private static MaterialPalette CreateYellowPalette()
        {
            MaterialPalette MaterialPalette = new MaterialPalette();
            MaterialPalette.Fifty = new MaterialColor("#FFFFFDE7");
            MaterialPalette.OneHundred = new MaterialColor("#FFFFF9C4");
            MaterialPalette.TwoHundred = new MaterialColor("#FFFFF59D");
            MaterialPalette.ThreeHundred = new MaterialColor("#FFFFF176");
            MaterialPalette.FourHundred = new MaterialColor("#FFFFEE58");
            MaterialPalette.FiveHundred = new MaterialColor("#FFFFEB3B");
            MaterialPalette.SixHundred = new MaterialColor("#FFFDD835");
            MaterialPalette.SevenHundred = new MaterialColor("#FFFBC02D");
            MaterialPalette.EightHundred = new MaterialColor("#FFF9A825");
            MaterialPalette.NineHundred = new MaterialColor("#FFF57F17");

            MaterialPalette.AOneHundred = new MaterialColor("#FFFFFF8D");
            MaterialPalette.ATwoHundred = new MaterialColor("#FFFFFF00");
            MaterialPalette.AFourHundred = new MaterialColor("#FFFFEA00");
            MaterialPalette.ASevenHundred = new MaterialColor("#FFFFD600");
            return MaterialPalette;
        }

        /// <summary>
        /// Produces the Amber palette. Like every Create helper, it runs once, from its property
        /// initializer.
        /// </summary>
        private static MaterialPalette CreateAmberPalette()
        {
            MaterialPalette MaterialPalette = new MaterialPalette();
            MaterialPalette.Fifty = new MaterialColor("#FFFFF8E1");
            MaterialPalette.OneHundred = new MaterialColor("#FFFFECB3");
            MaterialPalette.TwoHundred = new MaterialColor("#FFFFE082");
            MaterialPalette.ThreeHundred = new MaterialColor("#FFFFD54F");
            MaterialPalette.FourHundred = new MaterialColor("#FFFFCA28");
            MaterialPalette.FiveHundred = new MaterialColor("#FFFFC107");
            MaterialPalette.SixHundred = new MaterialColor("#FFFFB300");
            MaterialPalette.SevenHundred = new MaterialColor("#FFFFA000");
            MaterialPalette.EightHundred = new MaterialColor("#FFFF8F00");
            MaterialPalette.NineHundred = new MaterialColor("#FFFF6F00");

            MaterialPalette.AOneHundred = new MaterialColor("#FFFFE57F");
            MaterialPalette.ATwoHundred = new MaterialColor("#FFFFD740");
            MaterialPalette.AFourHundred = new MaterialColor("#FFFFC400");
            MaterialPalette.ASevenHundred = new MaterialColor("#FFFFAB00");
            return MaterialPalette;
        }

        /// <summary>
        /// Produces the Orange palette, filling all fourteen slots.
        /// </summary>
        private static MaterialPalette CreateOrangePalette()
        {
            MaterialPalette MaterialPalette = new MaterialPalette();
            MaterialPalette.Fifty = new MaterialColor("#FFFFF3E0");
            MaterialPalette.OneHundred = new MaterialColor("#FFFFE0B2");
            MaterialPalette.TwoHundred = new MaterialColor("#FFFFCC80");
            MaterialPalette.ThreeHundred = new MaterialColor("#FFFFB74D");
            MaterialPalette.FourHundred = new MaterialColor("#FFFFA726");
            MaterialPalette.FiveHundred = new MaterialColor("#FFFF9800");
            MaterialPalette.SixHundred = new MaterialColor("#FFFB8C00");
            MaterialPalette.SevenHundred = new MaterialColor("#FFF57C00");
            MaterialPalette.EightHundred = new MaterialColor("#FFEF6C00");
            MaterialPalette.NineHundred = new MaterialColor("#FFE65100");

            MaterialPalette.AOneHundred = new MaterialColor("#FFFFD180");
            MaterialPalette.ATwoHundred = new MaterialColor("#FFFFAB40");
            MaterialPalette.AFourHundred = new MaterialColor("#FFFF9100");
            MaterialPalette.ASevenHundred = new MaterialColor("#FFFF6D00");
            return MaterialPalette;
        }

        /// <summary>
        /// Produces the DeepOrange palette, the last of the sixteen full palettes.
        /// </summary>
        private static MaterialPalette CreateDeepOrangePalette()
        {
            MaterialPalette MaterialPalette = new MaterialPalette();
            MaterialPalette.Fifty = new MaterialColor("#FFFBE9E7");
            MaterialPalette.OneHundred = new MaterialColor("#FFFFCCBC");
            MaterialPalette.TwoHundred = new MaterialColor("#FFFFAB91");
            MaterialPalette.ThreeHundred = new MaterialColor("#FFFF8A65");
            MaterialPalette.FourHundred = new MaterialColor("#FFFF7043");
            MaterialPalette.FiveHundred = new MaterialColor("#FFFF5722");
            MaterialPalette.SixHundred = new MaterialColor("#FFF4511E");
            MaterialPalette.SevenHundred = new MaterialColor("#FFE64A19");
            MaterialPalette.EightHundred = new MaterialColor("#FFD84315");
            MaterialPalette.NineHundred = new MaterialColor("#FFBF360C");

            MaterialPalette.AOneHundred = new MaterialColor("#FFFF9E80");
            MaterialPalette.ATwoHundred = new MaterialColor("#FFFF6E40");
            MaterialPalette.AFourHundred = new MaterialColor("#FFFF3D00");
            MaterialPalette.ASevenHundred = new MaterialColor("#FFDD2C00");
            return MaterialPalette;
        }

        /// <summary>
        /// Builds a MaterialBasePalette rather than a MaterialPalette, so only the ten shade slots
        /// exist. A call to GetMaterialPaletteColors on it runs MaterialBasePalette's own version,
        /// not the fourteen-entry override in MaterialPalette. Because the return type is
        /// MaterialBasePalette, the Brown property exposes no accent properties, and a caller
        /// cannot cast it to MaterialPalette.
        /// </summary>
        private static MaterialBasePalette CreateBrownPalette() // No Accents for Neutrals
        {
            // The local shares its type's name, so within this method MaterialBasePalette.X refers
            // to this instance's property.
            MaterialBasePalette MaterialBasePalette = new MaterialBasePalette();
            MaterialBasePalette.Fifty = new MaterialColor("#FFEFEBE9");
            MaterialBasePalette.OneHundred = new MaterialColor("#FFD7CCC8");
            MaterialBasePalette.TwoHundred = new MaterialColor("#FFBCAAA4");
            MaterialBasePalette.ThreeHundred = new MaterialColor("#FFA1887F");
            MaterialBasePalette.FourHundred = new MaterialColor("#FF8D6E63");
            MaterialBasePalette.FiveHundred = new MaterialColor("#FF795548");
            MaterialBasePalette.SixHundred = new MaterialColor("#FF6D4C41");
            MaterialBasePalette.SevenHundred = new MaterialColor("#FF5D4037");
            MaterialBasePalette.EightHundred = new MaterialColor("#FF4E342E");
            // NineHundred is the last slot set. No accent assignments follow, because the base
            // type has no accent slots.
            MaterialBasePalette.NineHundred = new MaterialColor("#FF3E2723");
            return MaterialBasePalette;
        }

        /// <summary>
        /// Builds the Gray palette as a MaterialBasePalette, setting the ten shade slots Fifty
        /// through NineHundred and nothing else.
        /// </summary>
        private static MaterialBasePalette CreateGrayPalette() // No Accents for Neutrals
        {
            MaterialBasePalette MaterialBasePalette = new MaterialBasePalette();
            MaterialBasePalette.Fifty = new MaterialColor("#FFFAFAFA");
            MaterialBasePalette.OneHundred = new MaterialColor("#FFF5F5F5");
            MaterialBasePalette.TwoHundred = new MaterialColor("#FFEEEEEE");
            MaterialBasePalette.ThreeHundred = new MaterialColor("#FFE0E0E0");
            MaterialBasePalette.FourHundred = new MaterialColor("#FFBDBDBD");
            MaterialBasePalette.FiveHundred = new MaterialColor("#FF9E9E9E");
            MaterialBasePalette.SixHundred = new MaterialColor("#FF757575");
            MaterialBasePalette.SevenHundred = new MaterialColor("#FF616161");
            MaterialBasePalette.EightHundred = new MaterialColor("#FF424242");
            MaterialBasePalette.NineHundred = new MaterialColor("#FF212121");
            return MaterialBasePalette;
        }

        /// <summary>
        /// Builds the BlueGray palette, setting the same ten shade slots as Brown and Gray and no
        /// accent slots.
        /// </summary>
        private static MaterialBasePalette CreateBlueGrayPalette() // No Accents for Neutrals
        {
            MaterialBasePalette MaterialBasePalette = new MaterialBasePalette();
            MaterialBasePalette.Fifty = new MaterialColor("#FFECEFF1");
            MaterialBasePalette.OneHundred = new MaterialColor("#FFCFD8DC");
            MaterialBasePalette.TwoHundred = new MaterialColor("#FFB0BEC5");
            MaterialBasePalette.ThreeHundred = new MaterialColor("#FF90A4AE");
            MaterialBasePalette.FourHundred = new MaterialColor("#FF78909C");
            MaterialBasePalette.FiveHundred = new MaterialColor("#FF607D8B");
            MaterialBasePalette.SixHundred = new MaterialColor("#FF546E7A");
            MaterialBasePalette.SevenHundred = new MaterialColor("#FF455A64");
            MaterialBasePalette.EightHundred = new MaterialColor("#FF37474F");
            MaterialBasePalette.NineHundred = new MaterialColor("#FF263238");
            return MaterialBasePalette;
        }

        /// <summary>
        /// Builds a MaterialNeutralPalette, which has only the two properties assigned here. It
        /// shares no shade or accent slots with the other palettes, so code that iterates shade
        /// slots cannot treat it like them.
        /// </summary>
        private static MaterialNeutralPalette CreateNeutralPalette()
        {
            MaterialNeutralPalette NeutralPalette = new MaterialNeutralPalette();
            NeutralPalette.Black = new MaterialColor("#FF000000");
            NeutralPalette.White = new MaterialColor("#FFFFFFFF");
            return NeutralPalette;
        }

        #endregion

        #region Static Palettes

        /// <summary>
        /// Static auto-property initializers run in textual order when the type is initialized, so
        /// Red is built first and Neutral last. Each property has no setter, so the stored
        /// reference can't be replaced, although the palette's own color properties can still be
        /// changed.
        /// </summary>
        public static MaterialPalette Red { get; } = CreateRedPalette();

        public static MaterialPalette Pink { get; } = CreatePinkPalette();

        public static MaterialPalette Purple { get; } = CreatePurplePalette();

        public static MaterialPalette DeepPurple { get; } = CreateDeepPurplePalette();

        public static MaterialPalette Indigo { get; } = CreateIndigoPalette();

        public static MaterialPalette Blue { get; } = CreateBluePalette();

        public static MaterialPalette LightBlue { get; } = CreateLightBluePalette();

        public static MaterialPalette Cyan { get; } = CreateCyanPalette();

        public static MaterialPalette Teal { get; } = CreateTealPalette();

        public static MaterialPalette Green { get; } = CreateGreenPalette();

        public static MaterialPalette LightGreen { get; } = CreateLightGreenPalette();

        public static MaterialPalette Lime { get; } = CreateLimePalette();

        public static MaterialPalette Yellow { get; } = CreateYellowPalette();

        public static MaterialPalette Amber { get; } = CreateAmberPalette();

        public static MaterialPalette Orange { get; } = CreateOrangePalette();

        /// <summary>
        /// DeepOrange is the last property typed as MaterialPalette. The three properties after it
        /// expose only the base palette type.
        /// </summary>
        public static MaterialPalette DeepOrange { get; } = CreateDeepOrangePalette();

        /// <summary>
        /// Declared as MaterialBasePalette to match CreateBrownPalette's return type. Accent
        /// properties are therefore not reachable through Brown.
        /// </summary>
        public static MaterialBasePalette Brown { get; } = CreateBrownPalette();

        public static MaterialBasePalette Gray { get; } = CreateGrayPalette();

        public static MaterialBasePalette BlueGray { get; } = CreateBlueGrayPalette();

        /// <summary>
        /// Neutral has its own palette type, so callers reach its Black and White colors directly
        /// rather than through shade slots.
        /// </summary>
        public static MaterialNeutralPalette Neutral { get; } = CreateNeutralPalette();
        #endregion
    }

}
