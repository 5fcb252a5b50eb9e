namespace CyveZo.Fuse.UI.Support.ViewModelSupport
{
	using System;
	using CyveZo.Fuse3.Collections;
	using System.Windows.Input;
	using CyveZo.Fuse.UI.Support.ViewModelSupport.Commands;

	/// <summary>
	/// Command table for binding. A missing key gives a new NullCommand each time, never null.
	/// </summary>
	public class BindableCommandHash : BindableHash<ICommand>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BindableCommandHash"/> class.
		/// </summary>
		public BindableCommandHash()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BindableCommandHash"/> class.
		/// for wpf databinding
		/// </summary>
		public BindableCommandHash(params Tuple<string, ICommand>[] tuples)
			: base(tuples)
		{
		}

		/// <summary>
		/// This indexer will return a null command instead of null
		/// so that wpf binding does not break.
		/// </summary>
		public override ICommand this[String index]
		{
			get
			{
				return base[index] ?? new NullCommand();
			}
		}

		/// <summary>
		/// Makes WPF requery CanExecute for all commands, not only the ones in this hash.
		/// </summary>
		public virtual void Refresh()
		{
			CommandManager.InvalidateRequerySuggested();
		}
	}
}
