namespace CyveZo.Fuse3.Anonymization.Profiles;

using AutoMapper;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.PatientDataSerializable.Questionnaire;

/// <summary>
/// SingleSelectionAnswerModelProfile
/// </summary>
public class SingleSelectionAnswerModelProfile : Profile
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SingleSelectionAnswerModelProfile"/> class.
    /// Creates mappings between SingleSelectionAnswerModelSerializable and SingleSelectionAnswerModel and vice versa.
    /// </summary>
    public SingleSelectionAnswerModelProfile()
    {
       // Answers map member by member on matching names, so both the stored and the in-memory
       // answer types must keep their property names aligned.
       this.CreateMap<SingleSelectionAnswerModelSerializable, SingleSelectionAnswerModel>();
       // Without this reverse map, an answer could be read from storage but not written back to
       // its serializable form.
       this.CreateMap<SingleSelectionAnswerModel, SingleSelectionAnswerModelSerializable>();
    }
}
