/*
 * Single-selection answer contract adding a fallback text to the flag.
 */
namespace CyveZo.XPlatform.PatientDataSerializable.Questionnaire.Interfaces
{
    public interface ISingleSelectionAnswerModelSerializable: IAnswerModelSerializable
    {
        string TextualAnswerFallback {get; set;}
    }
}
