/*
 * Answer contract adding a nullable yes/no value beside the selection flag.
 */
namespace CyveZo.XPlatform.PatientDataSerializable.Questionnaire.Interfaces
{
    public interface IYesNoAnswerModelSerializable : IAnswerModelSerializable 
    {
        bool? SelectedValue {get; set;}
    }
}
