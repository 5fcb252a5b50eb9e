/*
 * Internal contract for grid cells: a read-only string Id plus five settable flags for single
 * selection, visibility, enabling, read-only state and selection. The interface enforces no
 * relation between the flags.
 */
using System;

namespace CyveZo.Fuse.UI.GainGrid.Interfaces
{
    internal interface ICell
    {
        String Id
        {
            get;
        }

        Boolean IsSingleSelection
        {
            get;
            set;
        }

        Boolean IsVisible
        {
            get;
            set;
        }

        Boolean IsEnabled
        {
            get;
            set;
        }

        Boolean IsReadOnly
        {
            get;
            set;
        }

        Boolean IsSelected
        {
            get;
            set;
        }
    }
}
