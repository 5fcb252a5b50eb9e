/*
 * Holds pages keyed by navigation ID, plus a separate list that records registration order and
 * defines the sequence for next and previous navigation. Each page must be registered before it is
 * looked up. Lookups by an unregistered ID throw ArgumentOutOfRangeException, except GetViewModel,
 * which returns null. At either end of the sequence, the next and previous queries return NotSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.AutoREMControls
{
    public class NavigationController
    {
	    /// <summary>
	    /// This enumerates the dictionary, not _PageOrder, so callers should not treat its order as
	    /// the navigation order.
	    /// </summary>
	    public IEnumerable<PageInfo> Pages =>_PageInfoLookup.Select(x => x.Value);

	    public void RegisterPage(PageInfo pageInfo)
	    {
		    // Dictionary.Add throws on a duplicate ID before the order list is touched, which
		    // keeps the two collections in step.
		    _PageInfoLookup.Add(pageInfo.ID, pageInfo);
		    _PageOrder.Add(pageInfo.ID);
	    }

	    public AutoREMViewModelBase GetViewModel(AutoREMNavigationIDs pageID)
	    {
		    // For a missing key, FirstOrDefault yields a default pair whose Value is null, which
		    // leads to the null return below.
		    var pageInfo = _PageInfoLookup.FirstOrDefault(x => x.Key == pageID).Value;
		    if (pageInfo != null)
		    {
			    return pageInfo.ViewModel;
		    }
		    return null;
	    }

	    public AutoREMNavigationIDs GetNextPageID(AutoREMNavigationIDs currentPage)
	    {
		    if (!_PageInfoLookup.ContainsKey(currentPage))
		    {
			    throw new ArgumentOutOfRangeException("currentPage", "currentPage is not a registered page ID");
		    }

		    var pageIndex = GetPageIndex(currentPage);

		    // With three pages registered, index 2 is the last one and yields NotSet, while index
		    // 1 yields the ID at index 2.
		    if (IsNotLastPage(pageIndex))
		    {
			    return NextPage(pageIndex);
		    }

		    return AutoREMNavigationIDs.NotSet;
	    }

	    private int GetPageIndex(AutoREMNavigationIDs currentPage)
	    {
		    return _PageOrder.IndexOf(currentPage);
	    }

	    private AutoREMNavigationIDs NextPage(int index)
	    {
		    return _PageOrder[index + 1];
	    }

	    private bool IsNotLastPage(int index)
	    {
		    return index < (_PageOrder.Count - 1);
	    }

	    public Control GetPageByID(AutoREMNavigationIDs pageId)
	    {
		    if (!_PageInfoLookup.ContainsKey(pageId))
		    {
				throw new ArgumentOutOfRangeException("pageId", "pageId was not registered");
		    }

		    return _PageInfoLookup[pageId].Page;
	    }

	    public AutoREMNavigationIDs GetPreviousPageID(AutoREMNavigationIDs pageId)
	    {
		    if (!_PageInfoLookup.ContainsKey(pageId))
		    {
				throw new ArgumentOutOfRangeException("pageId", "pageId was not registered");
		    }

		    var pageIndex = GetPageIndex(pageId);

		    if (IsFirstPage(pageIndex))
		    {
			    return AutoREMNavigationIDs.NotSet;
		    }

		    return GetPreviousPage(pageIndex);
	    }

	    private AutoREMNavigationIDs GetPreviousPage(int index)
	    {
		    return _PageOrder[index - 1];
	    }

	    private static bool IsFirstPage(int index)
	    {
		    return index == 0;
	    }

	    private readonly Dictionary<AutoREMNavigationIDs, PageInfo> _PageInfoLookup = new Dictionary<AutoREMNavigationIDs, PageInfo>();
	    private readonly List<AutoREMNavigationIDs> _PageOrder = new List<AutoREMNavigationIDs>();
    }
}
