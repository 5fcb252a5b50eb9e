/*
 * Builds ten observable lists of brush entries from the theming configuration's brush groups, each
 * entry pairing a resource key with the text of the object the application returns for that key.
 * Initialize builds the lists first and then applies the user mode, which sets one visibility flag
 * per list from the array SetVisibilityOnLists returns. An edit to a single entry goes through
 * UpdateHexValue into UpdateApplicationResource, which writes the colour into the
 * BrandCyveZoColors and BrandColors stores and into the application's brush resource. Save writes
 * the BrandCyveZoColors values out as a C# source file, and Load reads that file back, refreshes
 * the brand themes and rebuilds the lists.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse2.Theming.Extensions;
using CyveZo.Fuse2.Theming.MoveToDLL;
using CyveZo.Fuse2.Theming.Serializable.Configuration;
using CyveZo.Fuse2.Theming.ViewModels.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Theme.WPF.Extensions;
using CyveZo.XPlatform.Common;
using BrandColors = CyveZo.Fuse3.Theme.WPF.BrandThemes.BrandColors;

#endregion

namespace CyveZo.Fuse2.Theming.ViewModels.Colors
{
    /// <summary> </summary>
    public class ColorSelectionViewModel : RegionContextBaseViewModel
    {
        #region Fields

        /// <summary>
        /// Used to look up each configured key with TryFindResource and to write edited brushes
        /// with SetResourceSolidColorBrush. It is null when the parameterless constructor is used;
        /// every list is then built empty, and edits still reach both colour stores but not the
        /// application resources.
        /// </summary>
        private readonly IApplication _Application;
        /// <summary>
        /// Source of the ten brush groups. When it or its Brushes is null,
        /// CreateViewModelsFromConfiguration assigns nothing, so the lists stay as they were, which
        /// is null before the first build.
        /// </summary>
        private readonly ThemingConfiguration _ThemingConfiguration;

        /// <summary>
        /// Each of the ten lists is replaced by a new collection on every rebuild rather than
        /// cleared in place. Their order in the Dispose, UserMode and
        /// CreateViewModelsFromConfiguration calls is the same (Text, Primary, Secondary, Tertiary,
        /// List, Menu, Title, Disabled, Cell, Other), and UserMode relies on that order to map
        /// results to flags.
        /// </summary>
        private ObservableCollection<StringResourceViewModel> _TextBrushesViewModels;
        private ObservableCollection<StringResourceViewModel> _PrimaryBrushesViewModels;
        private ObservableCollection<StringResourceViewModel> _SecondaryBrushesViewModels;
        private ObservableCollection<StringResourceViewModel> _TertiaryBrushesViewModels;
        private ObservableCollection<StringResourceViewModel> _ListBrushesViewModels;
        private ObservableCollection<StringResourceViewModel> _MenuBrushesViewModels;
        private ObservableCollection<StringResourceViewModel> _TitleBrushesViewModels;
        private ObservableCollection<StringResourceViewModel> _DisabledBrushesViewModels;
        private ObservableCollection<StringResourceViewModel> _CellBrushesViewModels;
        private ObservableCollection<StringResourceViewModel> _OtherBrushesViewModels;

        /// <summary>
        /// One flag per list, in the same order as the lists. Outside Dispose they change only in
        /// UserMode, where they are copied from the array SetVisibilityOnLists returns.
        /// </summary>
        private bool _AreTextBrushesVisible;
        private bool _ArePrimaryBrushesVisible;
        private bool _AreSecondaryBrushesVisible;
        private bool _AreTertiaryBrushesVisible;
        private bool _AreListBrushesVisible;
        private bool _AreMenuBrushesVisible;
        private bool _AreTitleBrushesVisible;
        private bool _AreDisabledBrushesVisible;
        private bool _AreCellBrushesVisible;
        private bool _AreOtherBrushesVisible;

        private ObservableCollection<CyveZoMenuItem> _ContextMenuItems;

        #endregion

        #region Properties

        /// <summary> </summary>
        public ObservableCollection<StringResourceViewModel> TextBrushesViewModels
        {
            get { return _TextBrushesViewModels; }
            // The private setter goes through SetProperty, so bindings are notified when
            // CreateViewModelsFromConfiguration swaps in a new collection for this group.
            private set { SetProperty(ref _TextBrushesViewModels, value); }
        }

        /// <summary> </summary>
        public ObservableCollection<StringResourceViewModel> PrimaryBrushesViewModels
        {
            get { return _PrimaryBrushesViewModels; }
            private set { SetProperty(ref _PrimaryBrushesViewModels, value); }
        }

        /// <summary> </summary>
        public ObservableCollection<StringResourceViewModel> SecondaryBrushesViewModels
        {
            get { return _SecondaryBrushesViewModels; }
            private set { SetProperty(ref _SecondaryBrushesViewModels, value); }
        }

        /// <summary> </summary>
        public ObservableCollection<StringResourceViewModel> TertiaryBrushesViewModels
        {
            get { return _TertiaryBrushesViewModels; }
            private set { SetProperty(ref _TertiaryBrushesViewModels, value); }
        }

        /// <summary> </summary>
        public ObservableCollection<StringResourceViewModel> ListBrushesViewModels
        {
            get { return _ListBrushesViewModels; }
            private set { SetProperty(ref _ListBrushesViewModels, value); }
        }

        /// <summary> </summary>
        public ObservableCollection<StringResourceViewModel> MenuBrushesViewModels
        {
            get { return _MenuBrushesViewModels; }
            private set { SetProperty(ref _MenuBrushesViewModels, value); }
        }

        /// <summary> </summary>
        public ObservableCollection<StringResourceViewModel> TitleBrushesViewModels
        {
            get { return _TitleBrushesViewModels; }
            private set { SetProperty(ref _TitleBrushesViewModels, value); }
        }

        /// <summary> </summary>
        public ObservableCollection<StringResourceViewModel> DisabledBrushesViewModels
        {
            get { return _DisabledBrushesViewModels; }
            private set { SetProperty(ref _DisabledBrushesViewModels, value); }
        }

        /// <summary> </summary>
        public ObservableCollection<StringResourceViewModel> CellBrushesViewModels
        {
            get { return _CellBrushesViewModels; }
            private set { SetProperty(ref _CellBrushesViewModels, value); }
        }

        /// <summary> </summary>
        public ObservableCollection<StringResourceViewModel> OtherBrushesViewModels
        {
            get { return _OtherBrushesViewModels; }
            private set { SetProperty(ref _OtherBrushesViewModels, value); }
        }

        /// <summary> </summary>
        public bool AreTextBrushesVisible
        {
            get { return _AreTextBrushesVisible; }
            // Like the other flags, this is set only from inside the class, through SetProperty,
            // so a bound view sees each change.
            private set { SetProperty(ref _AreTextBrushesVisible, value); }
        }

        /// <summary> </summary>
        public bool ArePrimaryBrushesVisible
        {
            get { return _ArePrimaryBrushesVisible; }
            private set { SetProperty(ref _ArePrimaryBrushesVisible, value); }
        }

        /// <summary> </summary>
        public bool AreSecondaryBrushesVisible
        {
            get { return _AreSecondaryBrushesVisible; }
            private set { SetProperty(ref _AreSecondaryBrushesVisible, value); }
        }

        /// <summary> </summary>
        public bool AreTertiaryBrushesVisible
        {
            get { return _AreTertiaryBrushesVisible; }
            private set { SetProperty(ref _AreTertiaryBrushesVisible, value); }
        }

        /// <summary> </summary>
        public bool AreListBrushesVisible
        {
            get { return _AreListBrushesVisible; }
            private set { SetProperty(ref _AreListBrushesVisible, value); }
        }

        /// <summary> </summary>
        public bool AreMenuBrushesVisible
        {
            get { return _AreMenuBrushesVisible; }
            private set { SetProperty(ref _AreMenuBrushesVisible, value); }
        }

        /// <summary> </summary>
        public bool AreTitleBrushesVisible
        {
            get { return _AreTitleBrushesVisible; }
            private set { SetProperty(ref _AreTitleBrushesVisible, value); }
        }

        /// <summary> </summary>
        public bool AreDisabledBrushesVisible
        {
            get { return _AreDisabledBrushesVisible; }
            private set { SetProperty(ref _AreDisabledBrushesVisible, value); }
        }

        /// <summary> </summary>
        public bool AreCellBrushesVisible
        {
            get { return _AreCellBrushesVisible; }
            private set { SetProperty(ref _AreCellBrushesVisible, value); }
        }

        /// <summary> </summary>
        public bool AreOtherBrushesVisible
        {
            get { return _AreOtherBrushesVisible; }
            private set { SetProperty(ref _AreOtherBrushesVisible, value); }
        }

        /// <summary> </summary>
        public ObservableCollection<CyveZoMenuItem> ContextMenuItems
        {
            get { return _ContextMenuItems; }
            private set { SetProperty(ref _ContextMenuItems, value); }
        }

        /// <summary> </summary>
        public ICommand LaunchColorPickerOrSelectionCommand { get; set; }

        /// <summary> </summary>
        public ICommand LaunchColorSelectionCommand { get; set; }

        /// <summary> </summary>
        public ICommand ColorSelectionMouseEnterCommand { get; set; }

        #endregion

        #region Ctors

        /// <summary> Default constructor. </summary>
        public ColorSelectionViewModel() : this(null, null) { }

        /// <summary> </summary>
        public ColorSelectionViewModel(IApplication application, ThemingConfiguration themingConfiguration)
        {
            // Either argument may be null, as the parameterless constructor passes. Every later
            // use checks for null before dereferencing, so a design-time instance can initialize
            // without a configuration or an application.
            _Application = application;
            _ThemingConfiguration = themingConfiguration;
        }

        #endregion

        #region Methods

        /// <summary> </summary>
        public override void Initialize()
        {
            // A second call while initialized does nothing. Dispose clears the flag, so a Dispose
            // followed by Initialize builds the lists again.
            if (!IsInitialized)
            {
                // The base runs first so that its setup, including RegionContext, is in place
                // before the lists are built and the user mode is read.
                base.Initialize();

                // Ensure that a string is stored so that it may be used instead of a '<StringID>default string</StringID>'
                AddStrings(typeof(DesignTimeStringIDs));

                CreateViewModelsFromConfiguration();
                // This must follow CreateViewModelsFromConfiguration, because visibility is
                // computed over the lists and they are null until built. Without a region context,
                // UserModes.Simple is used.
                UserMode(RegionContext != null ? RegionContext.UserMode : UserModes.Simple);

                // The flag is set last, so if a step above throws, the next Initialize call runs
                // the whole sequence again.
                IsInitialized = true;
            }
        }

        /// <summary> </summary>
        public override void Dispose()
        {
            // Only an initialized instance is torn down, so repeated Dispose calls are harmless.
            if (IsInitialized)
            {
                base.Dispose();

                // The lists are passed in the same order used everywhere else. Any of them may
                // still be null if the configuration had no Brushes.
                DisposeLists(TextBrushesViewModels, PrimaryBrushesViewModels, SecondaryBrushesViewModels,
                    TertiaryBrushesViewModels, ListBrushesViewModels, MenuBrushesViewModels, TitleBrushesViewModels,
                    DisabledBrushesViewModels, CellBrushesViewModels, OtherBrushesViewModels);

                // These resets go through the private setters, so a bound view is notified that
                // the sections are no longer shown.
                AreTextBrushesVisible = false;
                ArePrimaryBrushesVisible = false;
                AreSecondaryBrushesVisible = false;
                AreTertiaryBrushesVisible = false;
                AreListBrushesVisible = false;
                AreMenuBrushesVisible = false;
                AreTitleBrushesVisible = false;
                AreDisabledBrushesVisible = false;

                // Clearing the flag last lets a later Initialize call rebuild everything.
                IsInitialized = false;
            }
        }

        /// <summary> </summary>
        public override async Task Save(string path)
        {
            // The base state is saved before the brand colour file, and if the base save throws,
            // the colour file is not written.
            await base.Save(path);
            await SaveColorsAndBrushes(path);
        }

        /// <summary> </summary>
        public override async Task Load(string path)
        {
            // The base load completes first. LoadColorsAndBrushes is synchronous, so the stores,
            // themes and lists are all updated by the time this task finishes.
            await base.Load(path);
            LoadColorsAndBrushes(path);
        }

        /// <summary> </summary>
        public override void UserMode(UserModes? userMode)
        {
            // The base receives the mode even when it is null. A null mode stops here and leaves
            // every list and flag unchanged.
            base.UserMode(userMode);

            if (userMode != null)
            {
                // The argument order fixes each flag's index in the returned array: Text is 0,
                // Primary 1, Secondary 2, Tertiary 3, List 4, Menu 5, Title 6, Disabled 7, Cell 8
                // and Other 9. Adding or reordering a list means changing this call and the
                // assignments below together.
                var visibility = SetVisibilityOnLists(userMode.Value, TextBrushesViewModels,
                    PrimaryBrushesViewModels, SecondaryBrushesViewModels, TertiaryBrushesViewModels,
                    ListBrushesViewModels, MenuBrushesViewModels, TitleBrushesViewModels,
                    DisabledBrushesViewModels, CellBrushesViewModels, OtherBrushesViewModels);

                // A result that is null or not exactly ten long leaves all ten flags as they were,
                // rather than assigning some of them.
                if (visibility != null && visibility.Length == 10)
                {
                    AreTextBrushesVisible = visibility[0];
                    ArePrimaryBrushesVisible = visibility[1];
                    AreSecondaryBrushesVisible = visibility[2];
                    AreTertiaryBrushesVisible = visibility[3];
                    AreListBrushesVisible = visibility[4];
                    AreMenuBrushesVisible = visibility[5];
                    AreTitleBrushesVisible = visibility[6];
                    AreDisabledBrushesVisible = visibility[7];
                    AreCellBrushesVisible = visibility[8];
                    AreOtherBrushesVisible = visibility[9];
                }
            }
        }

        /// <summary>
        /// Writes the current BrandCyveZoColors values as a C# source file named
        /// BrandCyveZoColors.cs in the folder, overwriting any existing file.
        /// LoadColorsAndBrushes reads that same file name, so the two must change together. A blank
        /// or null path writes nothing, and a folder that does not exist makes
        /// File.WriteAllTextAsync throw.
        /// </summary>
        private async Task SaveColorsAndBrushes(string path)
        {
            // Nothing is generated for a blank path, so the current in-memory colours are not
            // touched either.
            if (!string.IsNullOrWhiteSpace(path))
            {
                // Create a CyveZoColor code file using the BrandColor Properties from memory
                var updateTypeToCSharpString = typeof(BrandCyveZoColors).UpdateTypeToCSharpString(@"      /// <summary> </summary>
        public static readonly {0} {1} = new {0}(""{2}"");").Trim();
                // Doubled braces in this interpolated verbatim string come out as single braces in
                // the generated file. The namespace and class name are fixed here, and only the
                // field lines, built from the current BrandCyveZoColors values and trimmed, change
                // between saves.
                var codeText = $@"#region Using Directives
using CyveZo.Fuse3.Theme;
#endregion

namespace CyveZo.Fuse3.JALLERIX.Theme
{{
    /// <summary> </summary>
    public static class BrandCyveZoColors
    {{
        #region Fields
        {updateTypeToCSharpString}
        #endregion
    }}
}}";
                // Save and Overwrite the current BrandColor code file found in the directory
                await File.WriteAllTextAsync(Path.Combine(path, "BrandCyveZoColors.cs"), codeText);
            }
        }

        /// <summary>
        /// Reads identifier/value pairs back from BrandCyveZoColors.cs and pushes each into both
        /// colour stores before one refresh of the brand themes. The lists are then rebuilt from
        /// the application's resources and the user mode is reapplied. A blank or null path does
        /// nothing.
        /// </summary>
        private void LoadColorsAndBrushes(string path)
        {
            // Nothing is read or refreshed for a blank path, so the stores, themes and lists stay
            // as they were.
            if (!string.IsNullOrWhiteSpace(path))
            {
                // Load the code file containing the BrandColors
                var keyValuePair = SyntaxTreeExtension.LoadCodeAndGetIdentifierAndValue(Path.Combine(path, "BrandCyveZoColors.cs"));

                // Update the BrandColor Name/Value
                for (int i = 0; i < keyValuePair.Count; i++)
                {
                    // Each pair holds an identifier from the file as its Key and the text assigned
                    // to it as its Value. The pairs are applied one at a time in list order.
                    KeyValuePair<string, string> pair = keyValuePair[i];

                    // Both stores get the same parsed value: the CyveZoColor, and the Color
                    // converted from it.
                    CyveZoColor cyveZoColor = new CyveZoColor(pair.Value);
                    // The CyveZoColor is built straight from the text read out of the file, and
                    // that same object is then converted for the second store.
                    BrandCyveZoColors.UpdateBrandCyveZoColorByName(pair.Key, cyveZoColor);
                    var color = cyveZoColor.ConvertToColor();
                    // The BrandColors name is derived from the BrandCyveZoColors field name,
                    // e.g. "PrimaryCyveZoColor" becomes "PrimaryColor". Replace changes every
                    // occurrence, so a name containing the text twice is changed in both places.
                    BrandColors.UpdateBrandColorByName(pair.Key.Replace("CyveZoColor", "Color"), color);
                }

                // Update the BrandThemes issuing a Refresh Call
                BrandColors.Initialize(true);

                // Update the ColorSelectionViewModel with the latest BrandColors
                CreateViewModelsFromConfiguration();
                // The rebuild reads every value again through TryFindResource, so the lists show
                // whatever the application resources hold after the refresh above. The user mode
                // is then reapplied because visibility is computed over the newly created
                // collections.
                UserMode(RegionContext != null ? RegionContext.UserMode : UserModes.Simple);
            }
        }

        private IList<Tuple<string, object>> GetBrandColors(Type type)
        {
            IList<Tuple<string, object>> list = new List<Tuple<string, object>>();
            var resourceFieldInfos = type?.GetRuntimeFields().Where(x => x.IsPublic || x.IsStatic).ToList();
            if (resourceFieldInfos != null)
            {
                for (var i = 0; i < resourceFieldInfos?.Count; i++)
                {
                    var resourceFieldInfo = resourceFieldInfos[i];
                    if (resourceFieldInfo != null)
                    {
                        var value = resourceFieldInfo.GetValue(null);
                        list.Add(new Tuple<string, object>(resourceFieldInfo.Name, value));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Each of the ten groups is turned into a new ObservableCollection holding the filtered
        /// entries in configuration order. It is called from Initialize and LoadColorsAndBrushes,
        /// and both follow it with UserMode so that the flags match the new lists.
        /// </summary>
        private void CreateViewModelsFromConfiguration()
        {
            // Brush Resources
            if (_ThemingConfiguration?.Brushes != null)
            {
                TextBrushesViewModels = new ObservableCollection<StringResourceViewModel>(
                    CreateResourceViewModels(_ThemingConfiguration.Brushes.TextBrushes));
                PrimaryBrushesViewModels = new ObservableCollection<StringResourceViewModel>(
                    CreateResourceViewModels(_ThemingConfiguration.Brushes.PrimaryBrushes));
                SecondaryBrushesViewModels = new ObservableCollection<StringResourceViewModel>(
                    CreateResourceViewModels(_ThemingConfiguration.Brushes.SecondaryBrushes));
                TertiaryBrushesViewModels = new ObservableCollection<StringResourceViewModel>(
                    CreateResourceViewModels(_ThemingConfiguration.Brushes.TertiaryBrushes));
                ListBrushesViewModels = new ObservableCollection<StringResourceViewModel>(
                    CreateResourceViewModels(_ThemingConfiguration.Brushes.ListBrushes));
                MenuBrushesViewModels = new ObservableCollection<StringResourceViewModel>(
                    CreateResourceViewModels(_ThemingConfiguration.Brushes.MenuBrushes));
                TitleBrushesViewModels = new ObservableCollection<StringResourceViewModel>(
                    CreateResourceViewModels(_ThemingConfiguration.Brushes.TitleBrushes));
                DisabledBrushesViewModels = new ObservableCollection<StringResourceViewModel>(
                    CreateResourceViewModels(_ThemingConfiguration.Brushes.DisabledBrushes));
                CellBrushesViewModels = new ObservableCollection<StringResourceViewModel>(
                    CreateResourceViewModels(_ThemingConfiguration.Brushes.CellBrushes));
                OtherBrushesViewModels = new ObservableCollection<StringResourceViewModel>(
                    CreateResourceViewModels(_ThemingConfiguration.Brushes.OtherBrushes));
            }
        }

        /// <summary>
        /// For each configuration entry, skips a null entry, a key that fails IsValidKey, a key the
        /// application cannot find, and a found object whose ToString is blank or whitespace. For
        /// example, three entries where one key is not found give two view models. The result is
        /// never null.
        /// </summary>
        private List<StringResourceViewModel> CreateResourceViewModels(IList<ResourceConfiguration> resources)
        {
            List<StringResourceViewModel> colorSchemes = new List<StringResourceViewModel>();

            // Without an application nothing can be looked up, so the method returns an empty list
            // rather than entries with no values.
            if (resources != null && _Application != null)
            {
                foreach (var resource in resources)
                {
                    if (resource != null && resource.IsValidKey())
                    {
                        var result = _Application.TryFindResource(resource.Key);
                        if (result != null)
                        {
                            // The entry's Value is the text of whatever object the application
                            // returned for the key, not the object itself.
                            var stringValue = result.ToString();
                            if (!string.IsNullOrWhiteSpace(stringValue))
                            {
                                // Each view model carries the entry's configuration type, sub-type
                                // and user mode along with its key and value.
                                var viewModel = new StringResourceViewModel(resource.ConfigurationType,
                                    resource.SubConfigurationType, resource.UserMode)
                                {
                                    Key = resource.Key,
                                    Value = stringValue
                                };
                                colorSchemes.Add(viewModel);
                            }
                        }
                    }
                }
            }

            return colorSchemes;
        }

        private List<StringResourceViewModel> CreateResourceViewModels(IList<Tuple<string, object>> resources)
        {
            List<StringResourceViewModel> colorSchemes = new List<StringResourceViewModel>();

            if (resources != null)
            {
                foreach (var resource in resources)
                {
                    if (resource != null && !string.IsNullOrWhiteSpace(resource.Item1) && resource.Item2 != null)
                    {
                        var stringValue = resource.Item2.ToString();
                        if (!string.IsNullOrWhiteSpace(stringValue))
                        {
                            var viewModel = new StringResourceViewModel(ConfigurationTypes.Color,
                                SubConfigurationTypes.None, UserModes.Simple)
                            {
                                Key = resource.Item1,
                                Value = stringValue
                            };
                            colorSchemes.Add(viewModel);
                        }
                    }
                }
            }

            return colorSchemes;
        }

        private void UpdateHexValues(StringResourceViewModel viewModel, params IList<StringResourceViewModel>[] collection)
        {
            if (collection != null && viewModel != null && viewModel.IsValidKey())
            {
                for (var i = 0; i < collection.Length; i++)
                {
                    var resourceViewModels = collection[i];
                    if (resourceViewModels != null)
                    {
                        foreach (var resourceViewModel in resourceViewModels)
                        {
                            if (resourceViewModel != null && resourceViewModel.IsValidParentKey() &&
                                resourceViewModel.ParentKey.Equals(viewModel.Key, StringComparison.OrdinalIgnoreCase))
                            {
                                resourceViewModel.Value = viewModel.Value;
                                UpdateApplicationResource(resourceViewModel);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses Value into a CyveZoColor, writes it to both colour stores, and then sets the
        /// application's brush resource for the same key. Unlike LoadColorsAndBrushes, it does not
        /// call BrandColors.Initialize, so the brand themes are not refreshed here. A null view
        /// model does nothing.
        /// </summary>
        private void UpdateApplicationResource(StringResourceViewModel viewModel)
        {
            if (viewModel != null)
            {
                CyveZoColor cyveZoColor = new CyveZoColor(viewModel.Value);
                // Both store names derive from the brush key, e.g. "PrimaryBrush" maps to
                // "PrimaryCyveZoColor" and "PrimaryColor". Key must be non-null, since Replace
                // is called on it.
                BrandCyveZoColors.UpdateBrandCyveZoColorByName(viewModel.Key.Replace("Brush", "CyveZoColor"), cyveZoColor);
                // The same parsed colour feeds both stores, so the two always receive matching
                // values for a key.
                var color = cyveZoColor.ConvertToColor();
                BrandColors.UpdateBrandColorByName(viewModel.Key.Replace("Brush", "Color"), color);
                // With no application, only the two colour stores are changed. The brush resource
                // is set using the original key and its text value.
                _Application?.SetResourceSolidColorBrush(viewModel.Key, viewModel.Value);
            }
        }

        /// <summary>
        /// Updates the current hex value to reflect a new hex value.
        /// </summary>
        /// <param name="viewModel">ResourceViewModel</param>
        public void UpdateHexValue(StringResourceViewModel viewModel)
        {
            // This is the public entry for one edited swatch. Only that key's store entries and
            // application resource change, and the other lists are left as they are.
            UpdateApplicationResource(viewModel);
            // Don't call UpdateHexValues as that manually updates the Other Colors to reflect the same brushes.
        }

        #endregion

        #region Other Code
        #region Design Time Strings
        /// <summary>
        /// Fourteen design-time strings, each pairing an identifier with an ObjectName that holds
        /// fallback text. Initialize passes this type to AddStrings.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            #region Properties
            public static readonly Tuple<string, ObjectName> Title = new Tuple<string, ObjectName>("Title", new ObjectName(-1, "Please click on a color swatch to choose your Brand Colors."));
            public static readonly Tuple<string, ObjectName> BaseColors = new Tuple<string, ObjectName>("BaseColors", new ObjectName(-1, "Base Colors"));
            /// <summary>
            /// Inside this nested class, the name BrandColors refers to this field, not to the
            /// BrandColors alias that the outer methods use.
            /// </summary>
            public static readonly Tuple<string, ObjectName> BrandColors = new Tuple<string, ObjectName>("BrandColors", new ObjectName(-1, "Brand Colors"));
            public static readonly Tuple<string, ObjectName> PrimaryBrushes = new Tuple<string, ObjectName>("PrimaryBrushes", new ObjectName(-1, "Primary Brushes"));
            public static readonly Tuple<string, ObjectName> SecondaryBrushes = new Tuple<string, ObjectName>("SecondaryBrushes", new ObjectName(-1, "Secondary Brushes"));
            public static readonly Tuple<string, ObjectName> TertiaryBrushes = new Tuple<string, ObjectName>("TertiaryBrushes", new ObjectName(-1, "Tertiary Brushes"));
            public static readonly Tuple<string, ObjectName> TextBrushes = new Tuple<string, ObjectName>("TextBrushes", new ObjectName(-1, "Text Brushes"));
            public static readonly Tuple<string, ObjectName> ListBrushes = new Tuple<string, ObjectName>("ListBrushes", new ObjectName(-1, "List Brushes"));
            public static readonly Tuple<string, ObjectName> MenuBrushes = new Tuple<string, ObjectName>("MenuBrushes", new ObjectName(-1, "Menu Brushes"));
            public static readonly Tuple<string, ObjectName> TitleBrushes = new Tuple<string, ObjectName>("TitleBrushes", new ObjectName(-1, "Title Brushes"));
            public static readonly Tuple<string, ObjectName> DisabledBrushes = new Tuple<string, ObjectName>("DisabledBrushes", new ObjectName(-1, "Disabled Brushes"));
            public static readonly Tuple<string, ObjectName> CellBrushes = new Tuple<string, ObjectName>("CellBrushes", new ObjectName(-1, "Cell Brushes"));
            public static readonly Tuple<string, ObjectName> OtherBrushes = new Tuple<string, ObjectName>("OtherBrushes", new ObjectName(-1, "Other Brushes"));
            public static readonly Tuple<string, ObjectName> Continue = new Tuple<string, ObjectName>("Continue", new ObjectName(-1, "Continue Selecting Colors"));
            #endregion
        }
        #endregion
        #endregion
    }
}
