/*
 * Registers AutoMapper conversions between YesNoAnswerModelSerializable and YesNoAnswerModel in
 * both directions, pairing members by name convention.
 */
using AutoMapper;

using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.PatientDataSerializable.Questionnaire;

namespace CyveZo.Fuse3.Anonymization.Profiles
{
    public class YesNoAnswerModelProfile : Profile
    {
        public YesNoAnswerModelProfile()
        {
            CreateMap<YesNoAnswerModelSerializable, YesNoAnswerModel>();
            CreateMap<YesNoAnswerModel, YesNoAnswerModelSerializable>();
        }
    }
}
