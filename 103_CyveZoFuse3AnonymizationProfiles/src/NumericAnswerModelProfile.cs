/*
 * Registers AutoMapper maps in both directions between the serializable numeric questionnaire
 * answer and NumericAnswerModel, matching members by name.
 */
using AutoMapper;

using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.Anonymization.Profiles
{
    public class NumericAnswerModelProfile : Profile
    {
        public NumericAnswerModelProfile()
        {
            CreateMap<XPlatform.PatientDataSerializable.Questionnaire.NumericAnswerModelSerializable, NumericAnswerModel>();

            // This is the reverse map, from the domain model back to its serializable form for
            // storage or transfer.
            CreateMap<NumericAnswerModel, XPlatform.PatientDataSerializable.Questionnaire.NumericAnswerModelSerializable>();
        }
    }
}
