/*
 * Builds a NALNL3 HearingAid by mapping this program's Limits value through AutoMapper, defaulting
 * to no limiting and 18 channels.
 */
using AutoMapper;
using NALNL3;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Extensions
{
	internal static class HearingAidExtensions
	{
		internal static HearingAid CreateHearingAid(this IMapper mapper, Limits limiting = Limits.None, int limitingChannels = 18)
		{
			return new HearingAid(mapper.Map<Limiting>(limiting), limitingChannels);
		}
	}
}
