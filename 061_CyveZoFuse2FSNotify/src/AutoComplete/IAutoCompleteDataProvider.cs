/*
 * Contract for a source that returns autocomplete match objects for a filter string.
 */
using System.Collections.Generic;

namespace CyveZo.Fuse2.FSNotify.AutoComplete;

public interface IAutoCompleteDataProvider
{
	IEnumerable<object> GetMatches(string filter);
}
