/*
 * Abstract base for popup view models: the chained constructors default the string service and
 * close command to null and pass both to BaseViewModel, while subclasses must supply RevertChanges
 * and Dispose.
 */
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;

namespace Cyvezo.Fuse.UI.Popups.ViewModels
{
	public abstract class PopupBaseViewModel : BaseViewModel
	{
		public PopupBaseViewModel()
			: this(null)
		{
		}

		public PopupBaseViewModel(IStringServiceManager stringService)
			: this(stringService, null)
		{
		}

		public PopupBaseViewModel(IStringServiceManager stringService, DelegateCommand closeCommand)
			: base(stringService, closeCommand)
		{
		}

		public abstract void RevertChanges();
		public abstract void Dispose();
	}
}
