/*
 * Holds string constants naming sandbox navigation targets and Prism regions. ChartsViewModel and
 * ComponentsViewModel pass CHARTS and COMPONENTS to NavigationBaseViewModel, so the text of each
 * constant is the key that ties a view model to its navigation entry.
 */
namespace CyveZo.Fuse2.Sandbox.Common
{
	public static class SandboxNavigationNames
	{
		public const string SANDBOX = "Sandbox";
		public const string PANELS = "Panels";
		public const string CHARTS = "Charts";
		public const string COMPONENTS = "Components";
		public const string MATERIAL_GRID = "MaterialGrid";
		public const string AUDIOGRAM = "Audiogram";
		public const string COMPONENT_LIST = "ComponentList";
	}

	public static class SandboxRegionNames
	{
		/// <summary>
		/// Region names are compared as plain strings, so two constants with equal text would name
		/// the same region.
		/// </summary>
		public const string SANDBOX_VIEW_REGION = "SandboxViewRegion";
		public const string NAVIGATION_CONTENT_REGION = "SandboxNavigationContentRegion";
		public const string PANELS_NAVIGATION_CONTENT_REGION = "SandboxPanelsNavigationContentRegion";
		public const string CHARTS_NAVIGATION_CONTENT_REGION = "SandboxChartsNavigationContentRegion";
		public const string COMPONENTS_NAVIGATION_CONTENT_REGION = "SandboxComponentsNavigationContentRegion";
	}
}
