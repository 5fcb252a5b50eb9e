/*
 * First state of the connection-lost flow. On initialization it copies each side's session product
 * and device information, plus the lost-connection side, into the shared Context.Parameters for
 * the later states. On activation it shows MainConnectionView and then moves unconditionally to
 * ConnectionLostSuperState.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ConnectLostStateMachine.States
{
	[Milestone(0)]
	public class InitiateConnectionLostSuperState : FuseState<IConnectionLostContext>
	{
		private Prism.Regions.IRegionManager _RegionManager;
		private IFittingAPISessionPropertiesHandler _SessionHandler;
		private IFittingAPIConnectionHandler _ConnectionHandler;

		public InitiateConnectionLostSuperState(IConnectionLostContext context, ICyveZoLogger logger,
			Prism.Regions.IRegionManager regionManager, IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIConnectionHandler connectionHandler)
			: base(context, logger)
		{
			_RegionManager = regionManager;
			_SessionHandler = sessionHandler;
			_ConnectionHandler = connectionHandler;
		}

		protected override SortedSet<Transition> BuildTransitions()
		{
			var transitions = new SortedSet<Transition>
			{
				new Transition(1)
				{
					Condition = Transition.Always,
					State = typeof(ConnectionLostSuperState),
					TrailLog = "Initiate connection lost"
				}
			};

			return transitions;
		}

		public override async Task Initialize()
		{
			await base.Initialize().ConfigureAwait(false);
			// Runs after base initialization, so the parameters are filled before
			// HandleStateActivation navigates and transitions.
			SetSessionProductInformationAsParameters();
		}

		protected override async Task HandleStateActivation()
		{
			await base.HandleStateActivation().ConfigureAwait(false);
			// Navigation happens before the transition is performed, so the view is already placed
			// when the flow moves on.
			_RegionManager.NavigateTo("MainConnectionView").In(GetRegionName());
			await base.PerformCurrentActiveTransition().ConfigureAwait(false);
		}

		private void SetSessionProductInformationAsParameters()
		{
			AddProductInformationForSide(EarSide.Left);
			AddProductInformationForSide(EarSide.Right);

			// Added whether or not any product entry was stored for either side.
			Context.Parameters.Add("LostConnectionSide", _ConnectionHandler.LostConnectionSide);
		}

		/// <summary>
		/// Stores a side's entries only when both the product and the device info are non-null, so
		/// a side missing either gets neither key. For example, Left with a product but no device
		/// info adds nothing for Left.
		/// </summary>
		private void AddProductInformationForSide(EarSide side)
		{
			IProduct sessionProduct = _SessionHandler.GetProduct(side);
			IDeviceInformation deviceInfo = _SessionHandler.GetDeviceInfoFromActiveProduct(side);
			if (sessionProduct != null && deviceInfo != null)
			{
				var productKey = side == EarSide.Left
					? "LeftProduct"
					: "RightProduct";
				var deviceInfoKey = side == EarSide.Left
					? "LeftDeviceInformation"
					: "RightDeviceInformation";

				Context.Parameters.Add(productKey, sessionProduct);
				Context.Parameters.Add(deviceInfoKey, deviceInfo);
			}
		}

		/// <summary>
		/// Returns MainSystemContent when IsTAInSession is true, otherwise ShellContent.
		/// </summary>
		private string GetRegionName()
		{
			return _SessionHandler.IsTAInSession ? "MainSystemContent" : "ShellContent"; 
		}
	}
}
