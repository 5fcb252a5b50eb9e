/*
 * Defines two AutoMapper maps between the serializable program record and the domain Program, one
 * for each direction. Going from serializable to domain, a long list of destination members is
 * skipped, so the mapped Program keeps whatever values it already had for them. Going from domain
 * to serializable, there are no exclusions, so every member that matches by name is copied.
 * AutoMapper only uses these maps once the profile is registered in its configuration.
 */
using AutoMapper;
using CyveZo.Fuse2.Domain;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingDataSerializable;

namespace CyveZo.Fuse3.Anonymization.Profiles
{
    /// <summary>
    /// AutoMapper reads the maps declared in this constructor when the profile is added to a
    /// MapperConfiguration, so changes here take effect only after the configuration is rebuilt.
    /// </summary>
    public class ProgramProfile : Profile
    {
        public ProgramProfile()
        {
            // In this direction the lambdas in ForPath refer to members of the destination
            // Program. Each Ignore stops AutoMapper from assigning that member, even if
            // ProgramSerializable has a property with the same name. It also keeps configuration
            // validation from reporting the member as unmapped. To bring one of these values back
            // from the serializable form, remove its line.
            CreateMap<ProgramSerializable, Program>()
                .ForPath(s => s.GainsFromApp, opt => { opt.Ignore(); })
                .ForPath(s => s.GainsOffsetsFromApp, opt => { opt.Ignore(); })
                .ForPath(s => s.EnvironmentOffset, opt => { opt.Ignore(); })
                .ForPath(s => s.CompressionRatio, opt => { opt.Ignore(); })
                .ForPath(s => s.DisplayTargets, opt => { opt.Ignore(); })
                .ForPath(s => s.DisplayMaximumGains, opt => { opt.Ignore(); })
                .ForPath(s => s.Gains, opt => { opt.Ignore(); })
                .ForPath(s => s.InitialGains, opt => { opt.Ignore(); })
                .ForPath(s => s.Linked, opt => { opt.Ignore(); })
                .ForPath(s => s.MPO, opt => { opt.Ignore(); })
                .ForPath(s => s.MSGCurve, opt => { opt.Ignore(); })
                .ForPath(s => s.MSGClampingCurve, opt => { opt.Ignore(); })
                .ForPath(s => s.DisplayTargetsdbSPL, opt => { opt.Ignore(); })
                .ForPath(s => s.ResponsesdbSPL, opt => { opt.Ignore(); })
                .ForPath(s => s.ProgramDisplayNameLength, opt => { opt.Ignore(); })
                .ForPath(s => s.Responses, opt => { opt.Ignore(); })
                .ForPath(s => s.SatisfyCurrentCR, opt => { opt.Ignore(); })
                .ForPath(s => s.SatisfyCurrentGains, opt => { opt.Ignore(); })
                .ForPath(s => s.SatisfyCurrentOutputs, opt => { opt.Ignore(); })
                .ForPath(s => s.SatisfyCurrentResponses, opt => { opt.Ignore(); })
                .ForPath(s => s.SatisfyInitialStartGains, opt => { opt.Ignore(); })
                .ForPath(s => s.SatisfyStartCR, opt => { opt.Ignore(); })
                .ForPath(s => s.SatisfyStartGains, opt => { opt.Ignore(); })
                .ForPath(s => s.SatisfyStartResponses, opt => { opt.Ignore(); })
                .ForPath(s => s.TsgOutPutCurveInDBSPL, opt => { opt.Ignore(); })
                .ForPath(s => s.TsgOutputCurveInHL, opt => { opt.Ignore(); })
                .ForPath(s => s.SatisfyCurrentdbSPL, opt => { opt.Ignore(); })
                .ForPath(s => s.CurrentCompressionMode, opt => { opt.Ignore(); })
                .ForPath(s => s.CompressionCurveStorage, opt => { opt.Ignore(); })
                .ForPath(s => s.CalculatedDisplayResponsesToGainsOffsets, opt => { opt.Ignore(); })
                .ForPath(s => s.FirstFitGainOffsets, opt => { opt.Ignore(); })
                .ForPath(s => s.TRVProperties, opt => { opt.Ignore(); });
        
            // This reverse map has no Ignore entries, unlike the one above. A Program mapped out
            // and then mapped back will lose the values of every member ignored above.
            CreateMap<Program, ProgramSerializable>();
        }
    }
}
