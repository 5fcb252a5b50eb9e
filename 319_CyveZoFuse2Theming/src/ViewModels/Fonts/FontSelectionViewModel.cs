/*
 * Drives a font picker that applies either an installed system font or a custom font file to the
 * font resources named in the theming configuration. Initialize fills the system font list and
 * picks a default, then builds a StringResourceViewModel for each configured font-family key whose
 * resource resolves to a non-blank value. SetFont then checks the first font-family value against
 * the system list to choose between selected and custom mode. Each font change passes through
 * FontTypeChanged, which writes the font into each view model, updates the matching
 * BrandStringFonts entry and pushes the font to the application resources. Private helpers also
 * write a BrandStringFonts.cs source file, read font entries back from a folder, and copy custom
 * font files into an output folder.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Prism.Commands;

using CyveZo.Fuse3.Theme;

using CyveZo.Fuse2.Theming.Extensions;
using CyveZo.Fuse2.Theming.MoveToDLL;
using CyveZo.Fuse2.Theming.Serializable.Configuration;
using CyveZo.Fuse2.Theming.Serializable.Resource;
using CyveZo.Fuse2.Theming.ViewModels.Support;

using CyveZo.Fuse2.Config;

using CyveZo.XPlatform.Common;
#endregion


namespace CyveZo.Fuse2.Theming.ViewModels.Fonts
{
    public class FontSelectionViewModel : RegionContextBaseViewModel
    {
        #region Fields
        /// <summary>
        /// Preferred initial selection. SetFonts matches it case-insensitively against the
        /// installed families and falls back to the first installed family when it is absent.
        /// </summary>
        private const string DEFAULT_FONT = "Segoe UI";

        /// <summary>
        /// May be null, since the parameterless constructor passes null. Each use is guarded, so
        /// with no application no fonts are listed, no view models are built and no resources are
        /// set.
        /// </summary>
        private readonly IApplication _Application;

        /// <summary>
        /// Holds the font-family keys. If it, its Fonts or its FontFamilies is null,
        /// FontFamiliesViewModels stays null and every font change does nothing.
        /// </summary>
        private readonly ThemingConfiguration _ThemingConfiguration;

        /// <summary>
        /// One entry per usable configured key. Value holds a family name in selected mode, or a
        /// font file path in custom mode.
        /// </summary>
        private ObservableCollection<StringResourceViewModel> _FontFamiliesViewModels;
        private ObservableCollection<string> _Fonts;
        private string _SelectedFont;
        private string _CustomFont;
        /// <summary>
        /// Chooses whether FontTypeChanged applies CustomFont (true) or SelectedFont (false).
        /// </summary>
        private bool _IsCustomFont;
        #endregion


        #region Properties
        public ObservableCollection<StringResourceViewModel> FontFamiliesViewModels
        {
            get => _FontFamiliesViewModels;
            private set => SetProperty(ref _FontFamiliesViewModels, value);
        }

        public ObservableCollection<string> Fonts
        {
            get => _Fonts;
            private set => SetProperty(ref _Fonts, value);
        }

        public string SelectedFont
        {
            get => _SelectedFont;
            // Setting this alone applies nothing. FontSelectionCommand or another FontTypeChanged
            // call must run afterwards.
            set => SetProperty(ref _SelectedFont, value);
        }

        public string CustomFont
        {
            get => _CustomFont;
            set => SetProperty(ref _CustomFont, value);
        }

        public bool IsCustomFont
        {
            get => _IsCustomFont;
            set => SetProperty(ref _IsCustomFont, value);
        }
        #endregion


        #region Commands
        /// <summary>
        /// Switches back to selected mode and applies SelectedFont to every font key.
        /// </summary>
        public ICommand FontSelectionCommand { get; private set; }

        /// <summary>
        /// Reapplies whichever font the current mode points at.
        /// </summary>
        public ICommand FontTypeChangedCommand { get; private set; }

        public ICommand BrowseCommand { get; set; }
        #endregion


        #region CTOR
        /// <summary>
        /// Leaves both dependencies null, so the instance can exist without an application or
        /// configuration.
        /// </summary>
        public FontSelectionViewModel()
            : this(null, null)
        {
        }

        public FontSelectionViewModel(IApplication application, ThemingConfiguration themingConfiguration)
        {
            this._Application = application;
            this._ThemingConfiguration = themingConfiguration;

            // Commands
            this.FontSelectionCommand = new DelegateCommand(this.FontSelection);
            this.FontTypeChangedCommand = new DelegateCommand(this.FontTypeChanged);
        }
        #endregion


        #region Functions
        /// <summary>
        /// The order matters. SetFonts must fill Fonts before CreateViewModelsFromConfiguration,
        /// because SetFont inside it looks the configured value up in Fonts. With an empty list,
        /// every configured font would be treated as custom. The IsInitialized guard makes repeat
        /// calls no-ops.
        /// </summary>
        public override void Initialize()
        {
            if (this.IsInitialized == false)
            {
                base.Initialize();

                this.AddStrings(typeof(DesignTimeStringIDs));
                this.SetFonts();
                this.CreateViewModelsFromConfiguration();

                this.IsInitialized = true;
            }
        }

        /// <summary>
        /// Tears down only after initialization, and clears IsInitialized so a later Initialize
        /// rebuilds the lists.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsInitialized == true)
            {
                base.Dispose();

                this.DisposeLists(this.FontFamiliesViewModels, this.Fonts);

                this.IsInitialized = false;
            }
        }

        public override Task Save(string path)
        {
            return base.Save(path);
        }

        public override Task Load(string path)
        {
            return base.Load(path);
        }

        public override void UserMode(UserModes? userMode)
        {
            base.UserMode(userMode);

            // A null mode only reaches the base call. Otherwise each font view model's visibility
            // follows the mode.
            if (userMode.HasValue == true)
                this.SetVisibilityOnList(userMode.Value, this.FontFamiliesViewModels);
        }

        private void FontTypeChanged()
        {
            if (this.IsCustomFont == true)
                this.FontTypeChanged(this.CustomFont);
            else
                this.FontTypeChanged(this.SelectedFont);
        }

        /// <summary>
        /// Forces selected mode before reapplying, so a choice from the list replaces any custom
        /// font.
        /// </summary>
        private void FontSelection()
        {
            this.IsCustomFont = false;

            this.FontTypeChanged();

        }

        /// <summary>
        /// Writes a static BrandStringFonts class to BrandStringFonts.cs under the given folder,
        /// with one declaration per current value. A blank path writes nothing. The doubled braces
        /// in the interpolated text become literal braces in the generated file.
        /// </summary>
        private async Task SaveFonts(string path)
        {
            if (string.IsNullOrWhiteSpace(path) == false)
            {
                // Trim removes the template's leading whitespace from the first declaration,
                // because the surrounding text already indents the spot where typeString is
                // inserted.
                var typeString = typeof(BrandStringFonts).UpdateTypeToCSharpString("      /// <summary> </summary>\r\n        public static readonly {0} {1} = \"{2}\";").Trim();

                string text = $@"#region Using Directives
using System.Reflection;
#endregion

namespace CyveZo.Fuse3.JALLERIX.Theme
{{
    /// <summary> </summary>
    public static class BrandStringFonts
    {{
        #region Fields
        /// <summary> </summary>
        public static readonly Assembly Assembly = typeof(BrandStringFonts).GetTypeInfo().Assembly;

        {typeString}
        #endregion
    }}
}}";

                var destination = Path.Combine(path, "BrandStringFonts.cs");

                await File.WriteAllTextAsync(destination, text);
            }
        }

        /// <summary>
        /// Reads BrandStringFonts.cs from the folder as a FontsResourceDictionary. Only a valid
        /// load updates the view models, matched against font files in the Fonts subfolder. SetFont
        /// then derives the mode again from the new values.
        /// </summary>
        private void LoadFonts(string path)
        {
            if (string.IsNullOrWhiteSpace(path) == false)
            {
                var source = Path.Combine(path, "BrandStringFonts.cs");

                var dictionary = ConfigMan.LoadFile<FontsResourceDictionary>(source, out bool isValid);

                if (isValid == true)
                {
                    this.UpdateResourceViewModels(dictionary, Path.Combine(path, "Fonts"));

                    this.SetFont();
                }
            }
        }

        private void CreateViewModelsFromConfiguration()
        {
            if (this._ThemingConfiguration != null &&
                this._ThemingConfiguration.Fonts != null &&
                this._ThemingConfiguration.Fonts.FontFamilies != null)
            {
                // Replaces the collection as a whole, so bindings see the change through the
                // property setter.
                this.FontFamiliesViewModels = new ObservableCollection<StringResourceViewModel>(this.CreateResourceViewModels(this._ThemingConfiguration.Fonts.FontFamilies));

                this.SetFont();
            }
        }

        /// <summary>
        /// Skips null entries, invalid keys, keys the application cannot resolve and resources
        /// whose text is blank. It returns an empty list, not null, when resources or the
        /// application is null.
        /// </summary>
        private List<StringResourceViewModel> CreateResourceViewModels(IList<ResourceConfiguration> resources)
        {
            List<StringResourceViewModel> list = new List<StringResourceViewModel>();

            if (resources != null &&
                this._Application != null)
            {
                foreach (var resource in resources)
                {
                    if (resource != null && resource.IsValidKey() == true)
                    {
                        var obj = this._Application.TryFindResource(resource.Key);

                        if (obj != null)
                        {
                            string value = obj.ToString();

                            if (string.IsNullOrWhiteSpace(value) == false)
                            {
                                StringResourceViewModel vm = new StringResourceViewModel(resource.ConfigurationType, resource.SubConfigurationType, resource.UserMode)
                                {
                                    Key = resource.Key,
                                    Value = value,
                                };

                                list.Add(vm);
                            }
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// For each view model with a valid key, takes the first valid dictionary entry whose key
        /// matches case-insensitively. Keys without a match keep their current Value.
        /// </summary>
        private void UpdateResourceViewModels(FontsResourceDictionary dictionary, string path)
        {
            if (this.FontFamiliesViewModels != null &&
                dictionary != null &&
                dictionary.FontFamilies != null)
            {
                var fontFiles = this.GetFontFilesWithFontNames(path);

                foreach (var viewModel in this.FontFamiliesViewModels)
                {
                    if (viewModel != null && viewModel.IsValidKey() == true)
                    {
                        var fontFamily = dictionary.FontFamilies.FirstOrDefault(p => p != null && p.IsValid() == true && p.Key.Equals(viewModel.Key, StringComparison.OrdinalIgnoreCase));

                        if (fontFamily != null)
                        {
                            // Takes the last font file whose reported family name occurs inside
                            // the entry's FontFamily text. For example, "Fonts/Foo" with a file
                            // reporting "Foo" sets Value to that file's path. If no file matches,
                            // or fontFiles is null, Value becomes the stored FontFamily text.
                            var font = fontFiles?.LastOrDefault(p => p != null && string.IsNullOrWhiteSpace(p.Item1) == false && string.IsNullOrWhiteSpace(p.Item2) == false && fontFamily.FontFamily.Contains(p.Item2) == true);

                            viewModel.Value = font != null ? font.Item1 : fontFamily.FontFamily;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a null or empty list and skips invalid view models. In selected mode
        /// each Value is stored as is. In custom mode each Value is treated as a font file path and
        /// copied into the folder, and FontFamily becomes "Fonts/" plus the family name.
        /// </summary>
        private FontsResourceDictionary CreateResourceDictionary(IList<StringResourceViewModel> list, string path)
        {
            FontsResourceDictionary dictionary = null;

            if (list != null && list.Count > 0)
            {
                dictionary = new FontsResourceDictionary()
                {
                    FontFamilies = new List<FontFamilyResource>(),
                };

                foreach (var vm in list)
                {
                    if (vm != null && vm.IsValid() == true)
                    {
                        FontFamilyResource resource = new FontFamilyResource()
                        {
                            Key = vm.Key,
                            FontFamily = vm.Value,
                        };

                        if (this.IsCustomFont == true)
                        {
                            bool success = false;

                            // Any failed step falls back to SelectedFont below: a missing folder,
                            // no application, a blank family name, or a copy that throws.
                            if (Directory.Exists(path) == true && this._Application != null)
                            {
                                var fontFamilyName = this._Application.GetFontFamilyNameFromFile(resource.FontFamily);

                                if (string.IsNullOrWhiteSpace(fontFamilyName) == false)
                                {
                                    var fileName = Path.GetFileName(resource.FontFamily);
                                    var destination = Path.Combine(path, fileName);

                                    try
                                    {
                                        // Overwrites a file of the same name. Exceptions are
                                        // swallowed, so success stays false and the fallback
                                        // applies.
                                        File.Copy(vm.Value, destination, true);

                                        resource.FontFamily = $"Fonts/{fontFamilyName}";

                                        success = true;
                                    }
                                    catch
                                    {
                                    }
                                }
                            }

                            if (success == false)
                                resource.FontFamily = this.SelectedFont;
                        }

                        dictionary.FontFamilies.Add(resource);
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Pairs each file path in the folder with the family name the application reports for it.
        /// Returns null when the folder is missing or empty. Item2 is null when there is no
        /// application, and UpdateResourceViewModels filters those pairs out.
        /// </summary>
        private Tuple<string, string>[] GetFontFilesWithFontNames(string path)
        {
            Tuple<string, string>[] list = null;

            if (Directory.Exists(path) == true)
            {
                var files = Directory.GetFiles(path);

                if (files != null && files.Length > 0)
                {
                    list = new Tuple<string, string>[files.Length];

                    for (int cntr = 0; cntr < files.Length; cntr++)
                    {
                        list[cntr] = new Tuple<string, string>(files[cntr], this._Application?.GetFontFamilyNameFromFile(files[cntr]));
                    }
                }
            }

            return list;
        }

        private void SetFonts()
        {
            if (this._Application != null)
            {
                this.Fonts = new ObservableCollection<string>(this._Application.GetSystemFontFamilies());

                if (this.Fonts != null && this.Fonts.Count > 0)
                {
                    this.SelectedFont = this.Fonts.FirstOrDefault(p => string.IsNullOrWhiteSpace(p) == false && p.Equals(DEFAULT_FONT, StringComparison.OrdinalIgnoreCase));

                    // No installed family matches the default, so the first listed family is used
                    // instead.
                    if (this.SelectedFont == null)
                        this.SelectedFont = this.Fonts[0];
                }
            }
        }

        /// <summary>
        /// Does nothing for a blank font or a null collection. Each view model with a valid key
        /// gets the same font. The BrandStringFonts entry is named after the key plus "String", so
        /// key "Header" updates "HeaderString".
        /// </summary>
        private void FontTypeChanged(string font)
        {
            if (string.IsNullOrWhiteSpace(font) == false && this.FontFamiliesViewModels != null)
            {
                foreach (var fontViewModel in this.FontFamiliesViewModels)
                {
                    if (fontViewModel != null && fontViewModel.IsValidKey() == true)
                    {
                        fontViewModel.Value = font;

                        var value = fontViewModel.Value;

                        if (this.IsCustomFont == true)
                        {
                            // In custom mode the text from the first '#' onward is kept, so
                            // "C:\f\My.ttf#My Font" becomes "#My Font". Without a '#', the file
                            // name is used: "C:\f\My.ttf" becomes "#My".
                            if (value.Contains('#') == true)
                            {
                                var index = value.IndexOf('#');
                                value = value.Substring(index, value.Length - index);
                            }
                            else
                            {
                                value = '#' + Path.GetFileNameWithoutExtension(value);
                            }
                        }
                        else
                            value = '#' + value;

                        BrandStringFonts.UpdateBrandStringFontByName($"{fontViewModel.Key}String", value);

                        // The application resource gets the raw Value, a path or a name, not the
                        // '#' form written to BrandStringFonts.
                        this._Application?.SetResourceFontFamily(fontViewModel.Key, fontViewModel.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the first valid view model of type FontFamily. A blank value does nothing. A value
        /// found in Fonts selects the list's own spelling and leaves IsCustomFont as it was. Any
        /// other value switches to custom mode with CustomFont set to it. The result is then
        /// reapplied.
        /// </summary>
        private void SetFont()
        {
            if (this.FontFamiliesViewModels != null)
            {
                string font = string.Empty;

                foreach (var fontViewModel in this.FontFamiliesViewModels)
                {
                    if (fontViewModel != null && fontViewModel.IsValid() == true && fontViewModel.Type == ConfigurationTypes.FontFamily)
                    {
                        font = fontViewModel.Value;
                        break;
                    }
                }

                if (string.IsNullOrWhiteSpace(font) == false)
                {
                    var family = this.Fonts?.FirstOrDefault(p => string.IsNullOrWhiteSpace(p) == false && p.Equals(font, StringComparison.OrdinalIgnoreCase));

                    if (string.IsNullOrWhiteSpace(family) == false)
                    {
                        SelectedFont = family;
                    }
                    else
                    {
                        IsCustomFont = true;

                        CustomFont = font;
                    }

                    this.FontTypeChanged();
                }
            }
        }

        /// <summary>
        /// Sets the path without changing IsCustomFont. The path is applied only if custom mode is
        /// already on; otherwise SelectedFont is reapplied. A blank font does nothing.
        /// </summary>
        public void SetCustomFont(string font)
        {
            if (string.IsNullOrWhiteSpace(font) == false)
            {
                CustomFont = font;
                this.FontTypeChanged();
            }
        }
        #endregion


        #region StringIDs

        /// <summary>
        /// Default interface texts registered by Initialize through AddStrings. Each pairs a string
        /// id with an ObjectName holding -1 and its default text. The preview lines show capitals,
        /// lowercase letters, digits and symbols.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Title = new Tuple<string, ObjectName>("Title", new ObjectName(-1, "Please either select a font from the font list below or upload your own."));

            public static readonly Tuple<string, ObjectName> SelectFont = new Tuple<string, ObjectName>("SelectFont", new ObjectName(-1, "Select Font"));

            public static readonly Tuple<string, ObjectName> CustomFont = new Tuple<string, ObjectName>("CustomFont", new ObjectName(-1, "Custom Font"));

            public static readonly Tuple<string, ObjectName> OR = new Tuple<string, ObjectName>("OR", new ObjectName(-1, "OR"));

            public static readonly Tuple<string, ObjectName> FontPreview = new Tuple<string, ObjectName>("FontPreview", new ObjectName(-1, "Font Preview"));

            public static readonly Tuple<string, ObjectName> Browse = new Tuple<string, ObjectName>("Browse", new ObjectName(-1, "Browse"));

            public static readonly Tuple<string, ObjectName> PreviewOne = new Tuple<string, ObjectName>("PreviewOne", new ObjectName(-1, "THE QUICK BROWN FOX JUMPED OVER THE LAZY DOG."));

            public static readonly Tuple<string, ObjectName> PreviewTwo = new Tuple<string, ObjectName>("PreviewTwo", new ObjectName(-1, "the quick brown fox jumped over the lazy dog."));

            public static readonly Tuple<string, ObjectName> PreviewThree = new Tuple<string, ObjectName>("PreviewThree", new ObjectName(-1, "1234567890!@#$%^*()_+{}:?~,./"));

        }
        #endregion
    }
}
