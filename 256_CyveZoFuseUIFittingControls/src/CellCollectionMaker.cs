/*
 * Fills and refreshes a flat, row-major collection of gain grid cells from a set of curves and the
 * grid's layout settings. SetRunTimeData first trims the collection to rows times columns and
 * notes whether its size changed. It then walks the rows: row 0 becomes column headers, and each
 * later row is built through CreateCellVM as a CR, MPO or response row chosen by its title. A
 * cell's index is row * column count + column, and the same index math places cells, finds their
 * header parents and picks their labels. GetDesignTimeData builds a separate numbered grid without
 * curves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.GainGridControl;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.FittingControls
{
    internal class CellCollectionMaker
    {
        #region Data Members

        /// <summary>
        /// Set on each SetRunTimeData call with non-null cells, to whether the collection count
        /// differed from rows times columns before trimming. While it is true, CreateCellVM
        /// rewrites cell layout and parent links.
        /// </summary>
        private bool IsSizeChanged;

        /// <summary>
        /// Stored by SetRunTimeData. When true, CreateCellVM also rewrites the layout of cells
        /// whose curve is CR or MPO, even if the grid size is unchanged.
        /// </summary>
        private bool IsCrMpoToggled;

        private CurveCollection _Curves;

        private IStringServiceManager _StringServiceManager;

        private GainGridProperties _GainGridProperties;

        /// <summary>
        /// Row count of the grid including the header row, or 0 without properties, in which case
        /// SetRunTimeData builds no rows.
        /// </summary>
        private int _RowsCount
        {
            get
            {
                if (!_GainGridProperties.IsNull())
                {
                    return _GainGridProperties.RowsCount;
                }

                return 0;
            }
        }

        /// <summary>
        /// Column count including the header column. It is the stride of the flat cell index, so a
        /// wrong value shifts every cell.
        /// </summary>
        private int _ColumnsCount
        {
            get
            {
                if (!_GainGridProperties.IsNull())
                {
                    return _GainGridProperties.ColumnsCount;
                }

                return 0;
            }
        }

        private ArgumentValidator _Validator = new ArgumentValidator();

        #endregion Data Members

        #region Constructors

        /// <summary>
        /// All three arguments are checked for null through the validator before being stored.
        /// </summary>
        public CellCollectionMaker(IStringServiceManager stringServiceManager, GainGridProperties gainGridProperties,
                                   CurveCollection curves)
        {
            this._Validator.VerifyParamsNonNull(new object[] { stringServiceManager, gainGridProperties, curves });

            this._StringServiceManager = stringServiceManager;
            this._GainGridProperties = gainGridProperties;
            this._Curves = curves;
        }

        #endregion Constructors

        #region Setters

        /// <summary>
        /// Entry point for live data. The cells are trimmed before any row is built, and rows are
        /// built only when there is at least one curve; with no curves the trimmed cells are left
        /// as they are. Row 0 must be built first, because later rows can link themselves as
        /// children of the column headers held in row 0.
        /// </summary>
        public void SetRunTimeData(ObservableCollection<IGainCell> cells, bool isCrMpoToggled = false)
        {
            IsCrMpoToggled = isCrMpoToggled;
            ReinitializeCellsCollection(cells);

            if (this._Curves != null && this._Curves.Any())
            {
                for (int r = 0; r < _RowsCount; r++)
                {
                    if (r == 0)
                    {
                        CreateColumnHeader(cells, r);
                    }
                    else
                    {
                        CreateRows(cells, r);
                    }
                }
            }
        }

        private void ReinitializeCellsCollection(ObservableCollection<IGainCell> cells)
        {
            if (cells != null)
            {
                // Example: 5 row titles and 6 frequencies give 6 x 7 = 42 expected cells.
                var maxIndex = _RowsCount * _ColumnsCount;

                IsSizeChanged = maxIndex != cells.Count ? true : false;
                // this check needed to be done before removing cells, other it will be always true
                if (IsSizeChanged)
                {
                    this.RemoveChildrenFromParentCells(cells);
                }

                // Extra cells are removed only when the collection is too long. A short collection
                // is filled later, when CreateCellVM adds new cells.
                if (maxIndex < cells.Count)
                {
                    this.RemoveExtraCells(cells, maxIndex);
                }
            }
        }

        /// <summary>
        /// Removes from the end down to maxIndex so the indices still to be removed stay valid.
        /// With 50 cells and maxIndex 42, indices 49 down to 42 go, leaving 42. A failed removal is
        /// logged and the loop continues.
        /// </summary>
        private void RemoveExtraCells(ObservableCollection<IGainCell> cells, int maxIndex)
        {
            if (cells != null)
            {
                for (int i = cells.Count - 1; i > maxIndex - 1; i--)
                {
                    try
                    {
                        cells.RemoveAt(i);
                    }
                    catch (Exception)
                    {
                        Logger.LogData("Error! got out of range by" + i, false);
                    }
                }
            }
        }

        /// <summary>
        /// Header cells keep their children across calls, so after a size change their lists are
        /// emptied before CreateCellVM links the cells again.
        /// </summary>
        private void RemoveChildrenFromParentCells(ObservableCollection<IGainCell> cells)
        {
            if (cells != null)
            {
                cells.Where(c => c != null && c.IsHeader && c.Children != null).ToList().ForEach(c => c.Children.Clear());
            }
        }

        /// <summary>
        /// Row titles are offset by one because row 0 holds the column headers, so row 1 uses
        /// RowTitles[0]. A row titled CR or MPO is treated as such only when HasCR or HasMPO is
        /// set; otherwise it falls through to a response row.
        /// </summary>
        private void CreateRows(ObservableCollection<IGainCell> cells, int row)
        {
            if (cells != null && _Curves.Any() && _GainGridProperties.RowTitles.IsValidIndex(row - 1))
            {
                if (_GainGridProperties.HasCR && _GainGridProperties.RowTitles[row - 1] == "CR")
                {
                    CreateCRRow(cells, row);
                }
                else if (_GainGridProperties.HasMPO && _GainGridProperties.RowTitles[row - 1] == "MPO")
                {
                    CreateMPORow(cells, row);
                }
                else
                {
                    CreateResposeRows(cells, row);
                }
            }
        }

        /// <summary>
        /// Builds a new grid for design time, without curves or the string service. Every cell
        /// shows its flat index, row 0 and column 0 are headers, and every cell of a row titled
        /// "CR", header included, is read-only. With null properties the collection comes back
        /// empty.
        /// </summary>
        public static ObservableCollection<IGainCell> GetDesignTimeData(GainGridProperties gainGridProperties)
        {
            ObservableCollection<IGainCell> cells = new ObservableCollection<IGainCell>();

            if (!gainGridProperties.IsNull())
            {
                int i = 0;

                bool isRowHedaer = false;

                bool isReadOnly = false;
                for (int r = 0; r < gainGridProperties.RowsCount; r++)
                {
                    // The read-only flag is set per row, and the title index is r - 1 because row
                    // 0 is the header row.
                    isReadOnly = r != 0 && gainGridProperties.RowTitles[r - 1] == "CR";

                    for (int c = 0; c < gainGridProperties.ColumnsCount; c++)
                    {
                        isRowHedaer = r == 0 || c == 0;

                        GainCellViewModel cell = new GainCellViewModel
                        {
                            Content = i.ToString(),
                            IsHeader = isRowHedaer,
                            IsReadOnly = isReadOnly,
                            Row = r,
                            Column = c,
                        };

                        cells.Add(cell);
                        i++;
                    }
                }
            }

            return cells;
        }

        /// <summary>
        /// Chooses the input level by row position, not by row title: row 1 is soft, row 2 is
        /// medium, or loud when there is no mid level, and row 3 and beyond fall back to soft
        /// unless row 3, which is loud. A row without a matching response curve still gets its cells,
        /// with no bound point, so the rows after it keep their places.
        /// </summary>
        private void CreateResposeRows(ObservableCollection<IGainCell> cells, int row)
        {
            // Index of the row's header cell; for example, with 7 columns row 2 starts at 14.
            var index = _ColumnsCount * row;

            var inputLevel = GetSoundInputLevel(SoundLevel.Soft);

            switch (row)
            {
                case 2:
                    inputLevel = _GainGridProperties.HasMidInputLevel ? GetSoundInputLevel(SoundLevel.Medium) : GetSoundInputLevel(SoundLevel.Loud);
                    break;
                case 3:
                    inputLevel = GetSoundInputLevel(SoundLevel.Loud);
                    break;
            }

            SysCurve curve = this._Curves.GetCurveByType(CurveTypes.Response, inputLevel);

            // Response cells are disabled only in a linear grid shown in output view.
            bool isEnabled = _GainGridProperties.IsLinear && _GainGridProperties.IsOutputView ? false : true;

            this.CreateCellVM(cells, row, curve, index, false, true, isEnabled);
        }

        /// <summary>
        /// Maps a loudness band to a concrete input level, preferring the level present in
        /// InputLevels. Medium is DB65 if listed, else DB70; loud is DB80 if listed, else DB90;
        /// soft is always DB50. Without properties or an InputLevels list it returns Undefined.
        /// </summary>
        private InputLevels GetSoundInputLevel(SoundLevel soundLevel)
        {
            var inputLevel = InputLevels.Undefined;

            if (_GainGridProperties != null && _GainGridProperties.InputLevels != null)
            {
                switch (soundLevel)
                {
                    case SoundLevel.Soft:
                        inputLevel = InputLevels.DB50;
                        break;
                    case SoundLevel.Medium:
                        inputLevel = _GainGridProperties.InputLevels.Contains(InputLevels.DB65) ? InputLevels.DB65 : InputLevels.DB70;
                        break;
                    case SoundLevel.Loud:
                        inputLevel = _GainGridProperties.InputLevels.Contains(InputLevels.DB80) ? InputLevels.DB80 : InputLevels.DB90;
                        break;
                }
            }

            return inputLevel;
        }

        /// <summary>
        /// Row 0 starts at index 0. The null curve leaves every column header without a bound point
        /// and with the default curve type and input level.
        /// </summary>
        private void CreateColumnHeader(ObservableCollection<IGainCell> cells, int row)
        {
            var index = 0;

            this.CreateCellVM(cells, row, null, index, false, true, true);
        }

        /// <summary>
        /// Its cells get integer values and stay editable, unlike the CR row.
        /// </summary>
        private void CreateMPORow(ObservableCollection<IGainCell> cells, int row)
        {
            if (this._Curves != null)
            {
                // Like the CR row, the MPO row is created even when no MPO curve is found.
                var curve = this._Curves.GetCurveByType(CurveTypes.MPO);

                var index = _ColumnsCount * row;

                this.CreateCellVM(cells, row, curve, index, false, true, true);
            }
        }

        /// <summary>
        /// Its cells are read-only and are not flagged as integer-valued.
        /// </summary>
        private void CreateCRRow(ObservableCollection<IGainCell> cells, int row)
        {
            if (this._Curves != null)
            {
                var curve = this._Curves.GetCurveByType(CurveTypes.CR);

                var index = _ColumnsCount * row;

                var isReadOnly = true;

                this.CreateCellVM(cells, row, curve, index, isReadOnly, false, true);
            }
        }

        /// <summary>
        /// Writes one row of cells, column by column, starting at the given flat index. An existing
        /// cell at that index is reused; otherwise a new one is made. Read-only, enabled, bound
        /// point and selection are refreshed on every call. Content, header flag, position, value
        /// kind, curve type, input level and parent links are written only when the size changed or
        /// a CR/MPO row is toggled, and a new cell joins the collection only in that branch.
        /// </summary>
        private void CreateCellVM(ObservableCollection<IGainCell> cells, int row, SysCurve sysCurve, int index,
                                  bool isReadOnly, bool hasIntValue, bool isEnabled)
        {
            if (_GainGridProperties != null && cells != null)
            {
                var curveType = sysCurve != null ? sysCurve.Type : default(CurveTypes);

                var soundInputLevel = sysCurve != null ? sysCurve.SoundInputLevel : default(InputLevels);

                for (int c = 0; c < _ColumnsCount; c++)
                {
                    GainCellViewModel gainCell = cells.IsValidIndex(index) ? cells[index] as GainCellViewModel : new GainCellViewModel();

                    // Column 0 holds the row headers and row 0 the column headers; these cells get
                    // no bound point and show a label instead of a value.
                    bool isReadOnlyByRowColumn = c == 0 || row == 0;

                    SysCurvePoint boundPoint = null;

                    if (!isReadOnlyByRowColumn && !_GainGridProperties.Frequencies.IsNull())
                    {
                        // Column c maps to Frequencies[c - 1] because column 0 is the header
                        // column, so column 1 binds to the first frequency.
                        boundPoint = GetPoint(_GainGridProperties.Frequencies[c - 1], sysCurve);
                    }

                    gainCell.IsReadOnly = isReadOnly;

                    // Half-connected mode disables every cell, whatever its row type.
                    gainCell.IsEnabled = _GainGridProperties.IsInHalfConnectedMode ? false : isEnabled;

                    gainCell.BoundPoint = boundPoint;

                    gainCell.IsSelected = false;

                    if (IsSizeChanged || (IsCrMpoToggled && (curveType == CurveTypes.CR || curveType == CurveTypes.MPO)))
                    {
                        // Non-header cells show their flat index as text; header cells get a label
                        // from GetHeaderLabel.
                        gainCell.Content = isReadOnlyByRowColumn ? GetHeaderLabel(row, c) : (object)index.ToString();
                        gainCell.IsHeader = isReadOnlyByRowColumn;
                        gainCell.Row = row;
                        gainCell.Column = c;
                        gainCell.HasIntValue = hasIntValue;
                        gainCell.CurveType = curveType;
                        gainCell.InputLevel = soundInputLevel;

                        // Only indices past the end are appended. Because cells are written in
                        // increasing index order, appended cells follow in index order.
                        if (!cells.IsValidIndex(index))
                        {
                            cells.Add(gainCell);
                        }

                        // The group must be set before the parents are linked, because the column
                        // link depends on the group name.
                        this.AssignCellToItsGroup(gainCell);
                        this.AssignCellToItsParents(cells, gainCell, index);
                    }

                    index++;
                }
            }
        }

        /// <summary>
        /// Uses the curve's stored point at that frequency when one exists; otherwise it builds a
        /// new point from the curve's indexer value at that frequency. A null curve gives no point.
        /// </summary>
        private static SysCurvePoint GetPoint(double frequency, SysCurve curve)
        {
            SysCurvePoint point = null;

            if (curve != null)
            {
                if (curve.Pairs != null && curve.Pairs.ContainsKey(frequency))
                {
                    point = curve.Pairs[frequency];
                }
                else
                {
                    point = new SysCurvePoint(frequency, curve[frequency]);
                }
            }

            return point;
        }

        #endregion Setters

        #region Getters

        /// <summary>
        /// Row 0 asks for a column header and every other row for its row header, so the corner
        /// cell (0, 0) gets the fixed column-0 label.
        /// </summary>
        private ObjectName GetHeaderLabel(int row, int column)
        {
            ObjectName headerLabel = new ObjectName(-1, "");

            if (row == 0)
            {
                headerLabel = this.GetColumnHeader(column);
            }
            else
            {
                headerLabel = this.GetRowHeaderLabel(row);
            }

            return headerLabel;
        }

        /// <summary>
        /// Row r is labeled from RowTitles[r - 1] through RowStringIDs. An unknown title is logged,
        /// and the string service is still called with the null id that TryGetValue leaves. An
        /// out-of-range row keeps the default name, with id -1 and empty text.
        /// </summary>
        private ObjectName GetRowHeaderLabel(int row)
        {
            ObjectName headerName = new ObjectName(-1, "");

            if (_GainGridProperties != null && _GainGridProperties.RowTitles != null &&
                _GainGridProperties.RowTitles.IsValidIndex(row - 1))
            {
                string rowTitle = _GainGridProperties.RowTitles[row - 1];

                string strId = string.Empty;

                if (!LocalConstants.RowStringIDs.TryGetValue(rowTitle, out strId))
                {
                    Logger.LogData(string.Format("Error! the requested row title \"{0}\" is not valid!", rowTitle), false);
                }

                headerName = _StringServiceManager.GetString(strId);
            }

            return headerName;
        }

        /// <summary>
        /// Column 0 uses a fixed string id; other columns use the id for Frequencies[column - 1].
        /// An empty or missing id keeps the default name with id -1.
        /// </summary>
        private ObjectName GetColumnHeader(int column)
        {
            ObjectName headerName = new ObjectName(-1, "");

            if (column == 0)
            {
                headerName = _StringServiceManager.GetString("3002");
            }
            else if (_GainGridProperties != null && _GainGridProperties.Frequencies != null &&
                     _GainGridProperties.Frequencies.IsValidIndex(column - 1))
            {
                string strId = this.GetColumnStringId(column);

                if (!string.IsNullOrEmpty(strId))
                {
                    headerName = _StringServiceManager.GetString(strId);
                }
            }

            return headerName;
        }

        /// <summary>
        /// The frequency is turned into text to key ColumnStringIDs; for example, 1000.0 becomes
        /// "1000". When the minimum handle display is on and there are 4 or fewer handles, the text
        /// is first swapped for a band key. A miss is logged and leaves strId null, which
        /// GetColumnHeader treats as no label.
        /// </summary>
        private string GetColumnStringId(int column)
        {
            string strId = string.Empty;

            if (_GainGridProperties != null)
            {
                string freq = _GainGridProperties.Frequencies[column - 1].ToString();

                if (_GainGridProperties.IsDisplayingMinHandle && _GainGridProperties.HandleSize <= 4)
                {
                    freq = GetFrequencyStringRepresentative(freq);
                }

                if (!LocalConstants.ColumnStringIDs.TryGetValue(freq, out strId))
                {
                    Logger.LogData(string.Format("Error! the requested frequency \"{0}\" is not valid!", freq), false);
                }
            }

            return strId;
        }

        /// <summary>
        /// Maps a frequency text to a band key. For example, "1000" gives "FreqMedium" when
        /// HandleSize is 3 and "FreqMid1" otherwise, and both "4000" and "6000" give "FreqHigh".
        /// Any other text returns an empty string, which then misses the lookup.
        /// </summary>
        private string GetFrequencyStringRepresentative(string freq)
        {
            string stringId = string.Empty;

            switch (freq)
            {
                case "250":
                    stringId = "FreqLow";
                    break;

                case "1000":
                    stringId = _GainGridProperties.HandleSize == 3 ? "FreqMedium" : "FreqMid1";
                    break;

                case "3000":
                    stringId = "FreqMid2";
                    break;

                case "4000":
                case "6000":
                    stringId = "FreqHigh";
                    break;
            }

            return stringId;
        }

        #endregion Getters

        #region Helpers

        /// <summary>
        /// Rows past the number of level rows go to the CR/MPO group, and the rest, header row
        /// included, go to the gain group; a linear grid outside output view counts as one level
        /// row. The group name is prefixed with the side. Example: three input levels put rows 0 to
        /// 3 in the gain group and rows 4 and 5 in the CR/MPO group.
        /// </summary>
        private void AssignCellToItsGroup(IGainCell cell)
        {
            if (cell != null && _GainGridProperties != null && _GainGridProperties.InputLevels != null)
            {
                int containerCount = _GainGridProperties.IsLinear && !_GainGridProperties.IsOutputView ? 1 : _GainGridProperties.InputLevels.Count;

                string groupName = cell.Row > containerCount ? LocalConstants.CrMpoGroup : (cell.AncestorsGroup = LocalConstants.GainGroup);

                cell.AncestorsGroup = _GainGridProperties.Side.ToString() + groupName;
            }
        }

        /// <summary>
        /// Both lookups read cells by index, so the header cell of this row and the column header
        /// in row 0 must already be in the collection; building rows in order from row 0 ensures
        /// that.
        /// </summary>
        private void AssignCellToItsParents(ObservableCollection<IGainCell> cells, IGainCell cell, int index)
        {
            this.AssignCellToItsRowParent(cells, cell, index);
            this.AssignCellToItsColumnParent(cells, cell, index);
        }

        private void AssignCellToItsRowParent(ObservableCollection<IGainCell> cells, IGainCell cell, int index)
        {
            if (!cells.IsNull() && !cell.IsNull())
            {
                // Integer division rounds down to the row start; for example, with 7 columns index
                // 17 gives 14, the row header. The row header itself is skipped, and the corner
                // cell collects the column headers of row 0.
                int rowParentIndex = (index / _ColumnsCount) * _ColumnsCount;

                if (rowParentIndex != index)
                {
                    cells[rowParentIndex].Children.Add(cell);
                }
            }
        }

        private void AssignCellToItsColumnParent(ObservableCollection<IGainCell> cells, IGainCell cell, int index)
        {
            if (!cells.IsNull() && !cell.IsNull() && !_GainGridProperties.IsNull())
            {
                if (cell.AncestorsGroup == _GainGridProperties.Side.ToString() + LocalConstants.GainGroup)
                {
                    // Index modulo the column count gives the column header in row 0; for example,
                    // with 7 columns index 17 gives 3. Cells in row 0 are their own column parent
                    // and are skipped, and the row headers of gain rows land under the corner cell
                    // at index 0.
                    var columnParentIndex = index % _ColumnsCount;

                    if (columnParentIndex != index)
                    {
                        cells[columnParentIndex].Children.Add(cell);
                    }
                }
            }
        }

        #endregion Helpers

        #region Constants

        /// <summary>
        /// Keys for header lookups: RowStringIDs maps row titles to string-service ids, and
        /// ColumnStringIDs maps frequency texts and band keys to string-service ids.
        /// </summary>
        private static class LocalConstants
        {
            public const string MPO = "MPO";
            public const string CR = "CR";
            public const string Gain = "Gain";
            public const string GainGroup = "GainGroup";
            public const string CrMpoGroup = "CrMpoGroup";

            public const string InputSoft = "InputSoft";
            public const string InputAverage = "InputAverage";
            public const string InputLoud = "InputLoud";

            public const string FreqLow = "FreqLow";
            public const string FreqMedium = "FreqMedium";
            public const string FreqMid1 = "FreqMid1";
            public const string FreqMid2 = "FreqMid2";
            public const string FreqHigh = "FreqHigh";

            public static readonly Dictionary<string, string> RowStringIDs =
                new Dictionary<string, string>
                    {
                        { "50", "3496" }, { "65", "3497" }, { "70", "3498" }, { "80", "3499" }, { "90", "3500" }, { "Gain", "7962" }, { LocalConstants.MPO, "3501" }, { LocalConstants.CR, "3502" }, { LocalConstants.InputSoft, "3563" }, { LocalConstants.InputAverage, "3564" }, { LocalConstants.InputLoud, "3565" }
                    };

            public static readonly Dictionary<string, string> ColumnStringIDs =
                new Dictionary<string, string>
                    {
                        { "160", "8593" }, { "200", "8594" }, { "250", "3483" }, { "315", "8595" }, { "400", "8596" }, { "500", "3488" }, { "630", "8597" }, { "750", "3489" }, { "800", "8598" }, { "1000", "3491" }, { "1250", "8599" }, { "1500", "3490" }, { "1600", "8600" }, { "2000", "3492" }, { "2500", "8604" }, { "3000", "3493" }, { "3150", "8601" }, { "4000", "3494" }, { "5000", "8602" }, { "6000", "3495" }, { "6300", "8603" }, { LocalConstants.FreqLow, "3560" }, { LocalConstants.FreqMedium, "3561" }, { LocalConstants.FreqMid1, "4044" }, { LocalConstants.FreqMid2, "4045" }, { LocalConstants.FreqHigh, "3562" }
                    };
        }
        #endregion Constants
    }
}
