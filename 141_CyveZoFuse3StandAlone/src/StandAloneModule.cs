/*
 * Registers the stand-alone patient host, its service and the process invoker in the Unity
 * container, then adds the stand-alone data services, and logs a message once all modules are
 * initialized.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.StandAlone;
using CyveZo.Fuse3.StandAloneData;
using Unity;
using Unity.Lifetime;

namespace CyveZo.Fuse3.StandAlone
{
	public class StandAloneModule : IModule
	{
		#region --- Private Members ---

		private readonly ICyveZoLogger _Logger;

		#endregion


		#region --- IModule Implementation ---

		public StandAloneModule(ICyveZoLogger logger)
		{
			_Logger = logger;
		}

		/// <summary>
		/// Called to register this module's types.
		/// </summary>
		/// <param name="containerRegistry"></param>
		public void RegisterTypes(IContainerRegistry containerRegistry)
		{
			var container = containerRegistry.GetContainer();

			// ContainerControlledLifetimeManager makes each of these a single instance per
			// container, so every resolve of PatientsHostService shares the same loaded patient
			// state.
			container.RegisterType<IHost, PatientsHost>(new ContainerControlledLifetimeManager());
			container.RegisterType<PatientsHostService>(new ContainerControlledLifetimeManager());
			container.RegisterType<IProcessInvoker, ProcessInvoker>(new ContainerControlledLifetimeManager());

			containerRegistry.RegisterStandAloneDataServices();
		}

		/// <summary>
		/// Called after all modules have been initialized.
		/// </summary>
		public void OnInitialized(IContainerProvider containerProvider)
		{
			// Prism calls this after all modules are initialized, so the message confirms that
			// startup got past registration.
			_Logger.Log("StandAloneModule loaded successfully", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
		}

		#endregion        
	}
}
