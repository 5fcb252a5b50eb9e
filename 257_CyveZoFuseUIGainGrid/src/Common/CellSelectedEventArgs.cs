/*
 * Immutable event payload for a cell selection: the constructor fixes a selection mode and a cell
 * type, plus optional row and column header objects that default to null when omitted.
 */
using System;

namespace CyveZo.Fuse.UI.GainGrid.Common
{
    public class CellSelectedEventArgs: EventArgs
    {
        public readonly SelectionModes SelectionMode;
        public readonly CellTypes CellType;
        public readonly Object RowHeader;
        public readonly Object ColumnHeader;
        
        public CellSelectedEventArgs(SelectionModes selectionMode, CellTypes cellType, Object rowHeader = null, Object columnHeader = null)
        {
            SelectionMode = selectionMode;
            CellType = cellType;
            RowHeader = rowHeader;
            ColumnHeader = columnHeader;
        }

    }
}
