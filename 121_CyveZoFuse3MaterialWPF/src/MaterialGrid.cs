#region [ using ]

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

#endregion

namespace CyveZo.Fuse3.Material.WPF
{
    /// <summary>
    /// A <see cref="Grid"/> based on the Material Design responsive layout implementation
    /// https://material.io/develop/android/components/material-grid/
    /// </summary>
    public class MaterialGrid : Grid
    {
        #region [ private Members ]

        /* ================================ private Members ================================ */

        /// <summary>
        /// The <see cref="GridLength">empty <see cref="GridLength"/></see> to use when not visible
        /// </summary>
        private readonly GridLength _EmptyGridLength;

        /// <summary>
        /// The set of <see cref="MaterialBreakpoint">MaterialBreakpoints</see> that outline ALL the breakpoints a
        /// <see cref="MaterialGrid"/> can have
        /// </summary>
        private readonly IList<MaterialBreakpoint> _MaterialBreakpoints;

        private readonly Queue<SizeChangedInfo> _CachedSizeChangedInfo;

        private WindowState _CachedWindowState;

        private MaterialGridLinesRenderer _MaterialGridLinesRenderer;

        #endregion

        #region [ Properties ]

        /* ================================== Properties ================================== */

        /// <summary>
        /// Identifies the <see cref="CurrentMaterialBreakpoint"/> dependency property key
        /// </summary>
        private static readonly DependencyPropertyKey CurrentMaterialBreakpointKey =
            DependencyProperty.RegisterReadOnly(nameof(CurrentMaterialBreakpoint), typeof(MaterialBreakpoint),
                                                typeof(MaterialGrid),
                                                new PropertyMetadata(null, OnCurrentMaterialBreakpointChanged));

        /// <summary>
        /// Identifies the <see cref="CurrentMaterialBreakpoint"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentMaterialBreakpointProperty =
            CurrentMaterialBreakpointKey.DependencyProperty;

        /// <summary>
        /// Gets the Current <see cref="MaterialBreakpoint"/>.
        /// </summary>
        public MaterialBreakpoint CurrentMaterialBreakpoint
        {
            get => (MaterialBreakpoint) GetValue(CurrentMaterialBreakpointProperty);
            protected set => SetValue(CurrentMaterialBreakpointKey, value);
        }

        private static readonly DependencyPropertyKey CurrentGutterGridLengthKey =
            DependencyProperty.RegisterReadOnly(nameof(CurrentGutterGridLength), typeof(GridLength),
                                                typeof(MaterialGrid),
                                                new PropertyMetadata(default(GridLength)));

        /// <summary>
        /// Identifies the <see cref="CurrentGutterGridLength"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentGutterGridLengthProperty =
            CurrentGutterGridLengthKey.DependencyProperty;

        /// <summary>
        /// Gets the gutter size.
        /// </summary>
        public GridLength CurrentGutterGridLength
        {
            get => (GridLength) GetValue(CurrentGutterGridLengthProperty);
            protected set => SetValue(CurrentGutterGridLengthKey, value);
        }

        private static readonly DependencyPropertyKey CurrentGutterMarginKey =
            DependencyProperty.RegisterReadOnly(nameof(CurrentGutterMargin), typeof(Thickness),
                                                typeof(MaterialGrid),
                                                new PropertyMetadata(default(Thickness)));

        /// <summary>
        /// Identifies the <see cref="CurrentGutterMargin"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentGutterMarginProperty =
            CurrentGutterMarginKey.DependencyProperty;

        /// <summary>
        /// Gets the gutter margin.
        /// </summary>
        public Thickness CurrentGutterMargin
        {
            get => (Thickness) GetValue(CurrentGutterMarginProperty);
            protected set => SetValue(CurrentGutterMarginKey, value);
        }

        private static readonly DependencyPropertyKey CurrentMarginKey =
            DependencyProperty.RegisterReadOnly(nameof(CurrentMargin), typeof(Thickness),
                                                typeof(MaterialGrid),
                                                new PropertyMetadata(default(Thickness)));

        /// <summary>
        /// Identifies the <see cref="CurrentMargin"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentMarginProperty =
            CurrentMarginKey.DependencyProperty;

        /// <summary>
        /// Gets the margin.
        /// </summary>
        public Thickness CurrentMargin
        {
            get => (Thickness)GetValue(CurrentMarginProperty);
            protected set => SetValue(CurrentMarginKey, value);
        }

        /// <summary>
        /// Identifies the <see cref="GutterType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GutterTypeProperty =
            DependencyProperty.Register(nameof(GutterType), typeof(int?), typeof(MaterialGrid),
                                        new PropertyMetadata(null, OnGutterTypeChanged));

        /// <summary>
        /// Gets or sets the gutter size.
        /// </summary>
        public int? GutterType
        {
            get => (int?) GetValue(GutterTypeProperty);
            set => SetValue(GutterTypeProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="MarginType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MarginTypeProperty =
            DependencyProperty.Register(nameof(MarginType), typeof(int?), typeof(MaterialGrid),
                                        new PropertyMetadata(null, OnMarginTypeChanged));

        /// <summary>
        /// Gets or sets the margin size.
        /// </summary>
        public int? MarginType
        {
            get => (int?) GetValue(MarginTypeProperty);
            set => SetValue(MarginTypeProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="MaterialMarginSide"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaterialMarginSideProperty =
            DependencyProperty.Register(nameof(MaterialMarginSide), typeof(MaterialMarginSides), typeof(MaterialGrid),
                                        new PropertyMetadata(MaterialMarginSides.None, OnMarginTypeChanged));

        /// <summary>
        /// Gets or sets the sides that get a margin.
        /// </summary>
        public MaterialMarginSides MaterialMarginSide
        {
            get => (MaterialMarginSides) GetValue(MaterialMarginSideProperty);
            set => SetValue(MaterialMarginSideProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="RowContentGridLength"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RowContentGridLengthProperty =
            DependencyProperty.Register(nameof(RowContentGridLength), typeof(GridLength?), typeof(MaterialGrid),
                                        new PropertyMetadata(null, OnRowContentGridLengthChanged));

        /// <summary>
        /// Gets or sets the row <see cref="GridLength"/> for content
        /// </summary>
        public GridLength? RowContentGridLength
        {
            get => (GridLength?) GetValue(RowContentGridLengthProperty);
            set => SetValue(RowContentGridLengthProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="RowMarginGridLength"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RowMarginGridLengthProperty =
            DependencyProperty.Register(nameof(RowMarginGridLength), typeof(GridLength?), typeof(MaterialGrid),
                                        new PropertyMetadata(null, OnRowMarginGridLengthChanged));

        /// <summary>
        /// Gets or sets the row <see cref="GridLength"/> for margins
        /// </summary>
        public GridLength? RowMarginGridLength
        {
            get => (GridLength?) GetValue(RowMarginGridLengthProperty);
            set => SetValue(RowMarginGridLengthProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="ShowMaterialGridLines"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowMaterialGridLinesProperty =
            DependencyProperty.Register(nameof(ShowMaterialGridLines), typeof(bool), typeof(MaterialGrid),
                                        new FrameworkPropertyMetadata
                                        {
                                            DefaultValue = false,
                                            AffectsArrange = true,
                                            PropertyChangedCallback = OnShowMaterialGridLinesChanged
                                        });

        /// <summary>
        /// Gets or sets the flag to set if the Material Grid line should be shown
        /// </summary>
        public bool ShowMaterialGridLines
        {
            get => (bool) GetValue(ShowMaterialGridLinesProperty);
            set => SetValue(ShowMaterialGridLinesProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="IsBreakPointBasedOnParent"/> dependency property
        /// </summary>
        public static readonly DependencyProperty IsBreakPointBasedOnParentProperty =
            DependencyProperty.Register(nameof(IsBreakPointBasedOnParent), typeof(bool), typeof(MaterialGrid),
                                        new FrameworkPropertyMetadata
                                        {
                                            DefaultValue = false,
                                            PropertyChangedCallback = OnIsBreakPointBasedOnParentChanged
                                        });

        /// <summary>
        /// Get or sets if the Material Breakpoint should be based on the Parent elements width <br/>
        /// if the element is not the root element. <br/><br/>
        ///
        /// If set it false or the element is the root element the break point will be based on the main window's width
        /// </summary>
        public bool IsBreakPointBasedOnParent
        {
            get => (bool) GetValue(IsBreakPointBasedOnParentProperty);
            set => SetValue(IsBreakPointBasedOnParentProperty, value);
        }

        #endregion



        #region [ Constructors ]

        /* ================================ Constructors ================================= */

        /// <summary>
        /// Initializes static members of the <see cref="MaterialGrid"/> class.
        /// </summary>
        static MaterialGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MaterialGrid),
                                                     new FrameworkPropertyMetadata(typeof(MaterialGrid)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialGrid"/> class.
        /// </summary>
        public MaterialGrid()
        {
            _EmptyGridLength = new GridLength(0);
            _MaterialBreakpoints = GetMaterialBreakpoints();
            // This is computed before the grid is in any tree, so it is normally based on the main
            // window or falls back to the first breakpoint. It is computed again when the grid is
            // loaded.
            CurrentMaterialBreakpoint = CalculateMaterialBreakpoint();
            _CachedSizeChangedInfo = new Queue<SizeChangedInfo>();

            Loaded += MaterialGrid_Loaded;
        }

        #endregion



        #region [ Methods ]

        /* ================================== Methods ================================== */

        /// <summary>
        /// Called when [current material breakpoint changed].
        /// </summary>
        private void CurrentMaterialBreakpointChanged()
        {
            // Each material child is told the new size class so it can adapt. Containers not yet
            // loaded are skipped, because no material child can be resolved through them.
            if (Children != null)
            {
                foreach (UIElement child in Children)
                {
                    IMaterialAddChild materialAddChild = GetMaterialAddChild(child);
                    if (materialAddChild != null)
                    {
                        materialAddChild.ParentBreakpointChanged(CurrentMaterialBreakpoint.MaterialSize);
                    }
                }
            }
        }

        /// <summary>
        /// Called when [gutter type changed].
        /// </summary>
        private void GutterTypeChanged()
        {
            RefreshColumns();
            RefreshRows();
        }

        /// <summary>
        /// Called when [margin type changed].
        /// </summary>
        private void MarginTypeChanged()
        {
            GridLength gridLengthLeft = GetMarginGridLength(MaterialMarginSides.Left);
            GridLength gridLengthRight = GetMarginGridLength(MaterialMarginSides.Right);

            // Changing only the margin updates the two outer columns and leaves the content and
            // gutter columns as they are.
            CurrentMargin = new Thickness(gridLengthLeft.Value, 0, gridLengthRight.Value, 0);

            SetColumnGridLength(0, gridLengthLeft);
            SetColumnGridLength(ColumnDefinitions.Count - 1, gridLengthRight);
        }

        /// <summary>
        /// Called when [row content grid length changed].
        /// </summary>
        private void RowContentGridLengthChanged()
        {
            RefreshRows();
        }

        /// <summary>
        /// Called when [row margin grid length changed].
        /// </summary>
        private void RowMarginGridLengthChanged()
        {
            RefreshRows();
        }

        private void ShowMaterialGridLinesChanged()
        {
            // If this is in a ResourceDictionary then the VisualParent is "System.Windows.Controls.ItemsPresenter"
            // when that happens use it has a indication of where we are and DO NOT display the Material grid lines
            if (VisualParent?.GetType() != typeof(ItemsPresenter))
            {
                // Add the Material grid lines
                if (_MaterialGridLinesRenderer == null && ShowMaterialGridLines)
                {
                    _MaterialGridLinesRenderer = new MaterialGridLinesRenderer();

                    Children.Add(_MaterialGridLinesRenderer);
                    // The overlay is added as a real child, placed above every other child.
                    SetZIndex(_MaterialGridLinesRenderer, int.MaxValue);
                }

                // Remove the Material grid lines
                if (_MaterialGridLinesRenderer != null && !ShowMaterialGridLines)
                {
                    Children.Remove(_MaterialGridLinesRenderer);
                    _MaterialGridLinesRenderer = null;
                }
            }
            else
            {
                // for Items that are being displayed in a ResourceDictionary
                if (_MaterialGridLinesRenderer != null)
                {
                    // the parent is a ContentPresenter - use is to show/hide the grid lines
                    if (VisualTreeHelper.GetParent(_MaterialGridLinesRenderer) is ContentPresenter contentPresenter)
                    {
                        contentPresenter.Visibility = ShowMaterialGridLines ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Called when [is break point based on parent changed].
        /// </summary>
        private void IsBreakPointBasedOnParentChanged()
        {
            RefreshLayout();
        }

        /// <summary>
        /// Called when [loaded] event is raised
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e"> The Event Data </param>
        private void MaterialGrid_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshLayout();
        }

        private void ContentPresenter_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ContentPresenter contentPresenter)
            {
                // The handler unsubscribes itself, so each container is processed only once, even
                // if it is loaded again.
                contentPresenter.Loaded -= ContentPresenter_Loaded;
                if (contentPresenter.IsLoaded &&
                    contentPresenter.Content != null &&
                    VisualTreeHelper.GetChildrenCount(contentPresenter) > 0)
                {
                    DependencyObject visualChild = VisualTreeHelper.GetChild(contentPresenter, 0);
                    if (visualChild != null)
                    {
                        if (visualChild is IMaterialAddChild materialAddChild)
                        {
                            materialAddChild.MaterialColumnChangedEvent += MaterialAddChild_MaterialColumnChangedEvent;
                            contentPresenter.IsVisibleChanged += MaterialAddChild_IsVisibleChanged;
                            RefreshChildren();
                            RefreshRows();
                        }
                        else
                        {
                            // A container holding this grid's overlay (as happens for items in a
                            // ResourceDictionary) is stretched over every cell, placed on top of
                            // all children, and made transparent to hit testing, so it never
                            // blocks input.
                            _MaterialGridLinesRenderer = visualChild as MaterialGridLinesRenderer;
                            if (_MaterialGridLinesRenderer != null)
                            {
                                SetColumn(contentPresenter, 0);
                                SetRow(contentPresenter, 0);
                                SetColumnSpan(contentPresenter, int.MaxValue);
                                SetRowSpan(contentPresenter, int.MaxValue);
                                SetZIndex(contentPresenter, int.MaxValue);
                                contentPresenter.IsHitTestVisible = false;
                            }
                        }
                    }
                }
            }
        }

        private void ListBoxItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ListBoxItem listBoxItem)
            {
                listBoxItem.Loaded -= ListBoxItem_Loaded;
                if (listBoxItem.IsLoaded && VisualTreeHelper.GetChildrenCount(listBoxItem) > 0)
                {
                    DependencyObject visualChild = VisualTreeHelper.GetChild(listBoxItem, 0);
                    if (visualChild is IMaterialAddChild materialAddChild)
                    {
                        materialAddChild.MaterialColumnChangedEvent += MaterialAddChild_MaterialColumnChangedEvent;
                        listBoxItem.IsVisibleChanged += MaterialAddChild_IsVisibleChanged;
                        RefreshChildren();
                        RefreshRows();
                    }
                    else
                    {
                        // When the item's direct child is not a material child, it may be a
                        // ContentPresenter, so it is handed to the container path one level
                        // deeper.
                        ContentPresenter_Loaded(visualChild, null);
                        RefreshRows(visualChild as UIElement);
                    }
                }
            }
        }

        /// <summary>
        /// Called when [material column changed event] events gets raised.
        /// </summary>
        /// <param name="sender"> The source of the event </param>
        /// <param name="e"> The Event Data </param>
        private void MaterialAddChild_MaterialColumnChangedEvent(object sender, MaterialColumnChangedEventArgs e)
        {
            RefreshChildren();
            RefreshRows();
        }

        /// <summary>
        /// Occurs when the <see cref="IsVisible"/> property of a <see cref="UIElement"/> changes
        /// </summary>
        /// <param name="sender"> The source of the event </param>
        /// <param name="e"> The Event Data </param>
        private void MaterialAddChild_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility changes before the grid is loaded are ignored. The Loaded refresh covers
            // them.
            if (IsLoaded)
            {
                RefreshChildren();
                // Only the sender's content row is resized, but every spacer row is recomputed.
                RefreshRows(sender as UIElement);
            }
        }

        /// <summary>
        /// Gets the material breakpoints to work with for this instance of <see cref="MaterialGrid"/>
        /// </summary>
        /// <returns> The material breakpoints to work with for this instance of <see cref="MaterialGrid"/> </returns>
        private IList<MaterialBreakpoint> GetMaterialBreakpoints()
        {
            // One breakpoint is built per MaterialSizes value, in enum declaration order. Index 0
            // is the fallback breakpoint, so the first value must be the most compact.
            IList<MaterialSizes> materialSizes = Enum.GetValues(typeof(MaterialSizes)).Cast<MaterialSizes>().ToList();

            IList<MaterialBreakpoint> materialBreakpoints = new List<MaterialBreakpoint>(materialSizes.Count);

            foreach (MaterialSizes materialSize in materialSizes)
            {
                materialBreakpoints.Add(new MaterialBreakpoint(materialSize));
            }

            return materialBreakpoints;
        }

        /// <summary>
        /// Calculates the material breakpoint.
        /// </summary>
        private MaterialBreakpoint CalculateMaterialBreakpoint()
        {
            // find parent source element
            FrameworkElement sourceElement = null;

            // The main window width is used by default. The parent's width is used instead when
            // IsBreakPointBasedOnParent is set, or when there is no window or it has not been laid
            // out yet. A parent that is also zero width leaves the window as the source.
            sourceElement = Application.Current?.MainWindow;

            // if we're not binding to the window - use the closest parent
            // OR the width of the window is null
            if (IsBreakPointBasedOnParent || sourceElement == null || sourceElement.ActualWidth == 0)
            {
                FrameworkElement parentElement = Parent != null ? Parent as FrameworkElement : VisualTreeHelper.GetParent(this) as FrameworkElement;
                if (parentElement != null && parentElement.ActualWidth != 0)
                {
                    sourceElement = parentElement;
                }
            }

            MaterialBreakpoint materialBreakpoint;
            if (sourceElement != null)
            {
                // Ranges are half-open, start inclusive and end exclusive, so a width on a
                // boundary belongs to the higher breakpoint.
                materialBreakpoint =
                    _MaterialBreakpoints.FirstOrDefault(p => sourceElement.ActualWidth >= p.StartRange &&
                                                             sourceElement.ActualWidth < p.EndRange);
                // A width that falls in no range gives no result, or a result with zero columns.
                // That result is replaced by the first (most compact) breakpoint.
                if (materialBreakpoint == null || materialBreakpoint.TotalColumns == 0)
                {
                    materialBreakpoint = _MaterialBreakpoints[0];
                }
            }
            else
            {
                // Need to account for the time where ActualWidth have not be set - use the default / most compact break point
                if (_MaterialBreakpoints != null && _MaterialBreakpoints.Count > 0)
                {
                    materialBreakpoint = _MaterialBreakpoints[0];
                }
                else
                {
                    materialBreakpoint = null;
                }
            }

            return materialBreakpoint;
        }

        /// <summary>
        /// Refreshes the layout.
        /// </summary>
        private void RefreshLayout()
        {
            // A full refresh drops any oscillation history, because the columns are about to be
            // rebuilt anyway.
            _CachedSizeChangedInfo.Clear();
            CurrentMaterialBreakpoint = CalculateMaterialBreakpoint();
            // Columns must exist before the children are placed on them, and children must be
            // placed before rows, so that rows can see which content rows are visible.
            RefreshColumns();
            RefreshChildren();
            RefreshRows();
        }

        /// <summary>
        /// Refreshes the rows.
        /// </summary>
        /// <param name="currentUIElement"> </param>
        private void RefreshRows(UIElement currentUIElement = null)
        {
            if (IsLoaded && Children != null && Children.Count > 0 && RowDefinitions.Count > 0)
            {
                int currentRow = currentUIElement != null ? GetRow(currentUIElement) : int.MinValue;

                // order the children by row
                List<UIElement>[] uiElements = new List<UIElement>[RowDefinitions.Count];
                foreach (UIElement uiElement in Children)
                {
                    if (uiElement != null)
                    {
                        int row = GetRow(uiElement);
                        // Children whose Row lies beyond the current definitions are left out of
                        // the grouping, so they do not affect visibility.
                        if (row < uiElements.Length)
                        {
                            if (uiElements[row] == null)
                            {
                                uiElements[row] = new List<UIElement>();
                            }

                            uiElements[row].Add(uiElement);
                        }
                    }
                }

                List<int> visibleIndexes = new List<int>();
                List<int> notVisbileIndexes = new List<int>();
                // Only even rows hold content. Odd rows are the spacers between them. A content
                // row with no visible child collapses to zero height.
                for (int row = 0; row < uiElements.Length; row += 2)
                {
                    List<UIElement> childElements = uiElements[row];
                    bool isVisible = childElements != null && childElements.Any(p => p.IsVisible);

                    if (isVisible)
                    {
                        visibleIndexes.Add(row);
                    }
                    else
                    {
                        notVisbileIndexes.Add(row);
                    }

                    // When a single element triggered the refresh, only its content row is
                    // resized. Otherwise, when currentRow is int.MinValue, every content row is
                    // resized.
                    if (row == currentRow || currentRow == int.MinValue)
                    {
                        GridLength gridLength = GetRowContentGridLength(isVisible);
                        SetRowGridLength(row, gridLength);
                    }
                }


                // With one visible content row or none, no spacing is needed, so every spacer row
                // is collapsed. The bound uses <= so that an index one past the end can be tried;
                // SetRowGridLength ignores indexes out of range.
                if (visibleIndexes.Count <= 1)
                {
                    GridLength gridLength = GetRowMarginGridLength(false);
                    for (int row = 1; row <= uiElements.Length; row += 2)
                    {
                        SetRowGridLength(row, gridLength);
                    }
                }
                else
                {
                    if (visibleIndexes.Count > 1)
                    {
                        // the last visible in the group is not in use
                        notVisbileIndexes.Add(visibleIndexes[visibleIndexes.Count - 1]);
                        visibleIndexes.RemoveAt(visibleIndexes.Count - 1);
                    }

                    GridLength gridLength = GetRowMarginGridLength();

                    for (int i = 0; i < visibleIndexes.Count; i++)
                    {
                        // The spacer for a content row is the odd row directly below it, at index
                        // + 1.
                        SetRowGridLength(visibleIndexes[i] + 1, gridLength);
                    }

                    gridLength = GetRowMarginGridLength(false);

                    for (int i = 0; i < notVisbileIndexes.Count; i++)
                    {
                        SetRowGridLength(notVisbileIndexes[i] + 1, gridLength);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the columns.
        /// </summary>
        private void RefreshColumns()
        {
            if (IsLoaded)
            {
                // The column layout is: left margin, then content and gutter columns alternating,
                // then right margin. For example, with TotalColumns 4 there are 3 gutters plus 2
                // margins, 9 columns in all. Index 0 is the left margin, odd indices 1 to 7 are
                // content, even indices 2 to 6 are gutters, and index 8 is the right margin.
                int totalSeperationColumns = CurrentMaterialBreakpoint.TotalColumns - 1;
                int totalDefaultColumns = 2;
                int columnsStopIndex = CurrentMaterialBreakpoint.TotalColumns + totalSeperationColumns +
                                       totalDefaultColumns;
                int actualColumnStopIndex = columnsStopIndex - 1;
                GridLength actualContentGridLength = new GridLength(1, GridUnitType.Star);
                GridLength gutterGridLength = GetGutterGridLength();
                GridLength marginGridLengthLeft = GetMarginGridLength(MaterialMarginSides.Left);
                GridLength marginGridLengthRight = GetMarginGridLength(MaterialMarginSides.Right);
                CurrentMargin = new Thickness(marginGridLengthLeft.Value, 0, marginGridLengthRight.Value, 0);
                bool useContentGridLength = false;
                // Existing definitions are reused in place, and missing ones are appended. Extra
                // definitions left over from a wider breakpoint are trimmed after the loop.
                for (int columnIndex = 0; columnIndex < columnsStopIndex; columnIndex++)
                {
                    GridLength gridLength;
                    if (columnIndex == 0)
                    {
                        // always add margins
                        gridLength = marginGridLengthLeft;
                    }
                    else if (columnIndex == actualColumnStopIndex)
                    {
                        // always add margins
                        gridLength = marginGridLengthRight;
                    }
                    else
                    {
                        if (useContentGridLength)
                        {
                            gridLength = gutterGridLength;
                        }
                        else
                        {
                            gridLength = actualContentGridLength;
                        }

                        // This toggle starts on content at index 1, so content always falls on odd
                        // indices and gutters on even indices between the margins.
                        useContentGridLength = !useContentGridLength;
                    }

                    bool wasAdded = SetColumnGridLength(columnIndex, gridLength);
                    if (!wasAdded)
                    {
                        AddColumn(gridLength);
                    }
                }

                if (!ColumnDefinitions.IsReadOnly && columnsStopIndex < ColumnDefinitions.Count)
                {
                    ColumnDefinitions.RemoveRange(columnsStopIndex, ColumnDefinitions.Count - columnsStopIndex);
                }
            }
        }

        /// <summary>
        /// Refreshes the children classes
        /// </summary>
        private void RefreshChildren()
        {
            if (IsLoaded && Children != null)
            {
                int currentColumn = 0;
                int currentRow = 0;
                // Here columnsStopIndex is the index of the last content column, not a column
                // count. With TotalColumns 4 it is 7, which leaves the right margin at index 8
                // outside every child span.
                int totalSeperationColumns = CurrentMaterialBreakpoint.TotalColumns - 1;
                int columnsStopIndex = CurrentMaterialBreakpoint.TotalColumns + totalSeperationColumns;

                foreach (UIElement child in Children)
                {
                    IMaterialAddChild materialAddChild = GetMaterialAddChild(child);
                    if (materialAddChild != null)
                    {
                        // Collapsed children take no slot, so the next visible child moves up into
                        // their place.
                        if (child.Visibility != Visibility.Collapsed)
                        {
                            bool useParentsValue;
                            int columnDivisions =
                                materialAddChild.GetMaterialColumnColumns(CurrentMaterialBreakpoint.MaterialSize,
                                    out useParentsValue);
                            // When the child does not defer to the parent's value, its own request
                            // is passed through the breakpoint's map before use.
                            if (!useParentsValue)
                            {
                                columnDivisions = CurrentMaterialBreakpoint.MaterialColumnMap(columnDivisions);
                            }

                            // A child that resolves to zero or fewer divisions is not placed. It
                            // keeps whatever row and column it had before.
                            if (columnDivisions > 0)
                            {
                                int originalLeftOffset =
                                    materialAddChild.GetMaterialColumnLeftOffset(CurrentMaterialBreakpoint.MaterialSize,
                                        out useParentsValue);
                                if (!useParentsValue)
                                {
                                    originalLeftOffset = CurrentMaterialBreakpoint.MaterialOffsetMap(originalLeftOffset);
                                }

                                // Each logical column is one content column plus one gutter. An
                                // offset of n logical columns therefore moves n*2 grid columns.
                                // For example, an offset of 1 skips the content at column 1 and
                                // the gutter at column 2.
                                int leftOffset = originalLeftOffset * 2;

                                int originalRightOffset =
                                    materialAddChild.GetMaterialColumnRightOffset(CurrentMaterialBreakpoint.MaterialSize,
                                        out useParentsValue);
                                if (!useParentsValue)
                                {
                                    originalRightOffset =
                                        CurrentMaterialBreakpoint.MaterialOffsetMap(originalRightOffset);
                                }

                                int rightOffset = originalRightOffset * 2;

                                // A child spanning n logical columns covers n content columns and
                                // the n-1 gutters between them. For example, 3 divisions give a
                                // span of 5 grid columns.
                                int actualColumnSpan = columnDivisions * 2 - 1;

                                int actualLeftOffset = leftOffset;
                                // The offset is clamped only to test whether the child fits on the
                                // current row. The unclamped leftOffset is still used when placing
                                // the child.
                                if (actualColumnSpan + actualLeftOffset > columnsStopIndex)
                                {
                                    actualLeftOffset = columnsStopIndex - actualColumnSpan;
                                }

                                // When the child does not fit after the current position, it
                                // wraps. Content rows sit on even indices (0, 2, 4 …), so the next
                                // content row is two on, with a margin row in between.
                                if (currentColumn + actualColumnSpan + actualLeftOffset > columnsStopIndex)
                                {
                                    currentRow += 2;
                                    AddRow(currentRow);
                                    currentColumn = 0;
                                }

                                SetRow(child, currentRow);
                                SetRowSpan(child, 1);

                                // The +1 skips the left margin column, so the first child with no
                                // offset starts at content column 1.
                                int columnIndex = currentColumn + leftOffset + 1;
                                if (columnIndex > columnsStopIndex)
                                {
                                    columnIndex = columnsStopIndex;
                                }

                                if (columnIndex < 0)
                                {
                                    columnIndex = 0;
                                }

                                SetColumn(child, columnIndex);


                                // The span is cut so that it never runs past the last content
                                // column. It is kept at least 1 so that WPF gets a valid span.
                                int uiElementColumnSpan = Math.Min(actualColumnSpan, columnsStopIndex - columnIndex + 1);
                                if (uiElementColumnSpan < 1)
                                {
                                    uiElementColumnSpan = 1;
                                }

                                SetColumnSpan(child, uiElementColumnSpan);

                                // The next child starts after this one's span plus its right
                                // offset, already doubled into grid columns. This leaves the
                                // gutter that follows the span as a gap.
                                currentColumn = columnIndex + uiElementColumnSpan + rightOffset;
                            }
                        }
                    }
                }

                // Rows up to and including the last content row used are kept. Any rows beyond it,
                // left over from earlier layouts with more wrapping, are removed.
                int rowIndex = currentRow + 1;

                if (!RowDefinitions.IsReadOnly && rowIndex < RowDefinitions.Count)
                {
                    // we have extra rows to clean up
                    RowDefinitions.RemoveRange(rowIndex,
                                               RowDefinitions.Count - currentRow -
                                               1); // total count - rows - last added row :)
                }
            }
        }

        /// <summary>
        /// Returns false when there is no definition at that index, or the collection is read-only.
        /// Callers use this to decide whether to append a definition instead.
        /// </summary>
        private bool SetColumnGridLength(int index, GridLength gridLength)
        {
            bool wasSetAdded = false;

            if (!ColumnDefinitions.IsReadOnly && index >= 0 && ColumnDefinitions.Count > 0 &&
                index < ColumnDefinitions.Count)
            {
                // A fixed length also pins MinWidth and MaxWidth, so the grid cannot stretch or
                // squeeze margin and gutter columns. Star or Auto lengths clear those limits,
                // because bounds left over from an earlier fixed length would otherwise still
                // apply.
                if (gridLength.IsAbsolute)
                {
                    ColumnDefinitions[index].MinWidth = gridLength.Value;
                    ColumnDefinitions[index].MaxWidth = gridLength.Value;
                }
                else
                {
                    ColumnDefinitions[index].MinWidth = 0;
                    ColumnDefinitions[index].MaxWidth = double.PositiveInfinity;
                }

                ColumnDefinitions[index].Width = gridLength;

                wasSetAdded = true;
            }

            return wasSetAdded;
        }

        private bool SetRowGridLength(int index, GridLength gridLength)
        {
            bool wasSetAdded = false;

            if (!RowDefinitions.IsReadOnly && index >= 0 && RowDefinitions.Count > 0 &&
                index < RowDefinitions.Count)
            {
                if (gridLength.IsAbsolute)
                {
                    RowDefinitions[index].MinHeight = gridLength.Value;
                    RowDefinitions[index].MaxHeight = gridLength.Value;
                }
                else
                {
                    RowDefinitions[index].MinHeight = 0;
                    RowDefinitions[index].MaxHeight = double.PositiveInfinity;
                }

                RowDefinitions[index].Height = gridLength;


                wasSetAdded = true;
            }

            return wasSetAdded;
        }

        private void AddColumn(GridLength gridLength)
        {
            if (!ColumnDefinitions.IsReadOnly)
            {
                ColumnDefinition columnDefinition = new ColumnDefinition();
                if (gridLength.IsAbsolute)
                {
                    columnDefinition.MinWidth = gridLength.Value;
                    columnDefinition.MaxWidth = gridLength.Value;
                }
                else
                {
                    columnDefinition.MinWidth = 0;
                    columnDefinition.MaxWidth = double.PositiveInfinity;
                }

                columnDefinition.Width = gridLength;
                ColumnDefinitions.Add(columnDefinition);
            }
        }

        private void AddRow(GridLength gridLength)
        {
            if (!RowDefinitions.IsReadOnly)
            {
                RowDefinition rowDefinition = new RowDefinition();
                // Unlike AddColumn, the min and max are only set for fixed lengths, because a new
                // definition already has the default bounds.
                if (gridLength.IsAbsolute)
                {
                    rowDefinition.MinHeight = gridLength.Value;
                    rowDefinition.MaxHeight = gridLength.Value;
                }

                rowDefinition.Height = gridLength;
                RowDefinitions.Add(rowDefinition);
            }
        }

        private void AddRow(int index)
        {
            // This fills the margin row at index - 1 and the content row at index, reusing
            // definitions where they exist and appending them otherwise. It relies on rows being
            // requested in order, two at a time, so that each append lands on the intended index.
            GridLength gridLengthContent = GetRowContentGridLength();
            GridLength gridLengthMargin = GetRowMarginGridLength();

            // Row 0 is created first when there are no rows, so that the margin row and content
            // row appended after it line up with index - 1 and index.
            if (RowDefinitions.Count == 0)
            {
                AddRow(gridLengthContent);
            }

            int marginRowIndex = index - 1;
            bool wasSet = SetRowGridLength(marginRowIndex, gridLengthMargin);
            if (!wasSet)
            {
                AddRow(gridLengthMargin);
            }

            wasSet = SetRowGridLength(index, gridLengthContent);
            if (!wasSet)
            {
                AddRow(gridLengthContent);
            }
        }

        private bool AddChild(DependencyObject child)
        {
            bool didAdd = false;
            if (child != null)
            {
                bool foundMaterialAddChild = false;

                // if we have a ContentPresenter we need to its child if it has one
                if (child is ContentPresenter contentPresenter)
                {
                    contentPresenter.UseLayoutRounding = true;
                    if (contentPresenter.IsLoaded
                        && contentPresenter.Content != null
                        && VisualTreeHelper.GetChildrenCount(contentPresenter) > 0)
                    {
                        child = VisualTreeHelper.GetChild(contentPresenter, 0);
                        foundMaterialAddChild = true;
                    }
                    else
                    {
                        contentPresenter.Loaded += ContentPresenter_Loaded;
                    }
                }

                if (!foundMaterialAddChild)
                {
                    if (child is ListBoxItem listBoxItem)
                    {
                        listBoxItem.UseLayoutRounding = true;
                        if (listBoxItem.IsInitialized
                            && listBoxItem.Content != null
                            && VisualTreeHelper.GetChildrenCount(listBoxItem) > 0)
                        {
                            child = VisualTreeHelper.GetChild(listBoxItem, 0);
                            foundMaterialAddChild = true;
                        }
                        else
                        {
                            listBoxItem.Loaded += ListBoxItem_Loaded;
                        }
                    }
                }

                if (child is IMaterialAddChild materialAddChild)
                {
                    materialAddChild.MaterialColumnChangedEvent += MaterialAddChild_MaterialColumnChangedEvent;

                    if (child is UIElement uIElement)
                    {
                        uIElement.IsVisibleChanged += MaterialAddChild_IsVisibleChanged;
                    }

                    didAdd = true;
                }
            }

            return didAdd;
        }

        private bool RemoveChild(DependencyObject child)
        {
            bool didRemove = false;
            if (child != null)
            {
                bool foundMaterialAddChild = false;
                if (child is ContentPresenter contentPresenter)
                {
                    contentPresenter.Loaded -= ContentPresenter_Loaded;
                    if (contentPresenter.IsLoaded
                        && contentPresenter.Content != null
                        && VisualTreeHelper.GetChildrenCount(contentPresenter) > 0)
                    {
                        child = VisualTreeHelper.GetChild(contentPresenter, 0);
                        foundMaterialAddChild = true;
                    }

                    contentPresenter.IsVisibleChanged -= MaterialAddChild_IsVisibleChanged;
                }

                if (!foundMaterialAddChild)
                {
                    if (child is ListBoxItem listBoxItem)
                    {
                        if (listBoxItem.IsInitialized
                            && VisualTreeHelper.GetChildrenCount(listBoxItem) > 0)
                        {
                            child = VisualTreeHelper.GetChild(listBoxItem, 0);
                            foundMaterialAddChild = true;
                        }

                        listBoxItem.Loaded -= ListBoxItem_Loaded;
                    }
                }

                if (child is IMaterialAddChild materialAddChild)
                {
                    materialAddChild.MaterialColumnChangedEvent -= MaterialAddChild_MaterialColumnChangedEvent;

                    if (child is UIElement uIElement)
                    {
                        uIElement.IsVisibleChanged -= MaterialAddChild_IsVisibleChanged;
                    }

                    didRemove = true;
                }
            }

            return didRemove;
        }

        private GridLength GetGutterGridLength()
        {
            // Asking for the gutter length also publishes CurrentGutterGridLength and
            // CurrentGutterMargin as a side effect. Those read-only properties are only updated
            // when the columns are rebuilt.
            CurrentGutterGridLength = new GridLength(GutterType ?? CurrentMaterialBreakpoint.GutterSize,
                                                     GridUnitType.Pixel);
            CurrentGutterMargin = new Thickness(
                                                CurrentGutterGridLength.Value,
                                                0,
                                                CurrentGutterGridLength.Value,
                                                0);

            return CurrentGutterGridLength;
        }

        private GridLength GetMarginGridLength(MaterialMarginSides marginSide)
        {
            GridLength gridLength;
            // None means the default, in which both Left and Right get the margin, but a query for
            // Both does not. Otherwise only the side that exactly matches MaterialMarginSide gets
            // the margin, and every other side is zero width.
            if (MaterialMarginSide == MaterialMarginSides.None && marginSide != MaterialMarginSides.Both ||
                MaterialMarginSide == marginSide)
            {
                // A MarginType set explicitly overrides the breakpoint's margin size. The result
                // is always in pixels.
                gridLength = new GridLength(MarginType ?? CurrentMaterialBreakpoint.MarginSize, GridUnitType.Pixel);
            }
            else
            {
                gridLength = _EmptyGridLength;
            }

            return gridLength;
        }

        private GridLength GetRowContentGridLength(bool isVisible = true)
        {
            if (!isVisible)
            {
                return _EmptyGridLength;
            }

            // A content row is star-sized by default, which shares the leftover height equally.
            return RowContentGridLength ?? new GridLength(1, GridUnitType.Star);
        }

        private GridLength GetRowMarginGridLength(bool isVisible = true)
        {
            GridLength gridLength;
            if (!isVisible)
            {
                gridLength = _EmptyGridLength;
            }
            else if (RowMarginGridLength == null || RowMarginGridLength.Value.IsAuto)
            {
                gridLength = new GridLength(CurrentMaterialBreakpoint.GutterSize, GridUnitType.Pixel);
            }
            else
            {
                gridLength = RowMarginGridLength.Value;
            }

            return gridLength;
        }

        private IMaterialAddChild GetMaterialAddChild(UIElement uiElement)
        {
            IMaterialAddChild materialAddChild = null;
            if (uiElement != null)
            {
                // Item containers are unwrapped through their first visual child, recursively,
                // until a material child or a non-container is found. Containers that are not
                // loaded yet report null.
                if (uiElement is ListBoxItem listBoxItem)
                {
                    if (listBoxItem.IsLoaded && VisualTreeHelper.GetChildrenCount(listBoxItem) > 0)
                    {
                        DependencyObject visualChild = VisualTreeHelper.GetChild(uiElement, 0);
                        materialAddChild = visualChild as IMaterialAddChild;
                        if (materialAddChild == null)
                        {
                            materialAddChild = GetMaterialAddChild(visualChild as UIElement);
                        }
                    }
                }
                else if (materialAddChild == null)
                {
                    if (uiElement is ContentPresenter contentPresenter)
                    {
                        if (contentPresenter.IsLoaded
                            && contentPresenter.Content != null
                            && VisualTreeHelper.GetChildrenCount(contentPresenter) > 0)
                        {
                            materialAddChild = VisualTreeHelper.GetChild(contentPresenter, 0) as IMaterialAddChild;
                        }
                    }
                    else
                    {
                        materialAddChild = uiElement as IMaterialAddChild;
                    }
                }
            }

            return materialAddChild;
        }

        #endregion



        #region [ Event Handlers ]

        /* ============================== Event Handlers ============================== */

        /// <summary>
        /// Called when [current material breakpoint changed].
        /// </summary>
        /// <param name="d"> </param>
        /// <param name="e"> </param>
        private static void OnCurrentMaterialBreakpointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialGrid control)
            {
                control.CurrentMaterialBreakpointChanged();
            }
        }

        /// <summary>
        /// Called when [gutter type changed].
        /// </summary>
        /// <param name="d"> </param>
        /// <param name="e"> </param>
        private static void OnGutterTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialGrid control)
            {
                control.GutterTypeChanged();
            }
        }

        /// <summary>
        /// Called when [margin type changed].
        /// </summary>
        /// <param name="d"> </param>
        /// <param name="e"> </param>
        private static void OnMarginTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialGrid control)
            {
                control.MarginTypeChanged();
            }
        }

        /// <summary>
        /// Called when [row content grid length changed].
        /// </summary>
        /// <param name="d"> </param>
        /// <param name="e"> </param>
        private static void OnRowContentGridLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialGrid control)
            {
                control.RowContentGridLengthChanged();
            }
        }

        /// <summary>
        /// Called when [row margin grid length changed].
        /// </summary>
        /// <param name="d"> </param>
        /// <param name="e"> </param>
        private static void OnRowMarginGridLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialGrid control)
            {
                control.RowMarginGridLengthChanged();
            }
        }

        private static void OnShowMaterialGridLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialGrid control)
            {
                control.ShowMaterialGridLinesChanged();
            }
        }

        /// <summary>
        /// Called when [is break point based on parent changed].
        /// </summary>
        /// <param name="d"> </param>
        /// <param name="e"> </param>
        private static void OnIsBreakPointBasedOnParentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialGrid control)
            {
                control.IsBreakPointBasedOnParentChanged();
            }
        }

        #endregion



        #region [ Overridden Methods ]

        /* ============================ Overridden Methods ============================ */

        /// <summary>
        /// Called when the visual parent for this element changes. OnVisualParentChanged is invoked when the value of the
        /// VisualParent property changes.
        /// </summary>
        ///
        /// <param name="oldParent">
        /// The old parent element. May be null to indicate that the element did not have a visual parent previously.
        /// </param>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            RefreshLayout();
        }

        /// <summary>
        /// Measures the child elements of a <see cref="Grid"/> in anticipation of arranging them during the
        /// <see cref="ArrangeOverride(System.Windows.Size)"/> pass.
        /// </summary>
        ///
        /// <returns>
        /// The size that the <see cref="Grid"/> determines it needs during layout, based on its calculations of child object allotted sizes.
        /// </returns>
        ///
        /// <param name="constraint">
        /// An upper limit <see cref="System.Windows.Size"/> that should not be exceeded.
        /// </param>
        protected override Size MeasureOverride(Size constraint)
        {
            // Fixed-height rows are taken out of the available height before the base measure, so
            // star rows share only what remains. The result is floored at zero. An infinite
            // height, as inside a ScrollViewer, is passed on unchanged.
            if (!double.IsInfinity(constraint.Height))
            {
                double actualHeight = constraint.Height;
                // if we are Absolute - preserve the size allocation - only measure the leftover space if any for Star space
                foreach (RowDefinition rowDefinition in RowDefinitions)
                {
                    if (rowDefinition.Height.IsAbsolute)
                    {
                        // This subtracts ActualHeight from the last layout pass rather than the
                        // requested height, so on the first pass these rows subtract nothing.
                        actualHeight -= rowDefinition.ActualHeight;
                    }
                }

                if (actualHeight < 0)
                {
                    actualHeight = 0;
                }

                constraint.Height = actualHeight;
            }

            Size size = base.MeasureOverride(constraint);

            return size;
        }

        /// <summary>
        /// Arranges the content of a <see cref="Grid"/> element.
        /// </summary>
        ///
        /// <returns>
        /// The <see cref="T:System.Windows.Size"/> that represents the arranged size of this <see cref="Grid"/> element and its children.
        /// </returns>
        ///
        /// <param name="arrangeSize">
        /// The <see cref="T:System.Windows.Size"/> that this element should use to arrange its child elements.
        /// </param>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Size size = base.ArrangeOverride(arrangeSize);

            if (_MaterialGridLinesRenderer != null)
            {
                // The overlay is redrawn after every arrange, so it follows the final column and
                // row sizes.
                _MaterialGridLinesRenderer.Render(this, size);
            }

            return size;
        }

        /// <summary>
        /// Called when the value of either the <see cref="P:System.Windows.FrameworkElement.ActualWidth"/> or <see cref="P:System.Windows.FrameworkElement.ActualHeight"/> properties change
        /// within the layout system.
        /// </summary>
        ///
        /// <param name="sizeInfo">
        /// Details of old and new size involved in the change.
        /// </param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Without a parent Window, the state is taken as Minimized. Moving from no window to a
            // real window then also counts as a state change.
            WindowState windowState =
                (this.FindParent<Window>(this)?.WindowState ?? WindowState.Minimized);

            // run it again because of a windowstate change.
            if (windowState != _CachedWindowState)
            {
                _CachedSizeChangedInfo.Clear();
                MaterialBreakpoint materialBreakpoint = CalculateMaterialBreakpoint();

                // The breakpoint is assigned only when its size class differs, so the change
                // callback and the child notifications fire only on a real breakpoint change.
                if (materialBreakpoint.MaterialSize != CurrentMaterialBreakpoint.MaterialSize)
                {
                    CurrentMaterialBreakpoint = materialBreakpoint;
                }

                RefreshColumns();
                RefreshRows();
                RefreshChildren();
            }
            else if (sizeInfo != null)
            {
                // Width changes of one pixel or less are ignored, so that layout rounding jitter
                // does not trigger a full column and row rebuild.
                if (sizeInfo.WidthChanged && Math.Abs(sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) > 1)
                {
                    MaterialBreakpoint materialBreakpoint = CalculateMaterialBreakpoint();

                    if (materialBreakpoint.MaterialSize != CurrentMaterialBreakpoint.MaterialSize)
                    {
                        CurrentMaterialBreakpoint = materialBreakpoint;
                    }

                    // This debounce guards against layout oscillation, where a width change moves
                    // the breakpoint, the new columns change the width again, and the two sizes
                    // keep swapping. Once at least four width changes are queued, a change whose
                    // new and previous sizes both match a queued entry is treated as a repeat of
                    // an earlier step. In that case the queue is cleared and the refresh is
                    // skipped, which breaks the loop.
                    bool foundCachedWidth = false;
                    if (_CachedSizeChangedInfo.Count >= 4)
                    {
                        // require 2 complete oscilating  ....  2 distinct changes
                        if (sizeInfo.NewSize != default(Size) && sizeInfo.PreviousSize != default(Size))
                        {
                            foreach (SizeChangedInfo sizeChangedInfo in _CachedSizeChangedInfo)
                            {
                                if (sizeChangedInfo.NewSize == sizeInfo.NewSize &&
                                    sizeChangedInfo.PreviousSize == sizeInfo.PreviousSize)
                                {
                                    _CachedSizeChangedInfo.Clear();
                                    foundCachedWidth = true;
                                    break;
                                }
                            }
                        }

                        // This keeps the queue at about four entries by dropping the oldest one
                        // before this change is enqueued.
                        if (_CachedSizeChangedInfo.Count > 0)
                        {
                            _CachedSizeChangedInfo.Dequeue();
                        }
                    }

                    if (!foundCachedWidth)
                    {
                        RefreshColumns();
                        RefreshRows();
                        RefreshChildren();
                    }

                    // Every width change of more than one pixel is recorded, including ones that
                    // were just refreshed, so that a later repeat of it can be recognised.
                    _CachedSizeChangedInfo.Enqueue(sizeInfo);
                }
                else
                {
                    // A change in height only, or a width change of one pixel or less, breaks any
                    // sequence of width changes. The history is therefore cleared rather than
                    // compared.
                    _CachedSizeChangedInfo.Clear();
                }
            }

            _CachedWindowState = windowState;
        }

        /// <summary>
        /// Called when a visual child is added or removed from this <see cref="Grid"/>
        /// </summary>
        ///
        /// <param name="visualAdded">
        /// If a visual was added to the <see cref="Grid"/>, contains the visual that was added to the <see cref="Grid"/> or null.
        /// </param>
        ///
        /// <param name="visualRemoved">
        /// If a visual was removed from the <see cref="Grid"/>, contains the visual that was removed from the <see cref="Grid"/> or null.
        /// </param>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            bool childHasChanged = false;
            // Remove runs before add, so a replacement unsubscribes the old child before the new
            // one is hooked.
            childHasChanged |= RemoveChild(visualRemoved);
            childHasChanged |= AddChild(visualAdded);

            // Anything added that is not an IMaterialAddChild throws an exception. The exceptions
            // are WPF's own GridLinesRenderer, item containers (ContentPresenter and ListBoxItem)
            // whose content may only resolve once loaded, and this grid's overlay.
            // GridLinesRenderer is compared by name because that type is not public.
            if (!childHasChanged && visualAdded != null)
            {
                string typeCompare = visualAdded.GetType().Name;
                if (!typeCompare.Equals("GridLinesRenderer") &&
                    !typeCompare.Equals(typeof(ContentPresenter).Name) &&
                    !typeCompare.Equals(typeof(ListBoxItem).Name) &&
                    !typeCompare.Equals(typeof(MaterialGridLinesRenderer).Name))
                {
                    throw new ArgumentException(@"Only IMaterialAddChild can be added to a MaterialGrid",
                                                nameof(visualAdded));
                }
            }

            if (childHasChanged)
            {
                RefreshChildren();
                RefreshRows();
            }
        }

        /// <summary>
        /// When overridden in a derived class, returns <see cref="T:System.Windows.Media.Geometry"/> used to define the outline of the
        /// contents of an element.
        /// </summary>
        ///
        /// <returns>
        /// The <see cref="T:System.Windows.Media.Geometry"/>, which is used to define the contents of an element.
        /// </returns>
        ///
        /// <param name="layoutSlotSize">
        /// The element size calculated by layout system.
        /// </param>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            // Returning null turns off layout clipping, so children and the grid-line overlay can
            // draw outside the grid's slot.
            return null;
        }

        #endregion

        private T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = child;

            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as T;
        }
    }
}
