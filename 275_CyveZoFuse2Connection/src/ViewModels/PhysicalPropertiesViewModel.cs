/*
 * Drives the physical-properties screen on top of a base view model, reading its ear side and
 * other inputs from the shared Context.Parameters collection. On entry, it clears the stored vent,
 * tube and dome values for each side where the connected device calibration differs from the
 * session calibration; the base then builds the screen. On continue, it handles the right side
 * before the left, comparing the selection with the handler's current values, applying it, and
 * passing each side's properties on to the workflow. Going back is refused inside a fitting
 * session once a technology-level upgrade side has been set.
 */
using Prism.Events;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Logging;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    /// <summary>
    /// Overrides the base view model's hooks to supply the side, the header, the exit rule and the
    /// continue handling that packs the results into workflow parameters.
    /// </summary>
    public class PhysicalPropertiesViewModel : PhysicalPropertiesBaseViewModel, IPhysicalPropertiesViewModel
    {
        /// <summary>
        /// Runtime Strings for resource usage
        /// </summary>
        private static class RuntimeStrings
        {
            /// <summary>
            /// Main title for Physical properties
            /// </summary>
            public const string PhysicalProperties = "3052";
            public const string Title = "9536";
            public const string Vent = "9537";
            public const string Tube = "9539";
            public const string DomeSize = "1541";
            public const string VentTooltip = "9540";
        }

        /// <summary>
        /// Logger to log the workflow actions.
        /// </summary>
        private readonly ICyveZoLogger _Logger;
        /// <summary>
        /// Kept here as well as passed to the base, because the reset logic needs the active
        /// product for each side.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        /// <summary>
        /// Read only by CanExit, to find out whether a fitting session is in progress.
        /// </summary>
        private readonly ISystemStateService _SystemStateService;
        public PhysicalPropertiesViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
                                       IStateMachineScreenLayout screenLayout, IEventAggregator eventAggregator,
                                       IAudiogramChartAndInstrumentContentProvider sideContentProvider, IFittingAPIPhysicalPropertiesHandler physicalPropertiesHandler,
                                       IStatemachinePresentationFactory presentationFactory, ISystemStateService systemStateService, IBindableFactory bindableFactory, IControlsExtendedFactory controlsExtendedFactory, IFittingAPISessionPropertiesHandler sessionProperties, ICyveZoLogger logger, IFittingAPIReconfigurationHandler reconfigurationHandler, IFittingAPICrosBiCrosHandler crosBiCrosHandler)
            : base(stringService, cyvezoDialogService, screenLayout, eventAggregator, sideContentProvider, physicalPropertiesHandler, presentationFactory, bindableFactory, controlsExtendedFactory, sessionProperties, reconfigurationHandler, crosBiCrosHandler, logger)
        {
            this._Logger = logger;
            this._SessionProperties = sessionProperties;
            this._SystemStateService = systemStateService;
        }

        protected override void SetConcernedSide()
        {
            // The parameter is dereferenced without a null check, so "PhysicalPropertiesSide" must
            // be present before this runs.
            this.ConcernedSide = this.Context.Parameters["PhysicalPropertiesSide"].GetValueAs<EarSide>();
        }

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // Only sides named in "SameProductAsSessionSide" can be reset, and each side is tested
            // separately, so a value of Both runs both blocks.
            var sameProducts = this.Context.Parameters["SameProductAsSessionSide"].GetValueAs<EarSide>();
            if (sameProducts.ContainsSide(EarSide.Left) && ShouldResetPhysicalPropertyValues(EarSide.Left))
            {
                ResetPhysicalPropertyValues(EarSide.Left);
            }
            if (sameProducts.ContainsSide(EarSide.Right) && ShouldResetPhysicalPropertyValues(EarSide.Right))
            {
                ResetPhysicalPropertyValues(EarSide.Right);
            }

            // The resets happen first, so the base call sees the product values already cleared.
            return base.AddInteractionContentsForConcernedSide(interactionContentsPerSide);
        }

        protected override ObjectName GetHeaderTitle()
        {
            return this.GetString(RuntimeStrings.PhysicalProperties);
        }

        protected override bool CanExit()
        {
            // If the parameter is missing, the null-conditional yields null, the value falls back
            // to None, and Back stays allowed.
            var technologyLevelUpgradeSide = this.Context.Parameters["TechnologyLevelUpgradeSide"]?.GetValueAs<EarSide>() ?? EarSide.None;

            // If PP is changed from the PhysicalProperties page in the fitting, going back is not allowed
            if (this._SystemStateService.IsInFittingSession && technologyLevelUpgradeSide != EarSide.None)
            {
                return false;
            }
            return true; // Back is allowed
        }

        protected override Task OnExit()
        {
            // The "Back" flag tells the workflow to go to the previous step rather than forward.
            return this.Context.RaiseActionPerformed(new ParameterCollection { { "Back", true } });
        }

        protected override async Task OnContinue()
        {
            this._Logger.Log("Workflow:: Continue from Physical properties screen", Category.Workflow);
            this.IsBusy = true;
            await base.OnContinue();

            ParameterCollection parameters = new ParameterCollection();
            // The right side is processed and added before the left; when ConcernedSide is Both,
            // both keys are added.
            if (this.ConcernedSide.ContainsSide(EarSide.Right))
            {
                await ProcessPhysicalPropertiesForSide(EarSide.Right, parameters, "RightPhysicalProperties");
            }

            if (this.ConcernedSide.ContainsSide(EarSide.Left))
            {
                await ProcessPhysicalPropertiesForSide(EarSide.Left, parameters, "LeftPhysicalProperties");
            }

            // If ConcernedSide contains neither side, the collection is raised empty.
            await this.Context.RaiseActionPerformed(parameters);
        }

        private async Task ProcessPhysicalPropertiesForSide(EarSide side, ParameterCollection parameters, string parameterName)
        {
            var physicalProperties = this.GetPhysicalProperties(side);
            // The change check runs before the apply call, so it compares the selection with the
            // handler's values as they stood before this apply.
            AddPhysicalPropertiesChangedParameter(side, physicalProperties);
            await this.ApplySelectedPhysicalPropertiesForSide(side, physicalProperties, true);
            parameters.Add(parameterName, physicalProperties);
        }

        private void AddPhysicalPropertiesChangedParameter(EarSide side, PhysicalProperties physicalProperties)
        {
            var currentVentValue = this.PhysicalPropertiesHandler.GetCurrentVentFeatureValue(side);
            var currentTubeValue = this.PhysicalPropertiesHandler.GetCurrentTubeSize(side);
            var currentDomeValue = this.PhysicalPropertiesHandler.GetCurrentDomeSize(side);

            // A side counts as changed only when the selected and current values are both non-null
            // and their ids differ. For example, a selected tube id of 5 against a current id of 7
            // sets the flag, while a null on either side leaves it unchanged.
            bool isPPChanged = false;
            isPPChanged |= physicalProperties.Dome != null && currentVentValue != null && physicalProperties.Dome.FeatureValueId != currentVentValue.FeatureValueId;
            isPPChanged |= physicalProperties.Tube != null && currentTubeValue != null && physicalProperties.Tube.FeatureValueId != currentTubeValue.FeatureValueId;
            isPPChanged |= physicalProperties.DomeSize != null && currentDomeValue != null && physicalProperties.DomeSize.FeatureValueId != currentDomeValue.FeatureValueId;

            if (isPPChanged)
            {
                // The flag goes into the shared Context.Parameters, not into the collection raised
                // by OnContinue.
                this.Context.Parameters.Add("PhysicalPropertiesChanged", true);
            }
        }

        private bool ShouldResetPhysicalPropertyValues(EarSide side)
        {
            // Only a single Left or Right side is considered; Both or None always returns false.
            if (side.IsMonaural())
            {
                if (this._SessionProperties.GetActiveProduct(side) is ActiveProduct activeProduct)
                {
                    // A missing session-calibration parameter gives null, and then no reset
                    // happens.
                    var deviceSessionCalibration = this.Context.Parameters[side == EarSide.Left ? "LeftDeviceSessionCalibration" : "RightDeviceSessionCalibration"]?.GetValueAs<IDeviceCalibration>();

                    if (deviceSessionCalibration != null)
                    {
                        // For in-the-ear, in-the-canal and completely-in-the-canal aids, a
                        // difference alone is not enough; one of the two configurations must also
                        // be the MaRIE power level. For any other form factor, any difference in
                        // configuration name resets the values.
                        if (activeProduct.ProductStore.AidType == FormFactor.InTheEar ||
                            activeProduct.ProductStore.AidType == FormFactor.InTheCanal ||
                            activeProduct.ProductStore.AidType == FormFactor.CompletelyInTheCanal)
                        {
                            var divedPowerLevel = (activeProduct.ProductStore as Product).DevicePowerLevels.FirstOrDefault(dc => dc.DeviceConfig == DeviceConfiguration.MaRIE);
                            // For example, with current config A, session config B and MaRIE
                            // config B, this returns true; with current A, session C and MaRIE B,
                            // it returns false.
                            if (divedPowerLevel != null && activeProduct.ProductStore.CurrentDeviceCalibration.DeviceConfigName != deviceSessionCalibration.DeviceConfigName &&
                                (activeProduct.ProductStore.CurrentDeviceCalibration.DeviceConfigName == divedPowerLevel.DeviceConfigName || deviceSessionCalibration.DeviceConfigName == divedPowerLevel.DeviceConfigName))
                            {
                                return true;
                            }
                        }
                        else if (activeProduct.ProductStore.CurrentDeviceCalibration.DeviceConfigName != deviceSessionCalibration.DeviceConfigName)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private void ResetPhysicalPropertyValues(EarSide side)
        {
            if (side.IsMonaural())
            {
                // If there is no active product for the side, the reset does nothing.
                var product = this._SessionProperties.GetActiveProduct(side);
                if (product != null)
                {
                    // Clearing these three values drops the earlier vent, tube and dome selections
                    // for a product whose calibration changed.
                    product.VentFeatureValue = null;
                    product.TubeFeatureValue = null;
                    product.DomeValue = null;
                }
            }
        }
    }
}
