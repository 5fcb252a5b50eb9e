/*
 * Declares a disposable screen layout with a header, a footer and upper and lower sectioned
 * content areas, plus methods that fill the header, footer and upper area from supplied values and
 * add user interaction contents.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Windows.Input;

namespace CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces
{
	public interface IReconfigurationLayout : System.IDisposable
	{
		IMaterialHeaderViewModel HeaderViewModel { get; }

		IFooterViewModel FooterViewModel { get; }

		ISectionedLayout UpperContentLayout { get; }

		ISectionedLayout LowerContentLayout { get; }

		void InitializeHeader(ObjectName title, ICommand closeCommand, ObjectName toolTip);

		void InitializeFooter(IList<IBindableUIElementViewModel> footerItems);

		void InitializeUpperContent(ISideContentProvider upperSideContentProvider);

		/// <summary>
		/// Each list entry maps an EarSide value to the items view model for that side.
		/// </summary>
		void AddUserIteractionContentsCollection(IList<IDictionary<EarSide, IObjectItemsViewModel>> userInteractionContentsCollection);
	}
}
