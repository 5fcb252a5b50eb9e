using System.Collections.Generic;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.HIFirmwareUpdate.Common;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

namespace CyveZo.Fuse2.HIFirmwareUpdate.States
{
    /// <summary>
    /// Main state that displayes firmware update experience.
    /// </summary>
    /// <seealso cref="CyveZo.Fuse2.StatemachinePresentation.States.BaseViewState{CyveZo.Fuse2.HIFirmwareUpdate.IHIFirmwareUpdateContext}" />
    public class HIFirmwareUpdateState : BaseViewState<IHIFirmwareUpdateContext>
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HIFirmwareUpdateState"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="systemStateService">The system state service.</param>
        /// <param name="sessionHandler">The session handler.</param>
        public HIFirmwareUpdateState(IHIFirmwareUpdateContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemStateService,
            IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager)
        {
         
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Builds the transitions.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            var result = new SortedSet<Transition>
            {
                new Transition(1)
                {
                    // Always hands back to the super state. Its conditions then read the flags the
                    // update view has set to pick the next screen.
                    Condition = Transition.Always,
                    State = typeof(HIFirmwareUpdateSuperState)
                }
            };

            return result;
        }

        /// <summary>
        /// Views the name.
        /// </summary>
        protected override string ViewName()
        {
            // The view name is a literal string, so renaming the view means changing it here as
            // well.
            return "HIFirmwareUpdateView";
        }

        #endregion Protected Methods
    }
}
