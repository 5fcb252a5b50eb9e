/*
 * Prism module that plugs the theming tool into the shell. RegisterTypes puts the shared theming
 * context, the WPF application and imaging services, and a lazily loaded configuration into the
 * container. OnInitialized then places the tool view in the shell's content region and wires the
 * color and style pages. Each page group registers its views with named regions and gives SyneNia
 * one navigation callback per item, and those callbacks go through Navigate or SubNavigate. The
 * configuration comes from an XML resource in this assembly and is kept in a field once loaded.
 */
using Prism.Commands;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.Theming.Common;
using CyveZo.Fuse2.Theming.Serializable.Configuration;
using CyveZo.Fuse2.Theming.ViewModels.Fonts;
using CyveZo.Fuse2.Theming.Views.Colors;
using CyveZo.Fuse2.Theming.Views.Fonts;
using CyveZo.Fuse2.Theming.Views.Images;
using CyveZo.Fuse2.Theming.Views.Styles;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Resources;
using System.Xml.Serialization;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Theming.Views;
using CyveZo.Fuse2.Theming.MoveToDLL;
using CyveZo.Fuse2.Theming.ViewModels.Support;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Theming
{
	public class ThemingModule : IModule
	{
		/// <summary>
		/// Optional; when null, view registration and navigation are skipped rather than failing.
		/// </summary>
		private readonly IRegionManager _RegionManager;
		/// <summary>
		/// Optional as well; when null, no navigation items are set up, though views are still
		/// registered with the region manager.
		/// </summary>
		private readonly ISyneNia _SyneNia;
		private readonly ICyveZoLogger _Logger;
		private FontSizingViewModel _FontAdjustmentsViewModel;
		/// <summary>
		/// Cache filled by the container factory in RegisterTypes; because of ??=, a null result
		/// from LoadConfiguration leaves it empty and a later factory call tries loading again.
		/// </summary>
		private ThemingConfiguration _ThemingConfiguration;


		public ThemingModule(IRegionManager regionManager, ISyneNia syneNia, ICyveZoLogger logger)
		{
			_RegionManager = regionManager;
			_SyneNia = syneNia;
			_Logger = logger;
		}



		/// <summary>
		/// What the theming pages take: the tool's one context, the application and imaging
		/// services, and the configuration of the resources they edit.
		/// </summary>
		public void RegisterTypes(IContainerRegistry containerRegistry)
		{
			containerRegistry.RegisterSingleton<ThemingContext>();
			// Plain Register in Prism gives a new IApplication and IImaging instance on each
			// resolve, unlike the singletons around them.
			containerRegistry.Register<IApplication, WPFApplication>();
			containerRegistry.Register<IImaging, WPFImaging>();
			// The factory runs only when ThemingConfiguration is resolved, so the embedded XML is
			// not read while the module registers its types.
			containerRegistry.RegisterSingleton(typeof(ThemingConfiguration), _ => _ThemingConfiguration ??= LoadConfiguration());
		}

		public void OnInitialized(IContainerProvider containerProvider)
		{
			// The theming state opens the tool in the shell's content.
			_RegionManager?.RegisterViewWithRegion("ShellContent", typeof(ThemingToolView));

			RegisterColorViews();
			RegisterStyleViews();

			_Logger.Log("ThemingModule loaded successfully", Category.Info);
		}

		private void RegisterFontViews()
		{
			if (_RegionManager is not null)
			{
				_RegionManager.RegisterViewWithRegion("ThemingNavigationContentRegion", typeof(FontView));
				_RegionManager.RegisterViewWithRegion("ThemingFontNavigationContentRegion", typeof(FontSelectionView));
				_RegionManager.RegisterViewWithRegion("ThemingFontNavigationContentRegion", typeof(FontSizingView));
			}

			if (_SyneNia is not null)
			{
				var parentViewName = nameof(FontView);
				_SyneNia.SetupNavigationItem(nameof(NavigationItemType.Font), new Action(() =>
				{
					Navigate(parentViewName, "ThemingNavigationContentRegion");
				}), parentViewName);

				var selectionViewName = nameof(FontSelectionView);
				_SyneNia.SetupNavigationItem(nameof(NavigationItemType.FontSelection), new Action(() =>
				{
					SubNavigate(parentViewName, selectionViewName, "ThemingFontNavigationContentRegion");
				}), selectionViewName);

				var adjustmentViewName = nameof(FontSizingView);
				_SyneNia.SetupNavigationItem(nameof(NavigationItemType.FontSize), new Action(() =>
				{
					SubNavigate(parentViewName, adjustmentViewName, "ThemingFontNavigationContentRegion");
				}), adjustmentViewName);
			}
		}

		/// <summary>
		/// Puts the color page in the main theming region and its selection page in the color
		/// sub-region, then gives SyneNia two items: Color shows the page, and ColorSelection shows
		/// the page and then the selection view inside it. The view name passed last matches the
		/// view each item shows.
		/// </summary>
		private void RegisterColorViews()
		{
			if (_RegionManager is not null)
			{
				_RegionManager.RegisterViewWithRegion("ThemingNavigationContentRegion", typeof(ColorView));
				_RegionManager.RegisterViewWithRegion("ThemingColorNavigationContentRegion", typeof(ColorSelectionView));
			}

			if (_SyneNia is not null)
			{
				var parentViewName = nameof(ColorView);
				_SyneNia.SetupNavigationItem(nameof(NavigationItemType.Color), new Action(() =>
				{
					Navigate(parentViewName, "ThemingNavigationContentRegion");

				}), parentViewName);

				var selectionViewName = nameof(ColorSelectionView);
				_SyneNia.SetupNavigationItem(nameof(NavigationItemType.ColorSelection), new Action(() =>
				{
					SubNavigate(parentViewName, selectionViewName, "ThemingColorNavigationContentRegion");
				}), selectionViewName);
			}
		}

		/// <summary>
		/// Same pattern for styles: StyleView goes into the main theming region and
		/// CornerRadiusView into the style sub-region, which the CornerRadius item reaches through
		/// SubNavigate.
		/// </summary>
		private void RegisterStyleViews()
		{
			if (_RegionManager is not null)
			{
				_RegionManager.RegisterViewWithRegion("ThemingNavigationContentRegion", typeof(StyleView));
				_RegionManager.RegisterViewWithRegion("ThemingStyleNavigationContentRegion", typeof(CornerRadiusView));
			}

			if (_SyneNia is not null)
			{
				var parentViewName = nameof(StyleView);
				_SyneNia.SetupNavigationItem(nameof(NavigationItemType.Style), new Action(() =>
				{
					Navigate(parentViewName, "ThemingNavigationContentRegion");

				}), parentViewName);

				var selectionViewName = nameof(CornerRadiusView);
				_SyneNia.SetupNavigationItem(nameof(NavigationItemType.CornerRadius), new Action(() =>
				{
					SubNavigate(parentViewName, selectionViewName, "ThemingStyleNavigationContentRegion");
				}), selectionViewName);
			}
		}

		private void RegisterImageViews()
		{
			if (_RegionManager is not null)
			{
				_RegionManager.RegisterViewWithRegion("ThemingNavigationContentRegion", typeof(ImageView));
				_RegionManager.RegisterViewWithRegion("ThemingImageNavigationContentRegion", typeof(ImageIconView));
				_RegionManager.RegisterViewWithRegion("ThemingImageNavigationContentRegion", typeof(ImageInstallView));
				_RegionManager.RegisterViewWithRegion("ThemingImageNavigationContentRegion", typeof(ImageBrandView));
			}

			if (_SyneNia is not null)
			{
				var parentViewName = nameof(ImageView);
				_SyneNia.SetupNavigationItem(nameof(NavigationItemType.Image), new Action(() =>
				{
					Navigate(parentViewName, "ThemingNavigationContentRegion");

				}), parentViewName);

				var iconViewName = nameof(ImageIconView);
				_SyneNia.SetupNavigationItem(nameof(NavigationItemType.ImageIcon), new Action(() =>
				{
					SubNavigate(parentViewName, iconViewName, "ThemingImageNavigationContentRegion");

				}), iconViewName);

				var installViewName = nameof(ImageInstallView);
				_SyneNia.SetupNavigationItem(nameof(NavigationItemType.ImageInstall), new Action(() =>
				{
					SubNavigate(parentViewName, installViewName, "ThemingImageNavigationContentRegion");

				}), installViewName);

				var brandViewName = nameof(ImageBrandView);
				_SyneNia.SetupNavigationItem(nameof(NavigationItemType.ImageBrand), new Action(() =>
				{
					SubNavigate(parentViewName, brandViewName, "ThemingImageNavigationContentRegion");

				}), brandViewName);
			}
		}

		#region Navigation

		/// <summary>
		/// Shows one view in the given region; does nothing when no region manager was supplied.
		/// </summary>
		private void Navigate(string viewName, string regionName)
		{
			_RegionManager?.NavigateTo(viewName).In(regionName);
		}

		/// <summary>
		/// Two-step navigation for a child page, e.g. ColorView into
		/// ThemingNavigationContentRegion, then ColorSelectionView into
		/// ThemingColorNavigationContentRegion. The parent goes first so its page is shown before
		/// the child is placed in the sub-region.
		/// </summary>
		private void SubNavigate(string parentViewName, string viewName, string regionName)
		{
			_RegionManager?
				.NavigateTo(parentViewName).In("ThemingNavigationContentRegion")
					.ThenTo(viewName).In(regionName);
		}

		#endregion

		#region Configuration

		/// <summary>
		/// Reads ThemingConfiguration.xml from this assembly's resources through a pack URI and
		/// deserializes it with ConfigMan; returns null when the resource cannot be obtained.
		/// </summary>
		private ThemingConfiguration LoadConfiguration()
		{
			// The executing assembly's short name becomes the assembly part of the pack URI, so
			// the XML must be a resource of this assembly.
			var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
			ThemingConfiguration configuration = null;
			var configurationUri = new Uri(string.Format(WPFConstants.AbsolutePackUriFormat, assemblyName, "ThemingConfiguration.xml"), UriKind.Absolute);

			StreamResourceInfo resourceInfo = null;
			try
			{
				// Any exception from the lookup is swallowed; resourceInfo then stays null and the
				// method returns null.
				resourceInfo = Application.GetResourceStream(configurationUri);
			}
			catch
			{
			}

			if (resourceInfo is not null)
				configuration = ConfigMan.LoadFile<ThemingConfiguration>(resourceInfo.Stream, out bool _);

			// May be null, in which case the factory in RegisterTypes hands null to the container.
			return configuration;
		}

		#endregion
	}
}
