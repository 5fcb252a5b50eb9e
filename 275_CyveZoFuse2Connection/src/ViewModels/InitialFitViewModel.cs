using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Threading.Tasks;
using CyveZo.Fuse3.DomainSupport.Interfaces;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class InitialFitViewModel : ConnectionBaseViewModel, IInitialFitViewModel
    {
        IFittingAPISimulationHandler _SimulationHandler;
        IFittingAPIConnectionValidation _ConnectionValidation;
        IFittingAPISessionPropertiesHandler _SessionHandler;
        IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;

        EarSide _InitialFitSide;
        FittingTypes _InitialFittingType;
        EarSide _InitialFitCrosTxSide;

        #region Initializing strings

        static class RuntimeStrings
        {
            public const string Initializing = "2174";
            public const string DbSplTitle = "7602";
            public const string DbSplSupportingText = "11412";
            public const string Title = "2960";
        }

        #endregion Initializing strings

        public InitialFitViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory, IFittingAPIConnectionValidation connectionValidation, IFittingAPISimulationHandler simulationHandler, 
            IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPICrosBiCrosHandler crosBiCrosHandler, ISystemStateService systemStateService) : base(stringService, cyvezoDialogService, 
                screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _ConnectionValidation = connectionValidation;
            _SimulationHandler = simulationHandler;
            _SessionHandler = sessionHandler;
            _CrosBiCrosHandler = crosBiCrosHandler;
        }

        //Doing a simulation in InitializeAsyncMethod and not in any of the state statemachine methods because the GUI in this view is a bit complex, so we need to
        //make sure that everything is initialized before we can proceed with the fitting. In other states the layout is less complex.
        //So we don't have to worry about it.
        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync().ConfigureAwait(false);
                _InitialFitSide = Context.Parameters["NewActiveProductSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
                IProduct rightProduct = ConcernedSide.ContainsSide(EarSide.Right) ? RightProductInformation.Product : null;
                IProduct leftProduct = ConcernedSide.ContainsSide(EarSide.Left) ? LeftProductInformation.Product : null;
 
                EarSide wrongProductIdSide = _ConnectionValidation.WrongProductId(rightProduct, leftProduct, true);
                EarSide configurationChangedinSimulationSide = _ConnectionValidation.ConfigurationChangedinSimulation(leftProduct, rightProduct);
                if (IsSessionProductSameAsProductToSimulate(leftProduct, EarSide.Left, wrongProductIdSide, configurationChangedinSimulationSide)
                    && !_InitialFitSide.ContainsSide(EarSide.Left))
                {
                    leftProduct = null;
                }
                if (IsSessionProductSameAsProductToSimulate(rightProduct, EarSide.Right, wrongProductIdSide, configurationChangedinSimulationSide)
                    && !_InitialFitSide.ContainsSide(EarSide.Right))
                {
                    rightProduct = null;
                }

                CyveZoLogger.Instance.Log("Workflow:: Preparing the fitting", Category.Info);

                try
                {
                    TransferManualControlSettingsFromSavedSession(rightProduct, leftProduct);
                    _SimulationHandler.ActiveProductsInitialized = Task.Run(async () =>
                    {
                        return await _SimulationHandler.Simulate(rightProduct, leftProduct);
                    });
                    await _SimulationHandler.ActiveProductsInitialized;
                    await ReconcileCrosFitting(rightProduct, leftProduct);
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                    Context.Parameters.Add("SimulationFailed", true);
#if DEBUG
                    Context.Parameters.Add("SimulationFailedMessage", ex.Message);
#endif
                }

                if (_SessionHandler.IsMonauralToBinaural)
                {
                    EarSide side = rightProduct != null ? EarSide.Right : EarSide.Left;
                    await _SessionHandler.ApplyPrescribedFirstFitOnInitialFit(side, -1);
                }

                await Context.RaiseActionPerformed(null);
            }
        }

        void TransferManualControlSettingsFromSavedSession(IProduct rightProduct, IProduct leftProduct)
        {
            if (_SessionHandler.RightActiveProduct != null && rightProduct != null)
            {
                var productFFStore = GetProductStoreFullFormFactor(_SessionHandler.RightActiveProduct.ProductStore.ProductID);
                var productFFwf = GetProductStoreFullFormFactor(rightProduct.ProductID);
                if (string.CompareOrdinal(productFFStore, productFFwf) == 0)
                {
                    rightProduct.IsAccelerometerSupported = _SessionHandler.RightActiveProduct.ProductStore.IsAccelerometerSupported;
                    rightProduct.IsHandsFreeSupported = _SessionHandler.RightActiveProduct.ProductStore.IsHandsFreeSupported;
                    rightProduct.IsBleAudioSupported = _SessionHandler.RightActiveProduct.ProductStore.IsBleAudioSupported;
                }
            }
            if (_SessionHandler.LeftActiveProduct != null && leftProduct != null)
            {
                var productFFStore = GetProductStoreFullFormFactor(_SessionHandler.LeftActiveProduct.ProductStore.ProductID);
                var productFFwf = GetProductStoreFullFormFactor(leftProduct.ProductID);
                if (string.CompareOrdinal(productFFStore, productFFwf) == 0)
                {
                    leftProduct.IsAccelerometerSupported = _SessionHandler.LeftActiveProduct.ProductStore.IsAccelerometerSupported;
                    leftProduct.IsHandsFreeSupported = _SessionHandler.LeftActiveProduct.ProductStore.IsHandsFreeSupported;
                    leftProduct.IsBleAudioSupported = _SessionHandler.LeftActiveProduct.ProductStore.IsBleAudioSupported;
                }
            }

        }


        private string GetProductStoreFullFormFactor(string productID)
        {
            if (productID.Split('.').Length != 4)
            {
                return string.Empty;
            }

            return productID.Split('.')[3];

        }
        async Task ReconcileCrosFitting(IProduct rightProduct, IProduct leftProduct)
        {
            bool settingsRequired = false;
            switch (_InitialFitSide)
            {
                case EarSide.Right:
                    settingsRequired = _SessionHandler.RightActiveProduct != null && leftProduct == null;
                    break;
                case EarSide.Left:
                    settingsRequired = _SessionHandler.LeftActiveProduct != null && rightProduct == null;
                    break;
                case EarSide.Both:
                    settingsRequired = _SessionHandler.IsBinaural;
                    break;
            }

            if (settingsRequired)
            {
                FittingTypes targetFittingType = Context.Parameters["FittingType"]?.GetValueAs<FittingTypes>() ?? FittingTypes.Bilateral;
                EarSide targetCrosTxSide = Context.Parameters["CrosTxSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
                EarSide removedEarSide = Context.Parameters["RemoveFromFittingRequested"]?.GetValueAs<EarSide>() ?? EarSide.None;
                if (removedEarSide == EarSide.None && targetCrosTxSide == EarSide.None && Context.Parameters["FittingType"] == null && Context.Parameters["CrosTxSide"] == null)
                {
                    EarSide forcedCrosTxSide = GetTxSideIfForcedCros();
                    if (forcedCrosTxSide.IsMonaural())
                    {
                        targetCrosTxSide = forcedCrosTxSide;
                        targetFittingType = FittingTypes.CROS;
                    }
                }

                if (targetFittingType == FittingTypes.CROS || _SessionHandler.FittingType == FittingTypes.CROS)
                {
                    bool initFitForCrosToNonCros = IsInitFitForCrosToNonCros(targetFittingType, removedEarSide);

                    await _CrosBiCrosHandler.Reconcile(_SessionHandler.RightActiveProduct?.ProductStore ?? Context.Parameters["RightProduct"]?.GetValueAs<IProduct>(),
                        _SessionHandler.LeftActiveProduct?.ProductStore ?? Context.Parameters["LeftProduct"]?.GetValueAs<IProduct>(), targetFittingType, targetCrosTxSide);

                    if (initFitForCrosToNonCros || InitialFitCrosWithTxSwap(targetFittingType, targetCrosTxSide))
                    {
                        await _SessionHandler.ResetToInitialFitAsync(EarSide.Both, null, true);
                    }
                }
            }
        }

        private EarSide GetTxSideIfForcedCros()
        {
            EarSide txSide = EarSide.None;
            if (RightProductInformation.Product == null || LeftProductInformation.Product == null)
            {
                return txSide;
            }
            if (!RightProductInformation.Product.IsCrosBiCrosSupported || !LeftProductInformation.Product.IsCrosBiCrosSupported)
            {
                return txSide;
            }
            if (RightProductInformation.Product.IsCrosTxSupported != LeftProductInformation.Product.IsCrosTxSupported)
            {
                txSide = RightProductInformation.Product.IsCrosTxSupported ? EarSide.Right : EarSide.Left;
            }

            return txSide;
        }

        private bool IsInitFitForCrosToNonCros(FittingTypes targetFittingType, EarSide removedEarSide)
        {
            return targetFittingType != FittingTypes.CROS && _SessionHandler.FittingType == FittingTypes.CROS
                && (_InitialFitSide == EarSide.Both || (_InitialFitSide.IsMonaural() && _InitialFitSide == _CrosBiCrosHandler.TxSide 
                    && (RightProductInformation.Product == null || LeftProductInformation.Product == null)));
        }

        private bool InitialFitCrosWithTxSwap(FittingTypes targetFittingType, EarSide targetCrosTxSide)
        {
            return targetCrosTxSide.IsMonaural() && _CrosBiCrosHandler.TxSide.IsMonaural() && targetFittingType == FittingTypes.CROS 
                && _SessionHandler.FittingType == FittingTypes.CROS && targetCrosTxSide != _CrosBiCrosHandler.TxSide;
        }

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.Title);
        }

        private bool IsSessionProductSameAsProductToSimulate(IProduct productToSimulate, EarSide side,
                                                             EarSide wrongProductIdSide, EarSide configurationChangedinSimulationSide)
        {
            bool isSessionProductSameAsProductToSimulate = false;
            if (productToSimulate != null && _SessionHandler.GetActiveProduct(side) != null
                && !wrongProductIdSide.ContainsSide(side) && !configurationChangedinSimulationSide.ContainsSide(side))
            {
                isSessionProductSameAsProductToSimulate = true;
            }

            return isSessionProductSameAsProductToSimulate;
        }


        private void AddMPOInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var titleContent = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Title);
                titleContent.Title.Text = GetString(RuntimeStrings.DbSplTitle);
                titleContent.Thumbnail.Content = ProgressStates.Warning;

                var supportingTextContent = PresentationFactory.CreateTextViewModel(LayoutTypes.Footnote);
                supportingTextContent.Text = GetString(RuntimeStrings.DbSplSupportingText);

                titleContent.Content = supportingTextContent;

                var mpoContent = PresentationFactory.CreateBindableContentControlViewModel(titleContent, true);

                itemsViewModel.AddContent(mpoContent);
            }
        }

        protected override bool CanContinue()
        {
            //We are not enabling the Continue, since we are doing a Simulation and when done moving to the next state.
            return false;
        }

        protected override bool CanExit()
        {
            //We are not enabling the Exit, since we are doing a Simulation.
            return false;
        }

        protected override string GetConcernedSideParameter()
        {
            return "NewActiveProductSide";
        }

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            IObjectItemsViewModel progressViewModelItems = PresentationFactory.CreateObjectItemsViewModel();
            progressViewModelItems.Orientation = ItemOrientation.Vertical;

            IBindableContentControlViewModel<CyveZo.Fuse3.Component.Interfaces.IProgressViewModel> progressViewModelContent = PresentationFactory.CreateProgressViewModelContentViewModel();
            progressViewModelContent.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.Initializing), true, 100, "");
            progressViewModelItems.AddContent(progressViewModelContent);

            if (_ConnectionValidation.ProductExceedsMaxMPO(LeftProductInformation?.DeviceCalibration, RightProductInformation?.DeviceCalibration))
            {
                AddMPOInteractionContents(progressViewModelItems);
            }

            interactionContentsPerSide?.Add(EarSide.Both, progressViewModelItems);

            return Task.CompletedTask;
        }

        protected override Task InitializeParametersAsync()
        {
            //It could have busted before let's leave things in a good state:
            _InitialFittingType = Context.Parameters.Has("FittingType") ? Context.Parameters["FittingType"].GetValueAs<FittingTypes>() : FittingTypes.Bilateral;
            _InitialFitCrosTxSide = Context.Parameters.Has("CrosTxSide") ? Context.Parameters["CrosTxSide"].GetValueAs<EarSide>() : EarSide.None;

            return base.InitializeParametersAsync();
        }
    }
}
