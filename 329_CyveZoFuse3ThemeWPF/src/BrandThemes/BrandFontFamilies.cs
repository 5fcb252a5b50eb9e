using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using CyveZo.Fuse3.Theme.WPF.Extensions;
using System.Diagnostics;
using System.IO;
using CyveZo.Fuse3.Theme.Extensions;
using System.Windows.Markup;
using System.Windows.Media;

namespace CyveZo.Fuse3.Theme.WPF.BrandThemes
{
    /// <summary>
    /// Represents a class containing all of the font family values for fonts used within the theme. This class cannot be
    /// inherited.
    /// </summary>
    public static class BrandFontFamilies
    {
        #region Fields
        private const string FONT_PREFIX = "ZQ";
        private const string FONT_SUBDIRECTORY = "Fonts";
        #endregion
        #region Properties

        /// <summary>
        /// Gets the regular font.
        /// </summary>
        /// <value>
        /// The regular font.
        /// </value>
        public static FontFamily RegularFont { get; internal set; } = CreateFontFamilyFromEmbeddedResource(ThemeFonts.RegularFontString, BrandStringFonts.RegularFontString);

        /// <summary>
        /// Gets the medium font.
        /// </summary>
        /// <value>
        /// The medium font.
        /// </value>
        public static FontFamily MediumFont { get; internal set; } = CreateFontFamilyFromEmbeddedResource(ThemeFonts.MediumFontString, BrandStringFonts.MediumFontString);

        /// <summary>
        /// Gets the light font.
        /// </summary>
        /// <value>
        /// The light font.
        /// </value>
        public static FontFamily LightFont { get; internal set; } = CreateFontFamilyFromEmbeddedResource(ThemeFonts.LightFontString, BrandStringFonts.LightFontString);

        #endregion
        #region Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public static void Initialize()
        {
            // Rebuilds the fonts so the brand strings in effect at initialization are used instead
            // of those read when the type first loaded.
            Refresh();
            ResourcesDictionaryExtensions.AddValuesToResourceDictionary(typeof(BrandFontFamilies), true);
        }

        /// <summary>
        /// Gets the full path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        private static string GetFullPath(params string[] path)
        {
            // Builds a dotted manifest resource segment, skipping blank parts. For example
            // ("Fonts", "", "B") yields ".Fonts.B." and ("Fonts") yields ".Fonts.". With no parts
            // it yields ".".
            string fullpath = $".";
            for (int i = 0; i < path.Length; i++)
            {
                string pathpart = path[i];
                if (!string.IsNullOrWhiteSpace(pathpart))
                {
                    fullpath += $"{pathpart}.";
                }
            }
            return fullpath;
        }

        /// <summary>
        /// Gets the name of the stream.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="font">The font.</param>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        private static string GetStreamName(string assemblyName, string font, params string[] path)
        {
            // Example: assembly "A", font "f.ttf", path ("Fonts", "B") gives "A.Fonts.B.f.ttf".
            return assemblyName + GetFullPath(path) + font;
        }

        /// <summary>
        /// Creates the font family from embedded resource.
        /// </summary>
        /// <param name="fontFilename">File name of the font.</param>
        /// <param name="fontName">Name of the font.</param>
        /// <returns></returns>
        private static FontFamily CreateFontFamilyFromEmbeddedResource(string fontFilename, string fontName)
        {
            FontFamily fontFamily = null;

            if (BrandStringFonts.Assembly != null)
            {
                string entryAssemblyName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
                string assemblyName = BrandStringFonts.Assembly.GetName().Name;
                // The file name is prefixed and carries the entry assembly name, so applications
                // that share this library write separate font files.
                string fontToLoad = System.IO.Path.Combine(GetFontPath(), $"{FONT_PREFIX}.{entryAssemblyName}.{fontFilename}");
                // Only the sole running instance replaces the file, because another instance may
                // still hold the existing font open.
                if (IsOnlyProcess())
                {
                    try
                    {
                        if (System.IO.File.Exists(fontToLoad))
                        {
                            System.IO.File.Delete(fontToLoad);
                        }
                    }
                    catch { }

                    try
                    {
                        var streamName = GetStreamName(assemblyName, fontFilename, ThemeFonts.FontsPathString, BrandStringImages.Brand);
                        using (var resourceStream = BrandStringFonts.Assembly.GetManifestResourceStream(streamName))
                        {
                            // A missing resource leaves no file, so the lookup below falls back to
                            // a default font family.
                            if (resourceStream != null)
                            {
                                using (var writeStream = System.IO.File.Create(fontToLoad))
                                {
                                    resourceStream.CopyTo(writeStream);
                                }
                            }
                        }
                    }
                    catch { }
                }
                try
                {
                    if (System.IO.File.Exists(fontToLoad))
                    {
                        // The family name is appended straight to the file path to form the font
                        // family source. fontName is expected to begin with the family separator
                        // that the source format requires.
                        fontFamily = new FontFamily(fontToLoad + fontName);
                    }
                }
                catch { }
            }
            // Never returns null. Any failure along the way yields an empty FontFamily.
            if (fontFamily == null)
            {
                fontFamily = new FontFamily();
            }
            return fontFamily;
        }

        /// <summary>
        /// Gets the font path.
        /// </summary>
        /// <returns></returns>
        private static string GetFontPath()
        {
            // Resolves a per-user Fonts folder under the local application data folder, creating it
            // when it does not yet exist.
            string fontPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FONT_SUBDIRECTORY);
            try
            {
                Directory.CreateDirectory(fontPath);
            }
            catch { }
            return fontPath;
        }

        /// <summary>
        /// Determines whether [is only process].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is only process]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsOnlyProcess()
        {
            // Counts processes with the entry executable's name. A count of 1 or less includes the
            // current process, and a matching name from an unrelated process also counts.
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location)).Length <= 1;
        }

        /// <summary>
        /// Refresh this instance.
        /// </summary>
        private static void Refresh()
        {
            RegularFont = CreateFontFamilyFromEmbeddedResource(ThemeFonts.RegularFontString, BrandStringFonts.RegularFontString);
            MediumFont = CreateFontFamilyFromEmbeddedResource(ThemeFonts.MediumFontString, BrandStringFonts.MediumFontString);
            LightFont = CreateFontFamilyFromEmbeddedResource(ThemeFonts.LightFontString, BrandStringFonts.LightFontString);
        }

        #endregion
    }
}
