/*
 * Builds a NALNL3 MeasuredREUR from measured values, mapping the microphone position through the
 * IMapper.
 */
using AutoMapper;
using NALNL3;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Extensions
{
	internal static class MeasuredREURExtensions
	{
		internal static MeasuredREUR CreateMeasuredReur(this IMapper      mapper,
														double[]     measuredVal,
														MicPositions micPosition = MicPositions.Ear,
														NALNL3.MicDirection micDirection = default)
		{
			// micDirection is already the NALNL3 type but still goes through mapper.Map, and
			// defaults to that enum's zero value.
			return new MeasuredREUR(measuredVal,
									mapper.Map<MicPosition>(micPosition),
									mapper.Map<NALNL3.MicDirection>(micDirection));
		}
	}
}
