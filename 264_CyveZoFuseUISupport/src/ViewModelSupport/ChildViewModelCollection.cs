namespace CyveZo.Fuse.UI.Support.ViewModelSupport
{
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// A view model's child view models by key, in the order added (used by 253's beeps view models).
	/// </summary>
	public class ChildViewModelCollection : IEnumerable<ViewModelBase>
	{
		private readonly List<string> _Keys = new List<string>();
		private readonly Dictionary<string, ViewModelBase> _ViewModels = new Dictionary<string, ViewModelBase>();

		public ViewModelBase this[string key] => _ViewModels[key];

		public void Add(string key, ViewModelBase viewModel)
		{
			if (!_ViewModels.ContainsKey(key))
				_Keys.Add(key);
			_ViewModels[key] = viewModel;
		}

		public IEnumerator<ViewModelBase> GetEnumerator()
		{
			foreach (string key in _Keys)
				yield return _ViewModels[key];
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
