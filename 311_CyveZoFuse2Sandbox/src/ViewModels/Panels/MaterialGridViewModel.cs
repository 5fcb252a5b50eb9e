/*
 * Builds the option lists and current selections that a material grid demo panel binds to.
 * Initialize fills two sets of row length choices. Each set is wired to a shared DelegateCommand
 * that copies the chosen MaterialGridLength into RowContentGridLength or RowMarginGridLength.
 * Initialize then builds the gutter and margin size lists by reading public static fields of
 * MaterialGutterSizes and MaterialMarginSizes through reflection. Each size becomes a pair
 * labelled by GetValueName, and an Off entry with a null value is put first so the null selection
 * is the starting one. Dispose keeps the lists but resets the flag, so a later Initialize rebuilds
 * all of them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Prism.Commands;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Sandbox.ViewModels.Panels
{
    public class MaterialGridViewModel : BaseViewModel
    {
        #region Variables

        private ObservableCollection<BinableKeyValuePairViewModel<ObjectName, int?>> _GutterTypes;
        private ObservableCollection<BinableKeyValuePairViewModel<ObjectName, int?>> _MarginTypes;
        private ObservableCollection<MaterialGridLengthsViewModel> _RowContentViewModels;
        private ObservableCollection<MaterialGridLengthsViewModel> _RowMarginViewModels;
        /// <summary>
        /// Set only by RowContent from the chosen option; null if that option or its length is
        /// null.
        /// </summary>
        private MaterialGridLength _RowContentGridLength;
        /// <summary>
        /// Set only by RowMargin; the Off option carries a null length, so choosing it sets this to
        /// null.
        /// </summary>
        private MaterialGridLength _RowMarginGridLength;
        /// <summary>
        /// Null means the Off entry; otherwise it holds an int read from a MaterialGutterSizes
        /// field, and MarginType works the same way with MaterialMarginSizes.
        /// </summary>
        private int? _GutterType;
        private int? _MarginType;
        private bool _ShowGridLines;
        private bool _ShowMaterialGridLines;
        private MaterialMarginSides _MaterialMarginSide;

        #endregion

        #region Properties

        public ObservableCollection<BinableKeyValuePairViewModel<ObjectName, int?>> GutterTypes
        {
            get { return _GutterTypes; }
            private set { SetProperty(ref _GutterTypes, value); }
        }

        public ObservableCollection<BinableKeyValuePairViewModel<ObjectName, int?>> MarginTypes
        {
            get { return _MarginTypes; }
            private set { SetProperty(ref _MarginTypes, value); }
        }

        public ObservableCollection<MaterialGridLengthsViewModel> RowContentViewModels
        {
            get { return _RowContentViewModels; }
            private set { SetProperty(ref _RowContentViewModels, value); }
        }

        public ObservableCollection<MaterialGridLengthsViewModel> RowMarginViewModels
        {
            get { return _RowMarginViewModels; }
            private set { SetProperty(ref _RowMarginViewModels, value); }
        }

        public MaterialGridLength RowContentGridLength
        {
            get { return _RowContentGridLength; }
            private set { SetProperty(ref _RowContentGridLength, value); }
        }

        public MaterialGridLength RowMarginGridLength
        {
            get { return _RowMarginGridLength; }
            private set { SetProperty(ref _RowMarginGridLength, value); }
        }

        public int? GutterType
        {
            get { return _GutterType; }
            set { SetProperty(ref _GutterType, value); }
        }

        public int? MarginType
        {
            get { return _MarginType; }
            set { SetProperty(ref _MarginType, value); }
        }

        public bool ShowGridLines
        {
            get { return _ShowGridLines; }
            set { SetProperty(ref _ShowGridLines, value); }
        }

        public bool ShowMaterialGridLines
        {
            get { return _ShowMaterialGridLines; }
            set { SetProperty(ref _ShowMaterialGridLines, value); }
        }

        public MaterialMarginSides MaterialMarginSide
        {
            get { return _MaterialMarginSide; }
            set { SetProperty(ref _MaterialMarginSide, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Nothing is built here; every list stays null until Initialize runs.
        /// </summary>
        public MaterialGridViewModel() : base(null, null)
        {

        }

        #endregion

        #region Initialize & Dispose

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(DesignTimeStringIDs));

                // None of these four builders reads what another builds, so their order does not
                // matter; each one replaces its collection outright.
                InitializeRowContentViewModels();
                InitializeRowMarginViewModels();

                InitializeGutter();
                InitializeMargin();

                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            // Guarded so a second Dispose does not call base.Dispose again; the lists are kept,
            // and the reset flag lets Initialize rebuild them.
            if (IsInitialized)
            {
                base.Dispose();

                IsInitialized = false;
            }
        }

        #endregion

        private void RowContent(MaterialGridLengthsViewModel viewModel)
        {
            // The null-conditional makes a null command parameter clear the length instead of
            // throwing.
            RowContentGridLength = viewModel?.MaterialGridLength;
        }

        private void RowMargin(MaterialGridLengthsViewModel viewModel)
        {
            RowMarginGridLength = viewModel?.MaterialGridLength;
        }

        private void InitializeRowContentViewModels()
        {
            // One command instance serves both options; its parameter type means RowContent
            // receives an option view model and copies that option's length.
            var checkedCommand = new DelegateCommand<MaterialGridLengthsViewModel>(RowContent);

            // Star starts out checked, and checking it runs the command, so RowContentGridLength
            // starts as Star.
            RowContentViewModels = new ObservableCollection<MaterialGridLengthsViewModel>
            {
                new MaterialGridLengthsViewModel(DesignTimeStringIDs.Auto.Item2, MaterialGridLength.AutoMaterialGridLength)
                {
                    CheckedCommand = checkedCommand,
                },
                new MaterialGridLengthsViewModel(DesignTimeStringIDs.Star.Item2, MaterialGridLength.StarMaterialGridLength)
                {
                    CheckedCommand = checkedCommand,
                    IsChecked = true,
                }
            };
        }

        private void InitializeRowMarginViewModels()
        {
            // Kept separate from the row content command so margin choices write only
            // RowMarginGridLength.
            var checkedCommand = new DelegateCommand<MaterialGridLengthsViewModel>(RowMargin);

            // Only the Pixel option gets a GridLengths list, built from the numeric public static
            // fields of MaterialGridLengthSizes; Off and Star have none.
            RowMarginViewModels = new ObservableCollection<MaterialGridLengthsViewModel>
            {
                new MaterialGridLengthsViewModel(DesignTimeStringIDs.Off.Item2, null)
                {
                    // Object initializers assign in written order, so CheckedCommand is already
                    // set when IsChecked becomes true on the next line; Off starts checked and its
                    // null length leaves RowMarginGridLength null.
                    CheckedCommand = checkedCommand,
                    IsChecked = true,
                },
                new MaterialGridLengthsViewModel(DesignTimeStringIDs.Star.Item2, MaterialGridLength.StarMaterialGridLength)
                {
                    CheckedCommand = checkedCommand
                },
                new MaterialGridLengthsViewModel(DesignTimeStringIDs.Pixel.Item2, MaterialGridLength.PixelMaterialGridLength)
                {
                    CheckedCommand = checkedCommand,
                    GridLengths = new ObservableCollection<BinableKeyValuePairViewModel<ObjectName, double?>>(StaticFieldsToBinableKeyValuePairViewModelsDouble(typeof(MaterialGridLengthSizes))),
                }
            };
        }

        private void InitializeGutter()
        {
            // Numeric public static fields of MaterialGutterSizes become labelled pairs; for
            // example, a field holding 16 becomes the label "Small 16px" with value 16.
            GutterTypes = new ObservableCollection<BinableKeyValuePairViewModel<ObjectName, int?>>(StaticFieldsToBinableKeyValuePairViewModelsInt(typeof(MaterialGutterSizes)));

            // The list is never null here, so Off always lands at index 0.
            InsertOffValueToBinableKeyValuePairViewModels(GutterTypes);

            // After the insert the list has at least one item, so GutterType always starts as
            // null, which selects Off.
            if (GutterTypes != null && GutterTypes.Count > 0)
            {
                GutterType = GutterTypes[0].Value;
            }
        }

        private void InitializeMargin()
        {
            // Same steps as InitializeGutter but using MaterialMarginSizes, so MarginType also
            // starts at the Off entry's null value.
            MarginTypes = new ObservableCollection<BinableKeyValuePairViewModel<ObjectName, int?>>(StaticFieldsToBinableKeyValuePairViewModelsInt(typeof(MaterialMarginSizes)));

            InsertOffValueToBinableKeyValuePairViewModels(MarginTypes);

            if (MarginTypes != null && MarginTypes.Count > 0)
            {
                MarginType = MarginTypes[0].Value;
            }
        }

        /// <summary>
        /// Either branch leaves Off at index 0, and a null list is left alone. There is no
        /// duplicate check, so calling this twice on one list would add a second Off entry.
        /// </summary>
        private void InsertOffValueToBinableKeyValuePairViewModels(ObservableCollection<BinableKeyValuePairViewModel<ObjectName, int?>> values)
        {
            var offValue = new BinableKeyValuePairViewModel<ObjectName, int?>(DesignTimeStringIDs.Off.Item2, null);

            if (values != null)
            {
                if (values.Count == 0)
                {
                    values.Add(offValue);
                }
                else
                {
                    values.Insert(0, offValue);
                }
            }
        }

        /// <summary>
        /// Reads every public static field of the type, constants included, because constants are
        /// static fields and GetValue(null) returns their value. A field whose value is not
        /// IConvertible, such as a null, is skipped. The list order follows GetFields, which .NET
        /// does not promise to be declaration order.
        /// </summary>
        private List<BinableKeyValuePairViewModel<ObjectName, int?>> StaticFieldsToBinableKeyValuePairViewModelsInt(Type type)
        {
            var result = new List<BinableKeyValuePairViewModel<ObjectName, int?>>();

            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);

            if (fields != null)
            {
                foreach(var field in fields)
                {
                    if (field != null)
                    {
                        if (field.GetValue(null) is IConvertible value)
                        {
                            // For floating values ToInt32 rounds to the nearest even integer
                            // instead of truncating, so 2.5 gives 2 and 3.5 gives 4. A value
                            // outside the Int32 range throws OverflowException, and a non-numeric
                            // string field throws FormatException.
                            var intValue = value.ToInt32(null);

                            // The int converts implicitly to the double overload of GetValueName,
                            // so these labels use the same size names as the double list.
                            result.Add(new BinableKeyValuePairViewModel<ObjectName, int?>(GetValueName(intValue), intValue));
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Same field walk as the int version, but the values stay doubles; this list feeds the
        /// Pixel option's GridLengths.
        /// </summary>
        private List<BinableKeyValuePairViewModel<ObjectName, double?>> StaticFieldsToBinableKeyValuePairViewModelsDouble(Type type)
        {
            var result = new List<BinableKeyValuePairViewModel<ObjectName, double?>>();

            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);

            if (fields != null)
            {
                foreach (var field in fields)
                {
                    if (field != null)
                    {
                        if (field.GetValue(null) is IConvertible value)
                        {
                            // A non-numeric string field throws FormatException here, just as it
                            // does in the int version.
                            var doubleValue = value.ToDouble(null);

                            result.Add(new BinableKeyValuePairViewModel<ObjectName, double?>(GetValueName(doubleValue), doubleValue));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Labels a size as its size name, a space, the number and the px text; for example, 24
        /// becomes "Medium 24px", and 12, which has no named case, becomes "Off 12px".
        /// </summary>
        private ObjectName GetValueName(double value)
        {
            ObjectName name = null;

            // The cast drops any fraction, so 24.9 matches case 24 and is labelled "Medium
            // 24.9px", because the label prints the original value.
            switch ((int)value)
            {
                case 2:
                    name = DesignTimeStringIDs.XXXSmall.Item2;
                    break;
                case 4:
                    name = DesignTimeStringIDs.XXSmall.Item2;
                    break;
                case 8:
                    name = DesignTimeStringIDs.XSmall.Item2;
                    break;
                case 16:
                    name = DesignTimeStringIDs.Small.Item2;
                    break;
                case 24:
                    name = DesignTimeStringIDs.Medium.Item2;
                    break;
                case 32:
                    name = DesignTimeStringIDs.Large.Item2;
                    break;
                case 40:
                    name = DesignTimeStringIDs.XLarge.Item2;
                    break;
                case 48:
                    name = DesignTimeStringIDs.XXLarge.Item2;
                    break;
                // Any value outside the eight named sizes, including 0 and negatives, falls back
                // to the Off name.
                default:
                    name = DesignTimeStringIDs.Off.Item2;
                    break;
            }

            // The value is formatted with the current culture, so a fractional size may print with
            // a comma, as in "2,5px".
            return new ObjectName(-1, $"{name?.StringValue} {value}{DesignTimeStringIDs.PX.Item2.StringValue}");
        }

        /// <summary>
        /// Pairs each key with its display text and is passed to AddStrings during Initialize; Off,
        /// Auto, Star, Pixel, the eight size names and PX supply the labels built in this class.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> MaterialBreakpoint = new Tuple<string, ObjectName>("MaterialBreakpoint", new ObjectName(-1, "Material Breakpoint"));
            public static readonly Tuple<string, ObjectName> MaterialSize = new Tuple<string, ObjectName>("MaterialSize", new ObjectName(-1, "Material Size"));
            public static readonly Tuple<string, ObjectName> TotalColumns = new Tuple<string, ObjectName>("TotalColumns", new ObjectName(-1, "Total Columns"));
            public static readonly Tuple<string, ObjectName> GutterSize = new Tuple<string, ObjectName>("GutterSize", new ObjectName(-1, "Gutter Size"));
            public static readonly Tuple<string, ObjectName> MarginSize = new Tuple<string, ObjectName>("MarginSize", new ObjectName(-1, "Margin Size"));
            public static readonly Tuple<string, ObjectName> ShowGridLines = new Tuple<string, ObjectName>("ShowGridLines", new ObjectName(-1, "Show GridLines"));
            public static readonly Tuple<string, ObjectName> ShowMaterialGridLines = new Tuple<string, ObjectName>("ShowMaterialGridLines", new ObjectName(-1, "Show Material GridLines"));
            public static readonly Tuple<string, ObjectName> GutterType = new Tuple<string, ObjectName>("GutterType", new ObjectName(-1, "Gutter Type"));
            public static readonly Tuple<string, ObjectName> MarginType = new Tuple<string, ObjectName>("MarginType", new ObjectName(-1, "Margin Type"));
            public static readonly Tuple<string, ObjectName> MaterialMarginSide = new Tuple<string, ObjectName>("MaterialMarginSide", new ObjectName(-1, "Margin Side"));
            public static readonly Tuple<string, ObjectName> RowContentGridLength = new Tuple<string, ObjectName>("RowContentGridLength", new ObjectName(-1, "Row Content GridLength"));
            public static readonly Tuple<string, ObjectName> RowMarginGridLength = new Tuple<string, ObjectName>("RowMarginGridLength", new ObjectName(-1, "Row Margin GridLength"));
            public static readonly Tuple<string, ObjectName> GridLengthValue = new Tuple<string, ObjectName>("GridLengthValue", new ObjectName(-1, "GridLength Value"));
            public static readonly Tuple<string, ObjectName> GridUnitType = new Tuple<string, ObjectName>("GridUnitType", new ObjectName(-1, "GridUnit Type"));

            public static readonly Tuple<string, ObjectName> Off = new Tuple<string, ObjectName>("Off", new ObjectName(-1, "Off"));
            public static readonly Tuple<string, ObjectName> Auto = new Tuple<string, ObjectName>("Auto", new ObjectName(-1, "Auto"));
            public static readonly Tuple<string, ObjectName> Star = new Tuple<string, ObjectName>("Star", new ObjectName(-1, "Star"));
            public static readonly Tuple<string, ObjectName> Pixel = new Tuple<string, ObjectName>("Pixel", new ObjectName(-1, "Pixel"));

            public static readonly Tuple<string, ObjectName> XXXSmall = new Tuple<string, ObjectName>("XXXSmall", new ObjectName(-1, "XXXSmall"));
            public static readonly Tuple<string, ObjectName> XXSmall = new Tuple<string, ObjectName>("XXSmall", new ObjectName(-1, "XXSmall"));
            public static readonly Tuple<string, ObjectName> XSmall = new Tuple<string, ObjectName>("XSmall", new ObjectName(-1, "XSmall"));
            public static readonly Tuple<string, ObjectName> Small = new Tuple<string, ObjectName>("Small", new ObjectName(-1, "Small"));
            public static readonly Tuple<string, ObjectName> Medium = new Tuple<string, ObjectName>("Medium", new ObjectName(-1, "Medium"));
            public static readonly Tuple<string, ObjectName> Large = new Tuple<string, ObjectName>("Large", new ObjectName(-1, "Large"));
            public static readonly Tuple<string, ObjectName> XLarge = new Tuple<string, ObjectName>("XLarge", new ObjectName(-1, "XLarge"));
            public static readonly Tuple<string, ObjectName> XXLarge = new Tuple<string, ObjectName>("XXLarge", new ObjectName(-1, "XXLarge"));
            public static readonly Tuple<string, ObjectName> PX = new Tuple<string, ObjectName>("PX", new ObjectName(-1, "px"));
            public static readonly Tuple<string, ObjectName> Colon = new Tuple<string, ObjectName>("Colon", new ObjectName(-1, ":"));
        }
    }
}
