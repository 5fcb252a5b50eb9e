/*
 * Free-text answer. The parameterless constructor leaves the text null and the flag false. The
 * other constructor sets both, passing the flag to the base class.
 */
using System;
using CyveZo.XPlatform.PatientDataSerializable.Questionnaire.Interfaces;

namespace CyveZo.XPlatform.PatientDataSerializable.Questionnaire
{
    [Serializable]
    public class LongTextAnswerModelSerializable : AnswerModelSerializable, ILongTextAnswerModelSerializable
    {
        public string LongTextValue { get; set; }

        public LongTextAnswerModelSerializable() { }

        public LongTextAnswerModelSerializable(string longText, bool isSelectedAnswer) : base(isSelectedAnswer)
        {
            LongTextValue = longText;
        }
    }
}
