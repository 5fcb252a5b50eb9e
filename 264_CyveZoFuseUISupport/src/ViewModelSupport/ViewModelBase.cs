namespace CyveZo.Fuse.UI.Support.ViewModelSupport
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Input;
	using CyveZo.Fuse.Common;
	using CyveZo.Fuse3.Collections;
	using CyveZo.Fuse.Library.StringService;
	using CyveZo.Fuse.UI.Support.Interfaces;

	/// <summary>
	/// Base of the view models: the strings and commands the views bind to by key, the close command.
	/// </summary>
	public class ViewModelBase : PresentationBase, IBaseViewModel
	{
		private readonly ViewModelString _ViewModelString;
		private readonly List<Type> _StringIDTypes = new List<Type>();

		public ViewModelBase()
			: this(null)
		{
		}

		public ViewModelBase(IStringServiceManager stringService)
			: this(stringService, null)
		{
		}

		public ViewModelBase(IStringServiceManager stringService, DelegateCommand closeCommand)
		{
			CloseCommand = closeCommand;
			_ViewModelString = new ViewModelString(stringService);
			Commands = new BindableCommandHash();
		}

		public bool IsInDesignMode => DesignerUtility.IsInDesignMode;

		public virtual IStringServiceManager StringService
		{
			get => _ViewModelString.StringService;
			set => _ViewModelString.StringService = value;
		}

		public BindableHash<ObjectName> Strings => _ViewModelString.Strings;

		public BindableCommandHash Commands { get; private set; }

		/// <summary>The argument checks the view models make.</summary>
		protected CyveZo.Fuse.Common.Validation.ArgumentValidator Validator { get; } = new CyveZo.Fuse.Common.Validation.ArgumentValidator();

		/// <summary>The view models of the screen's parts, by key.</summary>
		protected ChildViewModelCollection ChildViewModels { get; } = new ChildViewModelCollection();

		public virtual void AddChildViewModel(string key, ViewModelBase viewModel)
		{
			ChildViewModels.Add(key, viewModel);
		}

		/// <summary>
		/// Whether the view model shows features of the side (253's beeps view models add theirs to
		/// this): when one of its child view models does.
		/// </summary>
		protected virtual bool HasFeaturesOnSide(EarSide side)
		{
			foreach (ViewModelBase child in ChildViewModels)
			{
				if (child.HasFeaturesOnSide(side))
					return true;
			}
			return false;
		}

		public virtual DelegateCommand CloseCommand { get; set; }

		protected virtual void AddCommand(string key, ICommand command)
		{
			Commands.Add(key, command);
		}

		public void AddStrings(Type constantClass)
		{
			_ViewModelString.AddStrings(constantClass);
			_StringIDTypes.Add(constantClass);
		}

		public void RemoveStrings(Type constantClass)
		{
			_ViewModelString.RemoveStrings(constantClass);
		}

		public ObjectName GetString(string stringId)
		{
			return _ViewModelString.GetString(stringId);
		}

		public string GetPhysicalString(string stringId)
		{
			return _ViewModelString.GetPhysicalString(stringId);
		}

		public void CloseWindow(object parameter = null)
		{
			if (CloseCommand != null && CloseCommand.CanExecute(parameter))
			{
				CloseCommand.Execute(parameter);
			}
		}

		public virtual void Dispose()
		{
			ReleaseManagedResources();
			CloseCommand = null;
			foreach (var type in _StringIDTypes)
			{
				RemoveStrings(type);
			}

			_StringIDTypes.Clear();
			_ViewModelString.ClearStrings();
			Commands.Clear();
		}

		protected virtual void ReleaseManagedResources()
		{
		}
	}
}
