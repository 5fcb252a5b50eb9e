/*
 * Edits theme corner radii from one slider value. Initialize builds a StringResourceViewModel for
 * each configured corner-radius key whose live application resource parses to 1 or 4 comma parts.
 * It then seeds CornerRadius from the entry with SubType None and calls ValueChanged. ValueChanged
 * turns the one value into a per-side four-corner pattern for each entry. It writes that pattern
 * into the view model, both static brand tables and the application resource. Save writes the
 * static BrandCyveZoCornerRadii table out as C# source. Load reads that file back, fills both
 * tables and rebuilds the view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using CyveZo.Fuse2.Theming.Common;
using CyveZo.Fuse2.Theming.Extensions;
using CyveZo.Fuse2.Theming.MoveToDLL;
using CyveZo.Fuse2.Theming.Serializable.Configuration;
using CyveZo.Fuse2.Theming.Serializable.Resource;
using CyveZo.Fuse2.Theming.ViewModels.Support;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Theme.WPF.BrandThemes;
using CyveZo.Fuse3.Theme.WPF.Extensions;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Theming.ViewModels.Styles
{
    public class CornerRadiusViewModel : RegionContextBaseViewModel
    {
        #region Private Fields

        private readonly IApplication _Application;
        private readonly ThemingConfiguration _ThemingConfiguration;

        /// <summary>
        /// Rebuilt as a new collection on every CreateViewModelsFromConfiguration, so bindings see
        /// the property change rather than item changes.
        /// </summary>
        private ObservableCollection<StringResourceViewModel> _CornerRadiiViewModels;
        private double _CornerRadius;
        private double _MinimumCornerRadius;
        private double _MaximumCornerRadius;

        #endregion Private Fields

        #region Public Properties

        public ObservableCollection<StringResourceViewModel> CornerRadiiViewModels
        {
            get { return _CornerRadiiViewModels; }
            private set { SetProperty(ref _CornerRadiiViewModels, value); }
        }

        /// <summary>
        /// Setting this does not push anything to the resources. The push happens only when
        /// ValueChangedCommand runs or SetCornerRadius calls ValueChanged.
        /// </summary>
        public double CornerRadius
        {
            get { return _CornerRadius; }
            set { SetProperty(ref _CornerRadius, value); }
        }

        public double MinimumCornerRadius
        {
            get { return _MinimumCornerRadius; }
            private set { SetProperty(ref _MinimumCornerRadius, value); }
        }

        public double MaximumCornerRadius
        {
            get { return _MaximumCornerRadius; }
            private set { SetProperty(ref _MaximumCornerRadius, value); }
        }

        public ICommand ValueChangedCommand
        {
            get;
            private set;
        }

        #endregion Public Properties

        #region Constructor

        public CornerRadiusViewModel()
            : this(null, null)
        {
        }

        /// <summary>
        /// Both arguments may be null. With no configuration no view models are built, and with no
        /// application CreateResourceViewModels returns an empty list.
        /// </summary>
        public CornerRadiusViewModel(IApplication application, ThemingConfiguration themingConfiguration)
        {
            _Application = application;
            _ThemingConfiguration = themingConfiguration;

            ValueChangedCommand = new DelegateCommand(ValueChanged);                        
        }

        #endregion Constructor

        #region Public Methods

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(DesignTimeStringIDs));

                // The range is set before the view models are built. The value read from resources
                // in SetCornerRadius is not clamped to 0–10 here.
                MaximumCornerRadius = 10;
                MinimumCornerRadius = 0;

                CreateViewModelsFromConfiguration();

                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            if (IsInitialized)
            {
                base.Dispose();

                // Clearing IsInitialized after the list is disposed lets a later Initialize
                // rebuild everything.
                DisposeList(CornerRadiiViewModels);

                IsInitialized = false;
            }
        }

        /// <summary>
        /// The base save runs to completion before the corner-radius source file is written into
        /// the same folder.
        /// </summary>
        public override async Task Save(string path)
        {
            await base.Save(path);

            await SaveCornerRadii(path);
        }

        public override async Task Load(string path)
        {
            await base.Load(path);

            // Runs after the base load finishes. Reading the file rebuilds CornerRadiiViewModels
            // and re-applies the slider value to the application.
            LoadCornerRadii(path);
        }

        public override void UserMode(UserModes? userMode)
        {
            base.UserMode(userMode);

            // A null mode still reaches the base, but item visibility is left as it was.
            if (userMode != null)
            {
                SetVisibilityOnList(userMode.Value, CornerRadiiViewModels);
            }
        }

        #endregion Public Methods

        #region Private Methods

        private void ValueChanged()
        {
            if (CornerRadiiViewModels != null)
            {
                // Each valid entry's Value is overwritten from the single CornerRadius. Per-entry
                // values read from resources do not survive this loop.
                foreach (StringResourceViewModel viewModel in CornerRadiiViewModels)
                {
                    if (viewModel != null && viewModel.IsValidKey())
                    {
                        string cornerRadiusValue = string.Empty;

                        // Arguments follow the TopLeft, TopRight, BottomRight, BottomLeft order
                        // used elsewhere in this class. With CornerRadius 4, Left gives 4,0,0,4
                        // (left corners rounded) and Bottom gives 0,0,4,4. A sub-type not listed
                        // leaves cornerRadiusValue as an empty string.
                        switch (viewModel.SubType)
                        {
                            case SubConfigurationTypes.Left:
                                cornerRadiusValue = string.Format(WPFConstants.ThicknessFormat, CornerRadius, 0, 0, CornerRadius);
                                break;

                            case SubConfigurationTypes.Top:
                                cornerRadiusValue = string.Format(WPFConstants.ThicknessFormat, CornerRadius, CornerRadius, 0, 0);
                                break;

                            case SubConfigurationTypes.Right:
                                cornerRadiusValue = string.Format(WPFConstants.ThicknessFormat, 0, CornerRadius, CornerRadius, 0);
                                break;

                            case SubConfigurationTypes.Bottom:
                                cornerRadiusValue = string.Format(WPFConstants.ThicknessFormat, 0, 0, CornerRadius, CornerRadius);
                                break;

                            case SubConfigurationTypes.None:
                                cornerRadiusValue = string.Format(WPFConstants.ThicknessFormat, CornerRadius, CornerRadius, CornerRadius, CornerRadius);
                                break;
                        }

                        viewModel.Value = cornerRadiusValue;

                        CyveZoCornerRadius cyveZoCornerRadius = new CyveZoCornerRadius(cornerRadiusValue);
                        // Every "CornerRadius" in the key becomes "CyveZoCornerRadius", so
                        // "ButtonCornerRadius" updates "ButtonCyveZoCornerRadius".
                        // LoadCornerRadii maps the other way, so keys must survive both
                        // replacements.
                        BrandCyveZoCornerRadii.UpdateBrandCyveZoCornerRadiusByName(viewModel.Key.Replace("CornerRadius", "CyveZoCornerRadius"), cyveZoCornerRadius);

                        // The WPF struct is derived from the same parsed value, so the two static
                        // tables stay in step under the two forms of the key.
                        System.Windows.CornerRadius cornerRadius = cyveZoCornerRadius.ConvertToCornerRadius();
                        BrandCornerRadii.UpdateBrandCornerRadiusByName(viewModel.Key, cornerRadius);

                        // The application resource is updated with the formatted string when an
                        // application is present. Without one, only the static tables change.
                        _Application?.SetResourceCornerRadius(viewModel.Key, cornerRadiusValue);                        
                    }
                }
            }
        }

        /// <summary>
        /// Writes the current static BrandCyveZoCornerRadii fields, not the view models, so
        /// values reach the file only after ValueChanged has pushed them. Braces in the template
        /// are doubled for string.Format.
        /// </summary>
        private async Task SaveCornerRadii(string path)
        {
            // A blank path skips the write, and the method still completes.
            if (!string.IsNullOrWhiteSpace(path))
            {
                // The template's {0}–{5} slots are filled per field of the static type. Its braces
                // are single because this string is not passed through string.Format again.
                string updatedCSharpType = typeof(BrandCyveZoCornerRadii).UpdateTypeToCSharpString("      /// <summary> </summary>\r\n        public static readonly {0} {1} = new {0}(\"{2}, {3}, {4}, {5}\");").Trim();
                // The generated text is one static class whose field lines are inserted at {0}.
                // Doubled braces become single braces in the output.
                string updatedCSharp = string.Format("#region Using Directives\r\nusing CyveZo.Fuse3.Theme;\r\n#endregion\r\n\r\nnamespace CyveZo.Fuse3.JALLERIX.Theme\r\n{{\r\n    /// <summary> </summary>\r\n    public static class BrandCyveZoCornerRadii\r\n    {{\r\n        #region Fields\r\n        {0}\r\n        #endregion\r\n    }}\r\n}}", updatedCSharpType);

                // The generated file replaces any earlier file of that name in the folder.
                await File.WriteAllTextAsync(Path.Combine(path, "BrandCyveZoCornerRadii.cs"), updatedCSharp);
            }
        }

        private void LoadCornerRadii(string path)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                // Identifiers come back with the CyveZoCornerRadius spelling that SaveCornerRadii
                // wrote, so they key the first table directly.
                List<KeyValuePair<string, string>> keyValuePairs = SyntaxTreeExtension.LoadCodeAndGetIdentifierAndValue(Path.Combine(path, "BrandCyveZoCornerRadii.cs"));

                foreach (KeyValuePair<string, string> keyValuePair in keyValuePairs)
                {
                    CyveZoCornerRadius cyveZoCornerRadius = new CyveZoCornerRadius(keyValuePair.Value);
                    BrandCyveZoCornerRadii.UpdateBrandCyveZoCornerRadiusByName(keyValuePair.Key, cyveZoCornerRadius);

                    System.Windows.CornerRadius cornerRadius = cyveZoCornerRadius.ConvertToCornerRadius();
                    // Converts "ButtonCyveZoCornerRadius" back to "ButtonCornerRadius" for the WPF
                    // table, the inverse of the replacement in ValueChanged.
                    BrandCornerRadii.UpdateBrandCornerRadiusByName(keyValuePair.Key.Replace("CyveZoCornerRadius", "CornerRadius"), cornerRadius);
                }

                // Runs after all entries are updated, before the view models are rebuilt from the
                // application resources.
                BrandCornerRadii.Initialize();

                // The rebuild ends in SetCornerRadius, which calls ValueChanged. The loaded
                // None-entry value then spreads to every entry and to the application.
                CreateViewModelsFromConfiguration();
            }
        }

        private void CreateViewModelsFromConfiguration()
        {
            if (_ThemingConfiguration != null && _ThemingConfiguration.System != null)
            {                
                // Only keys listed under System.CornerRadii are considered. Entries that resolve
                // to no resource or to a malformed value are dropped.
                CornerRadiiViewModels = new ObservableCollection<StringResourceViewModel>(CreateResourceViewModels(_ThemingConfiguration.System.CornerRadii));

                SetCornerRadius();
            }
        }

        private List<StringResourceViewModel> CreateResourceViewModels(IList<ResourceConfiguration> resources)
        {
            List<StringResourceViewModel> out_viewModels = new List<StringResourceViewModel>();

            if (resources != null && _Application != null)
            {
                foreach (ResourceConfiguration resource in resources)
                {
                    if (resource != null && resource.IsValidKey())
                    {
                        // The stored Value is the resource's ToString, so the parts come from
                        // whatever text that type produces.
                        object resourceValue = _Application.TryFindResource(resource.Key);

                        if (resourceValue != null)
                        {
                            string resourceValueString = resourceValue.ToString();

                            // For example, "4" (1 part) and "4,4,0,0" (4 parts) are kept, while
                            // "4,4" (2 parts) is dropped.
                            if (IsValidCornerRadius(GetCornerRadius(resourceValueString)))
                            {
                                StringResourceViewModel viewModel = new StringResourceViewModel(resource.ConfigurationType, resource.SubConfigurationType, resource.UserMode)
                                {
                                    Key = resource.Key,
                                    Value = resourceValueString
                                };

                                out_viewModels.Add(viewModel);
                            }
                        }
                    }
                }
            }

            return out_viewModels;
        }

        private CornerRadiusResourceDictionary CreateResourceDictionary(IList<StringResourceViewModel> list)
        {
            CornerRadiusResourceDictionary out_resource = null;

            if (list != null && list.Count > 0)
            {
                out_resource = new CornerRadiusResourceDictionary
                {
                    CornerRadii = new List<CornerRadiusResource>()
                };

                foreach (StringResourceViewModel viewModel in list)
                {
                    if (viewModel != null && viewModel.IsValid())
                    {
                        string[] cornerRadius = GetCornerRadius(viewModel.Value);

                        if (IsValidCornerRadius(cornerRadius))
                        {
                            CornerRadiusResource resource = new CornerRadiusResource
                            {
                                Key = viewModel.Key
                            };

                            double[] cornerRadii = new double[4];

                            for (int i = 0; i < cornerRadius.Length; i++)
                            {
                                if (double.TryParse(cornerRadius[i], out double value))
                                {
                                    cornerRadii[i] = value;
                                }
                            }

                            resource.TopLeft = cornerRadii[0];
                            resource.TopRight = cornerRadii[1];
                            resource.BottomRight = cornerRadii[2];
                            resource.BottomLeft = cornerRadii[3];

                            out_resource.CornerRadii.Add(resource);
                        }
                    }
                }
            }

            return out_resource;
        }

        private void SetCornerRadius()
        {
            if (CornerRadiiViewModels != null)
            {
                //default to no restriction
                StringResourceViewModel defaultViewModel = CornerRadiiViewModels.FirstOrDefault(p => p.SubType == SubConfigurationTypes.None);

                if (defaultViewModel != null)
                {
                    string[] cornerRadius = GetCornerRadius(defaultViewModel.Value);

                    // Only the first component is used. For "6,0,0,6", CornerRadius becomes 6 and
                    // ValueChanged then rewrites every entry from 6.
                    if (IsValidCornerRadius(cornerRadius) && double.TryParse(cornerRadius[0], out double value))
                    {
                        CornerRadius = value;

                        ValueChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Null or whitespace input gives null, which IsValidCornerRadius rejects. Parts are not
        /// trimmed.
        /// </summary>
        private string[] GetCornerRadius(string cornerRadius)
        {
            string[] out_cornerRadius = null;

            if (!string.IsNullOrWhiteSpace(cornerRadius))
            {
                out_cornerRadius = cornerRadius.Split(',');
            }

            return out_cornerRadius;
        }

        private bool IsValidCornerRadius(string[] cornerRadius)
        {
            // One part is a uniform radius and four parts are per-corner. Every other count is
            // invalid.
            return cornerRadius != null && (cornerRadius.Length == 1 || cornerRadius.Length == 4);
        }

        #endregion Private Methods

        #region DesignTimeStringIDs Class

        /// <summary>
        /// Registered through AddStrings in Initialize. Title holds the slider instruction text.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Title = new Tuple<string, ObjectName>("Title", new ObjectName(-1, "Please select a corner radius by using the slider below."));
        }

        #endregion
    }
}
