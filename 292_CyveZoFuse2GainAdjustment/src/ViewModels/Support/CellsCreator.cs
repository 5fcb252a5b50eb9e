/*
 * Builds the cells of a gain grid and refreshes their values afterwards. Row 0 holds frequency
 * headers, column 0 holds row titles, and each body cell shows its row's curve value at its
 * column's frequency. InitializeHeaders must run first, because it loads the localized CR and MPO
 * titles and the column-title arrays that cell creation reads. GenerateCurveCells stores the
 * curves, ear side and grid properties in fields that the private builders share, then fills the
 * collection row by row. As each cell is built, it is linked into the Children lists of its header
 * cells, and UpdateCellsForCurve later rewrites body values for one curve.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using CyveZo.Fuse2.CurveAdjustmentControl;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels.Support
{
    internal class CellsCreator
    {
        #region Fields

        /// <summary>
        /// Curves indexed by grid row minus one, so curve 0 feeds row 1; set on each
        /// GenerateCurveCells call.
        /// </summary>
        private List<IDomainCurve> _Curves;
        private EarSide _EarSide;

        #endregion // Fields.

        #region Properties

        public GainGridProperties Properties{ get; set; }

        /// <summary>
        /// Localized CR title; a row whose title equals it ordinally is built read-only and left
        /// out of header grouping.
        /// </summary>
        private string CR { get; set; }

        /// <summary>
        /// Localized MPO title; the row header with this content, and the body cells of its row,
        /// are not added to the corner cell's or column headers' Children.
        /// </summary>
        private string MPO { get; set; }

        /// <summary>
        /// Used as column titles instead of frequency numbers when the grid has exactly three
        /// frequencies; TwoHandlesColumnTitles serves the two-frequency case.
        /// </summary>
        private string[] ThreeHandlesColumnTitles{ get; set; }

        private string[] TwoHandlesColumnTitles{ get; set; }

        #endregion //Properties.

        #region StringIds

        public const string _MPO = "5873";
        public const string _CR = "3146";
        public const string _Low = "246";
        public const string _Medium = "247";
        public const string _High = "248";

        #endregion // StringIds 

        #region Constants

        private const string GroupMPO = "MPO";
        private const string GroupCR = "CR";
        private const string GroupMain = "Main";
        private const string OneK = "K";

        #endregion // Constants.

        #region Public methods.

        /// <summary>
        /// Must be called before GenerateCurveCells. Otherwise the title arrays are null and
        /// building a grid with two or three frequencies fails when it indexes them.
        /// </summary>
        public void InitializeHeaders(IStringServiceManager stringService)
        {
            CR = stringService.GetString(_CR).StringValue;
            MPO = stringService.GetString(_MPO).StringValue;

            ThreeHandlesColumnTitles = new[]
                                           {
                                               stringService.GetString(_Low).StringValue,
                                               stringService.GetString(_Medium).StringValue,
                                               stringService.GetString(_High).StringValue
                                           };

            TwoHandlesColumnTitles = new[] { stringService.GetString(_Low).StringValue, stringService.GetString(_High).StringValue };
        }

        /// <summary>
        /// The fields are set even when cells is null, so a later UpdateCellsForCurve or rebuild
        /// sees the new curves and properties. The existing contents are cleared before rebuilding.
        /// </summary>
        public void GenerateCurveCells(ObservableCollection<ICurveCell> cells, GainGridProperties gridProperties, List<IDomainCurve> curves, EarSide side)
        {
            _Curves = curves;
            _EarSide = side;
            Properties = gridProperties;

            if (cells != null)
            {
                if (cells.Any())
                {
                    cells.Clear();
                }

                CreateCells(cells);
            }
        }

        /// <summary>
        /// Changes only body cells whose input level and curve type both match the curve. Header
        /// cells and other rows are left as they are. The new Content is a rounded double, while
        /// GenerateCurveCells writes strings.
        /// </summary>
        public void UpdateCellsForCurve(ObservableCollection<ICurveCell> cells, IDomainCurve curve)
        {
            if (cells != null && curve != null)
            {
                // The foreach casts every element to GainCellViewModel, so a collection holding
                // any other ICurveCell type throws InvalidCastException.
                foreach(GainCellViewModel cell in cells)
                {
                    if (!cell.IsHeader 
                        && cell.InputLevel == curve.SoundInputLevel 
                        && cell.CurveType == curve.CurveType)
                    {
                        // A point at the exact frequency is used as is; otherwise the value is
                        // interpolated. CR values keep one decimal and others none, rounding half
                        // away from zero.
                        var numOfDecimalPoints = curve.CurveType == CurveType.CompressionRatio ? 1 : 0;
                        var curvePoint = curve.CurvePoints.FirstOrDefault(x => x.Frequency == cell.Frequency);
                        if (curvePoint == null)
                        {
                            cell.Content = Math.Round(DoInterpolation(cell.Frequency, curve.CurvePoints), numOfDecimalPoints, MidpointRounding.AwayFromZero);
                        }
                        else
                        {
                            cell.Content = Math.Round(curvePoint.Intensity, numOfDecimalPoints, MidpointRounding.AwayFromZero);
                        }
                    }
                }
            }
        }

        #endregion //Public methods.

        #region Internal methods.

        /// <summary>
        /// Needs a non-empty list sorted by ascending frequency. A frequency at or outside either
        /// end returns that end's intensity, and anything between is found by linear interpolation
        /// between its two neighbouring points.
        /// </summary>
        internal static double DoInterpolation(short frequency, ObservableCollection<IPoint> curvePoints)
        {
            var i = curvePoints.Count;

            if (frequency <= curvePoints[0].Frequency)
            {
                return curvePoints[0].Intensity;
            }
            if (frequency >= curvePoints[i - 1].Frequency)
            {
                return curvePoints[i - 1].Intensity;
            }
            int j = 0;
            // Stops at the first point whose frequency is at or above the target, so points j-1
            // and j bracket it.
            while (j <= i - 2)
            {
                if (curvePoints[++j].Frequency >= frequency)
                    break;
            }
            // With points (1000, 10) and (2000, 20) and frequency 1500, x is 500 / 1000 = 0.5 and
            // the result is 10 + 0.5 * 10 = 15.
            double x = (frequency - curvePoints[j - 1].Frequency) /
                                    (double)(curvePoints[j].Frequency - curvePoints[j - 1].Frequency);
            double interpolatedValue = curvePoints[j - 1].Intensity +
                     x * (curvePoints[j].Intensity - curvePoints[j - 1].Intensity);

            return interpolatedValue;
        }
        #endregion //Internal methods.

        #region Private methods.

        /// <summary>
        /// Walks rows, then columns, so all of row 0 exists before any later row.
        /// AddCellToHeaderGroup relies on that order.
        /// </summary>
        private void CreateCells(ObservableCollection<ICurveCell> cells)
        {
            for (var row = 0; row < Properties.RowsCount; row++)
            {
                for (int column = 0; column < Properties.ColumnsCount; ++column)
                {
                    // A position already present in the collection is not added a second time.
                    if (!cells.Any(c => c.Row == row && c.Column == column))
                    {
                        var isReadOnly = Properties.RowTitles[row].Equals(CR, StringComparison.Ordinal);
                        var cell = CreateCell(row, column, isReadOnly);

                        cells.Add(cell);
                        AddCellToHeaderGroup(cells, cell);
                    }
                }
            }
        }

        private ICurveCell CreateCell(int row, int column, bool isReadOnly)
        {
            // The first row and the first column are headers, including the corner cell at (0, 0).
            var isHeader = row == 0 || column == 0;

            // Column 0 and any column beyond the frequency list get -1.
            var frequencyShort = (short)((column > 0 && column <= Properties.Frequencies.Count) ? Properties.Frequencies[column - 1] : -1);
            var isCustomIntensityTitle = column > 0 && (Properties.Frequencies.Count == 2 || Properties.Frequencies.Count == 3);
            var intensityTitleArray = Properties.Frequencies.Count == 2 ? TwoHandlesColumnTitles : ThreeHandlesColumnTitles;

            // Integer division keeps one decimal: 2500 / 100 = 25, and 25 / 10.0 = 2.5, so the
            // title is "2.5K". The double is formatted with the current culture.
            var frequencyString = isCustomIntensityTitle
                                      ? intensityTitleArray[column - 1]
                                      : frequencyShort >= 1000
                                            ? (frequencyShort / 100 / 10.0d) + OneK
                                            : frequencyShort.ToString();

            string content = GetCellContent(row, column, frequencyShort, frequencyString);

            var inputLevel = InputLevel.None;
            var curveType = CurveType.Unknown;

            // With the default properties, rows 1 to 3 get Soft, Medium and Loud, and the CR and
            // MPO rows (4 and 5) keep None.
            if (!isHeader)
            {
                if (row <= Properties.InputLevels.Count)
                {
                    inputLevel = Properties.InputLevels[row - 1];
                }
            }
            else if(row > 0 && row <= Properties.InputLevels.Count)
            {
                inputLevel = Properties.InputLevels[row - 1];
            }

            // If the row is not of a header - retrieve the curve type.
            if (row > 0)
            {
                // Rows without a curve, or with a null curve, keep CurveType.Unknown.
                if (_Curves != null && row - 1 < _Curves.Count && _Curves[row - 1] != null)
                {
                    curveType = _Curves[row - 1].CurveType;
                }
            }

            // Create the cell view model.
            GainCellViewModel cell = CreateCellItem(isHeader, row, column, content, frequencyShort, inputLevel, isReadOnly, curveType);

            // Set automation ids.
            if (isHeader)
            {
                // The corner id uses its row title, top headers use their frequency, and row
                // headers use their input level, or their curve type when the level is None.
                if (row == 0 && column == 0)
                {
                    cell.AutomationId = GainAutomationIds.GetCellItemsAutomationIds(_EarSide.ToString(), new[] { content });
                }
                else if (row == 0)
                {
                    cell.AutomationId = GainAutomationIds.GetCellItemsAutomationIds(_EarSide.ToString(), new[] { frequencyShort.ToString() });
                }
                else
                {
                    cell.AutomationId = inputLevel != InputLevel.None ?
                        GainAutomationIds.GetCellItemsAutomationIds(_EarSide.ToString(), new[] { inputLevel.ToString() }) :
                        GainAutomationIds.GetCellItemsAutomationIds(_EarSide.ToString(), new[] { curveType.ToString() });
                }
                // Only header cells receive a Children list; body cells keep null, which is why
                // the grouping code uses null-conditional adds.
                cell.Children = new List<ICurveCell>();
            }
            else if (inputLevel != InputLevel.None)
            {
                cell.AutomationId = GainAutomationIds.GetCellItemsAutomationIds(_EarSide.ToString(), new[] { inputLevel.ToString(), frequencyShort.ToString() });
            }
            else
            {
                cell.AutomationId = GainAutomationIds.GetCellItemsAutomationIds(_EarSide.ToString(), new[] { curveType.ToString(), frequencyShort.ToString() });
            }

            return cell;
        }

        /// <summary>
        /// The group is "MPO" for either MPO curve type, "CR" for compression ratio, and "Main" for
        /// everything else, including header-row cells with Unknown type.
        /// </summary>
        private GainCellViewModel CreateCellItem(bool isHeader, int row, int column, string content, short frequency, InputLevel inputLevel, bool isReadOnly, CurveType curveType)
        {
            return new GainCellViewModel
            {
                IsHeader = isHeader, 
                Row = row, 
                Column = column, 
                Content = content, 
                Frequency = frequency, 
                InputLevel = inputLevel, 
                IsReadOnly = isReadOnly, 
                CurveType = curveType,
                AncestorsGroup = curveType.Equals(CurveType.Mpo) || curveType.Equals(CurveType.MPO) ? GroupMPO
                                : curveType.Equals(CurveType.CompressionRatio) ? GroupCR 
                                : GroupMain,
            };
        }

        /// <summary>
        /// Column 0 takes the row title and row 0 takes the frequency text. A body cell takes its
        /// curve's value at that frequency, and rows past the end of the curve list stay empty.
        /// </summary>
        private string GetCellContent(int row, int column, short frequencyShort, string frequencyString)
        {
            string content = string.Empty;
            
            if (column == 0)
            {
                content = Properties.RowTitles[row];
            }
            else if (row == 0)
            {
                content = frequencyString;
            }
            else if (row <= _Curves.Count)
            {
                // A curve that is not a DomainCurve, or a null one, leaves the cell empty, since
                // only DomainCurve offers the frequency indexer.
                var curve = _Curves[row - 1] as DomainCurve;

                if (curve == null)
                {
                    return content;
                }

                var currentFrequencyGain = curve[frequencyShort];
                
                var numOfDecimalPoints = curve.CurveType == CurveType.CompressionRatio ? 1 : 0;
                // A NaN value is shown as the text "NULL". Otherwise it is rounded as in
                // UpdateCellsForCurve, so a gain of 12.5 shows "13" and a CR of 1.25 shows "1.3".
                var result = !double.IsNaN(currentFrequencyGain)
                           ? Math.Round(currentFrequencyGain, numOfDecimalPoints, MidpointRounding.AwayFromZero).ToString(CultureInfo.CurrentCulture)
                           : "NULL";

                content = result;
            }

            return content;
        }

        /// <summary>
        /// The corner cell collects the top headers, the row headers and the body cells. Each row
        /// header collects all top headers plus its own row's body cells, and each top header
        /// collects its column's body cells. Read-only cells and the corner cell itself are never
        /// added.
        /// </summary>
        private void AddCellToHeaderGroup(ObservableCollection<ICurveCell> cells, ICurveCell cell)
        {
            if (cell.IsReadOnly || (cell.Row == 0 && cell.Column == 0))
            {
                return;
            }

            var mpoRow = cells.FirstOrDefault(c => c.IsHeader && c.Row == 0 && c.Column == 0);

            if (cell.IsHeader)
            {
                if (cell.Row == 0)
                {
                    mpoRow?.Children?.Add(cell);
                }
                else
                {
                    // Row 0 is complete by now, so each row header receives every column header.
                    var mphTop = cells.Where(c => c.IsHeader && c.Row == 0 && c.Column > 0);
                    mphTop?.ToList().ForEach(c => cell.Children.Add(c));

                    // The MPO row header is kept out of the corner cell's Children.
                    if (cell.Content.Equals(MPO))
                    {
                        return;
                    }

                    mpoRow?.Children?.Add(cell);
                }
            }
            else
            {
                // For a body cell, the only header in its row is its column-0 title.
                var leftColumn = cells.FirstOrDefault(c => c.IsHeader && c.Row == cell.Row);
                if (leftColumn != null)
                {
                    leftColumn.Children?.Add(cell);
                    if (leftColumn.Content.Equals(MPO))
                    {
                        return;
                    }

                    // Matches the row-0 header of this column, because body cells never sit in
                    // column 0.
                    var topRow = cells.FirstOrDefault(c => c.IsHeader && c.Column == cell.Column);
                    topRow?.Children?.Add(cell);
                    mpoRow?.Children?.Add(cell);
                }
            }
        }
        #endregion //Private methods.
    }
}
