/*
 * Decision super state at milestone 200 that routes the flow using context parameters. One
 * condition stores the selectable sides under ReconfigureSelectionSide, which
 * ReconfigureSelectionViewModel reads later. The other compares each side's stored product and
 * device information with the chosen calibration, under keys that ReconfigureSelectionViewModel
 * also uses. Activation runs the base logic and then performs the current active transition.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Reconfiguration.States
{
	[Milestone(200)]
	public class PreReconfigurationSuperState : FuseState<IReconfigurationContext>
	{
		#region Private Fields
		private const int MinimumPoints = 2;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
		private IFittingAPIConnectionValidation _ConnectionValidator;
        private IFittingAPIConnectionHandler _FittingAPIConnectionHandler;
		#endregion

		#region Constructors & Destructors

		public PreReconfigurationSuperState(
			IReconfigurationContext context,
			ICyveZoLogger logger,
			IFittingAPISessionPropertiesHandler sessionHandler,
			IFittingAPIConnectionValidation connectionValidator,
            IFittingAPIConnectionHandler fittingAPIConnectionHandler)
			: base(context, logger)
		{
			_SessionHandler = sessionHandler;
			_ConnectionValidator = connectionValidator;
            _FittingAPIConnectionHandler = fittingAPIConnectionHandler;
		}

		#endregion

		#region Type Methods
		/// <summary>
		/// Transitions 2 and 3 share ShouldReconfigureDevices as their condition, and transition 4
		/// to ReconfigurationCompletedState uses Transition.Always.
		/// </summary>
		protected override SortedSet<Transition> BuildTransitions()
		{
			return new SortedSet<Transition>
				   {
					   new Transition(1)
					   {
						   Condition = IsDeviceConfigurationSelectionRequired,
						   State = typeof(ReconfigureSelectionState),
						   TrailLog = "Reconfiguration needed"
					   },
					   new Transition(2)
					   {
						   Condition = ShouldReconfigureDevices,
						   State = typeof(PhysicalPropertiesState),
						   TrailLog = "Physical Properties needed"
					   },
					   new Transition(3)
					   {
						   Condition = ShouldReconfigureDevices,
						   State = typeof(ReconfigurationSuperState),
						   TrailLog = "Reconfiguration"
					   },
					   new Transition(4)
					   {
						   Condition = Transition.Always,
						   State = typeof(ReconfigurationCompletedState),
						   TrailLog = "Reconfiguration Completed"
					   }
				   };
		}

		protected override async Task HandleStateActivation()
		{
			await base.HandleStateActivation();
			await base.PerformCurrentActiveTransition();
		}

		/// <summary>
		/// Builds the set of sides offered for selection: the sides GetReconfigurationAvailableSide
		/// reports, with the opposite of ConnectedSide passed to Exclude, stored under
		/// ReconfigureSelectionSide. It returns true on every call, so its result does not depend
		/// on that set.
		/// </summary>
		private bool IsDeviceConfigurationSelectionRequired()
		{
			var selectableSide = _ConnectionValidator.GetReconfigurationAvailableSide();
			var connectedSide = _FittingAPIConnectionHandler.ConnectedSide.ReturnOppositeSide();
			selectableSide.Exclude(connectedSide);
			Context.Parameters.Add("ReconfigureSelectionSide", selectableSide);
			return true;
		}

		/// <summary>
		/// Asks ConfigurationChangedForSide about Left and then Right through IncludeIf, and
		/// reports true when sideOfConfigurationChanged is not None after both calls.
		/// </summary>
		private bool ShouldReconfigureDevices()
        {
                EarSide sideOfConfigurationChanged = EarSide.None;

                //There may be available device configuration changes in the left, right or both the devices
                sideOfConfigurationChanged.IncludeIf(() => ConfigurationChangedForSide(EarSide.Left),EarSide.Left);

                sideOfConfigurationChanged.IncludeIf(() => ConfigurationChangedForSide(EarSide.Right),EarSide.Right);

                return sideOfConfigurationChanged != EarSide.None;
        }

        /// <summary>
        /// Reports whether one side's stored configuration differs from its chosen calibration,
        /// using the side's product, device information and calibration parameters; without a
        /// calibration the answer is false. Example: the product config equals the calibration but
        /// the device information config differs, so the first check gives false, |= then gives
        /// true, and the result is true.
        /// </summary>
        private bool ConfigurationChangedForSide(EarSide side)
        {
            bool hasChanged = false;
            var sideValue = side == EarSide.Left ? "LeftProduct" : "RightProduct";
            var calibrationValue = side == EarSide.Left ? "LeftDeviceCalibration" : "RightDeviceCalibration";
            var deviceInformationValue = side == EarSide.Left ? "LeftDeviceInformation" : "RightDeviceInformation";

            // ?. skips GetValueAs when a lookup returns null, which leaves the variable null.
            var product = Context.Parameters[sideValue]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>();
            var deviceInfo = Context.Parameters[deviceInformationValue]?.GetValueAs<Fuse3.Shared.Common.IDeviceInformation>();
            var calibration = Context.Parameters[calibrationValue]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IDeviceCalibration>();

            if (product != null && calibration != null)
            {
                hasChanged = product.CurrentDeviceConfig != calibration.DeviceConfig;
            }

            if (deviceInfo != null && calibration != null)
            {
                hasChanged |= deviceInfo.CurrentConfiguration != calibration.DeviceConfig;
            }

            return hasChanged;
        }

		#endregion
	}
}
