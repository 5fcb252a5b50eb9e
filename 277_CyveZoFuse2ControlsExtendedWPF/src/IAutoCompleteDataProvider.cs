/*
 * Supplies auto-complete candidates for a filter string as an untyped sequence.
 */
using System.Collections;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    public interface IAutoCompleteDataProvider
    {
        IEnumerable GetMatches(string filter);
    }
}
