/*
 * Abstract base for list-item view models that are built with only a string service.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
	public abstract class DiscoveredListItem : BaseViewModel
	{
		/// <summary>
		/// Subclasses get no dialog service, because the base receives null.
		/// </summary>
		protected DiscoveredListItem(IStringServiceManager stringService) : base(stringService, (ICyveZoDialogService)null)
		{
		}
	}
}
