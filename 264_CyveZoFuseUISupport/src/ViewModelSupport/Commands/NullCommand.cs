namespace CyveZo.Fuse.UI.Support.ViewModelSupport.Commands
{
	using System;
	using System.Windows.Input;

	/// <summary>
	/// A command that can never run, bound where no command is given.
	/// </summary>
	public class NullCommand : ICommand
	{
		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public bool CanExecute(object parameter)
		{
			return false;
		}

		public void Execute(object parameter)
		{
		}
	}
}
