/*
 * Base answer that holds only the selection flag. Every typed answer class in this namespace
 * derives from it and passes the flag through this base constructor.
 */
using System;
using CyveZo.XPlatform.PatientDataSerializable.Questionnaire.Interfaces;

namespace CyveZo.XPlatform.PatientDataSerializable.Questionnaire
{
    [Serializable]
    public class AnswerModelSerializable : IAnswerModelSerializable
    {
        public bool IsSelectedAnswer { get; set; }

        public AnswerModelSerializable() { }

        public AnswerModelSerializable(bool isSelectedAnswer)
        {
            IsSelectedAnswer = isSelectedAnswer;
        }
    }
}
