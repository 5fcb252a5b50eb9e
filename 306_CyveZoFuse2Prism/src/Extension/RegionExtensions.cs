/*
 * Extension helpers over Prism's region manager: registering several view types with one named
 * region, and emptying a region by removing each of its views before dropping the region from the
 * manager.
 */
using CyveZo.Fuse3.Presentation.Interfaces;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Prism.Regions;
using Prism.Ioc;
using CyveZo.Fuse2.Prism.PrismExtension;

namespace CyveZo.Fuse2.Prism.Extension
{
	public static class RegionExtensions
	{
		[Obsolete("This method will be moved into UICommon soon")]
		public static void RegisterViewsInRegion(this IRegionManager regionManager, string regionName, params Type[] viewTypes)
		{
			// A blank region name registers nothing, so no view type is passed to Prism.
			if (!string.IsNullOrWhiteSpace(regionName))
			{
				foreach (var viewType in viewTypes)
				{
					regionManager.RegisterViewWithRegion(regionName, viewType);
				}
			}
		}

		[Obsolete("Will be removed and client code refactored")]
		public static void ClearRegion(this IRegionManager regionManager, string regionName)
		{

			if (regionManager?.Regions?.ContainsRegionWithName(regionName) == true)
			{
				var region = regionManager.Regions[regionName];
				ClearRegion(region);
			}

			regionManager.Regions.Remove(regionName);			
		}

		[Obsolete]
		public static void ClearRegion(IRegion region)
		{
			// Views are copied to a list first because Remove changes the collection being
			// enumerated.
			List<object> viewsToRemove = region.Views.ToList();
			viewsToRemove.ForEach(x =>
			{
				region.Remove(x);
			});

			var regionViewRegistry = GetRegistry();
		}

		private static CyveZoViewRegistry GetRegistry()
		{
			return ContainerLocator.Container.Resolve<IRegionViewRegistry>() as CyveZoViewRegistry;
		}
	}
}
