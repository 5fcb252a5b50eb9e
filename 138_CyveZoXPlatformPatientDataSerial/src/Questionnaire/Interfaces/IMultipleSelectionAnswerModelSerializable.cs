/*
 * Multiple-selection answer contract adding a fallback text to the flag.
 */
namespace CyveZo.XPlatform.PatientDataSerializable.Questionnaire.Interfaces
{
    public interface IMultipleSelectionAnswerModelSerializable : IAnswerModelSerializable 
    {
        string TextualAnswerFallback {get; set;}
    }
}
