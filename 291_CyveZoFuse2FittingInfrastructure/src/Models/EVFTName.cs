using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingInfrastructure.Models
{
    /// <summary>
    /// Resolves the display name of the feedback-suppression feature for the active ear or ears;
    /// null means the feature button should not show.
    /// </summary>
    public class EVFTName
    {
        private readonly List<short> _EVFTNotSupportedList;
        private readonly string _EnvironmentalOptimizerText;


        private readonly IFittingAPISessionPropertiesHandler _Session;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IStringServiceManager _StringService;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;

        public EVFTName(IFittingAPISessionPropertiesHandler session,
                        IStringServiceManager stringService,
                        IFittingAPIFeaturesHandler featuresHandler,
                        IFittingAPICrosBiCrosHandler crosBiCrosHandler)
        {

            // Environment IDs in this list do not end the program scan in GetEvftEnabledFeature.
            _EVFTNotSupportedList = new List<short>() { 6, 7, 9 };
            _EnvironmentalOptimizerText = @"3734";
            _Session = session;
            _StringService = stringService;
            _FeaturesHandler = featuresHandler;
            _CrosBiCrosHandler = crosBiCrosHandler;
        }

        /// <summary>
        /// Starts from the fallback text and returns it unchanged when no product is active on
        /// either side. In a binaural session with both stores of type Product, it returns null if
        /// neither ear supports the feature; cross fittings use the ear chosen by the CROS handler;
        /// mixed price points try one ear, then the other; otherwise it uses the right ear. If
        /// either store is not a Product, the fallback is kept.
        /// </summary>
        public async Task<ObjectName> InitializeFeatureName()
        {
            // BF-45097 Matrix 4.5 - Compression - EVFT name does not update when High-Pass is applied   
            ObjectName evftName = _StringService.GetString(_EnvironmentalOptimizerText);
            IActiveProduct activeProductRight = _Session.RightActiveProduct;
            IActiveProduct activeProductLeft = _Session.LeftActiveProduct;

            if (activeProductLeft == null && activeProductRight == null)
            {
                return evftName;
            }

            if (_Session.IsBinaural)
            {
                // Assumes both active products are non-null in a binaural session; a null side
                // throws here.
                if (activeProductLeft.ProductStore is Product leftStoreProduct && activeProductRight.ProductStore is Product rightStoreProduct)
                {
                    if (!leftStoreProduct.IsEVFTSupported && !rightStoreProduct.IsEVFTSupported)  // BF-46475 ReLink - Visibility of EV FT should not be displayed
                    {
                        evftName = null;    //To keep update the visibility of EVFT button at SingleWindowDetailedViewModel       
                    }
                    else if (_Session.FittingType == FittingTypes.CROS && _CrosBiCrosHandler != null) //BF-46695 FSII - EV FT not applied unless manually changing program
                    {
                        // With a forced transmitter side, the receiver is the ear whose left store
                        // lacks CROS transmit support: left if the left store cannot transmit,
                        // otherwise right. Without a forced side, the handler's RxSide is used.
                        EarSide activeEarSide = _CrosBiCrosHandler.IsCrosWithForcedTxSide() ? ((!leftStoreProduct.IsCrosTxSupported) ? EarSide.Left : EarSide.Right) : _CrosBiCrosHandler.RxSide;
                        // If the ear side is not monaural, the fallback name is kept.
                        if (activeEarSide.IsMonaural())
                        {
                            IActiveProduct activeProduct = activeEarSide == EarSide.Left ? activeProductLeft : activeProductRight;
                            evftName = await GetEVFTName(activeProduct);
                        }
                    }
                    //Matrix 4.5 - Cross - Cross - External Voice Feedback Termination changes with High-Pass Filter
                    //Start changing the LPF or HPF in the mixed cross-fitting, the gray EVFS buttons will change to white.
                    //If tap on EVFS and then change the LPF or HPF the EVFS button will stay priple and did not get the updated EVFS feature from API
                    else if (leftStoreProduct.PricePoint != rightStoreProduct.PricePoint)
                    {
                        #region Mixed binaural
                        //Not to call API and immediately get evft name from 2nd ear if that ear doesn't support EVFT 
                        //But, not to find from 1st or 2nd ear if any : for eg: L-Impress N and R-Pure R
                        if (leftStoreProduct.PricePoint != PricePoint.Impress)
                        {
                            evftName = await GetEVFTName(activeProductLeft);
                            if (evftName == null)
                                evftName = await GetEVFTName(activeProductRight);
                        }
                        else
                        {
                            evftName = await GetEVFTName(activeProductRight);
                            if (evftName == null)
                                evftName = await GetEVFTName(activeProductLeft);
                        }
                        #endregion Mixed binaural
                    }
                    else
                    {
                        #region NON Mixed binaural
                        evftName = await GetEVFTName(activeProductRight);    //left and right will be same
                        #endregion NON Mixed binaural
                    }
                }
            }
            else if (activeProductRight == null)
            {
                evftName = await GetEVFTName(activeProductLeft);
            }
            else if (activeProductLeft == null)
            {
                evftName = await GetEVFTName(activeProductRight);
            }
            return evftName;
        }

        /// <summary>
        /// Prefers the feature from the current program; any exception from the handler is
        /// swallowed and treated as not found, so the program/environment fallback runs.
        /// </summary>
        private async Task<ObjectName> GetEVFTName(IActiveProduct activeProduct)
        {
            if (activeProduct == null)
                return null;

            EarSide earSide = activeProduct.EarSide;
            IFeature evftFeature = null;

            try
            {
                var currentFeature = await _FeaturesHandler.GetCurrentProgramFeatures(earSide, UICategories.EVFT);

                evftFeature = currentFeature?.FirstOrDefault(f => f.FeatureID == "JALLERIX.EVFT.Enabled");
            }
            catch (Exception) { }


            #region In case EVFT not found in patient default program
            if (evftFeature == null)
            {
                evftFeature = GetEvftEnabledFeature(activeProduct);
            }
            #endregion

            // Null when no feature is found anywhere, which callers treat as not available for
            // this ear.
            return evftFeature != null ? _StringService.GetString(evftFeature.FeatureStringId) : null;
        }

        /// <summary>
        /// Returns the first program that has the enabled feature. The environment-level lookup
        /// runs only if every program scanned belongs to an environment in the not-supported list.
        /// </summary>
        private IFeature GetEvftEnabledFeature(IActiveProduct activeProduct)
        {
            // BF-46224 Result - Measured outputs - External Voice Feedback Management in the dialog
            // not taking into account which is the first program
            if (activeProduct?.ProductStore?.IsEVFTSupported != true)
                return null;

            var evftFeature = (IFeature)null;
            bool canSearchNrOfEvftPrograms = true;

            // Casts to the concrete ActiveProduct; any other IActiveProduct implementation throws
            // InvalidCastException.
            foreach (Program program in ((ActiveProduct)activeProduct).AvailablePrograms)
            {
                // Once any program outside the list appears, the environment fallback is disabled
                // for the rest of the scan.
                if (canSearchNrOfEvftPrograms && !_EVFTNotSupportedList.Contains(program.EnvironmentId))
                {
                    // BF-46012 EVFT - the toggle doesn’t switch between On or Off          
                    canSearchNrOfEvftPrograms = false;
                }

                // 1. Check at program level for specific binaural (programs order by name asc)
                evftFeature = _FeaturesHandler.GetProgramFeatureById(activeProduct.EarSide, "JALLERIX.EVFT.Enabled", program.ProgramIndex);
                if (evftFeature != null)
                {
                    break;
                }
            }

            // 2. Check at environment level 
            if (evftFeature == null && canSearchNrOfEvftPrograms)
            {
                // BF-46606 Connexx - NOAH setup - nr of programs not correct
                // Scenario :
                // 1. Open the patient with default program 2
                // 2. Check at patient level only - Program “2” name changes because it is a DEFAULT program..
                //    Program “5” isn’t affectec
                // 3. Check at environment level only - Program 2 and program 5 both gets the name because both environment level and patient level programs name change
                // This issue is only with this issue being applied TWICE. We have made checks with different firmwares and all are resolved.

                var currentEnv = activeProduct.SupportedEnvironments!.FirstOrDefault(ev => ev.EnvironmentID == 1);
                List<Feature> evftDFKFeatures = currentEnv?.Features;
                if (evftDFKFeatures != null)
                {
                    evftFeature = evftDFKFeatures.FirstOrDefault(f => f.FeatureID == "JALLERIX.EVFT.Enabled");
                }
            }

            return evftFeature;
        }
    }
}
