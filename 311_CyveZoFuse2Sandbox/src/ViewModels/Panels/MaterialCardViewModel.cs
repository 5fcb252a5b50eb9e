/*
 * Holds the state of a sample material card: a selection toggle, shadow and visibility flags, a
 * title, and a column layout that depends on the mode. In Simple mode it keeps one MaterialColumn
 * for the Large size and drops the MaterialColumns collection. In Advanced mode it builds a
 * collection with one column for each MaterialSizes value, each computed from a breakpoint mapping
 * of 12. Initialize sets defaults, creates SelectedCommand and applies the current mode; after
 * that, UpdateMaterialCardMode, which the parent panel also calls, switches between the two
 * layouts.
 */
using Prism.Commands;
using CyveZo.Fuse2.Sandbox.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.XPlatform.Common;
using System;
using System.Windows.Input;

namespace CyveZo.Fuse2.Sandbox.ViewModels.Panels
{
    public class MaterialCardViewModel : BaseViewModel
    {
        /// <summary>
        /// Registered in Initialize through AddStrings; each entry pairs a key with an ObjectName.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> MaterialSize = new Tuple<string, ObjectName>("MaterialSize", new ObjectName(-1, "Material Size"));
            public static readonly Tuple<string, ObjectName> LeftOffset = new Tuple<string, ObjectName>("LeftOffset", new ObjectName(-1, "Left Offset"));
            public static readonly Tuple<string, ObjectName> RightOffset = new Tuple<string, ObjectName>("RightOffset", new ObjectName(-1, "Right Offset"));
            public static readonly Tuple<string, ObjectName> Columns = new Tuple<string, ObjectName>("Columns", new ObjectName(-1, "Columns"));
            public static readonly Tuple<string, ObjectName> Mode = new Tuple<string, ObjectName>("Mode", new ObjectName(-1, "Mode"));
            public static readonly Tuple<string, ObjectName> Simple = new Tuple<string, ObjectName>("Simple", new ObjectName(-1, "Simple"));
            public static readonly Tuple<string, ObjectName> Advanced = new Tuple<string, ObjectName>("Advanced", new ObjectName(-1, "Advanced"));
        }

        /// <summary>
        /// Set only by the constructor; the parameterless constructor passes false.
        /// </summary>
        private readonly bool _IsGridLinesRenderer;

        public bool IsGridLinesRenderer
        {
            get => _IsGridLinesRenderer;
        }

        /// <summary>
        /// Holds the enum's default value until UpdateMaterialCardMode assigns a mode.
        /// </summary>
        private MaterialCardModes _MaterialCardMode;
        public MaterialCardModes MaterialCardMode
        {
            get => _MaterialCardMode;
            private set => SetProperty(ref _MaterialCardMode, value);
        }
        /// <summary>
        /// Null until Initialize creates it.
        /// </summary>
        private ICommand _SelectedCommand;
        public ICommand SelectedCommand
        {
            get => _SelectedCommand;
            private set => SetProperty(ref _SelectedCommand, value);
        }
        /// <summary>
        /// Non-null only after AdvancedMode has built it; SimpleMode sets it back to null.
        /// </summary>
        private MaterialColumns _MaterialColumns;
        public MaterialColumns MaterialColumns
        {
            get => _MaterialColumns;
            set => SetProperty(ref _MaterialColumns, value);
        }

        /// <summary>
        /// Set by SimpleMode; AdvancedMode leaves it untouched, so the last simple column survives
        /// a switch to Advanced.
        /// </summary>
        private MaterialColumn _MaterialColumn;
        public MaterialColumn MaterialColumn
        {
            get => _MaterialColumn;
            set => SetProperty(ref _MaterialColumn, value);
        }

        private bool _ShowShadow;
        public bool ShowShadow
        {
            get => _ShowShadow;
            set => SetProperty(ref _ShowShadow, value);
        }

        private bool _IsVisible;
        public bool IsVisible
        {
            get => _IsVisible;
            set => SetProperty(ref _IsVisible, value);
        }

        /// <summary>
        /// Never assigned in this class; the owner sets it.
        /// </summary>
        private ICommand _SecondarySelectedCommand;
        public ICommand SecondarySelectedCommand
        {
            get => _SecondarySelectedCommand;
            set => SetProperty(ref _SecondarySelectedCommand, value);
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get => _IsSelected;
            set => SetProperty(ref _IsSelected, value);
        }

        private string _Title;
        public string Title
        {
            get => _Title;
            set => SetProperty(ref _Title, value);
        }

        public MaterialCardViewModel()
            : this(false)
        {
        }

        public MaterialCardViewModel(bool isGridLinesRenderer)
            : base(null, null)
        {
            _IsGridLinesRenderer = isGridLinesRenderer;
        }

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();
                AddStrings(typeof(DesignTimeStringIDs));

                // These defaults are applied on every Initialize that follows a Dispose, which
                // overwrites any earlier changes.
                ShowShadow = true;
                IsVisible = true;

                SelectedCommand = new DelegateCommand(Selected);

                // Applies the mode stored so far, so a layout exists as soon as initialization
                // ends.
                UpdateMaterialCardMode(MaterialCardMode);

                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            if (IsInitialized)
            {
                base.Dispose();

                IsInitialized = false;
            }
        }

        private void Selected()
        {
            // Each execution of the command flips the flag, so two clicks return it to its
            // previous state.
            IsSelected = !IsSelected;
        }

        private void SimpleMode()
        {
            // Takes the Large column from the advanced collection, so edits made in Advanced mode
            // carry over; when no collection exists, the existing MaterialColumn is kept.
            if (MaterialColumns != null)
            {
                MaterialColumn = MaterialColumns.FindMaterialColumnOrDefault(MaterialSizes.Large);
            }

            // A new column is created only when nothing supplied one: a Large column spanning 12
            // columns.
            MaterialColumn ??= new MaterialColumn(MaterialSizes.Large)
            {
                Columns = 12
            };

            // Because the collection is cleared, a later switch to Advanced rebuilds it from
            // scratch and drops the earlier per-size values.
            MaterialColumns = null;
        }

        private void AdvancedMode()
        {
            // The collection is built only when absent, so repeated Advanced calls keep its
            // existing entries and edits.
            if (MaterialColumns == null)
            {
                MaterialColumns = new MaterialColumns();

                // Adds one column for each enum member, ordered by underlying value; each span
                // comes from that size's breakpoint mapping of 12.
                foreach (var value in Enum.GetValues(typeof(MaterialSizes)))
                {
                    var materialBreakpoint = new MaterialBreakpoint((MaterialSizes)value);

                    MaterialColumns.Add(new MaterialColumn((MaterialSizes)value)
                    {
                        Columns = materialBreakpoint.MaterialColumnMap(12)
                    });
                }
            }
        }

        /// <summary>
        /// A null argument is ignored; any value other than Simple or Advanced only sets the
        /// property and leaves the layout unchanged.
        /// </summary>
        public void UpdateMaterialCardMode(MaterialCardModes? materialCardMode)
        {
            if (materialCardMode.HasValue)
            {
                MaterialCardMode = materialCardMode.Value;

                if (MaterialCardMode == MaterialCardModes.Simple)
                {
                    SimpleMode();
                }
                else if (MaterialCardMode == MaterialCardModes.Advanced)
                {
                    AdvancedMode();
                }
            }
        }
    }
}
