using AutoMapper;
using AutoMapper.Internal;

namespace CyveZo.XPlatform.Common.ThirdParty.Profiles
{
    /// <summary>
    /// Mapping profile for converting between AidTypes definition in XPlatform and AidTypes definition
    /// in ThirdParty
    /// </summary>
    public sealed class AidTypesProfile : Profile
    {
        /// <summary>
        /// Only CIC, ITC, ITE and BTE map in either direction; any other value, in either enum,
        /// throws AutoMapperMappingException rather than falling back to a default style.
        /// </summary>
        public AidTypesProfile()
        {
            // Convert aid type from AidTypes to NALNL:
            CreateMap<AidTypes, NALNL3.AidType>()
                .ConvertUsing((src, dest) =>
                {
                    // AidTypes values such as OpenFit have no arm here and throw, although DSL
                    // treats OpenFit like BTE.
                    return src switch
                    {
                        AidTypes.CIC => NALNL3.AidType.CIC,
                        AidTypes.ITC => NALNL3.AidType.ITC,
                        AidTypes.ITE => NALNL3.AidType.ITE,
                        AidTypes.BTE => NALNL3.AidType.BTE,
                        _ => throw new AutoMapperMappingException($"Unsupported mapping: {nameof(AidTypes)}.{src}")
                    };
                });

            // Convert aid type from NALNL to AidTypes:
            CreateMap<NALNL3.AidType, AidTypes>()
                .ConvertUsing((src, dest) =>
                {
                    // The reverse map accepts the same four styles, so a round trip through the
                    // prescription library keeps the value unchanged.
                    return src switch
                    {
                        NALNL3.AidType.CIC => AidTypes.CIC,
                        NALNL3.AidType.ITC => AidTypes.ITC,
                        NALNL3.AidType.ITE => AidTypes.ITE,
                        NALNL3.AidType.BTE => AidTypes.BTE,
                        _ => throw new AutoMapperMappingException($"Unsupported mapping: {nameof(NALNL3.AidType)}.{src}")
                    };
                });
        }
    }
}
