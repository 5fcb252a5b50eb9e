/*
 * Adds an auto-relate entry under the Fitting menu and keeps its enabled state in step with the
 * fitting session. SetupMenus subscribes to connection status changes, then queues BuildMenus on
 * the UI dispatcher to create the command and register the menu item. Each later status change
 * makes the command re-query CanAutoRelate. Running the command opens the auto-relate dialog, and
 * Dispose drops the subscription.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Menu;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.ProgramStrip
{
	public sealed class ProgramStripMenuProvider : IProgramStripMenuProvider
	{
		private readonly IMenuService _MenuService;
		private readonly IStringServiceManager _StringService;
		private readonly ICyveZoDialogService _CyveZoDialogService;
		private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
		private readonly IEventAggregator _EventAggregator;
		/// <summary>
		/// Stays null until BuildMenus runs, so a status change that arrives earlier makes
		/// OnConnectionStatusChanged do nothing.
		/// </summary>
		private ICommand _OpenAutoRelateCommand;

		private class StringIDs
		{
			public const string Autorelate = "2970";
		}

		public ProgramStripMenuProvider(IMenuService        menuService,
		                                IStringServiceManager stringService,
		                                ICyveZoDialogService cyvezoDialogService,
		                                IFittingAPISessionPropertiesHandler sessionHandler,
		                                IEventAggregator eventAggregator)
		{
			_StringService = stringService;
			_MenuService = menuService;
			_CyveZoDialogService = cyvezoDialogService;
			_SessionHandler = sessionHandler;
			_EventAggregator = eventAggregator;
		}

		public async Task SetupMenus()
		{
			_EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
			// ContextIdle defers menu building until the dispatcher has finished higher-priority
			// work; the awaited task completes once BuildMenus has run.
			await System.Windows.Application.Current.Dispatcher
			           .BeginInvoke(new Action(BuildMenus), System.Windows.Threading.DispatcherPriority.ContextIdle);
		}

		public void Dispose()
		{
			_EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
			GC.SuppressFinalize(this);
		}

		public void BuildMenus()
		{
			_OpenAutoRelateCommand = new AnalyticsDelegateCommand(
				() => OnAutoRelateRequested().Await(),
				CanAutoRelate,
				FittingAutomationIds.AutoRelateAction,
				XPlatform.Logging.Interfaces.Category.TraceMajorEvent,
				null,
				null
			);

			_MenuService.RegisterMenu(new CyveZoMenuItem
			{
				ID = "Autorelate",
				ParentID = "Fitting",
				Title = _StringService.GetString(StringIDs.Autorelate),
				Command = _OpenAutoRelateCommand,
				SortIndex = 34,
				AutomationId = FittingAutomationIds.AutoRelateAction
			});
		}

		private void OnConnectionStatusChanged(XPlatform.Common.EarSide _)
		{
			(_OpenAutoRelateCommand as DelegateCommandBase)?.RaiseCanExecuteChanged();
		}

		private bool CanAutoRelate()
		{
			// A null handler gives null != false, which is true, so a missing session disables the
			// command and the final CanModifySession read is only reached with a handler present.
			if(_SessionHandler?.IsOneSideConnectedOneSideSimulated() != false)
				return false;

			// A product on either side whose store allows only one program disables the command; a
			// null anywhere in the chain compares unequal to 1 and does not block.
			if(_SessionHandler?.RightActiveProduct?.ProductStore?.MaxProgramCount == 1 ||
			   _SessionHandler?.LeftActiveProduct?.ProductStore?.MaxProgramCount == 1)
				return false;

			return _SessionHandler.CanModifySession;
		}

		private Task OnAutoRelateRequested()
		{
			var parameters = new DialogParameters {{"Title", _StringService.GetString(StringIDs.Autorelate)}};

			// With no dialog service the command finishes at once with a completed task instead of
			// throwing.
			return _CyveZoDialogService?.ShowDialogAsync("AutoRelateContent", parameters)
			       ?? Task.CompletedTask;
		}
	}
}
