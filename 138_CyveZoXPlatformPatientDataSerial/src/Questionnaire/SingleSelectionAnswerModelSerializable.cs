/*
 * Single-selection answer with a fallback text. The parameterless constructor leaves the text null
 * and the flag false. The other constructor sets both, passing the flag through the base
 * constructor.
 */
using System;
using CyveZo.XPlatform.PatientDataSerializable.Questionnaire.Interfaces;

namespace CyveZo.XPlatform.PatientDataSerializable.Questionnaire
{
    [Serializable]
    public class SingleSelectionAnswerModelSerializable : AnswerModelSerializable, ISingleSelectionAnswerModelSerializable
    {
        public string TextualAnswerFallback { get; set; }

        public SingleSelectionAnswerModelSerializable() { }

        public SingleSelectionAnswerModelSerializable(string textualAnswerFallback, bool isSelectedAnswer) : base(isSelectedAnswer)
        {
            TextualAnswerFallback = textualAnswerFallback;
        }
    }
}
