/*
 * Answer contract adding free-form text to the selection flag.
 */
namespace CyveZo.XPlatform.PatientDataSerializable.Questionnaire.Interfaces
{
    public interface ILongTextAnswerModelSerializable : IAnswerModelSerializable
    {
        string LongTextValue {get; set;}
    }
}
