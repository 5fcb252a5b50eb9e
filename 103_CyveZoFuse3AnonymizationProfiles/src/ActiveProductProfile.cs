/*
 * Sets up two-way AutoMapper conversion between the serializable active product and the
 * ActiveProduct domain object. Members with the same name on both sides are copied by convention.
 * The inbound map sets aside a long list of ActiveProduct members, and the outbound map skips four
 * serializable members. The profile holds no state and only takes effect once it is added to a
 * mapper configuration.
 */
using AutoMapper;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingDataSerializable;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Fuse3.Anonymization.Profiles
{
    public class ActiveProductProfile : Profile
    {
        /// <summary>
        /// Both maps are only declared here. AutoMapper compiles them when the mapper configuration
        /// is built, so edits to this list affect only configurations created afterwards.
        /// </summary>
        public ActiveProductProfile()
        {
            // In the inbound map, each ForPath with Ignore removes one ActiveProduct member from
            // mapping. Rules, gains, offsets, coupler and firmware data and similar members are
            // never read from the serialized form. They keep whatever value the destination object
            // already has. Ignored members are also left out of configuration validation. A new
            // ActiveProduct member that has no same-named source must therefore get either a
            // matching source member or its own entry in this chain.
            CreateMap<ActiveProductSerializable, ActiveProduct>().ForPath(s => s.FittingRule,
                   opt => opt.Ignore())
                   .ForPath(s => s.SupportedEnvironments,
                   opt => opt.Ignore())
                   .ForPath(s => s.State,
                   opt => opt.Ignore())
                   .ForPath(s => s.ProductStore,
                   opt => opt.Ignore())
                   .ForPath(s => s.RemOffsets,
                   opt => opt.Ignore())
                   .ForPath(s => s.MaxMPOValues,
                   opt => opt.Ignore())
                   .ForPath(s => s.AllPrograms,
                   opt => opt.Ignore())
                   .ForPath(s => s.MaximumGains,
                   opt => opt.Ignore())
                   .ForPath(s => s.MinimumGainLimit,
                   opt => opt.Ignore())
                   .ForPath(s => s.MSGClampingCurve,
                   opt => opt.Ignore())
                   .ForPath(s => s.CouplerCorfig,
                   opt => opt.Ignore())
                   .ForPath(s => s.TwoccCouplerCorfig,
                   opt => opt.Ignore())
                   .ForPath(s => s.CorfigCorrection,
                   opt => opt.Ignore())
                   .ForPath(s => s.StimulusType,
                   opt => opt.Ignore())
                   .ForPath(s => s.CouplerType,
                   opt => opt.Ignore())
                   .ForPath(s => s.Accessories,
                   opt => opt.Ignore())
                   .ForPath(s => s.SourceDFS,
                   opt => opt.Ignore())
                   .ForPath(s => s.RecommendedFirstFitGainOffset,
                   opt => opt.Ignore())
                    .ForPath(s => s.VentOffsets,
                   opt => opt.Ignore())
                   .ForPath(s => s.Coupler2ccOffsets,
                   opt => opt.Ignore())
                   .ForPath(s => s.IsSatisfyEnabled,
                   opt => opt.Ignore())
                   .ForPath(s => s.GainFrequencies,
                   opt => opt.Ignore())
                   .ForPath(s => s.ProductTargetOffsets,
                   opt => opt.Ignore())
                   .ForPath(s => s.FirmwareUpdateData,
                   opt => opt.Ignore())
                   .ForPath(s => s.CrosBiCrosMode,
                   opt => opt.Ignore())
                    .ForPath(s => s.CallanoType,
                   opt => opt.Ignore())
                   .ForPath(s => s.CallanoDeviceName,
                   opt => opt.Ignore())
                    .ForPath(s => s.StreamerNames,
                   opt => opt.Ignore())
                    .ForPath(s => s.SpeechWeightedOffsets,
                   opt => opt.Ignore())
                    .ForPath(s => s.SpeechWeightedOffsetsOutput,
                   opt => opt.Ignore());

            // The outbound map copies every member the two types share by name into the
            // serializable form; ActiveProduct holds no firmware major/minor, driver or
            // warranty members, so those stay unset.
            CreateMap<ActiveProduct, ActiveProductSerializable>()
                .ForMember(d => d.MajorVersion, opt => opt.Ignore())
                .ForMember(d => d.MinorVersion, opt => opt.Ignore())
                .ForMember(d => d.Driver, opt => opt.Ignore())
                .ForMember(d => d.WarrantyEndDate, opt => opt.Ignore());
        }
    }
}
