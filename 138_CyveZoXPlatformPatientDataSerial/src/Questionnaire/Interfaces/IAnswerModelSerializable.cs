namespace CyveZo.XPlatform.PatientDataSerializable.Questionnaire.Interfaces
{
    /// <summary>
    /// base interface for any answer type
    /// </summary>
    public interface IAnswerModelSerializable
    {
        bool IsSelectedAnswer {get; set;}
    }
}
