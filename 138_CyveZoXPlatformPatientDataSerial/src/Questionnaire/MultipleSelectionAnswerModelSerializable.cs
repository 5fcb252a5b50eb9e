/*
 * Multiple-selection answer with a fallback text. The parameterless constructor leaves the text
 * null and the flag false. The other constructor sets both, passing the flag through the base
 * constructor.
 */
using System;
using CyveZo.XPlatform.PatientDataSerializable.Questionnaire.Interfaces;

namespace CyveZo.XPlatform.PatientDataSerializable.Questionnaire
{
    [Serializable]
    public class MultipleSelectionAnswerModelSerializable : AnswerModelSerializable, IMultipleSelectionAnswerModelSerializable
    {
        public string TextualAnswerFallback { get; set; }

        public MultipleSelectionAnswerModelSerializable() { }

        public MultipleSelectionAnswerModelSerializable(string textualAnswerFallback, bool isSelectedAnswer) : base(isSelectedAnswer)
        {
            TextualAnswerFallback = textualAnswerFallback;
        }
    }
}
