/*
 * Exposes the small and large font-size resources named in the theming configuration as editable
 * numbers and passes every change to a dynamic font-sizing helper that applies sizes for a given
 * screen size. Initialize reads each configured key from the application's resources into two
 * observable lists, pairs small and large entries for the helper, clones both lists as reset
 * baselines, applies the sizes for the current screen size and then listens for window-size
 * events. Commands and window-size events all end in the same per-entry ValueChanged routine.
 * Reset only copies baseline values back into the entries and does not call the helper itself.
 * Dispose unsubscribes, releases the helper and lists, and hides both lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Theming.MoveToDLL;
using CyveZo.Fuse2.Theming.Serializable.Configuration;
using CyveZo.Fuse2.Theming.Serializable.Resource;
using CyveZo.Fuse2.Theming.ViewModels.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Theme.WPF;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Theming.ViewModels.Fonts
{
    public class FontSizingViewModel : RegionContextBaseViewModel
    {
        private readonly IEventAggregator _EventAggregator = null;
        private readonly IApplication _Application = null;
        private readonly ThemingConfiguration _ThemingConfiguration = null;
        /// <summary>
        /// Built once in the constructor with two fixed size pairs and released in Dispose;
        /// CreateDynamicFontSizingList replaces its FontSizeKey list, and ValueChanged drives all
        /// of its updates.
        /// </summary>
        private readonly DynamicFontSizingWPF _DynamicFontSizingWPF = null;

        /// <summary>
        /// Reset baselines, cloned from the live lists right after they are built from
        /// configuration. A side stays null when its live list is empty, and then Reset does
        /// nothing for entries of that side.
        /// </summary>
        private IList<DoubleResourceViewModel> _CachedSmallFontSizesViewModels = null;
        private IList<DoubleResourceViewModel> _CachedLargeFontSizesViewModels = null;

        private ObservableCollection<DoubleResourceViewModel> _SmallFontSizesViewModels = null;
        public ObservableCollection<DoubleResourceViewModel> SmallFontSizesViewModels
        {
            get { return _SmallFontSizesViewModels; }
            private set { SetProperty(ref _SmallFontSizesViewModels, value); }
        }

        private ObservableCollection<DoubleResourceViewModel> _LargeFontSizesViewModels = null;
        public ObservableCollection<DoubleResourceViewModel> LargeFontSizesViewModels
        {
            get { return _LargeFontSizesViewModels; }
            private set { SetProperty(ref _LargeFontSizesViewModels, value); }
        }

        private bool _AreSmallFontSizesVisible = false;
        public bool AreSmallFontSizesVisible
        {
            get { return _AreSmallFontSizesVisible; }
            private set { SetProperty(ref _AreSmallFontSizesVisible, value); }
        }

        private bool _AreLargeFontSizesVisible = false;
        public bool AreLargeFontSizesVisible
        {
            get { return _AreLargeFontSizesVisible; }
            private set { SetProperty(ref _AreLargeFontSizesVisible, value); }
        }

        public ICommand ValueChangedCommand { get; private set; }
        public ICommand ResetCommand { get; private set; }
        public ICommand ResetSideCommand { get; private set; }
        public ICommand ResetAllCommand { get; private set; }

        /// <summary>
        /// With all three dependencies null, CreateViewModelsFromConfiguration does nothing, so
        /// both lists stay null and Initialize only registers strings.
        /// </summary>
        public FontSizingViewModel() : this(null, null, null) { }
        public FontSizingViewModel(IEventAggregator eventAggregator, IApplication application, ThemingConfiguration themingConfiguration)
        {
            _EventAggregator = eventAggregator;
            _Application = application;
            _ThemingConfiguration = themingConfiguration;
            _DynamicFontSizingWPF = new DynamicFontSizingWPF(new Tuple<double, double>(1024, 738), new Tuple<double, double>(1920, 1080), null);

            ValueChangedCommand = new DelegateCommand<DoubleResourceViewModel>(ValueChanged);
            ResetAllCommand = new DelegateCommand(ResetAll);
            ResetSideCommand = new DelegateCommand<IList<DoubleResourceViewModel>>(ResetSide);
            ResetCommand = new DelegateCommand<DoubleResourceViewModel>(Reset);
        }

        #region RegionContextBaseViewModel Override
        /// <summary>
        /// The lists are built and sized before the subscription is made, so window-size events
        /// only arrive once the lists exist. The IsInitialized guard makes repeated calls do
        /// nothing.
        /// </summary>
        public override void Initialize()
        {
            if(IsInitialized == false)
            {
                base.Initialize();

                AddStrings(typeof(DesignTimeStringIDs));
                CreateViewModelsFromConfiguration();

                // Without an event aggregator the sizes are applied once at initialization and
                // never follow window resizes.
                _EventAggregator?.GetEvent<WindowSizeChangedEvent>().Subscribe(WindowSizeChanged);
                IsInitialized = true;
            }
        }
        /// <summary>
        /// Only undoes work when Initialize has run; a second call does nothing because
        /// IsInitialized is cleared at the end.
        /// </summary>
        public override void Dispose()
        {
            if(IsInitialized)
            {
                base.Dispose();
                _EventAggregator?.GetEvent<WindowSizeChangedEvent>().Unsubscribe(WindowSizeChanged);
                _DynamicFontSizingWPF?.Dispose();
                DisposeLists(SmallFontSizesViewModels, LargeFontSizesViewModels);

                AreSmallFontSizesVisible = false;
                AreLargeFontSizesVisible = false;

                IsInitialized = false;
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
        /// <summary>
        /// The array is applied only when it has exactly two entries, read in the same
        /// small-then-large order as the lists passed in; otherwise both visibility flags keep
        /// their old values.
        /// </summary>
        public override void UserMode(UserModes? userMode)
        {
            base.UserMode(userMode);

            if(userMode.HasValue == true)
            {
                bool[] visiblilities = SetVisibilityOnLists(userMode.Value, SmallFontSizesViewModels, LargeFontSizesViewModels);
                if(visiblilities != null && visiblilities.Length == 2)
                {
                    AreSmallFontSizesVisible = visiblilities[0];
                    AreLargeFontSizesVisible = visiblilities[1];
                }
            }
        }
        #endregion

        /// <summary>
        /// Handler for ValueChangedCommand; it reads the current screen size from the application
        /// so one edited entry can be applied at once.
        /// </summary>
        private void ValueChanged(DoubleResourceViewModel viewModel)
        {
            Tuple<double, double> size = _Application.GetScreenSize();
            ValueChanged(viewModel, size);
        }

        /// <summary>
        /// Small entries are reset before large ones, and every entry goes through Reset.
        /// </summary>
        private void ResetAll()
        {
            ResetSide(SmallFontSizesViewModels);
            ResetSide(LargeFontSizesViewModels);
        }
        /// <summary>
        /// Also bound to ResetSideCommand, so the view passes in the list to reset; a null list is
        /// ignored.
        /// </summary>
        private void ResetSide(IList<DoubleResourceViewModel> viewModels)
        {
            if (viewModels != null)
            {
                foreach (DoubleResourceViewModel viewModel in viewModels)
                {
                    Reset(viewModel);
                }
            }
        }
        /// <summary>
        /// Picks the baseline list by the entry's SubType, so entries with any subtype other than
        /// Small or Large are left unchanged. The baseline is found by key, ignoring case; an entry
        /// with no baseline keeps its value.
        /// </summary>
        private void Reset(DoubleResourceViewModel viewModel)
        {
            if(viewModel != null && viewModel.IsValidKey())
            {
                IList<DoubleResourceViewModel> cachedList = null;
                if (viewModel.SubType == SubConfigurationTypes.Small) { cachedList = _CachedSmallFontSizesViewModels; }
                else if(viewModel.SubType == SubConfigurationTypes.Large) { cachedList = _CachedLargeFontSizesViewModels; }

                if(cachedList != null)
                {
                    DoubleResourceViewModel cachedViewModel = cachedList.FirstOrDefault(p => p.IsValidKey() && p.Key.Equals(viewModel.Key, StringComparison.OrdinalIgnoreCase));
                    if(cachedViewModel != null)
                    {
                        viewModel.Value = cachedViewModel.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Subscribed in Initialize and unsubscribed in Dispose; the event payload is the new size.
        /// </summary>
        private void WindowSizeChanged(Tuple<double, double> size)
        {
            UpdateFontSizes(size);
        }

        /// <summary>
        /// Writes both lists as FontSizes.xaml inside the given folder, using the region context's
        /// settings and namespaces. Nothing is written without a region context or a non-blank
        /// path, and the task ConfigMan.SaveFile returns is discarded, so the call does not wait
        /// for it.
        /// </summary>
        private void SaveFontSizes(string path)
        {
            if (RegionContext != null)
            {
                FontSizesResourceDictionary dictionary = CreateResourceDictionary(SmallFontSizesViewModels, LargeFontSizesViewModels);
                if (string.IsNullOrWhiteSpace(path) == false && dictionary != null)
                {
                    _ = ConfigMan.SaveFile(Path.Combine(path, "FontSizes.xaml"), dictionary, RegionContext.Settings, RegionContext.NamespacesWithSytem);
                }
            }
        }
        /// <summary>
        /// A file that fails to load changes nothing. After a load only entries whose keys appear
        /// in the file take new values, and then every entry is reapplied at the current screen
        /// size.
        /// </summary>
        private void LoadFontSizes(string path)
        {
            if (string.IsNullOrWhiteSpace(path) == false)
            {
                bool loaded = false;

                FontSizesResourceDictionary dictionary = ConfigMan.LoadFile<FontSizesResourceDictionary>(Path.Combine(path, "FontSizes.xaml"), out loaded);
                if (loaded == true)
                {
                    UpdateResourceViewModels(dictionary);
                    UpdateFontSizes();
                }
            }
        }

        #region Fonts
        /// <summary>
        /// The order matters: the pairing list reads the resource values before any edit, the
        /// baselines are cloned from the freshly built lists, and only then are the sizes applied.
        /// </summary>
        private void CreateViewModelsFromConfiguration()
        {
            if (_ThemingConfiguration != null && _ThemingConfiguration.Fonts != null)
            {
                SmallFontSizesViewModels = new ObservableCollection<DoubleResourceViewModel>(CreateResourceViewModels(_ThemingConfiguration.Fonts.SmallFontSizes));
                LargeFontSizesViewModels = new ObservableCollection<DoubleResourceViewModel>(CreateResourceViewModels(_ThemingConfiguration.Fonts.LargeFontSizes));

                CreateDynamicFontSizingList();
                CacheViewModels();
                UpdateFontSizes();
            }
        }

        /// <summary>
        /// Configuration entries with an invalid key, no resource, or a value whose text does not
        /// parse as a double are skipped, so a list can be shorter than its configuration. A
        /// resource holding 14.0 gives the text "14", which parses to 14. Without an application
        /// the result is an empty list.
        /// </summary>
        private List<DoubleResourceViewModel> CreateResourceViewModels(IList<ResourceConfiguration> resources)
        {
            List<DoubleResourceViewModel> viewModels = new List<DoubleResourceViewModel>();
            if (resources != null && _Application != null)
            {
                foreach (ResourceConfiguration resource in resources)
                {
                    if (resource != null && resource.IsValidKey())
                    {
                        object value = _Application.TryFindResource(resource.Key);
                        if (value != null && double.TryParse(value.ToString(), out double resourceValue))
                        {
                            DoubleResourceViewModel viewModel = new DoubleResourceViewModel(resource.ConfigurationType, resource.SubConfigurationType, resource.UserMode) { Key = resource.Key, Value = resourceValue };
                            viewModels.Add(viewModel);
                        }
                    }
                }
            }
            return viewModels;
        }
        private void UpdateResourceViewModels(FontSizesResourceDictionary dictionary)
        {
            UpdateResourceViewModels(dictionary, SmallFontSizesViewModels);
            UpdateResourceViewModels(dictionary, LargeFontSizesViewModels);
        }
        /// <summary>
        /// Each entry takes the value of the first valid resource in the file with the same key,
        /// ignoring case. If there is no match, or the stored text does not parse, the entry keeps
        /// its current value.
        /// </summary>
        private void UpdateResourceViewModels(FontSizesResourceDictionary dictionary, IList<DoubleResourceViewModel> list)
        {
            if (list != null && dictionary != null && dictionary.FontSizes != null)
            {
                foreach (DoubleResourceViewModel viewModel in list)
                {
                    if (viewModel != null && viewModel.IsValidKey())
                    {
                        DoubleResource resource = dictionary.FontSizes.FirstOrDefault(p => p != null && p.IsValid() && p.Key.Equals(viewModel.Key, StringComparison.OrdinalIgnoreCase));
                        if (resource != null && double.TryParse(resource.Value, out double resourceValue))
                        {
                            viewModel.Value = resourceValue;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns null only when no lists are passed. Otherwise it returns a dictionary, possibly
        /// with no font sizes, holding every valid entry from each non-null list in order, with the
        /// value stored as its ToString text.
        /// </summary>
        private FontSizesResourceDictionary CreateResourceDictionary(params IList<DoubleResourceViewModel>[] list)
        {
            FontSizesResourceDictionary dictionary = null;
            if (list != null && list.Length > 0)
            {
                dictionary = new FontSizesResourceDictionary() { FontSizes = new List<DoubleResource>() };
                for (int i = 0; i < list.Length; ++i)
                {
                    if (list[i] != null)
                    {
                        foreach (DoubleResourceViewModel viewModel in list[i])
                        {
                            if (viewModel != null && viewModel.IsValid())
                            {
                                DoubleResource resource = new DoubleResource() { Key = viewModel.Key, Value = viewModel.Value.ToString() };
                                dictionary.FontSizes.Add(resource);
                            }
                        }
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Rebuilds the helper's key list from scratch on every call. If either side is null, the
        /// helper is left with an empty key list.
        /// </summary>
        private void CreateDynamicFontSizingList()
        {
            if (_DynamicFontSizingWPF != null)
            {
                _DynamicFontSizingWPF.FontSizeKey = new List<FontSizeKey>();

                if (SmallFontSizesViewModels != null && LargeFontSizesViewModels != null)
                {
                    for (int i = 0; i < SmallFontSizesViewModels.Count; ++i)
                    {
                        DoubleResourceViewModel smallViewModel = SmallFontSizesViewModels[i];
                        if (smallViewModel != null && smallViewModel.IsValidKey())
                        {
                            // Small and large entries are paired by configuration type, not by
                            // key, so when several large entries share a type only the first one
                            // is paired.
                            DoubleResourceViewModel largeViewModel = LargeFontSizesViewModels.FirstOrDefault(p => p.IsValidKey() && p.Type == smallViewModel.Type);
                            if (largeViewModel != null)
                            {
                                // Each pair stores both keys and both values read from the
                                // application resources at this moment, before any edit.
                                _DynamicFontSizingWPF.FontSizeKey.Add(new FontSizeKey(smallViewModel.Key, largeViewModel.Key, (double)_Application.TryFindResource(smallViewModel.Key), (double)_Application.TryFindResource(largeViewModel.Key)));
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clones are stored, so later edits to the live entries do not move the baselines.
        /// </summary>
        private void CacheViewModels()
        {
            if (SmallFontSizesViewModels != null && SmallFontSizesViewModels.Count > 0)
            {
                _CachedSmallFontSizesViewModels = SmallFontSizesViewModels.Select(item => item is not null ? (DoubleResourceViewModel)item.Clone() : null).ToList();
            }
            if (LargeFontSizesViewModels != null && LargeFontSizesViewModels.Count > 0)
            {
                _CachedLargeFontSizesViewModels = LargeFontSizesViewModels.Select(item => item is not null ? (DoubleResourceViewModel)item.Clone() : null).ToList();
            }
        }

        /// <summary>
        /// First records the edited value in the helper, flagged as small or large. A large entry
        /// is then swapped for its matching small entry, so the type-specific update always runs
        /// with the small key. Types outside the listed cases only get the recorded value.
        /// </summary>
        private void ValueChanged(DoubleResourceViewModel viewModel, Tuple<double, double> size)
        {
            if (viewModel != null)
            {
                _DynamicFontSizingWPF?.UpdateFontSizeKey(viewModel.Key, viewModel.Value, viewModel.SubType == SubConfigurationTypes.Small);
                // If no small entry matches a large one, processing stops after the value has been
                // recorded.
                viewModel = viewModel.SubType == SubConfigurationTypes.Large ? GetMatchingSmallViewModel(viewModel) : viewModel;
                if (viewModel != null)
                {
                    switch (viewModel.Type)
                    {
                        case ConfigurationTypes.H2:
                            _DynamicFontSizingWPF.UpdateH2(viewModel.Key, size);
                            break;

                        case ConfigurationTypes.Element:
                            _DynamicFontSizingWPF.UpdateElement(viewModel.Key, size);
                            break;

                        // These four types share one update path in the helper, unlike H2 and
                        // Element.
                        case ConfigurationTypes.H1:
                        case ConfigurationTypes.H3:
                        case ConfigurationTypes.Label:
                        case ConfigurationTypes.Body:
                            _DynamicFontSizingWPF.UpdateIndependentFont(viewModel.Key, size);
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Derives the small key by removing every case-sensitive occurrence of the subtype name
        /// from the large key, so for SubType Large the key "H1Large" becomes "H1". The small entry
        /// is then looked up ignoring case; null is returned when nothing matches.
        /// </summary>
        private DoubleResourceViewModel GetMatchingSmallViewModel(DoubleResourceViewModel viewModel)
        {
            DoubleResourceViewModel smallViewModel = null;
            if (viewModel != null && viewModel.IsValidKey() && SmallFontSizesViewModels != null)
            {
                string smallKey = viewModel.Key.Replace(viewModel.SubType.ToString(),string.Empty);
                smallViewModel = SmallFontSizesViewModels.FirstOrDefault(p => p != null && p.IsValidKey() && p.Key.Equals(smallKey, StringComparison.OrdinalIgnoreCase));
            }
            return smallViewModel;
        }

        /// <summary>
        /// Does nothing without an application, since the screen size comes from it.
        /// </summary>
        private void UpdateFontSizes()
        {
            if (_Application != null)
            {
                Tuple<double, double> size = _Application.GetScreenSize();
                UpdateFontSizes(size);
            }
        }
        private void UpdateFontSizes(Tuple<double, double> size, IList<DoubleResourceViewModel> viewModels)
        {
            if (viewModels != null)
            {
                foreach (DoubleResourceViewModel viewModel in viewModels)
                {
                    ValueChanged(viewModel, size);
                }
            }
        }
        /// <summary>
        /// Public entry point that is also the window-size handler. Small entries are processed
        /// first and large ones second; each large entry is redirected to its small partner, so a
        /// paired small key is updated a second time with the same size.
        /// </summary>
        public void UpdateFontSizes(Tuple<double, double> size)
        {
            UpdateFontSizes(size, SmallFontSizesViewModels);
            UpdateFontSizes(size, LargeFontSizesViewModels);
        }
        #endregion

        #region Design Time
        /// <summary>
        /// Key and default text pairs that Initialize registers through AddStrings; each text is
        /// paired with the same -1 value in its ObjectName.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Title = new Tuple<string, ObjectName>("Title", new ObjectName(-1, "Please use the sliders below to determine the font sizes to be used."));
            public static readonly Tuple<string, ObjectName> Reset = new Tuple<string, ObjectName>("Reset", new ObjectName(-1, "Reset"));
            public static readonly Tuple<string, ObjectName> ResetSmall = new Tuple<string, ObjectName>("ResetSmall", new ObjectName(-1, "Reset Small"));
            public static readonly Tuple<string, ObjectName> ResetLarge = new Tuple<string, ObjectName>("ResetLarge", new ObjectName(-1, "Reset Large"));
            public static readonly Tuple<string, ObjectName> ResetAll = new Tuple<string, ObjectName>("ResetAll", new ObjectName(-1, "Reset All"));
            public static readonly Tuple<string, ObjectName> SmallFonts = new Tuple<string, ObjectName>("SmallFonts", new ObjectName(-1, "Small Fonts"));
            public static readonly Tuple<string, ObjectName> LargeFonts = new Tuple<string, ObjectName>("LargeFonts", new ObjectName(-1, "Large Fonts"));
        }
        #endregion
    }
}
