/*
 * Runs an autocomplete query on the thread pool and shows its results in the control. GetMatches
 * records the latest filter and starts the query, and the result list comes back through the
 * control's dispatcher at background priority to DisplayMatches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace CyveZo.Fuse2.Controls.Extended.WPF;

public class AutoCompleteDataAdapter
{
	private AutoCompleteControl _Control;

	private string _Filter;

	public AutoCompleteDataAdapter(AutoCompleteControl control)
	{
		_Control = control;
	}

	public void GetMatches(string searchText)
	{
		_Filter = searchText;
		_Control.IsLoading = true;
		// Read here, on the calling thread, so the background task does not touch the control to
		// get it.
		IAutoCompleteDataProvider provider = _Control.Provider;
		Task.Run<ConfiguredTaskAwaitable>(() => GetMatchesAsync(provider, searchText).ConfigureAwait(continueOnCapturedContext: false));
	}

	private Task GetMatchesAsync(IAutoCompleteDataProvider provider, string filter)
	{
		IEnumerable list = provider.GetMatches(filter);
		return Task.Run(delegate
		{
			_Control.Dispatcher.BeginInvoke(new Action(delegate
			{
				DisplayMatches(list, filter);
			}), DispatcherPriority.Background);
		});
	}

	private void DisplayMatches(IEnumerable matches, string filter)
	{
		// Stale results are dropped: typing "ab" then "abc" leaves _Filter as "abc", so the list
		// for "ab" is ignored.
		if (!(_Filter != filter))
		{
			if (_Control.IsDropDownOpen)
			{
				_Control.IsLoading = false;
				_Control.ItemsSelector.ItemsSource = matches;
				// Closes the drop-down when the query found nothing.
				_Control.IsDropDownOpen = _Control.ItemsSelector.HasItems;
			}
		}
	}
}
