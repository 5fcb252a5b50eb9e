/*
 * Registers AutoMapper maps in both directions between the serializable long-text questionnaire
 * answer and LongTextAnswerModel, copying same-named members.
 */
using AutoMapper;

using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.Anonymization.Profiles
{
    public class LongTextAnswerModelProfile : Profile
    {
        public LongTextAnswerModelProfile()
        {
            CreateMap<XPlatform.PatientDataSerializable.Questionnaire.LongTextAnswerModelSerializable, LongTextAnswerModel>();

            // This is its own CreateMap rather than ReverseMap, so this direction's configuration
            // is independent of the first map.
            CreateMap<LongTextAnswerModel, XPlatform.PatientDataSerializable.Questionnaire.LongTextAnswerModelSerializable>();
        }
    }
}
