/*
 * Drives a specification tab that lets the user pick a spec type and shows the matching left and
 * right specifications from each product's current calibration, leaving out test-mode entries.
 * Initialize registers strings, builds the type list from the "SpecType" preference and subscribes
 * to language changes. OnInstrumentsChanged reloads calibration specifications for each side,
 * rebuilds the type list and refilters. A change of selected type or of language runs
 * UpdateSpecifications, which also sets DedicatedBimodalSide when only one side has a product.
 * Dispose removes the language handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Fuse2.Instruments.ViewModels
{
    public class DetailsSpecificationViewModel : TabItemViewModel
    {
        /// <summary>
        /// String ids passed to AddStrings during Initialize.
        /// </summary>
        private class RuntimeStrings
        {
            public const string Specification = "3976";
            public const string Measurement = "3894";
            public const string Unit = "9564";
            public const string Value = "9118";
            public const string SpecificationStandard = "9566";
            public const string NoRightInstrument = "9531";
            public const string NoLeftInstrument = "9532";
            public const string BiModalInstrument = "11410";
        }

        /// <summary>
        /// Preference key whose values become the selectable spec types and whose current Value
        /// picks the initial selection.
        /// </summary>
        private const string SPEC_PREF = "SpecType";
        private const string SPEC_ANSI = "ANSI";
        private const string SPEC_IEC118_7 = "IEC118_7";
        private const string SPEC_IEC118_0 = "IEC118_0";
        private const string SPEC_JIS = "JIS";
        private const string SPEC_IEC_118_1983 = "IEC118_0_1983";
        /// <summary>
        /// The PREF_ and CEI_ spellings below are the cases ConvertSpecIDTypeString maps onto the
        /// spec type strings compared against each Specification.SpecType.
        /// </summary>
        private const string PREF_ANSI = "ANSI";
        private const string PREF_IEC_118_7 = "IEC 118-7";
        private const string PREF_IEC_118_0 = "IEC 118-0";
        private const string PREF_IEC118_7 = "IEC118_7";
        private const string PREF_IEC118_0 = "IEC118_0";
        private const string CEI_118_0 = "CEI 118-0";
        private const string CEI_118_7 = "CEI 118-7";
        private const string PREF_JIS = "JIS";
        private const string PREF_IEC_118_0_1983 = "IEC 118-0:1983";
        private const string PREF_IEC118_0colon1983 = "IEC118_0:1983";
        private const string PREF_IEC118_0_1983 = "IEC118_0_1983";

        private readonly Dictionary<string, string> SPEC_PREF_BOND = new Dictionary<string, string>
        {
            { SPEC_ANSI, SPEC_ANSI },
            { SPEC_IEC118_7, SPEC_IEC118_7 },
            { SPEC_IEC118_0, SPEC_IEC118_0 },
            { SPEC_JIS, SPEC_JIS },
            { SPEC_IEC_118_1983, SPEC_IEC_118_1983 }
        };

        /// <summary>
        /// Per side, the SpecificationFilePath recorded at the last load, so LoadSpecifications
        /// reloads only when this path changes or no specifications are present.
        /// </summary>
        private string _LeftSpecificationFilePath;
        private string _RightSpecificationFilePath;
        
        public KeyValuePair<string, ObjectName> SelectedSpecType
        {
            get { return _SelectedSpecType; }
            set
            {
                // Only a real change refilters the lists; when SetProperty reports no change the
                // value is still stored and PropertyChanged raised, so bound controls re-read it.
                if (SetProperty(ref _SelectedSpecType, value))
                {
                    UpdateSpecifications();
                }
                else
                {
                    _SelectedSpecType = value;
                    RaisePropertyChanged(nameof(SelectedSpecType));
                }
            }
        }
        public ObservableCollection<KeyValuePair<string, ObjectName>> SpecTypes
        {
            get { return _SpecTypes; }
            set { SetProperty(ref _SpecTypes, value); }
        }

        public ObservableCollection<Specification> LeftSpecifications
        {
            get { return _LeftSpecifications; }
            set { SetProperty(ref _LeftSpecifications, value); }
        }

        public ObservableCollection<Specification> RightSpecifications
        {
            get { return _RightSpecifications; }
            set { SetProperty(ref _RightSpecifications, value); }
        }

        /// <summary>
        /// True when either side's product has an AlgoPackage at or above Dooku1; a missing product
        /// makes the lifted comparison false, so no products means false.
        /// </summary>
        private bool _IsDooku1orDooku2Product => RegionContext?.LeftProduct?.Product?.AlgoPackage >= AlgoPackage.Dooku1 || RegionContext?.RightProduct?.Product?.AlgoPackage >= AlgoPackage.Dooku1;

        public EarSide DedicatedBimodalSide
        {
            get { return _DedicatedBimodalSide; }
            set { SetProperty(ref _DedicatedBimodalSide, value); }
        }

        private KeyValuePair<string, ObjectName> _SelectedSpecType;
        private ObservableCollection<KeyValuePair<string, ObjectName>> _SpecTypes;
        private ObservableCollection<Specification> _LeftSpecifications;
        private ObservableCollection<Specification> _RightSpecifications;
        private EarSide _DedicatedBimodalSide;

        public DetailsSpecificationViewModel(IConfigMan config, IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService)
            : base(config, "3976", stringServiceManager, cyvezoDialogService)
        {
        }

        public override void Initialize()
        {
            // Repeated calls do nothing once IsInitialized is set.
            if (!IsInitialized)
            {
                base.Initialize();
                AddStrings(typeof(RuntimeStrings));
                InitializeSpecifications();
                StringService.AfterLanguageChange += StringService_AfterLanguageChange;
                IsInitialized = true;
            }
        }


        protected override void OnInstrumentsChanged()
        {
            // Clearing the list makes InitializeSpecifications rebuild it, since it only fills a
            // null or empty list.
            SpecTypes?.Clear();

                // Loading runs first because the rebuild and the filtering below both read each
                // side's calibration specifications.
                LoadSpecifications(RegionContext?.LeftProduct);
                LoadSpecifications(RegionContext?.RightProduct);


            InitializeSpecifications();
            // Called directly because the SelectedSpecType setter refilters only when the value
            // actually changes.
            UpdateSpecifications();
        }

        private void StringService_AfterLanguageChange(object sender, EventArgs e)
        {
            UpdateSpecifications();
        }

        /// <summary>
        /// Does nothing when the preference is missing, leaving SpecTypes and SelectedSpecType as
        /// they were.
        /// </summary>
        private void InitializeSpecifications()
        {
            var specType = Config?.PreferenceServiceNew?.GetPreference(SPEC_PREF);
            if (specType != null)
            {
                if (SpecTypes is not {Count: > 0})
                {
                    SpecTypes = new ObservableCollection<KeyValuePair<string, ObjectName>>();

                    // For Dooku products, only preference values that at least one side has
                    // non-test specifications for are listed; otherwise every value except
                    // IEC118_0_1983 is listed.
                    if (_IsDooku1orDooku2Product)
                    {
                        foreach (var st in specType.Values)
                        {
                            if (!IsEmptySpecType(st.Id))
                            {
                                SpecTypes.Add(new KeyValuePair<string, ObjectName>(st.Id, GetString(st.Name)));
                            }
                        }
                    }
                    else
                    {
                        specType.Values?.Where(st => st.Id != SPEC_IEC_118_1983)?
                            .ToList()?.ForEach(specTypeI => SpecTypes.Add(new KeyValuePair<string, ObjectName>(specTypeI.Id, GetString(specTypeI.Name))));
                    }
                }

                // A KeyValuePair is a struct, so when no key matches the preference's Value this
                // yields a default pair with a null key.
                var st1 = SpecTypes?.FirstOrDefault(s => s.Key == specType.Value) ?? default;
                // Falls back to the first entry, e.g. a preferred "JIS" dropped by IsEmptySpecType
                // selects whatever type was added first; with an empty list the default pair is
                // selected.
                if ((SpecTypes != null && SpecTypes.Any() && !SpecTypes.Contains(st1)) || string.IsNullOrEmpty(st1.Key))
                {
                    st1 = SpecTypes.FirstOrDefault();
                }

                SelectedSpecType = st1;
            }
        }

        private void UpdateSpecifications()
        {
            // Normalizes the selected key, e.g. "IEC 118-0" becomes "IEC118_7" on a Dooku product
            // and "IEC118_0" otherwise.
            string selectedSpecTypeString = ConvertSpecIDTypeString(SelectedSpecType.Key);


            // Matching ignores case, and test-mode specifications are excluded.
            var left = RegionContext?.LeftProduct?.CurrentCalibration?.Specifications?
                .Where(x => x.SpecType.Equals(selectedSpecTypeString, StringComparison.OrdinalIgnoreCase) &&  !x.IsTestModeSpec)?
                .ToList();

            if (left != null && left.Any())
            {
                LeftSpecifications = new ObservableCollection<Specification>(left);

                // With no right product, a left product that is a dedicated bimodal product marks
                // the right side as the bimodal side; otherwise None.
                if (RegionContext.RightProduct.Product == null)
                {
                    DedicatedBimodalSide = RegionContext.LeftProduct.Product.IsBimodalDedicatedProduct() ? EarSide.Right : EarSide.None;
                }
            }
            else
            {
                // Null rather than an empty collection when nothing matches.
                LeftSpecifications = null;
            }

            var right = RegionContext?.RightProduct?.CurrentCalibration?.Specifications?
                .Where(x => x.SpecType.Equals(selectedSpecTypeString, StringComparison.OrdinalIgnoreCase) &&  !x.IsTestModeSpec)?
                .ToList();

            if (right != null && right.Any())
            {
                RightSpecifications = new ObservableCollection<Specification>(right);
                // Mirror of the left case: with no left product, the bimodal side is derived from
                // the right product and points to the left.
                if (RegionContext.LeftProduct.Product == null)
                {
                    DedicatedBimodalSide = RegionContext.RightProduct.Product.IsBimodalDedicatedProduct() ? EarSide.Left : EarSide.None;
                    return;
                }
            }
            else
            {
                RightSpecifications = null;
            }
        }

        /// <summary>
        /// Maps alternate spellings of a spec type to the string stored on specifications. "IEC
        /// 118-0:1983" gives "IEC118_0_1983" on a Dooku product and "IEC118_0" otherwise; any other
        /// value, including "ANSI", "JIS" or null, is returned unchanged, and a null key then
        /// matches no specification.
        /// </summary>
        private string ConvertSpecIDTypeString(string specTypeStringFormatA)
        {
            string specType = specTypeStringFormatA;

            switch (specTypeStringFormatA)
            {
                case PREF_IEC_118_0:
                case CEI_118_0:
                case PREF_IEC118_0:
                    specType = _IsDooku1orDooku2Product ? PREF_IEC118_7 : PREF_IEC118_0;
                    break;
                case PREF_IEC_118_7:
                case CEI_118_7:
                case PREF_IEC118_7:
                    specType = PREF_IEC118_7;
                    break;
                case PREF_IEC_118_0_1983:
                case PREF_IEC118_0_1983:
                case PREF_IEC118_0colon1983:
                    if (_IsDooku1orDooku2Product)
                    {
                        specType = PREF_IEC118_0_1983;
                    }
                    else {
                        specType = PREF_IEC118_0;
                    }

                    break;
                default:
                    break;
            }
            return specType;
        }

        /// <summary>
        /// A null view model is ignored.
        /// </summary>
        private void LoadSpecifications(ProductViewmodel viewModel)
        {
            if (viewModel != null)
            {
                // Reloads when the calibration has no specifications or its file path differs from
                // the one recorded for that side; any side other than Left is tracked in the
                // right-side field.
                if (viewModel.CurrentCalibration?.Specifications?.Any() != true || (viewModel.Side == EarSide.Left ? _LeftSpecificationFilePath != viewModel.CurrentCalibration?.SpecificationFilePath : _RightSpecificationFilePath != viewModel.CurrentCalibration?.SpecificationFilePath))
                {
                    Config?.LoadSpecifications(viewModel.Product);

                    // The path is read after the load call and recorded against the product's
                    // side.
                    bool leftSideOngoingSession = viewModel.Side == EarSide.Left;

                    if (leftSideOngoingSession)
                    {
                        _LeftSpecificationFilePath = viewModel.CurrentCalibration?.SpecificationFilePath;
                    }
                    else
                    {
                        _RightSpecificationFilePath = viewModel.CurrentCalibration?.SpecificationFilePath;
                    }
                }
               
               
            }
        }


        /// <summary>
        /// True only when neither side has a non-test specification whose SpecType equals the given
        /// id exactly; unlike UpdateSpecifications this comparison is case-sensitive, and missing
        /// products count as no match.
        /// </summary>
        private bool IsEmptySpecType(string specType)
        {
            var specTypeLeft = RegionContext?.LeftProduct?.CurrentCalibration?.Specifications?
                .Where(spec => !spec.IsTestModeSpec)?.FirstOrDefault(specTypeI => specTypeI.SpecType == specType);

            var specTypeRight = RegionContext?.RightProduct?.CurrentCalibration?.Specifications?
                .Where(spec => !spec.IsTestModeSpec)?.FirstOrDefault(specTypeI => specTypeI.SpecType == specType);

            return (specTypeLeft == null && specTypeRight == null);
        }

        public override void Dispose()
        {
            // Unsubscribes before base disposal so a later language change does not refilter a
            // disposed view model.
            StringService.AfterLanguageChange -= StringService_AfterLanguageChange;
            base.Dispose();
        }
    }
}
