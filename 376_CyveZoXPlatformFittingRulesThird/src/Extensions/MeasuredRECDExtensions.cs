/*
 * Builds a NALNL3 MeasuredRECD from measured values. It translates each of this program's coupler,
 * tubing, vent, fitting-depth and aid-type enums through the supplied IMapper, so each needs a
 * registered map; VentsProfile supplies the vent one.
 */
using AutoMapper;
using NALNL3;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Extensions
{
	internal static class MeasuredRECDExtensions
	{
		internal static MeasuredRECD CreateMeasuredRecd(this IMapper mapper,
														double[]     measuredVal,
														ReferenceCoupler coupler = ReferenceCoupler._AMC,
														NAL_Tubing       tubing  = NAL_Tubing.Tubing_1_0_Flange,
														Vents            vent    =  Vents.None,
														CyveZo.XPlatform.FittingRules.Interfaces.FittingDepth fittingDepth = CyveZo.XPlatform.FittingRules.Interfaces.FittingDepth._5mm,
														AidTypes         aidType      = AidTypes.ReferenceAid)
		{
			// The earpiece is not a parameter: every record built here uses Earpiece.AD, and
			// measuredVal is passed on as given.
			return new MeasuredRECD(measuredVal,
									mapper.Map<Coupler>(coupler),
									mapper.Map<Tubing>(tubing),
									mapper.Map<Vent>(vent),
									mapper.Map<NALNL3.FittingDepth>(fittingDepth),
									mapper.Map<AidType>(aidType),
									Earpiece.AD);
		}
	}
}
