using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.DomainServices.Assembly;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.ADLDataManager
{
    public static class ADLDataHelper
    {
        /// <summary>
        /// Gets the ADL data.
        /// </summary>
        /// <param name="side">The side for which to get the ADL data.</param>
        /// <param name="session">The session</param>
        public static ADLData GetADLData(EarSide side, ISession session)
        {
            // Only a single ear can own a fitted product, so a binaural or unspecified side yields
            // no usage-log data at all.
            if (side == EarSide.NO_EARS || EarSide.BOTH_EARS == side)
            {
                return null;
            }

            ADLData adlData = null;
            // The cast gives null if the preference is missing or of another type, and
            // then demo data is not used.
            PreferenceBool prefSetting = session.FindPreference("ShowADLDemoData") as PreferenceBool;
            ActiveProduct currentHearingInstrument = session.GetActiveProduct(side);
            if (null != currentHearingInstrument)
            {
                Domain.ADL adl = currentHearingInstrument.ADL;
                if (null != adl)
                {
                    // Demo data is only a fallback: when the device or host holds parameters, the
                    // assignments below replace it.
                    if (prefSetting != null && prefSetting.Value)
                    {
                        adlData = adl.DemoData;
                    }

                    // It is legal for a product to not have any ADL parameters meaning that the product will not be available for ADL fitting.
                    if (null != adl.HIData && 0 < adl.HIData.Parameters.Count())
                    {
                        // Data read from the device wins over host data; each source counts only
                        // when it has at least one parameter.
                        adlData = adl.HIData;
                    }
                    else if (null != adl.HostData && 0 < adl.HostData.Parameters.Count())
                    {
                        adlData = adl.HostData;
                    }
                }
            }

            // Null when there is no active product, no ADL object, or no source with parameters
            // while demo data is switched off.
            return adlData;
        }

        /// <summary>
        /// Returns true if the given ADL Parameter syncs with the current Product.
        /// </summary>
        /// <param name="param">The ADLParameter to check.</param>
        /// <param name="side">The EarSide to check against.</param>
        /// <param name="session">The session to check against.</param>
        /// <returns>True if this Parameter "syncs" with the current Product; False otherwise.</returns>
        public static bool IsParamValidForThisProduct(ADL.ADLParameter param, Common.EarSide side, ISession session)
        {
            ActiveProduct product = session.GetActiveProduct(side);
            if (product == null)
            {
                return false;
            }

            // A parameter with a valid ADL ID applies to any active product; only the IDs below
            // need a check against the product's features.
            if (param.HasValidADLParameterID)
            {
                return true;
            }

            switch (param.ID)
            {
                case "ADLBass3PerMicrophoneMode":
                    {
                        using (IFeatureService featureService = new ServiceFactoryBasicImpl(session).GetFeatureService())
                        {
                            // The mirror-service feature is queried binaurally, so the answer does
                            // not depend on the side that was passed in.
                            return new BooleanFeatureRetriever(featureService).IsFeatureAvailable("Os.IsMirrorServiceEnabled", EarSide.BOTH_EARS);
                        }
                    }

                case "ADLHistogramOnMeanVolumeControlLevelPreset1":
                case "ADLMeanVolumeControlLevelPerEnvironmentPreset1":
                case "ADLMeanVolumeControlLevelPerPreset":
                // The named volume-control parameters share the default branch, so any other
                // unknown ID is judged by the same volume-control rules.
                default:
                    // A VolumeControl feature on the current program settles the answer outright,
                    // and the accessory check below is never reached.
                    if (product.CurrentProgram != null && product.CurrentProgram.Environment != null && product.CurrentProgram.Environment.Features != null &&
                        product.CurrentProgram.Environment.Features.ContainsKey("VolumeControl"))
                    {
                        Feature volumeControlFeature = product.CurrentProgram.Environment.Features["VolumeControl"];
                        // Only a boxed true counts; null or a non-bool value makes the parameter
                        // not apply.
                        return volumeControlFeature.Value != null && volumeControlFeature.Value is bool && (bool)volumeControlFeature.Value;
                    }

                    if (product.IsWireless && product.HasVCOrBeepFeatures())
                    {
                        // A wireless product with volume-control or beep features also qualifies
                        // when an HAA4 accessory is attached.
                        if (null != product.Accessories && null != product.Accessories.FirstOrDefault(a => a.Type == FuseAccessoryType.HEARING_TYPE))
                        {
                            return true;
                        }
                    }
                    
                    break;
            }

            return false;
        }
    }
}
