/*
 * Adds nothing to the Margin and Tag inherited from FrameworkElementTag.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable;

public class DataGridTag : FrameworkElementTag, IDataGridTag
{
}
