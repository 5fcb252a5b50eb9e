/*
 * Builds a NALNL3.PredictedRECD for a user, converting the application's tubing, vent, fitting
 * depth and aid type to NALNL3 values through the supplied AutoMapper instance. The earpiece is
 * always NALNL3.Earpiece.Standard.
 */
using AutoMapper;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Extensions;

internal static class PredictedRECDExtensions
{
    internal static NALNL3.PredictedRECD CreatePredictedRecd(this IMapper mapper, NALNL3.User user,
        NAL_Tubing tubing = NAL_Tubing.Custom, Vents vent = Vents.Occluded, FittingDepth fittingDepth = FittingDepth.Normal,
        AidTypes aidType = AidTypes.Unknown)
    {
        return new NALNL3.PredictedRECD(user, mapper.Map<NALNL3.Tubing>(tubing), mapper.Map<NALNL3.Vent>(vent),
            mapper.Map<NALNL3.FittingDepth>(fittingDepth), mapper.Map<NALNL3.AidType>(aidType), NALNL3.Earpiece.Standard);
    }
}
