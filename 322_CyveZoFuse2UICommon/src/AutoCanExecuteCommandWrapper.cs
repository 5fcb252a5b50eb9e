namespace CyveZo.Fuse2.UICommon
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Windows.Input;
	
	/// <summary>
	/// Adapts a command in regards to system-suggested event generation updates.  This includes
	/// tying into the <see cref="ICommand.CanExecuteChanged"/> event that is raised by the
	/// system under certain circumstances.
	/// </summary>
	public class AutoCanExecuteCommandWrapper : ICommand, IDisposable
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AutoCanExecuteCommandWrapper"/> class.
		/// </summary>
		/// <param name="wrappedCommand">
		/// The command to be wrapped.
		/// </param>
		public AutoCanExecuteCommandWrapper(ICommand wrappedCommand)
		{
			if (wrappedCommand == null)
			{
				throw new ArgumentNullException("wrappedCommand");
			}
			
			this.WrappedCommand = wrappedCommand;
			_RequerySuggestedEventHandlers = new List<EventHandler>();
		}
		#endregion

		#region Properties
		#region WrappedCommand

		/// <summary>
		/// Gets the command instance being wrapped.
		/// </summary>
		public ICommand WrappedCommand { get; private set; }
		#endregion
		#endregion
		#region ICommand Implementation

		public void Execute(object parameter)
		{
			this.WrappedCommand.Execute(parameter);
		}

		public bool CanExecute(object parameter)
		{
			return this.WrappedCommand.CanExecute(parameter);
		}
		#endregion

		#region Events
		#region CanExecuteChanged

        public event EventHandler CanExecuteChanged
        {
			add
			{
				_RequerySuggestedEventHandlers.Add(value);
				// RequerySuggested keeps only weak references to its handlers, so the list also
				// holds each delegate strongly; without it a listener could be collected and stop
				// getting updates.
				CommandManager.RequerySuggested += value;
			}

			remove
			{
				// List.Remove drops only the first match, so a handler added twice stays hooked
				// until it is removed twice.
				_RequerySuggestedEventHandlers.Remove(value);
				CommandManager.RequerySuggested -= value;
			}
        }
        #endregion
		#endregion

		#region IDisposable Implementation

		/// <summary>
		/// Disposes of object resources.  This is the Disposable pattern implementation.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes of object resources.  This is the Disposable pattern implementation.
		/// </summary>
		/// <param name="disposing">True for explicit disposing, false for implicit (i.e. finalizer) disposing.</param>
		[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.GC.SuppressFinalize(System.Object)", Justification = "This is part of the Dispose pattern.")]
		protected virtual void Dispose(bool disposing)
		{
			if (!_IsDisposed)
			{
				if (disposing)
				{
					// Unhooks one subscription per recorded add, including duplicates, so
					// listeners still attached at disposal stop receiving requery notifications.
					foreach (var h in _RequerySuggestedEventHandlers)
					{
						CommandManager.RequerySuggested -= h;
					}

					// Only an explicit dispose sets this flag, so repeated Dispose calls skip the
					// unhooking.
					_IsDisposed = true;
				}
			}
		}
		#endregion

		#region Private fields

		private readonly List<EventHandler> _RequerySuggestedEventHandlers;

		private bool _IsDisposed;
		#endregion
	}
}
