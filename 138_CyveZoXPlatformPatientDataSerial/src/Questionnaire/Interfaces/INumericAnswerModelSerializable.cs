/*
 * Answer contract adding a nullable numeric value to the flag.
 */
namespace CyveZo.XPlatform.PatientDataSerializable.Questionnaire.Interfaces
{
    public interface INumericAnswerModelSerializable : IAnswerModelSerializable
    {
        float? NumericValue {get; set;}
    }
}
