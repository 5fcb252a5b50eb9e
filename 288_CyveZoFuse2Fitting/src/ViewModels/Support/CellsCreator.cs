/*
 * Builds the cells of a curve grid row by row. Row 0 and column 0 are headers holding frequency
 * labels and row titles, and every other cell shows a curve's rounded level at its column's
 * frequency. GenerateCurveCells stores the curves that GetCellContent reads, then clears the
 * target collection and fills it. Each body cell is also added to the Children of its row header,
 * its column header and the corner header.
 */
namespace CyveZo.Fuse2.Fitting.ViewModels.Support
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using CyveZo.Fuse2.CurveAdjustmentControl;
    using CyveZo.Fuse3.Automation.Menu;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;

    internal class CellsCreator
    {
        private ObservableCollection<IDomainCurve> _Curves;
        public void GenerateCurveCells(ObservableCollection<ICurveCell> cells, GridProperties gridProperties, ObservableCollection<IDomainCurve> curves)
        {
            _Curves = curves;
            if (cells != null)
            {
                cells.Clear();
                CreateCells(cells, gridProperties);
            }
        }

        private void CreateCells(ObservableCollection<ICurveCell> cells, GridProperties gridProperties)
        {
            for (var row = 0; row < gridProperties.RowsCount; row++)
            {
                for (var column = 0; column < gridProperties.ColumnsCount; column++)
                {
                    if (!cells.Any(c => c.Row == row && c.Column == column))
                    {
                        var cell = CreateCell(gridProperties, row, column);
                        cells.Add(cell);
                        // Because cells are created row by row, a body cell's row and column
                        // headers already exist when it is grouped.
                        AddCellToHeaderGroup(cells, cell);
                    }
                }
            }
        }

        private ICurveCell CreateCell(GridProperties gridProperties, int row, int column)
        {
            var isHeader = row == 0 || column == 0;
            // Column c maps to Frequencies[c - 1]; column 0 has no frequency and gets -1.
            var frequencyShort = column > 0 && column <= gridProperties.Frequencies.Count ? gridProperties.Frequencies[column - 1] : (short)-1;
            // Frequencies of 1000 or more are shown in kilohertz to one decimal, so 1500 becomes
            // 1.5K while 750 stays 750.
            var frequency = frequencyShort < 1000 ? frequencyShort.ToString() : $"{Math.Round((frequencyShort / 1000d), 1)}K";
            var cellContent = GetCellContent(row, column, frequencyShort, frequency, gridProperties);

            // InputLevels is indexed by row, including header row 0, so it needs at least
            // RowsCount entries.
            var inputLevel = gridProperties.InputLevels[row];
            var automationId = TargetRuleAutomationIds.GetItemsAutomationIds(new string[]
            {
                row > 0 && column > 0 ? frequencyShort.ToString() : string.Empty,
                inputLevel != InputLevel.None ? inputLevel.ToString() : cellContent
            });
            var cell = CreateCellItem(isHeader, row, column, cellContent, frequencyShort, inputLevel, automationId);

            if (isHeader)
            {
                // Only headers get a Children list, which AddCellToHeaderGroup fills.
                cell.Children = [];
            }

            return cell;
        }

        private CellViewModel CreateCellItem(bool isHeader, int row, int column, string content, short frequency, InputLevel inputLevel, string automationId)
        {
            return new CellViewModel
            {
                IsHeader = isHeader,
                Row = row,
                Column = column,
                Content = content,
                Frequency = frequency,
                CurveType = CurveType.Standard,
                InputLevel = inputLevel,
                AutomationId = automationId
            };
        }

        private string GetCellContent(int row, int column, short frequencyShort, string frequency, GridProperties properties)
        {
            var content = "0";
            if (column == 0)
            {
                // The corner cell also takes this branch, so it shows RowTitles[0].
                content = properties.RowTitles[row];
            }
            else if (row == 0)
            {
                content = frequency;
            }
            else if (row <= _Curves.Count)
            {
                var inputLevel = properties.InputLevels[row];
                // The curve is matched to the row by input level, not by position; rows with no
                // matching curve, or beyond the curve count, keep "0".
                var curve = _Curves.FirstOrDefault(c => c.SoundInputLevel == inputLevel);
                if (curve != null)
                {
                    var centerLevel = curve[frequencyShort];
                    // Levels are rounded to whole numbers away from zero, so 2.5 shows 3 and -2.5
                    // shows -3; a NaN level shows NULL.
                    content = !double.IsNaN(centerLevel) ? Math.Round(centerLevel, 0, MidpointRounding.AwayFromZero).ToString(System.Globalization.CultureInfo.CurrentCulture) : "NULL";
                }
            }
            return content;
        }

        private void AddCellToHeaderGroup(ObservableCollection<ICurveCell> cells, ICurveCell cell)
        {
            if (!cell.IsHeader)
            {
                cells.FirstOrDefault(c => c.IsHeader && c.Row == cell.Row)?.Children?.Add(cell);
                cells.FirstOrDefault(c => c.IsHeader && c.Column == cell.Column)?.Children?.Add(cell);
                cells.FirstOrDefault(c => c.Row == 0 && c.Column == 0)?.Children?.Add(cell);
            }
        }
    }
}
