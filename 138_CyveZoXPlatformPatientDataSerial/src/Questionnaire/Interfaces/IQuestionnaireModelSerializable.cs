/*
 * Contract pairing a question title id with its answer list, which is typed as the base answer
 * class.
 */
using System.Collections.Generic;

namespace CyveZo.XPlatform.PatientDataSerializable.Questionnaire.Interfaces
{
    public interface IQuestionnaireModelSerializable
    {
        string QuestionTitleId { get; set; }

        List<AnswerModelSerializable> QuestionAnswerList { get; set; }
    }
}
