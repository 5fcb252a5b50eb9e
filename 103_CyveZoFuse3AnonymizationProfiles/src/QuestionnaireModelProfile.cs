/*
 * Registers AutoMapper maps both ways between the serializable questionnaire model and the domain
 * model, covering the concrete class and its interface.
 */
using AutoMapper;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.PatientDataSerializable.Questionnaire;

namespace CyveZo.Fuse3.Anonymization.Profiles
{
    public class QuestionnaireModelProfile : Profile
    {
        public QuestionnaireModelProfile()
        {
            CreateMap<QuestionnaireModelSerializable, QuestionnaireModel>();
            CreateMap<QuestionnaireModel, QuestionnaireModelSerializable>();
            // With these interface pairs, callers can map using IQuestionnaireModel as either the
            // source or the requested destination.
            CreateMap<QuestionnaireModelSerializable, IQuestionnaireModel>();
            CreateMap<IQuestionnaireModel, QuestionnaireModelSerializable>();
        }
    }
}
