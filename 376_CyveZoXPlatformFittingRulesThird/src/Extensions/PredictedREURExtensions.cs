/*
 * Builds a NALNL3.PredictedREUR from a user and microphone settings. Both the mic position and the
 * already-NALNL3 mic direction go through the supplied AutoMapper instance, and both default to
 * Standard.
 */
using AutoMapper;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Extensions;

internal static class PredictedREURExtensions
{
    internal static NALNL3.PredictedREUR CreatePredictedReur(this IMapper mapper, NALNL3.User user, MicPositions micPosition = MicPositions.Standard,
                                                             NALNL3.MicDirection micDirection = NALNL3.MicDirection.Standard)
    {
        return new NALNL3.PredictedREUR(user, mapper.Map<NALNL3.MicPosition>(micPosition), mapper.Map<NALNL3.MicDirection>(micDirection));
    }
}
