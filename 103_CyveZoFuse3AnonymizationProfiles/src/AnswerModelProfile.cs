/*
 * Maps questionnaire answers between serializable and domain forms, for both the AnswerModel class
 * and the IAnswerModel interface; IncludeAllDerived makes maps for derived answer types inherit
 * each base map's setup.
 */
using AutoMapper;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.PatientDataSerializable.Questionnaire;

namespace CyveZo.Fuse3.Anonymization.Profiles
{
    public class AnswerModelProfile : Profile
    {
        public AnswerModelProfile()
        {
            CreateMap<AnswerModelSerializable, AnswerModel>().IncludeAllDerived();

            CreateMap<AnswerModel, AnswerModelSerializable>().IncludeAllDerived();

            CreateMap<AnswerModelSerializable, IAnswerModel>().IncludeAllDerived();

            CreateMap<IAnswerModel, AnswerModelSerializable>().IncludeAllDerived();
        }
    }
}
