/*
 * Picks a font family that can draw a given string, falling back through a fixed list of
 * international WPF families when the current family lacks a glyph. UpdateFontFamilyIfNeeded is
 * the entry point. It asks GetInternationalSupportedFontFamily for a match, which tests candidates
 * through IsCharSupportedInFont. That in turn gets each family's glyph typefaces from
 * GetGlyphTypeface, which caches them in a static dictionary keyed by font source. Both the
 * fallback list and the glyph cache are static and shared by every caller in the process.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace CyveZo.Fuse2.Controls.Chart.Helpers
{
    internal static class InternationalFontHelpers
    {
        /// <summary>
        /// Fallback families in search order. The first one whose glyph maps cover every character
        /// wins, so earlier entries take priority.
        /// </summary>
        private static readonly IList<FontFamily> _InternationalFontFamilies = new List<FontFamily>() 
        { 
            new FontFamily("Segoe UI"),
            new FontFamily("Microsoft YaHei UI"), 
            new FontFamily("Microsoft JhengHei UI"),
            new FontFamily("Yu Gothic UI"), 
            new FontFamily("Malgun Gothic"), 
            new FontFamily("Nirmala UI"),
            new FontFamily("Leelawadee UI"), 
        };

        /// <summary>
        /// Cache of loaded glyph typefaces keyed by FontFamily.Source. Entries are added once and
        /// never removed, and an empty list is cached too.
        /// </summary>
        private static readonly IDictionary<string, IList<GlyphTypeface>> _GlyphTypeface = new Dictionary<string, IList<GlyphTypeface>>();

        /// <summary>
        /// Returns null for null or whitespace input. Otherwise it returns the current family if it
        /// covers every character, else the first list family that does. If no family matches, it
        /// returns the cached font, or null when none is cached. Whenever a match is found and the
        /// current family is not one of the list entries, the current family is written back
        /// through cachedFont.
        /// </summary>
        internal static FontFamily UpdateFontFamilyIfNeeded(this FontFamily currentFontFamily, ref FontFamily cachedFont, string characterToCheck)
        {
            FontFamily fontFamilyToBeUsed = null;
            if (string.IsNullOrWhiteSpace(characterToCheck))
            {
                return fontFamilyToBeUsed;
            }

            if (cachedFont != null)
            {
                fontFamilyToBeUsed = cachedFont;
            }

            // This can return currentFontFamily itself, so a non-null result does not always mean
            // a fallback was chosen.
            var internationalSupportedFontFamily = InternationalFontHelpers.GetInternationalSupportedFontFamily(currentFontFamily, characterToCheck);
            if (internationalSupportedFontFamily != null)
            {
                //NOTE: if we are here then we need to update the font family
                // if we have a valid font
                // So if there is no font change, then it is safe to assume that 
                // to "cache" this font sine this character is not supported on the 
                // current font, but it is supported by this international font
                if (!_InternationalFontFamilies.Contains(currentFontFamily))
                {
                    // The caller's own family is kept here so it can be reused when a later string
                    // matches no family.
                    cachedFont = currentFontFamily;
                }

                fontFamilyToBeUsed = internationalSupportedFontFamily;
            }
            return fontFamilyToBeUsed;
        }

        /// <summary>
        /// Checks the current family first and then the fallback list in order. Null is returned
        /// only when no family covers all characters.
        /// </summary>
        private static FontFamily GetInternationalSupportedFontFamily(FontFamily currentFontFamily, string characterToCheck)
        {
            //NOTE: fastest is to check the existing font family if input font family is not null.
            FontFamily fontFamily = null;
            if (currentFontFamily != null)
            {
                if (IsCharSupportedInFont(currentFontFamily, characterToCheck))
                {
                    fontFamily = currentFontFamily;
                }
            }

            if (fontFamily == null)
            {
                foreach(var internationalFont in _InternationalFontFamilies)
                {
                    if (IsCharSupportedInFont(internationalFont, characterToCheck))
                    {
                        fontFamily = internationalFont;
                        break;
                    }
                }
            }
            return fontFamily;
        }

        /// <summary>
        /// A null family or a null Source counts as unsupported. An empty string counts as
        /// supported, because the character loop never runs.
        /// </summary>
        private static bool IsCharSupportedInFont(FontFamily fontFamily, string characterToCheck)
        {
            var supported = false;

            if (fontFamily?.Source != null)
            {
                // default to true
                supported = true;

                // For a source such as "./Fonts/#Name", only the text after the last '#' is used
                // to build a family by name. The glyph cache is then keyed by that name.
                if (fontFamily.Source.Contains("#"))
                {
                    var lastFontName = fontFamily.Source.Substring(fontFamily.Source.LastIndexOf('#') + 1);
                    if (!string.IsNullOrWhiteSpace(lastFontName))
                    {
                        fontFamily = new FontFamily(lastFontName);
                    }
                }

                // If GetTypefaces yields null, the default of true stands and the family is
                // reported as supporting the text.
                var typefaces = fontFamily?.GetTypefaces();
                if (typefaces != null)
                {
                    var glyphTypefaces = GetGlyphTypeface(fontFamily, typefaces);
                    foreach (var character in characterToCheck)
                    {
                        // Each UTF-16 code unit is looked up on its own, so the two halves of a
                        // surrogate pair are checked separately. A character counts as found if
                        // any typeface of the family maps it.
                        var c = System.Convert.ToUInt16(character);
                        var glyphFound = false;
                        foreach (var glyph in glyphTypefaces)
                        {
                            if (glyph.CharacterToGlyphMap.TryGetValue(c, out ushort index))
                            {
                                glyphFound = true;
                                break;
                            }
                        }
                        if (!glyphFound)
                        {
                            supported = false;
                            break;
                        }
                    }
                }
            }
            return supported;
        }

        /// <summary>
        /// Builds the list by calling TryGetGlyphTypeface on each typeface and skipping null or
        /// failed results. If no typeface yields a glyph typeface, an empty list is cached, and
        /// every later check against that family fails.
        /// </summary>
        private static IList<GlyphTypeface> GetGlyphTypeface(FontFamily fontFamily, ICollection<Typeface> typefaces)
        {
            var glyphTypefaces = new List<GlyphTypeface>();
            // The cached value is cast back to List, which holds because this method only ever
            // stores List instances.
            if (_GlyphTypeface.TryGetValue(fontFamily.Source, out IList<GlyphTypeface> cachedGlyphTypefaces) && cachedGlyphTypefaces != null)
            {
                glyphTypefaces = (List<GlyphTypeface>)cachedGlyphTypefaces;
            }
            else
            {
                foreach (var typeface in typefaces)
                {
                    if (typeface?.TryGetGlyphTypeface(out GlyphTypeface glyph) == true && glyph != null)
                    {
                        glyphTypefaces.Add(glyph);
                    }
                }
                // Uses Add rather than the indexer, so it relies on the source not already being
                // present when the lookup misses.
                _GlyphTypeface.Add(fontFamily.Source, glyphTypefaces);
            }
            return glyphTypefaces;
        }
    }
}
