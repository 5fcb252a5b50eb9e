using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse3.Material.WPF
{
    /// <summary>
    /// Singleton to maintain material dynamic resources based on the breakpoints.
    /// </summary>
    public sealed class MaterialDynamicResources
    {
        /// <summary>
        /// Constant - material dynamic double.
        /// </summary>
        private const string MATERIAL_DYNAMIC_DOUBLE = "MaterialDynamicDouble";
        /// <summary>
        /// Constant - material dynamic negative double.
        /// </summary>
        private const string MATERIAL_DYNAMIC_NEGATIVEDOUBLE = "MaterialDynamicNegativeDouble";
        /// <summary>
        /// Constant - material dynamic grid length.
        /// </summary>
        private const string MATERIAL_DYNAMIC_GRIDLENGTH = "MaterialDynamicGridLength";
        /// <summary>
        /// Constant - material dynamic left thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_LEFT_THICKNESS = "MaterialDynamicLeftThickness";
        /// <summary>
        /// Constant - material dynamic top thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_TOP_THICKNESS = "MaterialDynamicTopThickness";
        /// <summary>
        /// Constant - material dynamic right thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_RIGHT_THICKNESS = "MaterialDynamicRightThickness";
        /// <summary>
        /// Constant - material dynamic bottom thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_BOTTOM_THICKNESS = "MaterialDynamicBottomThickness";
        /// <summary>
        /// Constant - material dynamic horizontal thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_HORIZONTAL_THICKNESS = "MaterialDynamicHorizontalThickness";
        /// <summary>
        /// Constant - material dynamic vertical thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_VERTICAL_THICKNESS = "MaterialDynamicVerticalThickness";
        /// <summary>
        /// Constant - material dynamic all but left thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_ALL_BUT_LEFT_THICKNESS = "MaterialDynamicAllButLeftThickness";
        /// <summary>
        /// Constant - material dynamic all but top thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_ALL_BUT_TOP_THICKNESS = "MaterialDynamicAllButTopThickness";
        /// <summary>
        /// Constant - material dynamic all but right thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_ALL_BUT_RIGHT_THICKNESS = "MaterialDynamicAllButRightThickness";
        /// <summary>
        /// Constant - material dynamic all but bottom thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_ALL_BUT_BOTTOM_THICKNESS = "MaterialDynamicAllButBottomThickness";
        /// <summary>
        /// Constant - material dynamic thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_THICKNESS = "MaterialDynamicThickness";
        /// <summary>
        /// Constant - material dynamic left negative thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_LEFT_NEGATIVE_THICKNESS = "MaterialDynamicLeftNegativeThickness";
        /// <summary>
        /// Constant - material dynamic top negative thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_TOP_NEGATIVE_THICKNESS = "MaterialDynamicTopNegativeThickness";
        /// <summary>
        /// Constant - material dynamic right negative thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_RIGHT_NEGATIVE_THICKNESS = "MaterialDynamicRightNegativeThickness";
        /// <summary>
        /// Constant - material dynamic bottom negative thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_BOTTOM_NEGATIVE_THICKNESS = "MaterialDynamicBottomNegativeThickness";
        /// <summary>
        /// Constant - material dynamic horizontal negative thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_HORIZONTAL_NEGATIVE_THICKNESS = "MaterialDynamicHorizontalNegativeThickness";
        /// <summary>
        /// Constant - material dynamic vertical negative thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_VERTICAL_NEGATIVE_THICKNESS = "MaterialDynamicVerticalNegativeThickness";
        /// <summary>
        /// Constant - material dynamic all but left negative thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_ALL_BUT_LEFT_NEGATIVE_THICKNESS = "MaterialDynamicAllButLeftNegativeThickness";
        /// <summary>
        /// Constant - material dynamic all but top negative thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_ALL_BUT_TOP_NEGATIVE_THICKNESS = "MaterialDynamicAllButTopNegativeThickness";
        /// <summary>
        /// Constant - material dynamic all but right negative thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_ALL_BUT_RIGHT_NEGATIVE_THICKNESS = "MaterialDynamicAllButRightNegativeThickness";
        /// <summary>
        /// Constant - material dynamic all but bottom negative thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_ALL_BUT_BOTTOM_NEGATIVE_THICKNESS = "MaterialDynamicAllButBottomNegativeThickness";
        /// <summary>
        /// Constant - material dynamic negative thickness.
        /// </summary>
        private const string MATERIAL_DYNAMIC_NEGATIVE_THICKNESS = "MaterialDynamicNegativeThickness";
        /// <summary>
        /// Singleton for material dynamic resources.
        /// </summary>
        private static readonly MaterialDynamicResources _Instance = new MaterialDynamicResources();
        /// <summary>
        /// Singleton for material dynamic resources.
        /// </summary>
        public static MaterialDynamicResources Instance => _Instance;

        /// <summary>
        /// Material breakpoints associated with this object.
        /// </summary>
        private readonly IList<MaterialBreakpoint> _MaterialBreakpoints;
        /// <summary>
        /// Current material breakpoint.
        /// </summary>
        private MaterialBreakpoint _CurrentMaterialBreakpoint;
        /// <summary>
        /// Current material breakpoint.
        /// </summary>
        public MaterialBreakpoint CurrentMaterialBreakpoint
        {
            get => _CurrentMaterialBreakpoint;
            private set => _CurrentMaterialBreakpoint = value;
        }

        /// <summary>
        /// Initializes an instance of <see cref="MaterialDynamicResources"/>.
        /// </summary>
        private MaterialDynamicResources()
        {
            // The instance is created during static initialization, possibly before any
            // Application exists. Only the breakpoint list is built here. Events and resources
            // wait for Initialize.
            _MaterialBreakpoints = GetMaterialBreakpoints();
        }

        /// <summary>
        /// Destructor to remove attached events.
        /// </summary>
        ~MaterialDynamicResources()
        {
            // A finalizer runs on the finalizer thread, so the dispatcher check inside
            // DetatchEvents governs whether anything is removed here.
            DetatchEvents();
        }
        /// <summary>
        /// Attaches events to singleton WPF application.
        /// </summary>
        private void AttachEvents()
        {
            // The Application and its windows may only be touched from the dispatcher thread. When
            // called from another thread, or with no Application, nothing is attached.
            if (Application.Current?.Dispatcher?.CheckAccess() == true)
            {
                // If the main window does not exist yet, only Exit is subscribed, and width
                // changes will not be tracked until Initialize runs again after the window exists.
                if (Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.SizeChanged += Application_SizeChanged;
                }
                // Exit is subscribed so the handlers are removed at shutdown.
                Application.Current.Exit += Application_Exit;
            }
        }
        /// <summary>
        /// Detaches events from singleton WPF application.
        /// </summary>
        private void DetatchEvents()
        {
            // Detaching follows the same dispatcher-thread rule as attaching. Off that thread it
            // does nothing.
            if (Application.Current?.Dispatcher?.CheckAccess() == true)
            {
                if (Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.SizeChanged -= Application_SizeChanged;
                }
                Application.Current.Exit -= Application_Exit;
            }
        }

        /// <summary>
        /// WPF application exit event.
        /// </summary>
        /// <param name="sender">Invoker of event.</param>
        /// <param name="e">Exit event arguments.</param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // The handlers are removed while the dispatcher thread is still running.
            DetatchEvents();
        }
        /// <summary>
        /// Application main window size changed event.
        /// </summary>
        /// <param name="sender">Invoker of event.</param>
        /// <param name="e">Size changed event arguments.</param>
        private void Application_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Breakpoints depend only on width, so height-only resizes are ignored.
            if (e.WidthChanged)
            {
                // This is not a forced refresh, so resources are rewritten only when the width
                // crosses into a different MaterialSize.
                RefreshBreakpointAndResources(false);
            }
        }

        /// <summary>
        /// Gets the MaterialBreakpoint objects associated with this object.
        /// </summary>
        /// <returns>MaterialBreakpoint objects associated with an instance of <see cref="MaterialDynamicResources"/>.</returns>
        private IList<MaterialBreakpoint> GetMaterialBreakpoints()
        {
            // The list contains one breakpoint per MaterialSizes value, in the order
            // Enum.GetValues returns them, which is the ascending order of the underlying values.
            // Index 0 is therefore the smallest enum value.
            var enumLength = Enum.GetValues(typeof(MaterialSizes)).Cast<MaterialSizes>().ToList();
            var materialBreakpoints = new List<MaterialBreakpoint>(enumLength.Count);

            foreach (var materialSize in enumLength)
            {
                materialBreakpoints.Add(new MaterialBreakpoint(materialSize));
            }

            return materialBreakpoints;
        }
        /// <summary>
        /// Gets the MaterialBreakpoint object associated with the main window width.
        /// </summary>
        /// <returns>Returns the applicable material breakpoint.</returns>
        private MaterialBreakpoint CalculateMaterialBreakpoint()
        {
            MaterialBreakpoint materialBreakpoint;
            if (Application.Current?.MainWindow != null)
            {
                // Ranges are half-open: a width equal to a breakpoint's StartRange belongs to it,
                // and a width equal to its EndRange belongs to the next one.
                materialBreakpoint = _MaterialBreakpoints.FirstOrDefault(p => (Application.Current.MainWindow.ActualWidth >= p.StartRange)
                    && (Application.Current.MainWindow.ActualWidth < p.EndRange));
                if (materialBreakpoint.TotalColumns == 0)
                {
                    // When the matched breakpoint reports zero columns, the first breakpoint in
                    // the list is used instead.
                    materialBreakpoint = _MaterialBreakpoints[0];
                }
            }
            else if (_MaterialBreakpoints != null && _MaterialBreakpoints.Count > 0)
            {
                // Before a main window exists, the first breakpoint in the list is used as the
                // default.
                materialBreakpoint = _MaterialBreakpoints[0];
            }
            else
            {
                // Null only when there is no main window and the list is empty. The caller then
                // skips any resource update.
                materialBreakpoint = null;
            }
            return materialBreakpoint;
        }
        /// <summary>
        /// Refreshes the current breakpoint and resources, if needed.
        /// </summary>
        /// <param name="isForcedRefresh">True, if there should be a resource refresh; otherwise, false.</param>
        private void RefreshBreakpointAndResources(bool isForcedRefresh)
        {
            var curMaterialBreakpoint = CalculateMaterialBreakpoint();
            bool triggerResourceRefresh = false;
            if (curMaterialBreakpoint != null)
            {
                bool hasCurrentBreakpoint = CurrentMaterialBreakpoint != null;
                // This is false whenever no breakpoint has been set yet, so width changes before
                // Initialize never update resources.
                bool hasMaterialSizeChange = hasCurrentBreakpoint 
                    && (curMaterialBreakpoint.MaterialSize != CurrentMaterialBreakpoint.MaterialSize);

                // If the breakpoint resolves to null, no refresh happens even when one is forced,
                // and the previous breakpoint and resources stay as they are.
                triggerResourceRefresh = isForcedRefresh || hasMaterialSizeChange;
            }
            if (triggerResourceRefresh && Application.Current != null)
            {
                // The breakpoint is stored before the margin is read, so CurrentMaterialBreakpoint
                // always matches the values just published.
                CurrentMaterialBreakpoint = curMaterialBreakpoint;

                // The margins default to 0 and are replaced with the breakpoint's MarginSize when
                // a breakpoint is set.
                double marginSize = 0.0;
                double negativeMarginSize = 0.0;
                if (CurrentMaterialBreakpoint != null)
                {
                    marginSize = CurrentMaterialBreakpoint.MarginSize;
                    // Every negative resource mirrors the positive margin. For example, a
                    // MarginSize of 16 gives -16 for each negative key.
                    negativeMarginSize = -marginSize;
                }

                // A key is overwritten only if it already resolves to a value of the expected
                // type, so keys the application never declared are never added. The write goes to
                // the top-level Application.Resources dictionary. That entry takes precedence over
                // a same-named entry in a merged dictionary, and DynamicResource references pick
                // up the new value.
                var obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_DOUBLE);
                if (obj is double)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_DOUBLE] = marginSize;
                }

                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_NEGATIVEDOUBLE);
                if (obj is double)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_NEGATIVEDOUBLE] = negativeMarginSize;
                }

                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_GRIDLENGTH);
                if (obj is GridLength)
                {
                    // The GridLength(double) constructor produces a pixel-unit length equal to the
                    // margin.
                    Application.Current.Resources[MATERIAL_DYNAMIC_GRIDLENGTH] = new GridLength(marginSize);
                }

                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_LEFT_THICKNESS);
                if (obj is Thickness)
                {
                    // Thickness arguments are left, top, right, bottom. Each named variant places
                    // the margin on the sides its name lists and 0 on the others.
                    Application.Current.Resources[MATERIAL_DYNAMIC_LEFT_THICKNESS] = new Thickness(marginSize, 0.0, 0.0, 0.0);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_TOP_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_TOP_THICKNESS] = new Thickness(0.0, marginSize, 0.0, 0.0);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_RIGHT_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_RIGHT_THICKNESS] = new Thickness(0.0, 0.0, marginSize, 0.0);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_BOTTOM_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_BOTTOM_THICKNESS] = new Thickness(0.0, 0.0, 0.0, marginSize);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_HORIZONTAL_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_HORIZONTAL_THICKNESS] = new Thickness(marginSize, 0.0, marginSize, 0.0);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_VERTICAL_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_VERTICAL_THICKNESS] = new Thickness(0.0, marginSize, 0.0, marginSize);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_ALL_BUT_LEFT_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_ALL_BUT_LEFT_THICKNESS] = new Thickness(0.0, marginSize, marginSize, marginSize);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_ALL_BUT_TOP_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_ALL_BUT_TOP_THICKNESS] = new Thickness(marginSize, 0.0, marginSize, marginSize);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_ALL_BUT_RIGHT_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_ALL_BUT_RIGHT_THICKNESS] = new Thickness(marginSize, marginSize, 0.0, marginSize);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_ALL_BUT_BOTTOM_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_ALL_BUT_BOTTOM_THICKNESS] = new Thickness(marginSize, marginSize, marginSize, 0.0);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_THICKNESS);
                if (obj is Thickness)
                {
                    // The single-argument Thickness constructor applies the margin to all four
                    // sides.
                    Application.Current.Resources[MATERIAL_DYNAMIC_THICKNESS] = new Thickness(marginSize);
                }

                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_LEFT_NEGATIVE_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_LEFT_NEGATIVE_THICKNESS] = new Thickness(negativeMarginSize, 0.0, 0.0, 0.0);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_TOP_NEGATIVE_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_TOP_NEGATIVE_THICKNESS] = new Thickness(0.0, negativeMarginSize, 0.0, 0.0);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_RIGHT_NEGATIVE_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_RIGHT_NEGATIVE_THICKNESS] = new Thickness(0.0, 0.0, negativeMarginSize, 0.0);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_BOTTOM_NEGATIVE_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_BOTTOM_NEGATIVE_THICKNESS] = new Thickness(0.0, 0.0, 0.0, negativeMarginSize);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_HORIZONTAL_NEGATIVE_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_HORIZONTAL_NEGATIVE_THICKNESS] = new Thickness(negativeMarginSize, 0.0, negativeMarginSize, 0.0);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_VERTICAL_NEGATIVE_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_VERTICAL_NEGATIVE_THICKNESS] = new Thickness(0.0, negativeMarginSize, 0.0, negativeMarginSize);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_ALL_BUT_LEFT_NEGATIVE_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_ALL_BUT_LEFT_NEGATIVE_THICKNESS] = new Thickness(0.0, negativeMarginSize, negativeMarginSize, negativeMarginSize);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_ALL_BUT_TOP_NEGATIVE_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_ALL_BUT_TOP_NEGATIVE_THICKNESS] = new Thickness(negativeMarginSize, 0.0, negativeMarginSize, negativeMarginSize);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_ALL_BUT_RIGHT_NEGATIVE_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_ALL_BUT_RIGHT_NEGATIVE_THICKNESS] = new Thickness(negativeMarginSize, negativeMarginSize, 0.0, negativeMarginSize);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_ALL_BUT_BOTTOM_NEGATIVE_THICKNESS);
                if (obj is Thickness)
                {
                    Application.Current.Resources[MATERIAL_DYNAMIC_ALL_BUT_BOTTOM_NEGATIVE_THICKNESS] = new Thickness(negativeMarginSize, negativeMarginSize, negativeMarginSize, 0.0);
                }
                obj = Application.Current.TryFindResource(MATERIAL_DYNAMIC_NEGATIVE_THICKNESS);
                if (obj is Thickness)
                {
                    // This is the all-sides counterpart of MATERIAL_DYNAMIC_THICKNESS, using the
                    // negated margin.
                    Application.Current.Resources[MATERIAL_DYNAMIC_NEGATIVE_THICKNESS] = new Thickness(negativeMarginSize);
                }
            }
        }

        /// <summary>
        /// Initializes the singleton instance.
        /// </summary>
        public static void Initialize()
        {
            // Detaching first means a repeated Initialize call never leaves the handlers
            // subscribed twice. Removing a handler that was never added has no effect.
            Instance.DetatchEvents();
            Instance.AttachEvents();
            // The first breakpoint is always set here. A size-change refresh only fires when a
            // breakpoint already exists and its MaterialSize differs, so without this forced call
            // nothing would ever be written.
            Instance.RefreshBreakpointAndResources(true);
        }
    }
}
