/*
 * Plugs the program strip into the shell's Prism regions when the module initializes, then logs
 * that loading succeeded. Registration only maps region names to view types, so each view is
 * created when its named region appears.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.ProgramStrip.Views;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.ProgramStrip
{
	public class ProgramStripModule : IModule
	{
		/// <summary>
		/// This region name is held in a constant, unlike the string literals used for the other
		/// registrations.
		/// </summary>
		private const string SaveMainRegion = "SaveMainRegion";
		private readonly IRegionManager _RegionManager;
		private readonly IMenuProviderRegistry _MenuProviderRegistry;
		private readonly ICyveZoLogger _Logger;

		public ProgramStripModule(IRegionManager regionManager, 
								  ICyveZoLogger logger,
		                          IMenuProviderRegistry menuProviderRegistry)
		{
			_RegionManager = regionManager;
			_Logger = logger;
			_MenuProviderRegistry = menuProviderRegistry;
		}

		public void OnInitialized(IContainerProvider containerProvider)
		{
			RegisterProgramStripViews();

			_Logger.Log("ProgramStripModule loaded successfully", XPlatform.Logging.Interfaces.Category.TraceMajorEvent);
		}

		private void RegisterProgramStripViews()
		{
			// The same strip view serves four regions and the tools bar two, so one view type
			// appears on several screens.
			_RegionManager.RegisterViewWithRegion("ProgramStrip",					typeof(Views.ProgramStripView));
			_RegionManager.RegisterViewWithRegion("TSGProgramStrip", 				typeof(Views.ProgramStripView));
			_RegionManager.RegisterViewWithRegion("TextbasedWizardPrograms", 		typeof(Views.ProgramStripView));
			_RegionManager.RegisterViewWithRegion("Programs", 					typeof(ProgramToolsBar));
			
			_RegionManager.RegisterViewWithRegion("AdvancedFeaturesProgramStrip", typeof(Views.ProgramStripView));
			_RegionManager.RegisterViewWithRegion("AdvancedFeaturesPrograms", 	typeof(ProgramToolsBar));
			
			// The full-screen auto-relate view is registered for both the connection flow root and
			// the save main region.
			_RegionManager.RegisterViewWithRegion("ConnectionFlowRootRegion", 				typeof(Views.AutoRelateFullScreen));
			_RegionManager.RegisterViewWithRegion(SaveMainRegion, 									typeof(Views.AutoRelateFullScreen));
		}
	}
}
