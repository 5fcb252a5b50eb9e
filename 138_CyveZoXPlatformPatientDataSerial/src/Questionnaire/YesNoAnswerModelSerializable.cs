/*
 * Yes/no answer. The parameterless constructor leaves the value null and the flag false. The other
 * constructor sets both, passing the flag to the base class.
 */
using System;
using CyveZo.XPlatform.PatientDataSerializable.Questionnaire.Interfaces;

namespace CyveZo.XPlatform.PatientDataSerializable.Questionnaire
{
    [Serializable]
    public class YesNoAnswerModelSerializable : AnswerModelSerializable, IYesNoAnswerModelSerializable
    {
        public bool? SelectedValue { get; set; }

        public YesNoAnswerModelSerializable() { }

        public YesNoAnswerModelSerializable(bool? selectedValue, bool isSelectedAnswer) : base(isSelectedAnswer)
        {
            SelectedValue = selectedValue;
        }
    }
}
