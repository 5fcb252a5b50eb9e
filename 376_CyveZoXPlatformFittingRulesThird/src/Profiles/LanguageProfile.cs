/*
 * Registers two-way AutoMapper converters between NAL_Language and NAL.Language, covering only
 * Language50to86 and Language105 with explicit switches.
 */
using AutoMapper;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Profiles
{
    using NAL = NALNL3;

    public sealed class LanguageProfile : Profile
    {
        public LanguageProfile()
        {
            // Any other value throws AutoMapperMappingException; ThirdPartyFittingRule starts with
            // Language50to86, so a rule whose language is never set still converts.
            CreateMap<NAL_Language, NAL.Language>()
            .ConvertUsing((src, _) => src switch
            {
                NAL_Language.Language50to86 => NAL.Language.Language50to86,
                NAL_Language.Language105 => NAL.Language.Language105,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: NAL_Language.{src}")
            });
            // Reverse table; keep both arms in step with the forward one.
            CreateMap<NAL.Language, NAL_Language>()
            .ConvertUsing((src, _) => src switch
            {
                NAL.Language.Language50to86 => NAL_Language.Language50to86,
                NAL.Language.Language105 => NAL_Language.Language105,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: Language.{src}")
            });
        }
    }
}
