/*
 * Registers the fitting framework's handler objects and the cloud service types in the Unity
 * container, then moves the state machine on to LaunchState. When the state activates, the
 * essential handlers are created from the configuration and registered, and only then is the
 * transition performed. The remaining handlers and the cloud service types are registered by two
 * actions that the constructor hands to JALLERIXBackgroundService. Every registration goes into
 * the same _Container, and the one framework instance resolved in the constructor supplies the
 * objects for both the activation and the background actions. Each handler object is registered as
 * an instance under each interface it implements whose name does not start with "System".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism;
using CyveZo.Fuse2.FittingFrameWorkAPI;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;
using ILogger = CyveZo.XPlatform.Logging.Interfaces.ILogger;


namespace CyveZo.Fuse2.EllaTor.States
{
    public class RegistrationState : SystemState
    {
        /// <summary>
        /// The container is both where the framework and configuration are resolved from and where
        /// every registration in this class is written.
        /// </summary>
        readonly IUnityContainer _Container;
        /// <summary>
        /// Its handler properties are read only after CreateEssentialHandlers or
        /// CreateRemainingHandlers has run on it.
        /// </summary>
        IFittingFrameWorkAPI _Framework;

        public RegistrationState(ISystemContext context, ICyveZoLogger logger, IUnityContainer container) : base(context, logger)
        {
            _Container = container;
            // The concrete FittingFrameWorkAPI class is resolved here, not an interface, and this
            // one object is kept for all later calls.
            _Framework = _Container.Resolve<FittingFrameWorkAPI.FittingFrameWorkAPI>();
            // These two registrations are handed to JALLERIXBackgroundService with their phases instead
            // of running here, so they are not part of this state's activation.
            JALLERIXBackgroundService.RegisterAction(RegisterRemainingFittingFrameworkServices, $"{nameof(RegisterRemainingFittingFrameworkServices)}", Phase.Essential68);
            JALLERIXBackgroundService.RegisterAction(RegisterCloudServices, $"{nameof(RegisterCloudServices)}", Phase.Essential69);
        }

        /// <summary>
        /// There is one transition, which has an Always condition and leads to LaunchState, so with
        /// a single entry the set's ordering has no effect.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            SortedSet<Transition> transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1) { Condition = Transition.Always, State = typeof(LaunchState), TrailLog = "Launch System" });

            return transitions;
        }

        /// <summary>
        /// The base activation runs first and registration runs synchronously after it, so the
        /// essential handlers are in the container before the transition to LaunchState is
        /// performed.
        /// </summary>
        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            RegisterFittingFramework();

            await base.PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        private void RegisterFittingFramework()
        {
            // The class name is taken from the runtime type, so a derived state would log its own
            // name.
            Logger.Log($@"{GetType().Name} - Registering Framework ", Category.Event);

            IConfigMan config = _Container.Resolve<IConfigMan>();
            // The essential handlers must be created before their properties are passed on below,
            // because RegisterInstances reads each object's runtime type.
            _Framework.CreateEssentialHandlers(config, Logger);
            // The framework object itself and three of its handlers are each registered under all
            // of their non-System interfaces.
            RegisterInstances(

                              _Framework,
                              _Framework.HostHandler,
                              _Framework.SessionProperties,
                              _Framework.EventHandler);
        }

        private Task RegisterRemainingFittingFrameworkServices()
        {
            IConfigMan config = _Container.Resolve<IConfigMan>();

            // This runs on the thread pool, and the returned task completes when all the remaining
            // handlers have been created and registered; an exception from either step surfaces
            // through that task.
            return Task.Run(() =>
                            {
                                _Framework.CreateRemainingHandlers(_Container.Resolve<IConfigMan>());
                                RegisterInstances(

                                                  _Framework.DeviceCommunication,
                                                  _Framework.DeviceDetect,
                                                  _Framework.Accessories,
                                                  _Framework.Connection,
                                                  _Framework.ConnectionValidation,
                                                  _Framework.DeviceRead,
                                                  _Framework.DeviceSave,
                                                  _Framework.DfsCalibration,
                                                  _Framework.Features,
                                                  _Framework.Gain,
                                                  _Framework.InSituPreparationHandler,
                                                  _Framework.InSituProgramHandler,
                                                  _Framework.Programs,
                                                  _Framework.Reconfiguration,
                                                  _Framework.DeviceReset,
                                                  _Framework.Satisfy,
                                                  _Framework.Simulation,
                                                  _Framework.TestDevice,
                                                  _Framework.TransferSettings,
                                                  _Framework.RemHandler,
                                                  _Framework.PhysicalPropertiesHandler,
                                                  _Framework.FittingRuleHandler,
                                                  _Framework.EarToEar,
                                                  _Framework.FittingAPIAutoRelateHandler,
                                                  _Framework.FirmwareUpdateHandler,
                                                  _Framework.CrosBiCrosHandler,
                                                  _Framework.SpeechInNoiseConverterHandler,
                                                  _Framework.LockUnlockHandler);

                            });
        }

        /// <summary>
        /// Only type mappings are added here, so none of these services is constructed until it is
        /// first resolved. The container-controlled lifetime then reuses that single instance for
        /// every later resolve from this container.
        /// </summary>
        private Task RegisterCloudServices()
        {
            return Task.Run(() =>
                            {
                                Logger.Log($@"{GetType().Name} - Registering Cloud Services ", Category.Event);                   
                                _Container.RegisterType(typeof(ICloudServices), typeof(CloudServices), new ContainerControlledLifetimeManager());                              
                                _Container.RegisterType(typeof(IAuthenticationServices), typeof(AuthenticationServices), new ContainerControlledLifetimeManager());
                                _Container.RegisterType(typeof(IRemoteFineTuningServices), typeof(RemoteFineTuningServices), new ContainerControlledLifetimeManager());
                                _Container.RegisterType(typeof(IRemoteServiceRequestServices), typeof(RemoteServiceRequestServices), new ContainerControlledLifetimeManager());
                                _Container.RegisterType(typeof(IRemoteFirmwareUpdateServices), typeof(RemoteFirmwareUpdateServices), new ContainerControlledLifetimeManager());
                                _Container.RegisterType(typeof(IADLServices), typeof(ADLServices), new ContainerControlledLifetimeManager());
                                _Container.RegisterType(typeof(IPatientConsentServices), typeof(PatientConsentServices), new ContainerControlledLifetimeManager());
                            });
        }

        /// <summary>
        /// For each object, its runtime type's interfaces are collected, inherited ones included,
        /// and the object is registered as the instance for each of them. For example, an object
        /// implementing IDeviceRead and System.IDisposable is registered only under IDeviceRead.
        /// Every argument must be non-null, because GetType is called on it.
        /// </summary>
        private void RegisterInstances(params object[] instances)
        {
            foreach (object instance in instances)
            {
                // The prefix check ignores case, so any namespace whose full name begins with
                // "system" in any casing is skipped as well.
                List<Type> interfaces = instance.GetType().GetInterfaces().Where(x =>!x.FullName.StartsWith("System", System.StringComparison.CurrentCultureIgnoreCase)).ToList();

                interfaces.ForEach(interfaceType =>
                                   {
                                       _Container.RegisterInstance(interfaceType, instance);
                                   });
            }
        }
    }
}
