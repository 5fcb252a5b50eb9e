/*
 * A full-screen layout view model that holds one main content object alongside the header and
 * footer view models handed to its base.
 */
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
	public class FullContentScreenLayout : FullScreenLayout, IFullContentScreenLayout
	{
		#region Variables

		/// <summary>
		/// Typed as object, so any kind of content can be placed here.
		/// </summary>
		private object _MainContent;

		#endregion

		#region ViewModel Properties

		public object MainContent
		{
			get => _MainContent;
			set => SetProperty(ref _MainContent, value);
		}

		#endregion

		#region Constructors

		public FullContentScreenLayout(IMaterialHeaderViewModel headerViewModel, IFooterViewModel footerViewModel)
			: base(headerViewModel, footerViewModel)
		{
		}

		#endregion
	}
}
