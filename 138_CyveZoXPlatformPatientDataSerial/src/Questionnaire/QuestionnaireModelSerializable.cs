/*
 * One question with its answers. The list is typed as the base answer class, so it can hold any
 * derived answer kind, and it starts null.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.PatientDataSerializable.Questionnaire.Interfaces;

namespace CyveZo.XPlatform.PatientDataSerializable.Questionnaire
{
    [Serializable]
    public class QuestionnaireModelSerializable : IQuestionnaireModelSerializable
    {
        public List<AnswerModelSerializable> QuestionAnswerList { get; set; }

        public string QuestionTitleId { get; set; }
    }
}
