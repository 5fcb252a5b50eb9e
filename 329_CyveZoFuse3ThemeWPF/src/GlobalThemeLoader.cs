namespace CyveZo.Fuse3.Theme.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using CyveZo.Fuse3.Theme.WPF.BrandThemes;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

/// <summary>
/// Loads the theme manually.
/// </summary>
public class GlobalThemeLoader
{
    /// <summary>
    /// Null when no logger is given; every failure path then swallows the exception silently.
    /// </summary>
    private readonly ILogger? _Logger;
    private readonly Type? _BrandNamespaceType;
    private readonly Dictionary<string, string> _ThemeResourceDictionaryCollection;
    /// <summary>
    /// Only these five class names are looked for in the brand namespace; other types there are
    /// ignored by LoadOverrides.
    /// </summary>
    private readonly List<Type?> _OvewrWrittenTypeList =
    [
        typeof(BrandCyveZoColors),
        typeof(BrandCyveZoCornerRadii),
        typeof(BrandCyveZoThicknesses),
        typeof(BrandStringFonts),
        typeof(BrandStringImages)
    ];

    /// <summary>
    /// public properties
    /// </summary>
    public List<string>? AdditionalThemeResourceDictionaryCollection { get; set; }

    /// <summary>
    /// Applied before the other overrides because brand string fonts depend on the font sizes.
    /// </summary>
    public Type? BrandFontSizesType { get; set; }

    /// <summary>
    /// Constructor that defines the theme resources.
    /// </summary>
    /// <param name="brandNamespaceType">Any given type in the overrides namespace.</param>
    /// <param name="isPlatformLoaded">Indicates whether "JALLERIX Platform" should be loaded. </param>
    /// <param name="isIconPackLoaded">Indicates whether "IconPack" should be loaded/</param>
    /// <param name="isMaterialLoaded">Indicates whether "Material" should be loaded. </param>
    /// <param name="isExtendedThemeLoaded">Indicates whether "ExtendedTheme" should be loaded.</param>
    /// <param name="isPlatformExtendedLoaded">Indicates whether "JALLERIX Platform Extended" should be loaded. </param>
    /// <param name="isPresentationLoaded">Indicates whether "Presentation" should be loaded. </param>
    /// <param name="isComponentLoaded">Indicates whether "Component" should be loaded. </param>
    /// <param name="isPatternLoaded">Indicates whether "Pattern" should be loaded. </param>
    /// <param name="logger"></param>
    public GlobalThemeLoader(Type? brandNamespaceType, bool isPlatformLoaded = true, bool isIconPackLoaded = true, bool isMaterialLoaded = true, bool isBindableLoaded = true, bool isDialogsLoaded = true, bool isExtendedThemeLoaded = true, bool isPlatformExtendedLoaded = true, bool isPresentationLoaded = true, bool isComponentLoaded = true, bool isPatternLoaded = true, ILogger? logger = null)
    {
        this._BrandNamespaceType = brandNamespaceType;

        // Keys must be distinct; each library gets its own fixed key, so Add cannot throw here.
        // Dictionary insertion order decides merge order, and later dictionaries override earlier
        // ones.
        this._ThemeResourceDictionaryCollection = [];
        if (isPlatformLoaded)
        {
            this._ThemeResourceDictionaryCollection.Add("JALLERIX Platform", "/CyveZo.Fuse3.Theme.WPF;Component/Themes/Theme.xaml");
        }

        if (isIconPackLoaded)
        {
            this._ThemeResourceDictionaryCollection.Add("IconPack", "/CyveZo.Fuse3.IconPack.Theme.WPF;Component/Themes/Theme.xaml");
        }

        if (isMaterialLoaded)
        {
            this._ThemeResourceDictionaryCollection.Add("Material", "/CyveZo.Fuse3.Material.Theme.WPF;Component/Themes/Theme.xaml");
        }

        if (isBindableLoaded)
        {
            this._ThemeResourceDictionaryCollection.Add("Bindable", "/CyveZo.Fuse3.Bindable.Theme.WPF;Component/Themes/Theme.xaml");
        }

        if (isDialogsLoaded)
        {
            this._ThemeResourceDictionaryCollection.Add("Dialogs", "/CyveZo.Fuse3.Dialogs.WPF;Component/Themes/Theme.xaml");
        }

        if (isExtendedThemeLoaded)
        {
            this._ThemeResourceDictionaryCollection.Add("ExtendedTheme", "/CyveZo.Fuse2.ExtendedTheme;Component/Theme.xaml");
        }

        if (isPlatformExtendedLoaded)
        {
            this._ThemeResourceDictionaryCollection.Add("JALLERIX Platform Extended", "/CyveZo.Fuse3.Controls.Extended.Theme.WPF;Component/Themes/Theme.xaml");
        }

        if (isPresentationLoaded)
        {
            this._ThemeResourceDictionaryCollection.Add("Presentation", "/CyveZo.Fuse3.Presentation.WPF;Component/Themes/Theme.xaml");
        }

        if (isComponentLoaded)
        {
            this._ThemeResourceDictionaryCollection.Add("Component", "/CyveZo.Fuse3.Component.WPF;Component/Themes/Theme.xaml");
        }

        if (isPatternLoaded)
        {
            this._ThemeResourceDictionaryCollection.Add("Pattern", "/CyveZo.Fuse3.Pattern.WPF;Component/Themes/Theme.xaml");
        }

        this._Logger = logger;
    }

    /// <summary>
    /// Loads the theme resources.
    /// </summary>
    public void LoadTheme()
    {
        // init
        this.ClearResourceDictionaries();

        // load brand overrides
        this.LoadOverrides(this._BrandNamespaceType);

        // load themes
        this.LoadResourceDictionaries(this._ThemeResourceDictionaryCollection);

        // load additional resources
        var count = 0;
        // Keys are only running indices, so duplicate or null entries in the list cannot collide;
        // null paths become empty strings and are skipped when loading. A null list yields a null
        // dictionary, which loads nothing.
        var additionalDictionary = this.AdditionalThemeResourceDictionaryCollection?
              .ToDictionary(
                        x => (count++).ToString(),
                        x => x ?? string.Empty
                     );
        // Merged after the theme libraries, so these dictionaries win on key clashes, since later
        // merged dictionaries take precedence in WPF lookup.
        this.LoadResourceDictionaries(additionalDictionary);

        // inits all application libraries (if not already automatically initialized by the application or library)
        this.Initialize();

        // remove unnecessary stuffs
        this.RemoveUnwantedResourcesFromBrands();
    }

    /// <summary>
    /// Derives the overrides resources and updates the corresponding static classes where possible.
    /// </summary>
    /// <param name="type">Any given type in the overrides namespace.</param>
    public void LoadOverrides(Type? type)
    {
        // Update the brand font size first, as some BrandStringFonts are dependent on this
        BrandFontSizes.UpdateBrandFontSizesByType(this.BrandFontSizesType);

        // loads the overrides
        var overrideTypeList = this.GetOverrideTypes(type);
        // GetOverrideTypes never returns null, so this check always passes; an empty array simply
        // applies no overrides.
        if (overrideTypeList is not null)
        {
            // Matching is by simple type name only, so a brand class with the same name in the
            // brand namespace is taken as the override regardless of its members.
            foreach (var item in this._OvewrWrittenTypeList)
            {
                var typeTark = item?.Name;
                if (typeTark is not null)
                {
                    var limit = overrideTypeList.Length;
                    for (var i = 0; i < limit; i++)
                    {
                        var assemblyTypeName = overrideTypeList[i]?.Name;
                        if (!string.IsNullOrWhiteSpace(assemblyTypeName) && typeTark == assemblyTypeName)
                        {
                            // The break stops after the first matching brand type, so if the
                            // namespace holds two types of the same name only the first found is
                            // applied.
                            if (typeTark == typeof(BrandCyveZoColors).Name)
                            {
                                BrandCyveZoColors.UpdateBrandCyveZoColorsByType(overrideTypeList[i]);
                                break;
                            }

                            if (typeTark == typeof(BrandCyveZoCornerRadii).Name)
                            {
                                BrandCyveZoCornerRadii.UpdateBrandCyveZoCornerRadiiByType(overrideTypeList[i]);
                                break;
                            }

                            if (typeTark == typeof(BrandCyveZoThicknesses).Name)
                            {
                                BrandCyveZoThicknesses.UpdateBrandCyveZoThicknessesByType(overrideTypeList[i]);
                                break;
                            }

                            if (typeTark == typeof(BrandStringFonts).Name)
                            {
                                BrandStringFonts.UpdateBrandStringFontsByType(overrideTypeList[i]);
                                break;
                            }

                            if (typeTark == typeof(BrandStringImages).Name)
                            {
                                BrandStringImages.UpdateBrandStringImagesByType(overrideTypeList[i]);
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Initializes all libraries in the theme.
    /// </summary>
    public void Initialize() => ThemeWPF.Initialize();

    /// <summary>
    /// Updates the image quality.
    /// </summary>
    /// <param name="bitmapScalingMode">The <see cref="BitmapScalingMode"/>.</param>
    /// <param name="edgeMode">The <see cref="EdgeMode"/>.</param>
    public void UpdateImageQuality(BitmapScalingMode bitmapScalingMode, EdgeMode edgeMode)
    {
        // Any failure, including a resource that is not a Style, is logged and leaves the existing
        // style in place.
        try
        {
            // Search for the style named 'HighQualityImageStyle'
            var currentStyle = (Style)Application.Current.Resources["HighQualityImageStyle"];
            if (currentStyle is not null)
            {
                // A new Style is built instead of editing the existing one, because a style that
                // has been used is sealed and cannot be changed.
                Style highQualityImageStyle = new(typeof(Image));
                // Only setters that already exist are replaced; if the style has no scaling or
                // edge setter, none is added.
                foreach (var setter in currentStyle.Setters.OfType<Setter>())
                {
                    // Update or add the necessary setters
                    if (setter.Property == RenderOptions.BitmapScalingModeProperty)
                    {
                        highQualityImageStyle.Setters.Add(new Setter(RenderOptions.BitmapScalingModeProperty, bitmapScalingMode));
                    }
                    else if (setter.Property == RenderOptions.EdgeModeProperty)
                    {
                        highQualityImageStyle.Setters.Add(new Setter(RenderOptions.EdgeModeProperty, edgeMode));
                    }
                    else
                    {
                        // Other setters are reused as they are, so triggers and BasedOn of the
                        // original style are not carried over.
                        highQualityImageStyle.Setters.Add(setter);
                    }
                }

                // Replace the original Style with the new one
                Application.Current.Resources["HighQualityImageStyle"] = highQualityImageStyle;
            }
        }
        catch (Exception ex)
        {
            this._Logger?.LogException(ex);
        }
    }

    /// <summary>
    /// Clears the resource dictionaries.
    /// </summary>
    private void ClearResourceDictionaries()
    {
        // Must run before any loading, since LoadTheme is meant to rebuild the whole resource set;
        // everything merged earlier is dropped.
        Application.Current.Resources.Clear();
        Application.Current.Resources.MergedDictionaries.Clear();
    }

    /// <summary>
    /// Loads the resource dictionaries.
    /// </summary>
    /// <param name="additionalResourceDictionaries">The <see cref="Dictionary{TKey,TValue}"/> containing all additional resource dictionaries.</param>
    private void LoadResourceDictionaries(Dictionary<string, string>? additionalResourceDictionaries)
    {
        // load additional themes
        if (additionalResourceDictionaries is not null)
        {
            foreach (var item in additionalResourceDictionaries)
            {
                // Blank paths are skipped so that a disabled or empty entry does not throw on the
                // Uri constructor.
                if (!string.IsNullOrWhiteSpace(item.Value))
                {
                    // A dictionary that fails to load is logged and skipped, so the remaining
                    // themes still load and the app can start with partial styling.
                    try
                    {
                        Uri uri = new(item.Value, UriKind.RelativeOrAbsolute);
                        ResourceDictionary resourceDictionary = new()
                        {
                            Source = uri,
                        };
                        Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                    }
                    catch (Exception exception)
                    {
                        this._Logger?.LogException(exception);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets the types inside the same namespace of the given type parameter.
    /// </summary>
    /// <param name="type">The <see cref="Type"/> from the brand library which contains the overrides.</param>
    private Type[] GetOverrideTypes(Type? type)
    {
        List<Type> overrides = new();
        if (type != null)
        {
            // Only the assembly of the given type is scanned, so overrides must live in the same
            // assembly and namespace as that type.
            var brandAssembly = Assembly.GetAssembly(type);
            if (brandAssembly != null)
            {
                // GetTypes can throw if some types fail to load; that exception is not caught here
                // and escapes LoadTheme.
                Type[] overrideTypes = brandAssembly.GetTypes();
                var brandNameSpace = type.Namespace;
                var limit = overrideTypes.Length;
                for (var i = 0; i < limit; i++)
                {
                    var checkType = overrideTypes[i];
                    if (checkType is not null)
                    {
                        var checkNamespace = checkType.Namespace;
                        // The namespace must match exactly; types in child namespaces are not
                        // treated as overrides.
                        if (!string.IsNullOrWhiteSpace(checkNamespace) && checkNamespace == brandNameSpace)
                        {
                            overrides.Add(checkType);
                        }
                    }
                }
            }
        }

        return overrides.ToArray();
    }

    /// <summary>
    /// Removes unnecessary resources from a specific brand type.
    /// </summary>
    private void RemoveUnwantedResourcesFromBrands()
    {
        var brandTypeNamespace = this._BrandNamespaceType?.Namespace;
        if (brandTypeNamespace is not null)
        {
            // A substring match, case-insensitive, so any namespace containing either brand name,
            // including nested ones, has its logo hidden.
            if (brandTypeNamespace.Contains(nameof(Brand.Generic), StringComparison.InvariantCultureIgnoreCase)
             || brandTypeNamespace.Contains(nameof(Brand.Obrirex), StringComparison.InvariantCultureIgnoreCase))
            {
                var resource = Application.Current.TryFindResource("LogoImageControlTemplate");
                if (resource is not null)
                {
                    if (resource is not null)
                    {
                        // An empty template replaces the logo so controls that use this key render
                        // nothing, instead of failing to find the resource.
                        Application.Current.Resources["LogoImageControlTemplate"] = new ControlTemplate();
                    }
                }
            }
        }
    }
}
