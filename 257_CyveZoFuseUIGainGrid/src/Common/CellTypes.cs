/*
 * Declares the selection modes, four cell kinds and two header kinds; unnumbered members count up
 * from zero.
 */
namespace CyveZo.Fuse.UI.GainGrid.Common
{
    public enum SelectionModes
    {
        Selected,
        Selecting
    }

    public enum CellTypes
    {
        All,
        Row,
        Column,
        Gain
    }

    public enum CellHeaderTypes
    {
        Row,
        Column
    }
        
}
