/*
 * Shows and edits gain values as a WPF grid with one row per entry in CurveTypesList and one
 * column per displayable frequency, plus an optional header row, header column and a corner
 * select-all cell. Every registered property change, and loading, calls Draw, which discards
 * RootGrid's contents and rebuilds it; each cell is a ContentPresenter holding a CurveCell drawn
 * through HeaderTemplate or CellTemplate. Mouse handlers keep the selection in _SelectedCells,
 * which survives redraws by matching row and column, and Tab moves focus between editable cells.
 * Text typed into a cell is parsed, written into the matching curve's SysCurve and reported
 * through the four events.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyveZo.Fuse.UI.CustomControls
{
    public partial class EditableGainGridControl : UserControl
    {
        public delegate void InputCurveTypeChangedEvent(object sender, CurveTypes curveType, RoutedEventArgs e);

        public delegate void InputLevelChangedEvent(object sender, InputLevels inputLevel, RoutedEventArgs e);

        /// <summary>
        /// Raised from UpdateCurve with the frequency of the edited column and the parsed number,
        /// after the curve list has been updated.
        /// </summary>
        public delegate void InputCurveChangedEvent(object sender, double frequency, double value, RoutedEventArgs e);

        /// <summary>
        /// Raised when a value cell's text is emptied; by then the point's value has been set to 0
        /// rather than removed.
        /// </summary>
        public delegate void InputCurveRemovedEvent(object sender, double frequency, RoutedEventArgs e);

        /// <summary>
        /// Default columns, used both as the DisplayableFrequencies default and as Draw's fallback
        /// when that property is null or empty. It is one shared static instance, so every control
        /// on the default refers to the same list object.
        /// </summary>
        private static readonly List<double> _Frequencies = new List<double>(){ 125.0, 250.0, 500.0, 750.0, 1000.0, 1500.0, 2000.0, 3000.0, 4000.0, 6000.0, 8000.0 };

        public static readonly DependencyProperty SelectAllStringProperty = DependencyProperty.Register("SelectAllString", typeof(ObjectName), typeof(EditableGainGridControl), new UIPropertyMetadata(null, new PropertyChangedCallback(OnDependencyPropertyChanged)));
        public ObjectName SelectAllString
        {
            get
            {
                return GetValue(SelectAllStringProperty) as ObjectName;
            }
            set
            {
                SetValue(SelectAllStringProperty, value);
            }
        }

        /// <summary>
        /// The default collection is created once at registration, so controls that never set this
        /// property share it. Adding or removing items does not raise the callback; only assigning
        /// a new collection triggers a redraw.
        /// </summary>
        public static readonly DependencyProperty CurveTypesListProperty = DependencyProperty.Register("CurveTypesList", typeof(ObservableCollection<CurveTypeName>), typeof(EditableGainGridControl), new FrameworkPropertyMetadata(new ObservableCollection<CurveTypeName>(), new PropertyChangedCallback(OnDependencyPropertyChanged)));
        public ObservableCollection<CurveTypeName> CurveTypesList
        {
            get
            {
                return (ObservableCollection<CurveTypeName>)GetValue(CurveTypesListProperty);
            }
            set
            {
                SetValue(CurveTypesListProperty, value);
            }
        }

        /// <summary>
        /// When true, grid column 0 holds row headers and every value cell moves one column to the
        /// right (see DeterminActualColumn).
        /// </summary>
        public static readonly DependencyProperty DisplayCurveLabelProperty = DependencyProperty.Register("DisplayCurveLabel", typeof(bool), typeof(EditableGainGridControl), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnDependencyPropertyChanged)));
        public bool DisplayCurveLabel
        {
            get
            {
                return (bool)GetValue(DisplayCurveLabelProperty);
            }
            set
            {
                SetValue(DisplayCurveLabelProperty, value);
            }
        }

        /// <summary>
        /// When true, grid row 0 holds the frequency headers and every value cell moves one row
        /// down (see DeterminActualRow).
        /// </summary>
        public static readonly DependencyProperty DisplayFrequencyLabelsProperty = DependencyProperty.Register("DisplayFrequencyLabels", typeof(bool), typeof(EditableGainGridControl), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnDependencyPropertyChanged)));
        public bool DisplayFrequencyLabels
        {
            get
            {
                return (bool)GetValue(DisplayFrequencyLabelsProperty);
            }
            set
            {
                SetValue(DisplayFrequencyLabelsProperty, value);
            }
        }

        /// <summary>
        /// Indexed by frequency column; Cell_TextChanged maps a grid column back to an index into
        /// this list. Changing items in the list in place does not redraw.
        /// </summary>
        public static readonly DependencyProperty DisplayableFrequenciesProperty = DependencyProperty.Register("DisplayableFrequencies", typeof(List<double>), typeof(EditableGainGridControl), new FrameworkPropertyMetadata(_Frequencies, new PropertyChangedCallback(OnDependencyPropertyChanged)));
        public List<double> DisplayableFrequencies
        {
            get
            {
                return (List<double>)GetValue(DisplayableFrequenciesProperty);
            }
            set
            {
                SetValue(DisplayableFrequenciesProperty, value);
            }
        }

        /// <summary>
        /// Lower clamp used by UpdateSelectedCells; AddKeyCellKeyDownEvent also pushes it onto
        /// every cell TextBox as its minimum.
        /// </summary>
        public static readonly DependencyProperty MinimumIntensityProperty = DependencyProperty.Register("MinimumIntensity", typeof(double), typeof(EditableGainGridControl), new FrameworkPropertyMetadata((double)(-10), new PropertyChangedCallback(OnDependencyPropertyChanged)));
        public double MinimumIntensity
        {
            get
            {
                return (double)GetValue(MinimumIntensityProperty);
            }
            set
            {
                SetValue(MinimumIntensityProperty, value);
            }
        }

        /// <summary>
        /// Upper clamp used by UpdateSelectedCells and pushed onto every cell TextBox as its
        /// maximum.
        /// </summary>
        public static readonly DependencyProperty MaximumIntensityProperty = DependencyProperty.Register("MaximumIntensity", typeof(double), typeof(EditableGainGridControl), new FrameworkPropertyMetadata((double)(120), new PropertyChangedCallback(OnDependencyPropertyChanged)));
        public double MaximumIntensity
        {
            get
            {
                return (double)GetValue(MaximumIntensityProperty);
            }
            set
            {
                SetValue(MaximumIntensityProperty, value);
            }
        }

        /// <summary>
        /// When true, text typed into one value cell is copied to every other selected value cell
        /// that is not read-only (see the end of Cell_TextChanged).
        /// </summary>
        public static readonly DependencyProperty UpdateAllOnSelectedProperty = DependencyProperty.Register("UpdateAllOnSelected", typeof(bool), typeof(EditableGainGridControl), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnDependencyPropertyChanged)));
        public bool UpdateAllOnSelected
        {
            get
            {
                return (bool)GetValue(UpdateAllOnSelectedProperty);
            }
            set
            {
                SetValue(UpdateAllOnSelectedProperty, value);
            }
        }

        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(EditableGainGridControl), new UIPropertyMetadata(null, new PropertyChangedCallback(OnDependencyPropertyChanged)));
        public DataTemplate HeaderTemplate
        {
            get
            {
                return (DataTemplate)GetValue(HeaderTemplateProperty);
            }
            set
            {
                SetValue(HeaderTemplateProperty, value);
            }
        }

        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(EditableGainGridControl), new UIPropertyMetadata(null, new PropertyChangedCallback(OnDependencyPropertyChanged)));
        public DataTemplate CellTemplate
        {
            get
            {
                return (DataTemplate)GetValue(CellTemplateProperty);
            }
            set
            {
                SetValue(CellTemplateProperty, value);
            }
        }

        /// <summary>
        /// Shared callback for every dependency property registered here, so any change redraws the
        /// whole grid. Draw does nothing until the control is loaded, so setting properties during
        /// construction or from XAML is harmless.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditableGainGridControl control = d as EditableGainGridControl;

            if (control != null)
            {
                control.Draw();
            }
        }

        public event InputCurveTypeChangedEvent InputCurveTypeChanged;

        public event InputLevelChangedEvent InputLevelChanged;

        public event InputCurveChangedEvent InputCurveChanged;

        public event InputCurveRemovedEvent InputCurveRemoved;

        #region Variables

        /// <summary>
        /// Selected CurveCell objects. Draw creates new CurveCell objects, so after a redraw these
        /// entries can refer to cells no longer in the grid until RefreshSelectedCells or a
        /// selection handler rebuilds the list.
        /// </summary>
        List<CurveCell> _SelectedCells;
        /// <summary>
        /// Anchor for drag selection; while it is null Cell_MouseEnter ignores the mouse.
        /// </summary>
        CurveCell _SelectStartCell;
        /// <summary>
        /// Set while Cell_TextChanged copies text into the other selected cells, so TextChanged
        /// calls raised by that copying neither move focus nor copy again.
        /// </summary>
        bool _UpdateSelectedCellsInProgress;

        /// <summary>
        /// Supplies row header strings in GetRowHeader; it is read from ConfigMan in the
        /// constructor.
        /// </summary>
        private readonly IStringServiceManager _StringServiceManager;
        #endregion Variables

        #region Constructor

        /// <summary>
        /// InitializeComponent must run first because the rest of the class works on RootGrid. Any
        /// property callback it triggers reaches Draw before IsLoaded is true, so nothing is drawn
        /// before _StringServiceManager is set.
        /// </summary>
        public EditableGainGridControl()
        {
            InitializeComponent();
            InitializeVariables();
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
        }

        /// <summary>
        /// The assignment fires the property callback, but drawing waits for Loaded.
        /// </summary>
        public EditableGainGridControl(ObservableCollection<CurveTypeName> curveTypesList) : this()
        {
            CurveTypesList = curveTypesList;
        }

        private void InitializeVariables()
        {
            _SelectStartCell = null;
            _SelectedCells = new List<CurveCell>();
        }

        #endregion Constructor

        #region Event Handling

        /// <summary>
        /// First real draw; earlier calls to Draw returned early because IsLoaded was false.
        /// </summary>
        private void EditableGainGridControl_Loaded(object sender, RoutedEventArgs e)
        {
            Draw();
        }

        private void Audiogram_InputCurveChanged(object sender, PropertyChangedEventArgs e)
        {
            Draw();
        }

        #endregion Event Handling

        #region GUI

        /// <summary>
        /// Rebuilds the grid from nothing. Row definitions are added one per curve, and column
        /// definitions only while the first row is drawn, each just before the value cell in that
        /// column is placed, so the clamp in DeterminActualColumn/Row never pulls a cell back.
        /// Example with both labels on, two curves and the 11 default frequencies: the dummy row
        /// and column plus 2 rows and 11 columns give a 3 by 12 grid, with values in rows 1–2 and
        /// columns 1–11.
        /// </summary>
        public void Draw()
        {
            if (IsLoaded && CurveTypesList != null && CurveTypesList.Count > 0)
            {
                // Assigning the property fires the callback, which runs a nested Draw; this outer
                // call then carries on and rebuilds the grid again.
                if (DisplayableFrequencies == null || DisplayableFrequencies.Count == 0)
                {
                    DisplayableFrequencies = _Frequencies;
                }

                SetUpNewLayout();

                DrawAllLabelCell();

                for (int GridRow = 0; GridRow < CurveTypesList.Count; GridRow++)
                {
                    CurveTypeName curve = CurveTypesList[GridRow];

                    DrawRowLabelCell(curve, GridRow);

                    for (int GridColumn = 0; GridColumn < DisplayableFrequencies.Count; GridColumn++)
                    {
                        if (GridRow == 0)
                        {
                            // Column headers are built from a CurveTypeName carrying AllCurveTypes
                            // and AllInputLevels, so they belong to no single curve.
                            DrawColumnLabelCell(new CurveTypeName(DisplayableFrequencies, CurveTypes.AllCurveTypes, InputLevels.AllInputLevels, null, string.Empty), GridColumn);
                        }

                        DrawValueCell(curve, GridColumn, GridRow);
                    }
                }

                // Runs after every cell exists, because the TextBoxes come from the cell templates
                // and are only found once layout has applied them.
                AddKeyCellKeyDownEvent();
            }
        }

        /// <summary>
        /// The corner cell is drawn only when both the header row and the header column are shown.
        /// Both of its header flags are set, which the selection code treats as select-all.
        /// </summary>
        private void DrawAllLabelCell()
        {
            if (DisplayCurveLabel && DisplayFrequencyLabels)
            {
                CurveCell labelCell = new CurveCell()
                {
                    Text = SelectAllString == null ? string.Empty : SelectAllString.StringValue,
                    Header = SelectAllString,
                    IsColHeaderCell = true,
                    IsRowHeaderCell = true,
                    Column = 0,
                    Row = 0,
                    CellCurveType = CurveTypes.AllHeaderCells
                };

                // Add the label
                CreateCell(labelCell, HeaderTemplate);
            }
        }

        private void DrawColumnLabelCell(CurveTypeName curveTypeName, int column)
        {
            // A column definition is added even when labels are hidden, so the grid always has one
            // column per frequency.
            RootGrid.ColumnDefinitions.Add(new ColumnDefinition());

            // Add the label
            if (DisplayFrequencyLabels)
            {
                // Add the Column(Frequency)
                ObjectName columnObjectName = GetColumnHeader((double)DisplayableFrequencies[column]);

                // Column is computed after the new ColumnDefinition exists, so
                // DeterminActualColumn's clamp leaves it in place.
                CurveCell labelCell = new CurveCell()
                {
                    Text = columnObjectName.StringValue,
                    Header = columnObjectName,
                    IsColHeaderCell = true,
                    IsEnabled = true,
                    Column = DeterminActualColumn(column),
                    Row = 0,
                    CellCurveType = curveTypeName.CurveType,
                    CellInputLevel = curveTypeName.InputLevel
                };

                // Add the label
                CreateCell(labelCell, HeaderTemplate);
            }
        }

        private void DrawRowLabelCell(CurveTypeName curveTypeName, int row)
        {
            // One row definition per curve, added whether or not the label is shown.
            RootGrid.RowDefinitions.Add(new RowDefinition());

            // Add the label
            if (DisplayCurveLabel)
            {
                // Add the level
                ObjectName rowObjectName = GetRowHeader(curveTypeName);

                // Text falls back to empty when GetRowHeader finds no header, which happens when
                // the curve has both AllCurveTypes and AllInputLevels.
                CurveCell labelCell = new CurveCell()
                {
                    Text = rowObjectName == null ? string.Empty : rowObjectName.StringValue,
                    Header = rowObjectName,
                    IsRowHeaderCell = true,
                    IsEnabled = true,
                    Column = 0,
                    Row = DeterminActualRow(row),
                    CellCurveType = curveTypeName.CurveType,
                    CellInputLevel = curveTypeName.InputLevel
                };

                // Add the label
                CreateCell(labelCell, HeaderTemplate);
            }
        }

        /// <summary>
        /// Builds one value cell. Its value is the curve's intensity at the column's frequency, or
        /// 0 when the curve, its pairs or that key are missing, or the stored intensity is NaN.
        /// </summary>
        private void DrawValueCell(CurveTypeName curveTypeName, int column, int row)
        {
            CurveCell cell = new CurveCell()
            {
                IsEnabled = true,
                Column = DeterminActualColumn(column),
                Row = DeterminActualRow(row),
                CellCurveType = curveTypeName.CurveType,
                CellInputLevel = curveTypeName.InputLevel
            };

            // The key lookup is exact double equality, so a column of 750.0 matches only a pair
            // keyed exactly 750.0.
            if (curveTypeName.SysCurve != null
                && curveTypeName.SysCurve.Pairs != null
                && curveTypeName.SysCurve.Pairs.ContainsKey(DisplayableFrequencies[column]))
            {
                double hl = curveTypeName.SysCurve.Pairs[DisplayableFrequencies[column]].Intensity;

                if (!double.IsNaN(hl))
                {
                    cell.CellValue = hl;
                }
                else
                {
                    cell.CellValue = 0;
                }
            }
            else
            {
                cell.CellValue = 0;
            }

            // Add the value
            CreateCell(cell, CellTemplate);
        }

        /// <summary>
        /// Adds amount to every selected cell, header cells included, clamping to the intensity
        /// range. Example with limits -10 and 120: 115 + 10 reaches 120 and is set to 120, and -5 -
        /// 10 falls to -15 and is set to -10. Focus then moves to the first editable selected cell.
        /// </summary>
        public void UpdateSelectedCells(double amount)
        {
            bool updateAllOnSelected = UpdateAllOnSelected;

            // If the flag was true, clearing it fires the property callback and Draw rebuilds
            // every cell; the refresh below rebinds _SelectedCells to the new cell objects so the
            // loop edits cells that are actually shown. While the flag is off, any TextChanged
            // raised by these edits does not copy text to other cells.
            UpdateAllOnSelected = false;
            RefreshSelectedCells();
            try
            {
                for (int i = 0; i < _SelectedCells.Count; i++)
                {
                    if ((_SelectedCells[i].CellValue + amount) >= MaximumIntensity)
                    {
                        _SelectedCells[i].CellValue = MaximumIntensity;
                    }
                    else if ((_SelectedCells[i].CellValue + amount) <= MinimumIntensity)
                    {
                        _SelectedCells[i].CellValue = MinimumIntensity;
                    }
                    else
                    {
                        _SelectedCells[i].CellValue = _SelectedCells[i].CellValue + amount;
                    }
                }

                SelectNextEditableCellSelected();
            }
            finally
            {
                // Restored in finally even if the loop throws; restoring can redraw again, so the
                // selection is rebound once more.
                UpdateAllOnSelected = updateAllOnSelected;
                RefreshSelectedCells();
            }
        }

        /// <summary>
        /// Maps the old selection onto the CurveCell objects now in the grid by row and column;
        /// positions no longer in the grid drop out.
        /// </summary>
        private void RefreshSelectedCells()
        {
            List<CurveCell> selected = _SelectedCells;
            _SelectedCells = GetAllCurveCells().Where(cell => selected.Exists(s => s.Row == cell.Row && s.Column == cell.Column)).ToList();
        }

        /// <summary>
        /// Wraps a CurveCell in a ContentPresenter, places it in RootGrid and wires mouse handlers,
        /// plus KeyDown for value cells only.
        /// </summary>
        private ContentPresenter CreateCell(CurveCell content, DataTemplate template)
        {
            // Create cell
            ContentPresenter contentPresenter = new ContentPresenter();
            contentPresenter.Content = content;

            // This is how selection survives a redraw: the new cell is marked selected if the old
            // _SelectedCells holds a cell at the same row and column.
            content.IsSelected = _SelectedCells.Exists(cell => cell.Row == content.Row && cell.Column == content.Column);

            contentPresenter.ContentTemplate = template;


            contentPresenter.MouseDown += Cell_MouseDown;
            contentPresenter.MouseEnter += Cell_MouseEnter;

            if (!content.IsColHeaderCell && !content.IsRowHeaderCell)
            {
                contentPresenter.KeyDown += Cell_KeyDown;
            }

            RootGrid.Children.Add(contentPresenter);
            Grid.SetColumn(contentPresenter, content.Column);
            Grid.SetRow(contentPresenter, content.Row);

            return contentPresenter;
        }

        #endregion GUI

        #region Interface Members

        /// <summary>
        /// Writes the value into the curve list first, then raises InputLevelChanged,
        /// InputCurveTypeChanged and InputCurveChanged in that order, so every handler sees the
        /// list already updated.
        /// </summary>
        private void UpdateCurve(CurveCell curveCell, double frequency, double value)
        {
            UpdateInternalCurveTypesList(curveCell, frequency, value);

            if (InputLevelChanged != null)
            {
                InputLevelChanged(this, curveCell.CellInputLevel, new RoutedEventArgs());
            }

            UpdateCurveType(curveCell);

            if (InputCurveChanged != null)
            {
                InputCurveChanged(this, frequency, value, new RoutedEventArgs());
            }
        }

        private void UpdateCurveType(CurveCell curveCell)
        {
            if (InputCurveTypeChanged != null)
            {
                InputCurveTypeChanged(this, curveCell.CellCurveType, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Removing a point writes 0 into the curve at that frequency rather than deleting the
        /// pair, then raises InputCurveRemoved.
        /// </summary>
        private void RemoveCurvePoint(CurveCell curveCell, double frequency)
        {
            UpdateInternalCurveTypesList(curveCell, frequency, 0);

            if (InputCurveRemoved != null)
            {
                InputCurveRemoved(this, frequency, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Finds the first curve whose input level matches the cell's (unless the cell carries
        /// AllInputLevels) or whose curve type matches (unless it carries AllCurveTypes). Only that
        /// first match is considered; if it has no pair at this frequency, nothing is written and
        /// the search stops.
        /// </summary>
        private void UpdateInternalCurveTypesList(CurveCell curveCell, double frequency, double value)
        {
            for (int i = 0; i < CurveTypesList.Count; i++)
            {
                if ((curveCell.CellInputLevel != InputLevels.AllInputLevels && CurveTypesList[i].InputLevel == curveCell.CellInputLevel)
                    || (curveCell.CellCurveType != CurveTypes.AllCurveTypes && CurveTypesList[i].CurveType == curveCell.CellCurveType))
                {
                    //update the curve with that frequency
                    if (CurveTypesList[i].SysCurve.Pairs.ContainsKey(frequency))
                    {
                        CurveTypesList[i].SysCurve[frequency] = value;
                    }

                    //no need to check more, break..
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the cells in RootGrid.Children order, which is creation order: the corner cell,
        /// then for each row its label, any column labels and its value cells. Selection lists and
        /// Tab navigation inherit this order.
        /// </summary>
        private List<CurveCell> GetAllCurveCells()
        {
            List<CurveCell> cellList = new List<CurveCell>();

            for (int Idx = 0; Idx < RootGrid.Children.Count; Idx++)
            {
                ContentPresenter contentPresenter = RootGrid.Children[Idx] as ContentPresenter;

                if (contentPresenter != null)
                {
                    CurveCell cell = contentPresenter.Content as CurveCell;
                    if (cell != null)
                    {
                        cellList.Add(cell);
                    }
                }
            }

            return cellList;
        }

        /// <summary>
        /// Handles clicks. Read-only cells swallow the click. A header cell toggles, except that
        /// while the corner cell is selected a click on another header leaves that header selected.
        /// A value cell always becomes selected. The clicked cell becomes the drag anchor if it
        /// ended up selected, then the selection is rebuilt and focus moves to the first editable
        /// selected cell.
        /// </summary>
        private void Cell_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ContentPresenter cellPresenter = sender as ContentPresenter;

            if (cellPresenter != null)
            {
                CurveCell cell = cellPresenter.Content as CurveCell;
                if (cell != null)
                {
                    if (cell.IsReadOnly)
                    {
                        e.Handled = true;
                        return;
                    }

                    // The cell at grid position (0,0) is the corner cell only when both label sets
                    // are shown; otherwise it is whichever label or value cell sits there.
                    ContentPresenter mainButton = GetGridCellUI(0, 0);
                    CurveCell mainButtonCell = mainButton.Content as CurveCell;

                    if (cell.IsColHeaderCell || cell.IsRowHeaderCell)
                    {
                        if (ReferenceEquals(cell, mainButtonCell) || !mainButtonCell.IsSelected)
                        {
                            cell.IsSelected = !cell.IsSelected;
                        }
                        else
                        {
                            // With the corner selected this is always true, so a header click
                            // cannot clear its own selection.
                            cell.IsSelected = !cell.IsSelected || mainButtonCell.IsSelected;
                        }
                    }
                    else
                    {
                        cell.IsSelected = true;
                    }

                    if (cell.IsSelected)
                    {
                        _SelectStartCell = cell;
                    }
                    else
                    {
                        _SelectStartCell = null;
                    }

                    UpdateSelectionOnMouseDown(cell);
                    SelectNextEditableCellSelected();
                }
            }
        }

        /// <summary>
        /// Extends a drag selection while the left button is held and an anchor exists. Read-only
        /// cells and the corner cell are ignored and leave the selection unchanged.
        /// </summary>
        private void Cell_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _SelectStartCell != null)
            {
                ContentPresenter cellPresenter = sender as ContentPresenter;

                if (cellPresenter != null)
                {
                    CurveCell cell = cellPresenter.Content as CurveCell;
                    if (cell != null)
                    {
                        if (cell.IsReadOnly || (cell.IsRowHeaderCell && cell.IsColHeaderCell))
                        {
                            // Stop it from updatind the selection
                            e.Handled = true;
                            return;
                        }
                        UpdateSelection(cell);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the selection after a click. The corner cell selects or clears everything, a
        /// column header selects every cell in its grid column, a row header every cell in its grid
        /// row, and a value cell selects only cells for which clickedCell.Equals returns true. Any
        /// previous selection is replaced.
        /// </summary>
        private void UpdateSelectionOnMouseDown(CurveCell clickedCell)
        {
            _SelectedCells.Clear();

            List<CurveCell> cellList = GetAllCurveCells();
            if (cellList != null && cellList.Count > 0)
            {
                bool selected = clickedCell.IsSelected;

                if (clickedCell.IsColHeaderCell && clickedCell.IsRowHeaderCell)
                {
                    cellList.ForEach(cell => cell.IsSelected = selected);
                }
                else if (clickedCell.IsColHeaderCell)
                {
                    cellList.ForEach(cell => cell.IsSelected = selected && cell.Column == clickedCell.Column);
                }
                else if (clickedCell.IsRowHeaderCell)
                {
                    cellList.ForEach(cell => cell.IsSelected = selected && cell.Row == clickedCell.Row);
                }
                else
                {
                    cellList.ForEach(cell => cell.IsSelected = clickedCell.Equals(cell));
                }

                _SelectedCells.AddRange(cellList.Where(cell => cell.IsSelected));
            }
        }

        /// <summary>
        /// Selects the value cells in the rectangle between the anchor and the current cell; header
        /// cells use only their column or row span. Example: anchor at row 1, column 2 and current
        /// cell at row 3, column 5 select rows 1–3 in columns 2–5. A column header is then selected
        /// only if its whole column is, and the corner cell only if every column header is. Row
        /// header cells keep whatever IsSelected they had.
        /// </summary>
        private void UpdateSelection(CurveCell currentCell)
        {
            if (_SelectedCells != null)
            {
                _SelectedCells.Clear();
                List<CurveCell> cellList = GetAllCurveCells();

                if (cellList != null && cellList.Count > 0)
                {
                    List<CurveCell> valueCells = cellList.Where(cell => !cell.IsColHeaderCell && !cell.IsRowHeaderCell).ToList();

                    if (valueCells != null && valueCells.Count > 0)
                    {
                        if (currentCell.IsColHeaderCell)
                        {
                            valueCells.ForEach(cell => cell.IsSelected = IsBetween(cell.Column, currentCell.Column, _SelectStartCell.Column));
                        }
                        else if (currentCell.IsRowHeaderCell)
                        {
                            valueCells.ForEach(cell => cell.IsSelected = IsBetween(cell.Row, currentCell.Row, _SelectStartCell.Row));
                        }
                        else
                        {
                            valueCells.ForEach(cell => cell.IsSelected = IsBetween(cell.Column, currentCell.Column, _SelectStartCell.Column) && IsBetween(cell.Row, currentCell.Row, _SelectStartCell.Row));
                        }

                        List<CurveCell> colHeaders = cellList.Where(cell => cell.IsColHeaderCell && !cell.IsRowHeaderCell).ToList();

                        if (colHeaders != null && colHeaders.Count > 0)
                        {
                            // Example: if one value cell in column 4 is outside the rectangle,
                            // column 4's header is cleared, which in turn clears the corner cell.
                            colHeaders.ForEach(column => column.IsSelected = !valueCells.Exists(cell => cell.Column == column.Column && !cell.IsSelected));

                            CurveCell mainButton = cellList.FirstOrDefault(cell => cell.IsColHeaderCell && cell.IsRowHeaderCell);

                            if (mainButton != null)
                            {
                                mainButton.IsSelected = !colHeaders.Exists(column => !column.IsSelected);
                            }
                        }
                    }

                    _SelectedCells.AddRange(cellList.Where(cell => cell.IsSelected));
                }
            }
        }

        /// <summary>
        /// Forces a layout pass when the grid already has a width so the templates create their
        /// TextBoxes, then gives each TextBox the intensity limits and the TextChanged handler.
        /// When ActualWidth is 0 no layout is forced, and TextBoxes not yet created are skipped.
        /// </summary>
        private void AddKeyCellKeyDownEvent()
        {
            // recalculate the layout if Width there was ing a actual width...
            if (RootGrid.ActualWidth > 0)
            {
                UpdateLayout();
            }

            for (int Idx = 0; Idx < RootGrid.Children.Count; Idx++)
            {
                ContentPresenter contentPresenter = RootGrid.Children[Idx] as ContentPresenter;

                if (contentPresenter != null)
                {
                    TextBox textBox = UITreeHelper.FindVisualChild<TextBox>(contentPresenter);

                    if (textBox != null)
                    {
                        textBox.SetValue(NumericTextBoxProperties.MinValueProperty, MinimumIntensity);
                        textBox.SetValue(NumericTextBoxProperties.MaxValueProperty, MaximumIntensity);
                        textBox.TextChanged += Cell_TextChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Tab moves forward and Shift+Tab moves backward. With one cell selected, the selection
        /// itself moves; with several, focus moves within the selection. Handled is set only when
        /// one of these runs, so with nothing selected Tab keeps its default behaviour. Moving a
        /// single selection leaves the count at 1, so the second check does not also run.
        /// </summary>
        private void Cell_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                UIElement[] mainGridElements = GetMainGridElements();

                if (mainGridElements != null)
                {
                    if (_SelectedCells.Count == 1)
                    {
                        e.Handled = SelectNextCellOneSelected(mainGridElements, false);
                    }

                    if (_SelectedCells.Count > 1)
                    {
                        e.Handled = SelectNextCellMultipleSelected(mainGridElements, false);
                    }
                }
            }
            else if (e.Key == Key.Tab)
            {
                UIElement[] mainGridElements = GetMainGridElements();

                if (mainGridElements != null)
                {
                    if (_SelectedCells.Count == 1)
                    {
                        e.Handled = SelectNextCellOneSelected(mainGridElements, true);
                    }

                    if (_SelectedCells.Count > 1)
                    {
                        e.Handled = SelectNextCellMultipleSelected(mainGridElements, true);
                    }
                }
            }
        }

        /// <summary>
        /// Handles typing in a cell TextBox. It mirrors the text into the NumericTextBox value,
        /// maps the cell back to its frequency, and then either writes the parsed number into the
        /// curve or, for empty text, zeroes the point. Text that fails to parse and is not empty
        /// changes nothing for this cell. Afterwards the text may be copied to the other selected
        /// cells.
        /// </summary>
        private void Cell_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (tb != null)
            {
                tb.SetValue(NumericTextBoxProperties.ValueProperty, tb.Text);

                ContentPresenter contentPresenter = UITreeHelper.FindVisualParent<ContentPresenter>(tb);

                if (contentPresenter != null)
                {
                    CurveCell cell = contentPresenter.Content as CurveCell;

                    if (cell != null)
                    {
                        if (cell.IsReadOnly)
                        {
                            e.Handled = true;
                            return;
                        }

                        // Undoes the label column offset. Example with labels on and the default
                        // list: grid column 3 gives index 2, which is 500.0.
                        int gridColumn = DisplayCurveLabel ? cell.Column - 1 : cell.Column;

                        if (gridColumn < DisplayableFrequencies.Count)
                        {
                            // Get frequency 
                            double frequency = DisplayableFrequencies[gridColumn];

                            double textValue = double.NaN;

                            // Parse value
                            if (!double.TryParse(tb.Text, out textValue))
                            {
                                // Empty text takes this path because TryParse, using the current
                                // culture, fails on it; the curve type event is raised before the
                                // point is zeroed.
                                if (string.IsNullOrEmpty(tb.Text))
                                {
                                    UpdateCurveType(cell);
                                    RemoveCurvePoint(cell, frequency);

                                    if (!_UpdateSelectedCellsInProgress)
                                    {
                                        FocusAndSetCaretIndexOrHighlighText(GetGridCellUI(cell.Row, cell.Column), -1);
                                    }
                                }
                            }
                            else if (textValue != double.NaN)
                            {
                                UpdateCurve(cell, frequency, textValue);

                                if (!_UpdateSelectedCellsInProgress)
                                {
                                    ContentPresenter cellContentPresenter = GetGridCellUI(cell.Row, cell.Column);

                                    if (cellContentPresenter != null)
                                    {
                                        // A single character typed with the caret before it (caret
                                        // 0) selects all the text; otherwise the caret is put back
                                        // where it was after focus moves.
                                        FocusAndSetCaretIndexOrHighlighText(cellContentPresenter, tb.Text.Length == 1 && tb.Text.Length > tb.CaretIndex ? -1 : tb.CaretIndex);
                                    }
                                }
                            }
                        }
                    }
                }

                // update all cells
                if (!_UpdateSelectedCellsInProgress && UpdateAllOnSelected)
                {
                    // Copies the text into every selected value cell that is not read-only. Any
                    // TextChanged this raises runs with the flag set, so it updates its own curve
                    // but neither refocuses nor copies again.
                    _UpdateSelectedCellsInProgress = true;

                    for (int i = 0; i < _SelectedCells.Count; i++)
                    {
                        if (!_SelectedCells[i].IsColHeaderCell &&
                            !_SelectedCells[i].IsRowHeaderCell &&
                            !_SelectedCells[i].IsReadOnly)
                        {
                            _SelectedCells[i].Text = tb.Text;
                        }
                    }
                    _UpdateSelectedCellsInProgress = false;
                }
            }
        }

        /// <summary>
        /// Detaches the handlers from the old presenters and their TextBoxes, then empties the
        /// grid. The single row and column added at the end hold the header cells, or the first
        /// value cells when labels are hidden; with labels hidden, one trailing row or column then
        /// stays empty.
        /// </summary>
        private void SetUpNewLayout()
        {
            for (int Idx = 0; Idx < RootGrid.Children.Count; Idx++)
            {
                ContentPresenter contentPresenter = RootGrid.Children[Idx] as ContentPresenter;

                if (contentPresenter != null)
                {
                    contentPresenter.MouseDown -= Cell_MouseDown;
                    contentPresenter.MouseEnter -= Cell_MouseEnter;

                    CurveCell cell = contentPresenter.Content as CurveCell;

                    if (cell != null && !cell.IsColHeaderCell && !cell.IsRowHeaderCell)
                    {
                        contentPresenter.KeyDown -= Cell_KeyDown;
                    }

                    TextBox textBox = UITreeHelper.FindVisualChild<TextBox>(contentPresenter);

                    if (textBox != null)
                    {
                        textBox.TextChanged -= Cell_TextChanged;
                    }
                }
            }

            RootGrid.ColumnDefinitions.Clear();
            RootGrid.RowDefinitions.Clear();
            RootGrid.Children.Clear();

            // Add a Dummy row
            RootGrid.RowDefinitions.Add(new RowDefinition());

            // Add a Dummy column
            RootGrid.ColumnDefinitions.Add(new ColumnDefinition());
        }

        /// <summary>
        /// Copies the grid's children, in insertion order, into a new array, which may be empty.
        /// </summary>
        private UIElement[] GetMainGridElements()
        {
            UIElement[] elements = new UIElement[RootGrid.Children.Count];
            RootGrid.Children.CopyTo(elements, 0);

            return elements;
        }

        private ContentPresenter GetGridCellUI(int row, int column)
        {
            UIElement[] elements = GetMainGridElements();
            if (elements != null)
            {
                return GetGridCellUI(elements, row, column);
            }
            return null;
        }

        /// <summary>
        /// Linear search by the Grid.Row and Grid.Column attached values; returns the first
        /// presenter at that position, or null.
        /// </summary>
        private ContentPresenter GetGridCellUI(UIElement[] elements, int row, int column)
        {
            for (int i = 0; i < elements.Length; i++)
            {
                ContentPresenter uiContentPresenter = elements[i] as ContentPresenter;
                if (uiContentPresenter != null && row == Grid.GetRow(uiContentPresenter) && column == Grid.GetColumn(uiContentPresenter))
                {
                    return uiContentPresenter;
                }
            }

            return null;
        }

        /// <summary>
        /// Inclusive range check that accepts the bounds in either order; IsBetween(4, 5, 2) is
        /// true.
        /// </summary>
        private static bool IsBetween(int value, int valueOne, int valueTwo)
        {
            if (valueOne < valueTwo)
            {
                return (value >= valueOne && value <= valueTwo);
            }
            else
            {
                return (value >= valueTwo && value <= valueOne);
            }
        }

        /// <summary>
        /// A curve with a specific type takes its header string from CurveNameId. If there is none
        /// and the curve has a specific input level, the SysCurve's level is looked up in
        /// RowStringIDs; an unlisted level above 0 is shown as its number, and any other level as
        /// the InputLevel enum name. Returns null when both are the "All" values.
        /// </summary>
        private ObjectName GetRowHeader(CurveTypeName curveTypeName)
        {
            ObjectName header = null;

            if (curveTypeName.CurveType != CurveTypes.AllCurveTypes)
            {
                header = _StringServiceManager.GetString(curveTypeName.CurveNameId);
            }

            if (curveTypeName.InputLevel != InputLevels.AllInputLevels && header == null)
            {
                double inputLevel = curveTypeName.SysCurve.GetInputLevel();

                if (NineGainHandleConstants.RowStringIDs.ContainsKey(inputLevel))
                {
                    header = _StringServiceManager.GetString(NineGainHandleConstants.RowStringIDs[inputLevel]);
                }
                else if (inputLevel > 0)
                {
                    header = new ObjectName(-1, inputLevel.ToString());
                }
                else
                {
                    header = new ObjectName(-1, curveTypeName.InputLevel.ToString());
                }
            }

            return header;
        }

        /// <summary>
        /// Frequencies below 1000 are shown as plain numbers; larger ones are divided by 1000 and
        /// given a K. Example: 1500 becomes "1.5K", or "1,5K" in a culture that uses a decimal
        /// comma, since both branches format with the current culture.
        /// </summary>
        private ObjectName GetColumnHeader(double frequency)
        {
            if (frequency < 1000)
            {
                return new ObjectName(-1, frequency.ToString(CultureInfo.CurrentCulture));
            }

            return new ObjectName(-1, string.Format("{0}K", frequency / 1000));
        }


		/// <summary>
		/// Adds one for the label column, then clamps to the last column definition, so the caller
		/// must have added that column's definition first. Example with labels on: frequency index
		/// 0 maps to grid column 1.
		/// </summary>
		private int DeterminActualColumn (int column){
			if (DisplayCurveLabel) {
				column ++;
			}
			if (column > RootGrid.ColumnDefinitions.Count -1) {
				column = RootGrid.ColumnDefinitions.Count -1;
			}
			return column;
        }

		/// <summary>
		/// Same rule for rows: adds one for the frequency header row and clamps to the last row
		/// definition.
		/// </summary>
		private int DeterminActualRow (int row){
			if (DisplayFrequencyLabels) {
				row++;
			}
			if (row > RootGrid.RowDefinitions.Count -1) {
				row = RootGrid.RowDefinitions.Count -1;
			}
			return row;
        }

        /// <summary>
        /// Emptying the list before redrawing makes CreateCell mark every new cell unselected.
        /// </summary>
        public void ClearSelection()
        {
            if (_SelectedCells != null)
            {
                _SelectedCells.Clear();
            }
            
            Draw();
            UIFocusManager.SetFocusOnActiveElementInScope(this);
        }

        private void FocusAndHighlighText(ContentPresenter contentPresenter)
        {
            FocusAndSetCaretIndexOrHighlighText(contentPresenter, -1);
        }

        /// <summary>
        /// Focuses the presenter's scope, then handles the TextBox inside it; a negative caretIndex
        /// selects all text.
        /// </summary>
        private void FocusAndSetCaretIndexOrHighlighText(ContentPresenter contentPresenter, int caretIndex)
        {
            if (contentPresenter != null)
            {
                UIFocusManager.SetFocusOnActiveElementInScope(contentPresenter);
                FocusAndSetCaretIndexOrHighlighText(UITreeHelper.FindVisualChild<TextBox>(contentPresenter), caretIndex);
            }
        }

        /// <summary>
        /// Select-all needs no focus call here because the caller has already focused the
        /// presenter's scope; a caret position focuses the TextBox itself before moving the caret.
        /// </summary>
        private void FocusAndSetCaretIndexOrHighlighText(TextBox textBox, int caretIndex)
        {
            if (textBox != null)
            {
                if (caretIndex < 0)
                {
                    textBox.SelectAll();
                }
                else
                {
                    UIFocusManager.SetFocusOnActiveElementInScope(textBox);
                    textBox.CaretIndex = caretIndex;
                }
            }
        }

        /// <summary>
        /// Focuses the first selected cell, in _SelectedCells order, that is an editable value
        /// cell, and selects its text.
        /// </summary>
        private void SelectNextEditableCellSelected()
        {
            UIElement[] mainGridElements = GetMainGridElements();
            if (mainGridElements != null)
            {
                for (int i = 0; i < _SelectedCells.Count; i++)
                {
                    ContentPresenter cellContentPresenter = GetGridCellUI(mainGridElements, _SelectedCells[i].Row, _SelectedCells[i].Column);

                    if (cellContentPresenter != null)
                    {
                        CurveCell cell = cellContentPresenter.Content as CurveCell;

                        if (cell != null && !cell.IsReadOnly && !cell.IsColHeaderCell && !cell.IsRowHeaderCell)
                        {
                            FocusAndHighlighText(cellContentPresenter);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the grid children forward or backward until it passes the selected cell, then
        /// makes the next editable value cell the only selection and focuses it. Reaching the end
        /// wraps once to the start; reaching the end a second time, or meeting the selected cell
        /// again with nothing chosen, returns false. Example: with the last value cell selected,
        /// Tab wraps to the first value cell in grid order.
        /// </summary>
        private bool SelectNextCellOneSelected(UIElement[] elements, bool traverseForwards)
        {
            int start = 0;
            int increment = 1;
            int end = elements.Length - 1;

            if (traverseForwards)
            {
                start = 0;
                increment = 1;
                end = elements.Length - 1;
            }
            else
            {
                start = elements.Length - 1;
                increment = -1;
                end = 0;
            }

            if (_SelectedCells.Count > 0)
            {
                ContentPresenter cellContentPresenter = GetGridCellUI(elements, _SelectedCells[0].Row, _SelectedCells[0].Column);

                if (cellContentPresenter != null)
                {
                    CurveCell cell = cellContentPresenter.Content as CurveCell;
                    if (cell != null)
                    {
                        ContentPresenter uiContentPresenter;
                        CurveCell currentCell;
                        bool encounteredPreviouslySelectedCell = false;
                        bool encounteredFinalEditableTextbox = false;

                        // The loop condition depends on the direction, since end is the last index
                        // when moving forward and 0 when moving backward.
                        for (int i = start; traverseForwards ? i <= end : i >= end; i += increment)
                        {
                            uiContentPresenter = elements[i] as ContentPresenter;

                            if (uiContentPresenter != null)
                            {
                                currentCell = uiContentPresenter.Content as CurveCell;

                                if (currentCell != null)
                                {
                                    if (encounteredPreviouslySelectedCell && !currentCell.IsColHeaderCell && !currentCell.IsRowHeaderCell && !currentCell.IsReadOnly)
                                    {
                                        cell.IsSelected = false;
                                        currentCell.IsSelected = true;
                                        UpdateSelectionOnMouseDown(currentCell);
                                        FocusAndHighlighText(uiContentPresenter);
                                        return true;
                                    }

                                    if (ReferenceEquals(cell, currentCell))
                                    {
                                        if (encounteredPreviouslySelectedCell)
                                        {
                                            return false;
                                        }

                                        encounteredPreviouslySelectedCell = true;
                                    }

                                    // Wrapping sets i one step before start, so the increment
                                    // brings it back to start. encounteredFinalEditableTextbox
                                    // makes sure this wrap happens only once.
                                    if (i == end)
                                    {
                                        if (!encounteredPreviouslySelectedCell || encounteredFinalEditableTextbox)
                                        {
                                            return false;
                                        }

                                        if (traverseForwards)
                                        {
                                            i = start - 1;
                                        }
                                        else
                                        {
                                            i = start + 1;
                                        }

                                        encounteredFinalEditableTextbox = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Walks _SelectedCells rather than the grid, finds the cell whose TextBox has focus, and
        /// focuses the next editable value cell in the selection; the selection itself is not
        /// changed. It wraps once, and returns false when no selected TextBox has focus or no later
        /// editable cell exists.
        /// </summary>
        private bool SelectNextCellMultipleSelected(UIElement[] uiElements, bool traverseForwards)
        {
            int start = 0;
            int increment = 1;
            int end = uiElements.Length - 1;

            if (traverseForwards)
            {
                start = 0;
                increment = 1;
                end = _SelectedCells.Count - 1;
            }
            else
            {
                start = _SelectedCells.Count - 1;
                increment = -1;
                end = 0;
            }

            bool encounteredFocusedTexbox = false;
            bool encounteredFinalEditableTextbox = false;

            for (int i = start; traverseForwards ? i <= end : i >= end; i += increment)
            {
                ContentPresenter cellContentPresenter = GetGridCellUI(uiElements, _SelectedCells[i].Row, _SelectedCells[i].Column);

                if (cellContentPresenter != null)
                {
                    if (encounteredFocusedTexbox)
                    {
                        CurveCell cell = cellContentPresenter.Content as CurveCell;

                        if (cell != null && !cell.IsColHeaderCell && !cell.IsRowHeaderCell && !cell.IsReadOnly)
                        {
                            FocusAndHighlighText(cellContentPresenter);
                            return true;
                        }
                    }

                    TextBox textBox = UITreeHelper.FindVisualChild<TextBox>(cellContentPresenter);
                    if (textBox != null && textBox.IsFocused)
                    {
                        encounteredFocusedTexbox = true;
                    }

                    if (i == end)
                    {
                        if (!encounteredFocusedTexbox || encounteredFinalEditableTextbox)
                        {
                            return false;
                        }
                        if (traverseForwards)
                        {
                            i = start - 1;
                        }
                        else
                        {
                            i = start + 1;
                        }

                        encounteredFinalEditableTextbox = true;
                    }
                }
            }

            return false;
        }

        #endregion Interface

        #region Methods
        /// <summary>
        /// Replacing the collection fires the property callback and redraws. An empty argument list
        /// gives an empty collection, and Draw then does nothing, leaving the previously drawn grid
        /// in place.
        /// </summary>
        public void SetCurveList(params CurveTypeName[] curveTypesList)
        {
            CurveTypesList = new ObservableCollection<CurveTypeName>(curveTypesList.ToList());
        }
        #endregion Methods
    }
}
