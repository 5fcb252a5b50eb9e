/*
 * Drives a tool bar of accessory items arranged in up to three levels: a parent list, a first
 * child list and a second child list. Executing a first- or second-level item does one of two
 * things. If the item has children, the next level's list is filled with what ToolBarItemsManager
 * builds for it. Otherwise the manager opens the item in the default browser. A third-level item
 * is always opened that way. The manager is created in Initialize, so every command needs
 * Initialize to have run first.
 */
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Commands;
using System.Collections.ObjectModel;
using CyveZo.Fuse2.Accessories.Accessories.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.StringService.Interfaces;
using System.Windows.Input;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse2.Accessories.Accessories.ViewModels
{
	public class AccessoryToolBarViewModel : BaseViewModel
	{
		#region ~~~~~~~~~~~~~~ Fields
		private readonly ICyveZoLogger _Logger;

		private readonly IPreferenceService _PreferenceService;
		
		private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

		/// <summary>
		/// Created in Initialize. The execute handlers dereference it with !, so executing any
		/// command before Initialize throws a NullReferenceException.
		/// </summary>
		private ToolBarItemsManager? _ToolBarItemsManager;

		/// <summary>
		/// Each list is replaced with a new collection rather than mutated, so its property setter
		/// raises a change notification and the view rebinds.
		/// </summary>
		private ObservableCollection<AccessoryToolBarItem>? _ParentToolList;
		private ObservableCollection<AccessoryToolBarItem>? _FirstChildrenToolList;
		private ObservableCollection<AccessoryToolBarItem>? _SecondChildrenToolList;

		private static class StringIDs
		{
			public const string Tools = "1984";
		}

		public ObservableCollection<AccessoryToolBarItem>? ParentToolList { get => _ParentToolList; set => SetProperty(ref _ParentToolList, value); }
		public ObservableCollection<AccessoryToolBarItem>? FirstChildrenToolList { get => _FirstChildrenToolList; set => SetProperty(ref _FirstChildrenToolList, value); }
		public ObservableCollection<AccessoryToolBarItem>? SecondChildrenToolList { get => _SecondChildrenToolList; set => SetProperty(ref _SecondChildrenToolList, value); }

		#endregion

		#region ~~~~~~~~~~~~~~ Commands
		public ICommand ExecuteFirstChildCommand { get; }
		public ICommand ExecuteSecondChildCommand { get; }
		public ICommand ExecuteThirdChildCommand { get; }
		#endregion

		#region ~~~~~~~~~~~~~~ ViewModel Life Cycle
		public AccessoryToolBarViewModel(
			ICyveZoLogger logger,
			ICyveZoDialogService cyvezoDialogService,
			IStringServiceManager stringServiceManager,
			IPreferenceService preferenceService,
			IFittingAPISessionPropertiesHandler sessionHandler) : base(stringServiceManager, cyvezoDialogService)
		{
			_Logger = logger;
			_PreferenceService = preferenceService;
			_SessionHandler = sessionHandler;

			// Each command receives the clicked item as its parameter; the level the item sits at
			// decides which list gets rebuilt.
			ExecuteFirstChildCommand = new DelegateCommand<AccessoryToolBarItem>(OnExecuteFirstChildCommand);
			ExecuteSecondChildCommand = new DelegateCommand<AccessoryToolBarItem>(OnExecuteSecondChildCommand);
			ExecuteThirdChildCommand = new DelegateCommand<AccessoryToolBarItem>(OnExecuteThirdChildCommand);
		}

		public override void Initialize()
		{
			base.Initialize();
			AddStrings(typeof(StringIDs));
			_ToolBarItemsManager = new ToolBarItemsManager(StringService, _PreferenceService, _Logger, _SessionHandler);
		}
		#endregion

		#region ~~~~~~~~~~~~~~ API not part of Lifecycle
		private void OnExecuteFirstChildCommand(AccessoryToolBarItem? toolBarItem)
		{
			// A null parameter is ignored here and in the second-level handler, so nothing
			// changes.
			if (toolBarItem == null)
			{
				return;
			}

			// Opening a first-level branch replaces only FirstChildrenToolList;
			// SecondChildrenToolList keeps whatever it held before.
			if (toolBarItem.HasChildren)
			{
				BuildFirstChildToolItems(toolBarItem);
			}
			else
			{
				_ToolBarItemsManager!.OpenInDefaultBrowser(toolBarItem);
			}
		}

		private void OnExecuteSecondChildCommand(AccessoryToolBarItem? toolBarItem)
		{
			if (toolBarItem == null)
			{
				return;
			}

			if (toolBarItem.HasChildren)
			{
				BuildSecondChildToolItems(toolBarItem);
			}
			else
			{
				_ToolBarItemsManager!.OpenInDefaultBrowser(toolBarItem);
			}
		}

		private void OnExecuteThirdChildCommand(AccessoryToolBarItem? toolBarItem)
		{
			// Unlike the other two handlers, this one never builds children and passes the
			// parameter through unchecked.
			_ToolBarItemsManager!.OpenInDefaultBrowser(toolBarItem);
		}

		private void BuildSecondChildToolItems(AccessoryToolBarItem toolBarItem)
		{
			// The manager builds the children for the given item, and they are copied into a fresh
			// collection that replaces the bound list.
			SecondChildrenToolList = new ObservableCollection<AccessoryToolBarItem>(_ToolBarItemsManager?.CreateItemsForToolBarTypes(toolBarItem));
		}

		private void BuildFirstChildToolItems(AccessoryToolBarItem toolBarItem)
		{
			FirstChildrenToolList = new ObservableCollection<AccessoryToolBarItem>(_ToolBarItemsManager?.CreateItemsForToolBarTypes(toolBarItem));
		}

		private void BuildParentToolItems()
		{
			// Asks the manager for the items of a synthetic item whose only assigned member is its
			// type, ParentItem.
			ParentToolList =
				new ObservableCollection<AccessoryToolBarItem>(_ToolBarItemsManager?.CreateItemsForToolBarTypes(
					new AccessoryToolBarItem
					{
						AccessoryToolBarItemType = Support.AccessoryToolBarItemType.ParentItem
					}));
		}
		#endregion
	}
}
