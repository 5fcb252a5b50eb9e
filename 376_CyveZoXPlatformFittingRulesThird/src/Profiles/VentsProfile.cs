/*
 * Registers two-way AutoMapper conversions between this program's Vents enum and NALNL3.Vent. Each
 * pairs the same seven members one to one, so a listed value survives a round trip.
 */
using AutoMapper;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Profiles
{
	public sealed class VentsProfile : Profile
	{
		public VentsProfile()
		{
			// Any value outside the seven listed members, such as an unnamed integer cast to
			// Vents, throws AutoMapperMappingException naming the value.
			CreateMap<Vents, NALNL3.Vent>().ConvertUsing((src, _) =>
				src switch
				{
					Vents.None      => NALNL3.Vent.None,
					Vents.SingleBig => NALNL3.Vent.OneBig,
					Vents.OTN       => NALNL3.Vent.BigOTN,
					Vents.InCanal   => NALNL3.Vent.InCanal,
					Vents.InEar     => NALNL3.Vent.InTheEar,
					Vents.Receiver  => NALNL3.Vent.Receiver,
					Vents.Custom    => NALNL3.Vent.Custom,
					_ => throw new AutoMapperMappingException($"Unsupported mapping: Vents.{src}")
				});

			// Reverse of the map above; unlisted NALNL3.Vent values throw the same way.
			CreateMap<NALNL3.Vent, Vents>().ConvertUsing((src, _) =>
				src switch
				{
					NALNL3.Vent.None   => Vents.None,
					NALNL3.Vent.OneBig => Vents.SingleBig,
					NALNL3.Vent.BigOTN => Vents.OTN,
					NALNL3.Vent.InCanal   => Vents.InCanal,
					NALNL3.Vent.InTheEar  => Vents.InEar,
					NALNL3.Vent.Receiver  => Vents.Receiver,
					NALNL3.Vent.Custom    => Vents.Custom,
					_ => throw new AutoMapperMappingException($"Unsupported mapping: Vent.{src}")
				});
		}
	}
}
