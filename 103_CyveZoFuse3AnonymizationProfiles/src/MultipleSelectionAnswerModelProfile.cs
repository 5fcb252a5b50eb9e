/*
 * Registers AutoMapper maps in both directions between the serializable multiple-selection
 * questionnaire answer and MultipleSelectionAnswerModel, with default member matching.
 */
using AutoMapper;

using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.Anonymization.Profiles
{
    public class MultipleSelectionAnswerModelProfile : Profile
    {
        public MultipleSelectionAnswerModelProfile()
        {
            CreateMap<XPlatform.PatientDataSerializable.Questionnaire.MultipleSelectionAnswerModelSerializable, MultipleSelectionAnswerModel>();
            // This is the reverse direction, declared on its own, so member options set on the
            // previous map do not carry over.
            CreateMap<MultipleSelectionAnswerModel, XPlatform.PatientDataSerializable.Questionnaire.MultipleSelectionAnswerModelSerializable>();
        }
    }
}
